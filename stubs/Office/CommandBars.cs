// Stand-in for the Office command bars (Microsoft.Office.Core in the Office PIA, which no registry
// serves): only what the add-in and the Visual Studio stand-in call.
using System.Collections.Generic;
namespace Microsoft.Office.Core
{
	/// <summary>The host's command bars, found by name.</summary>
	public class _CommandBars : Dictionary<string, CommandBar>
	{
	}

	public class CommandBar
	{
		public List<CommandBarControl> Controls { get; } = new List<CommandBarControl>();
	}

	public class CommandBarControl
	{
		public string Caption { get; set; }
	}
}
