/*
 * Read-write serial line settings shared by the setting holders and the ZModem transfer class.
 */
namespace Quabedor.Communication
{
	public interface ISerialCommParams
	{
		int CommPort{get;set;}
		int BaudRate{get;set;}
		DataBits DataBits{get;set;}
		StopBits StopBits{get;set;}
		Parity Parity{get;set;}
		FlowControl FlowControl{get;set;}
	}
}
