/*
 * Plain holder of the six serial settings with no checks. Left unset, CommPort and BaudRate are 0
 * and Parity and FlowControl are None, while DataBits and StopBits hold 0, which matches none of
 * their named members.
 */
namespace Quabedor.Communication.FileTransfers
{
	/// <summary>
	/// Summary description for ZModemInfo.
	/// </summary>
	public class ZModemInfo : ISerialCommParams
	{
		private int _commPort;
		private int _baudRate;
		private DataBits _dataBits;
		private StopBits _stopBits;
		private Parity _parity;
		private FlowControl _flowControl;

		public ZModemInfo()
		{
		}

		public int CommPort
		{
			get{return _commPort;}
			set{_commPort = value;}
		}

		public int BaudRate
		{
			get{return _baudRate;}
			set{_baudRate = value;}
		}

		public DataBits DataBits
		{
			get{return _dataBits;}
			set{_dataBits = value;}
		}

		public StopBits StopBits 
		{
			get{return _stopBits;}
			set{_stopBits = value;}
		}	
	
		public Parity Parity
		{
			get{return _parity;}
			set{_parity = value;}
		}

		public FlowControl FlowControl   
		{
			get{return _flowControl;}
			set{_flowControl = value;}
		}
	}
}
