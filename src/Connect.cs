using System;
using Microsoft.Office.Core;
using EnvDTE;
using EnvDTE80;
using Extensibility;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace AddTryCatch
{
	/// <summary>The object for implementing an Add-in.</summary>
	/// <seealso class='IDTExtensibility2' />
	[GuidAttribute("F126B44E-409C-4CD5-998F-C5120FF38A07"), ProgId("AddTryCatch.Connect")]
	public class Connect : IDTExtensibility2, IDTCommandTarget
	{
		private Command command;
		private _DTE applicationObject;
		private AddIn addInInstance;
		/// <summary>
		/// A struct field, so setting OneFunction.X in the helper methods changes this one shared
		/// copy; GetWholeProcedure reads the results the search leaves here.
		/// </summary>
		private SFunction OneFunction;
		/// <summary>Implements the constructor for the Add-in object.</summary>
		public Connect()
		{

		}

		/// <summary>Implements the OnConnection method of the IDTExtensibility2 interface.</summary>
		/// <param term='application'>Root object of the Automation model. </param>
		/// <param term='connectMode'>The connection mode.</param>
		/// <param term='addInInst'>Add-in instance. </param>
		/// <param term='custom'>Additional host information (this is a bit of an odd parameter).</param>
		public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
		{
			applicationObject = (_DTE)application;
			addInInstance = (AddIn)addInInst;
			// Registration runs only in these modes. Any failure while adding the command or its
			// Tools menu control is ignored, leaving no menu entry.
			if (connectMode == ext_ConnectMode.ext_cm_AfterStartup ||
			    connectMode == ext_ConnectMode.ext_cm_UISetup ||
			    connectMode == ext_ConnectMode.ext_cm_Startup)
			{
				object[] contextGUIDS = new object[] { };
				Commands commands = applicationObject.Commands;
				_CommandBars commandBars = (_CommandBars)applicationObject.CommandBars;
				try
				{
					command = commands.AddNamedCommand(addInInstance, "AddTryCatch", "AddTryCatch", "Adds Try/Catch block inside method", true, 98, ref contextGUIDS, (int)vsCommandStatus.vsCommandStatusSupported+(int)vsCommandStatus.vsCommandStatusEnabled);

					// Add a control for the command to the tools menu.
					Microsoft.Office.Core.CommandBar commandBar = commandBars["Tools"];
					command.AddControl(commandBar,1);
				}
				catch (System.Exception)
				{
				}
			}
		}

		/// <summary>Implements the OnDisconnection method of the IDTExtensibility2 interface.</summary>
		/// <param term='disconnectMode'>The disconnection mode.</param>
		/// <param term='custom'>Additional host information (this is a bit of an odd parameter).</param>
		public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
		{
			try
			{
				command.Delete();
			}
			catch(System.Exception e)
			{
				throw e;
			}
		}

		/// <summary>Implements the OnAddInsUpdate method of the IDTExtensibility2 interface.</summary>
		/// <param term='custom'>Additional host information (this is a bit of an odd parameter).</param>
		public void OnAddInsUpdate(ref Array custom)
		{
		}

		/// <summary>Implements the OnStartupComplete method of the IDTExtensibility2 interface.</summary>
		/// <param term='custom'>Additional host information (this is a bit of an odd parameter).</param>
		public void OnStartupComplete(ref Array custom)
		{
		}

		/// <summary>Implements the OnBeginShutdown method of the IDTExtensibility2 interface.</summary>
		/// <param term='custom'>Additional host information (this is a bit of an odd parameter).</param>
		public void OnBeginShutdown(ref Array custom)
		{
		}

		/// <summary>Implements the QueryStatus method of the IDTCommandTarget interface. This is called when the command's availability is updated.</summary>
		/// <param term='commandName'>The name of the command to determine state for.</param>
		/// <param term='neededText'>Text that is needed for the command.</param>
		/// <param term='status'>The state of the command in the user interface.</param>
		/// <param term='commandText'>Text requested by the neededText parameter.</param>
		/// <seealso class='Exec' />
		public void QueryStatus(string commandName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText)
		{
			// Status is set only when no text is requested. Other requests leave it unchanged.
			if(neededText == vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
			{
				// The full name is the ProgId followed by the name given to AddNamedCommand.
				if(commandName == "AddTryCatch.Connect.AddTryCatch")
					status = vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported;
			}
		}

		/// <summary>Implements the Exec method of the IDTCommandTarget interface. This is called when the command is invoked.</summary>
		/// <param term='commandName'>The name of the command to execute.</param>
		/// <param term='executeOption'>Describes how the command should be run.</param>
		/// <param term='varIn'>Parameters passed from the caller to the command handler.</param>
		/// <param term='varOut'>Parameters passed from the command handler to the caller.</param>
		/// <param term='handled'>Informs the caller if the command was handled or not.</param>
		/// <seealso class='Exec' />
		public void Exec(string commandName, vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled)
		{
			handled = false;
			// Only the default execution option runs the command. Otherwise handled stays false.
			if(executeOption == vsCommandExecOption.vsCommandExecOptionDoDefault)
			{
				if(commandName == "AddTryCatch.Connect.AddTryCatch")
				{
					handled = AddingTryCatch();					
				}
			}
	}
		public bool AddingTryCatch()
		{
			if (applicationObject.ActiveDocument!=null)
			{
				GetWholeProcedure();
			}
			// Always true, so the command counts as handled even without an active document.
			return true;
		}

		public void GetWholeProcedure()
		{
			TextSelection ts=(TextSelection)applicationObject.ActiveDocument.Selection;
			EditPoint ep=ts.ActivePoint.CreateEditPoint();
			OneFunction.CaretPos = ep.Line;
			OneFunction.SearchDone = false;
			SearchForFunctionInActiveDocument();
			if (OneFunction.SearchDone)
			{
				ep.MoveToLineAndOffset(OneFunction.StartLine, 1);
				// GetLines excludes its end line, so the +1 takes in the closing line of the
				// method.
				String strData=ep.GetLines(ep.Line,OneFunction.EndLine+1);
				// Any occurrence of the text counts, including inside other words, strings or
				// comments. The block is added only if "try" or "catch(" is absent.
				int tryPos = strData.IndexOf("try");
				int catchPos = strData.IndexOf("catch(");
				int increment=2;
			

				if(tryPos == -1 || catchPos ==-1)
				{
					TextSelection td=(TextSelection)applicationObject.ActiveDocument.Selection;
					//Exception For .asmx.cs 
					if(applicationObject.ActiveDocument.Name.IndexOf("asmx.cs") != -1 && strData.IndexOf("[WebMethod]") != -1)
						increment=3;
					else
						increment=2;
					// The true argument selects the first body line; inserting at its top point
					// puts the try header above it.
					td.GotoLine(OneFunction.StartLine+increment,true);
					td.Copy();
					EditPoint Src=td.TopPoint.CreateEditPoint();
	 				Src.Insert("\t\t\ttry\n\t\t\t{\n");
					td.Paste();
					// The two inserted lines move every body line down by 2, to just below braceLine,
					// the inserted opening brace. With StartLine 10, increment 2 and EndLine 20, the loop runs 8
					// times over lines 14 to 21. These were lines 12 to 19, the body before the
					// closing brace.
					int braceLine=OneFunction.StartLine+increment+1;
					for(int i=1;i<=OneFunction.EndLine-(OneFunction.StartLine+increment);i++)
					{
						td.GotoLine(braceLine+i,true);
						// Blank lines are left alone so indenting does not add trailing
						// whitespace.
						if (td.Text.Equals(""))
							//When some blank lines are there between two statements
							continue;
						else
							td.SelectLine();
						td.Indent(1);
					}
					// Src starts just after the inserted header and moves down by the body length
					// to the closing brace. The handler goes in above that brace.
					Src.LineDown(OneFunction.EndLine-(OneFunction.StartLine+increment));
					Src.Insert("\t\t\t}\n\t\t\tcatch(Exception ex)\n\t\t\t{\n\t\t\t\tthrow ex;\n\t\t\t}\n\t\t\tfinally\n\t\t\t{\n\t\t\t}\n");
				}
				else
				{
					MessageBox.Show("Try/Catch Block already exists");
				}
		     }
		}

		private void SearchForFunctionInActiveDocument()
		{
			ProjectItem pi = applicationObject.ActiveDocument.ProjectItem;
			FileCodeModel fc = pi.FileCodeModel;
			// Files without a code model leave SearchDone false, so the command makes no change.
			if (fc != null)
				GetFunction(fc.CodeElements);
		}

		private void GetFunction(CodeElements elements)
		{
			CodeElements elts;
			foreach (CodeElement elt in elements)
			{
				// Recursive calls return on a match, so each outer loop must check the flag again
				// to stop too.
				if (OneFunction.SearchDone)
					return;
 				if (elt.Kind == vsCMElement.vsCMElementFunction)
				{
					OneFunction.FuncName = elt.Name;
					OneFunction.StartLine = elt.StartPoint.Line;
					OneFunction.EndLine = elt.EndPoint.Line;

 					// The first function in document order whose line range holds the caret line
 					// wins. If none does, StartLine and EndLine keep the last function seen and
 					// SearchDone stays false.
 					if (OneFunction.CaretPos >= OneFunction.StartLine && OneFunction.CaretPos <= OneFunction.EndLine)
					{
						OneFunction.SearchDone = true;
						return;
					}
				}
				else
				{
 					elts = GetMembers(elt);
 					if (elts != null)
						GetFunction(elts);
				}
			}
		}

        private CodeElements GetMembers(CodeElement elt)
        {
            CodeElements elts=null;
            if (elt != null)
            {
                // Only namespaces and classes are searched further. Methods inside structs,
                // interfaces or other kinds are never found.
                switch (elt.Kind)
                {
                    case vsCMElement.vsCMElementNamespace:
                        CodeNamespace ns = (CodeNamespace)elt;
                        elts = ns.Members;
                        break;
                    case vsCMElement.vsCMElementClass:
                        CodeClass c = (CodeClass)elt;
                        elts = c.Members;
                        break;
                    case vsCMElement.vsCMElementFunction:
                        elts = null;
                        break;
                }
            }
            return elts;
        }
		struct SFunction
		{
			public string FuncName;
			public int StartLine;
			public int EndLine;
			public int CaretPos;
			public bool SearchDone;
            	}
        }
    }
