/*
 * These tests drive the add-in through the Dte, Doc and Cmd models the same way Main does: Load
 * connects it, Click runs the first added command, and each test then checks the document's Text
 * or the Tools captions. Cart is the input text and Wrapped is the text expected after wrapping.
 * Every test builds its own Dte, so no state carries from one test to the next.
 */
using System;
using System.Windows.Forms;
using AddTryCatch;
using EnvDTE;
using Extensibility;
using VisualStudio;
using Xunit;

namespace Tests
{
	/// <summary>What the add-in does, run through the Visual Studio stand-in as its start runs it.</summary>
	public class ConnectTests
	{
		private const string Cart = @"using System;
namespace Shop
{
	public class Cart
	{
		private int count;

		public void Add(int n)
		{
			count += n;

			Console.WriteLine(count);
		}

		public int Count()
		{
			try
			{
				return count;
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}
	}
}
";
		/// <summary>
		/// Add's body moves in one tab inside try, then a catch that rethrows and an empty finally
		/// follow it. Count stays as it is.
		/// </summary>
		private const string Wrapped = @"using System;
namespace Shop
{
	public class Cart
	{
		private int count;

		public void Add(int n)
		{
			try
			{
				count += n;

				Console.WriteLine(count);
			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
			}
		}

		public int Count()
		{
			try
			{
				return count;
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}
	}
}
";
		/// <summary>
		/// AddNamedCommand builds this name from the add-in's ProgID, a dot and the command name.
		/// </summary>
		private const string FullName = "AddTryCatch.Connect.AddTryCatch";

		/// <summary>
		/// Returns the handled flag that Exec sets.
		/// </summary>
		private static bool Run(Dte dte, vsCommandExecOption option = vsCommandExecOption.vsCommandExecOptionDoDefault) =>
			dte.Click(dte.Load(ext_ConnectMode.ext_cm_AfterStartup), option);

		[Fact]
		public void ConnectPutsTheCommandOnToolsOnceAndOnlyInItsModes()
		{
			Dte dte = new Dte();
			dte.Load(ext_ConnectMode.ext_cm_AfterStartup);
			// A second Load into the same Dte must still leave one command and one Tools entry.
			dte.Load(ext_ConnectMode.ext_cm_AfterStartup);
			Assert.Equal(FullName, Assert.Single(dte.Added).Name);
			Assert.Equal(new[] { "AddTryCatch" }, dte.Tools);

			Dte other = new Dte();
			other.Load(ext_ConnectMode.ext_cm_CommandLine);
			Assert.Empty(other.Added);
			Assert.Empty(other.Tools);
		}

		[Fact]
		public void QueryStatusAnswersOnlyForTheCommandWithNoTextWanted()
		{
			Connect addIn = new Dte().Load(ext_ConnectMode.ext_cm_AfterStartup);
			// The status starts at Invisible, so an unchanged result shows that the add-in did not
			// answer.
			vsCommandStatus Ask(string name, vsCommandStatusTextWanted wanted)
			{
				vsCommandStatus status = vsCommandStatus.vsCommandStatusInvisible;
				object text = null;
				addIn.QueryStatus(name, wanted, ref status, ref text);
				return status;
			}
			Assert.Equal(vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported,
				Ask(FullName, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone));
			Assert.Equal(vsCommandStatus.vsCommandStatusInvisible, Ask("Other", vsCommandStatusTextWanted.vsCommandStatusTextWantedNone));
			Assert.Equal(vsCommandStatus.vsCommandStatusInvisible, Ask(FullName, vsCommandStatusTextWanted.vsCommandStatusTextWantedName));
		}

		[Theory]
		[InlineData("Cart.cs", "", false)]
		[InlineData("Cart.cs", "", true)]
		[InlineData("Service.asmx.cs", "\t\t[WebMethod]\n", false)]
		public void WrapsTheBodyOfTheMethodUnderTheCaret(string name, string attribute, bool toolWindowActive)
		{
			Dte dte = new Dte { Open = new Doc(name, Cart.Replace("\t\tpublic void", attribute + "\t\tpublic void"), 10), ToolWindowActive = toolWindowActive };
			Assert.True(Run(dte));
			Assert.Equal(Wrapped.Replace("\t\tpublic void", attribute + "\t\tpublic void"), dte.Open.Text);
		}

		[Fact]
		public void SaysSoWhenTheMethodHasTryCatchAlready()
		{
			Dte dte = new Dte { Open = new Doc("Cart.cs", Cart, 19) };
			bool shown = false;
			// A Windows Forms timer ticks only while a message loop runs, so shown is true only if
			// a modal window was open during Run.
			Timer timer = new Timer { Interval = 200 };
			timer.Tick += (s, e) =>
			{
				timer.Stop();
				shown = true;
				Application.OpenForms[0].Close();
			};
			timer.Start();
			Assert.True(Run(dte));
			Assert.True(shown);
			Assert.Equal(Cart, dte.Open.Text);
		}

		[Theory]
		[InlineData("Cart.cs", 6, vsCommandExecOption.vsCommandExecOptionDoDefault, true)]
		[InlineData("Cart.txt", 10, vsCommandExecOption.vsCommandExecOptionDoDefault, true)]
		[InlineData(null, 0, vsCommandExecOption.vsCommandExecOptionDoDefault, true)]
		[InlineData("Cart.cs", 10, vsCommandExecOption.vsCommandExecOptionPromptUser, false)]
		public void ChangesNothingWithoutAMethodUnderTheCaretOrTheDefaultOption(string name, int line, vsCommandExecOption option, bool handled)
		{
			// The rows cover a field line, a non-C# file with no code model, no open document, and
			// a non-default option that leaves the command unhandled.
			Dte dte = new Dte { Open = name == null ? null : new Doc(name, Cart, line) };
			Assert.Equal(handled, Run(dte, option));
			Assert.Equal(name == null ? null : Cart, dte.Open?.Text);
		}

		[Fact]
		public void DisconnectRemovesTheCommandAndItsToolsEntry()
		{
			Dte dte = new Dte();
			Array custom = new object[0];
			dte.Load(ext_ConnectMode.ext_cm_AfterStartup).OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
			Assert.Empty(dte.Added);
			Assert.Empty(dte.Tools);
		}
	}
}
