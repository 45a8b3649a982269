/*
 * Holds serial line settings and reports itself as a Serial connection. Both constructors fill
 * every setting through the property setters, so the field defaults of port 1 and 115200 baud are
 * always replaced. ToString prints one line per setting, with enums shown by name.
 */
using System;

namespace Quabedor.Communication
{
	/// <summary>
	/// Summary description for SerialInfo.
	/// </summary>
	public class SerialInfo : IConnectionInfo
	{
		private int _commPort = 1;
		private int _baudRate = 115200;
		private DataBits _dataBits;
		private FlowControl _flowControl;
		private Parity _parity;
		private StopBits _stopBits;

		public SerialInfo(int port, int baudrate, DataBits dataBits, StopBits stopBits, Parity parity, FlowControl flowControl)
		{
			this.CommPort = port;
			this.BaudRate = baudrate;
			this.DataBits = dataBits;
			this.StopBits = stopBits;
			this.Parity = parity;
			this.FlowControl = flowControl;
		}

		/// <summary>
		/// Accepts port names in any case with an optional colon: "com3:" becomes "COM3:", then
		/// "3:", then "3", giving 3; text with no number left after stripping makes int.Parse
		/// throw.
		/// </summary>
		public SerialInfo(string port, int baudrate, DataBits dataBits, StopBits stopBits, Parity parity, FlowControl flowControl)
		{
			string s = port.ToUpper().Replace("COM","");
			s = s.Replace(":","");
			this.CommPort = int.Parse(s);
			this.BaudRate = baudrate;
			this.DataBits = dataBits;
			this.StopBits = stopBits;
			this.Parity = parity;
			this.FlowControl = flowControl;
		}


		public int CommPort 
		{
			get {return _commPort;}
			set {_commPort = value;}
		}

		public int BaudRate 
		{
			get {return _baudRate;}
			set {_baudRate = value;}
		}

		public DataBits DataBits 
		{
			get {return _dataBits;}
			set {_dataBits = value;}
		}

		public FlowControl FlowControl
		{
			get {return _flowControl;}
			set{_flowControl = value;}
		}

		public Parity Parity
		{
			get{return _parity;}
			set{_parity = value;}
		}

		public StopBits StopBits
		{
			get{return _stopBits;}
			set{_stopBits = value;}
		}

		public override string ToString()
		{
			System.Text.StringBuilder str = new System.Text.StringBuilder();
			// The port number is printed with a COM prefix, so port 3 shows as COM3.
			str.Append(string.Format("Comm port: COM{0}\n", _commPort));
			str.Append(string.Format("Baud rate: {0}\n", _baudRate));
			str.Append(string.Format("Data bits: {0}\n", _dataBits));
			str.Append(string.Format("Stop bits: {0}\n", _stopBits));
			str.Append(string.Format("Parity: {0}\n", _parity));
			str.Append(string.Format("Flow control: {0}\n", _flowControl));
			return str.ToString();
		}

		#region IConnectionParams Members
		public CommType CommType
		{
			get{return CommType.Serial;}
		}
		#endregion
	}
}
