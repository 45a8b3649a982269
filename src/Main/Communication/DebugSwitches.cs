using System.Diagnostics;

namespace Quabedor.Communication
{
	/// <summary>
	/// Summary description for DebugSwitches.
	/// </summary>
	public class DebugSwitches
	{

		/// <summary>
		/// BooleanSwitch looks itself up in configuration by the name "saxComPort", not by this
		/// field's name.
		/// </summary>
		public static BooleanSwitch saxCommPort = new BooleanSwitch("saxComPort","");

	}
}
