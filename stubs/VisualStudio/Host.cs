// Stand-in for Visual Studio, the host that loads the add-in (Visual Studio does not run here): its
// automation model (EnvDTE) reduced to what the add-in calls, and a start that connects the add-in,
// runs its command from the Tools menu and shuts down as Visual Studio does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using AddTryCatch;
using EnvDTE;
using Extensibility;
using Microsoft.Office.Core;

namespace VisualStudio
{
	/// <summary>Hands each call on an EnvDTE interface to the member of the same name on its model.</summary>
	public class Fwd : DispatchProxy
	{
		private object model;

		public static T Of<T>(object model)
		{
			object proxy = Create<T, Fwd>();
			((Fwd)proxy).model = model;
			return (T)proxy;
		}

		protected override object Invoke(MethodInfo method, object[] args)
		{
			try
			{
				return model.GetType().GetMethod(method.Name).Invoke(model, args);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}
	}

	/// <summary>The model behind DTE and its Commands: the commands added, the command bars and the
	/// active document.</summary>
	public class Dte
	{
		public readonly List<Cmd> Added = new List<Cmd>();
		public readonly _CommandBars Bars = new _CommandBars { ["Tools"] = new CommandBar() };
		public Doc Open;
		/// <summary>A tool window, such as the Solution Explorer, is the active window instead of Open's.</summary>
		public bool ToolWindowActive;

		public Commands Commands => Fwd.Of<Commands>(this);
		public object CommandBars => Bars;
		public Document ActiveDocument => Open == null ? null : Fwd.Of<Document>(Open);
		public Window ActiveWindow => Fwd.Of<Window>(ToolWindowActive ? (object)new ToolWindow() : Open);
		public string[] Tools => Bars["Tools"].Controls.Select(c => c.Caption).ToArray();

		/// <summary>The command's full name is the add-in's ProgID, a dot and its name.</summary>
		public Command AddNamedCommand(AddIn addIn, string name, string buttonText, string tooltip, bool msoButton, int bitmap, ref object[] contextGuids, int disabledFlags)
		{
			string fullName = addIn.ProgID + "." + name;
			if (Added.Exists(c => c.Name == fullName))
				throw new ArgumentException("The command " + fullName + " exists already");
			Cmd command = new Cmd(this, fullName, buttonText);
			Added.Add(command);
			return Fwd.Of<Command>(command);
		}

		/// <summary>Creates the add-in and connects it, as Visual Studio does when it loads it.</summary>
		public Connect Load(ext_ConnectMode mode)
		{
			Connect addIn = new Connect();
			Array custom = new object[0];
			addIn.OnConnection(Fwd.Of<_DTE>(this), mode, Fwd.Of<AddIn>(new Addin()), ref custom);
			return addIn;
		}

		/// <summary>Runs the command of the Tools entry, as a click on it does; returns handled.</summary>
		public bool Click(Connect addIn, vsCommandExecOption option)
		{
			object varIn = null, varOut = null;
			bool handled = false;
			addIn.Exec(Added[0].Name, option, ref varIn, ref varOut, ref handled);
			return handled;
		}

		public static void Main(string[] args)
		{
			Dte dte = new Dte();
			if (args.Length == 2)
				dte.Open = new Doc(Path.GetFileName(args[0]), File.ReadAllText(args[0]), int.Parse(args[1]));
			Connect addIn = dte.Load(ext_ConnectMode.ext_cm_AfterStartup);
			Console.WriteLine("Tools: " + string.Join(", ", dte.Tools));
			vsCommandStatus status = vsCommandStatus.vsCommandStatusUnsupported;
			object text = null;
			addIn.QueryStatus(dte.Added[0].Name, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
			Console.WriteLine("Status: " + string.Join(", ", Enum.GetValues(typeof(vsCommandStatus)).Cast<vsCommandStatus>().Where(s => s != 0 && status.HasFlag(s))));
			Console.WriteLine("handled: " + dte.Click(addIn, vsCommandExecOption.vsCommandExecOptionDoDefault));
			Console.Write(dte.Open?.Text);
			Array custom = new object[0];
			addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
			Console.WriteLine("Tools after disconnecting: " + string.Join(", ", dte.Tools));
		}
	}

	/// <summary>The model behind a tool window's Window: it shows no project item.</summary>
	public class ToolWindow
	{
		public ProjectItem ProjectItem => null;
	}

	/// <summary>The model behind the add-in's AddIn: its ProgID is Connect's ProgId.</summary>
	public class Addin
	{
		public string ProgID => typeof(Connect).GetCustomAttribute<ProgIdAttribute>().Value;
	}

	/// <summary>The model behind a Command and the control it puts on a command bar.</summary>
	public class Cmd
	{
		private readonly Dte dte;
		private readonly string buttonText;
		private CommandBar bar;
		private CommandBarControl control;

		public Cmd(Dte dte, string name, string buttonText)
		{
			this.dte = dte;
			Name = name;
			this.buttonText = buttonText;
		}

		public string Name { get; }

		public object AddControl(object owner, int position)
		{
			bar = (CommandBar)owner;
			control = new CommandBarControl { Caption = buttonText };
			bar.Controls.Insert(position - 1, control);
			return control;
		}

		public void Delete()
		{
			dte.Added.Remove(this);
			bar?.Controls.Remove(control);
		}
	}
}
