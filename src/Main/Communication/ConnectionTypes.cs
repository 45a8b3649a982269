/*
 * Enumerations for serial and network link settings; FlowControl is a bit set in which Both equals
 * Software plus Hardware.
 */
using System;

namespace Quabedor.Communication
{
	public enum CommType{Serial=1,Network=2}
	public enum DataBits{Seven=7,Eight=8}
	[Flags]
	public enum FlowControl{None=0,Software=1,Hardware=2,Both=3}

	public enum StopBits{One=1,Two=2}
	public enum Parity{None=0,Even=1,Odd=2,Mark=3,Space=4}
	public enum PortStates { Open, Closed, Closing, Opening }
}
