/*
 * Sets up a file transfer over a serial connection. It creates the serial options object first,
 * assigns the six port settings through the class's properties, and only then applies the options
 * to a new serial connection. A Transfer is then bound to that connection, with handlers for
 * session, file and progress events, and an empty task collection is created.
 */
using System;
using CommStudio.Connections;
using CommStudio.Transfers;

namespace Quabedor.Communication.FileTransfers
{
	public partial class SaxZModemFileTransfer
	{
		public SaxZModemFileTransfer(int commPort, int baudRate, Quabedor.Communication.DataBits dataBits, StopBits stopBits, Quabedor.Communication.Parity parity, Quabedor.Communication.FlowControl flowControl)
		{
			_serialOptions = new SerialOptions();
			this.CommPort = commPort;
			this.BaudRate = baudRate;
			this.DataBits = dataBits;
			this.StopBits = stopBits;
			this.Parity = parity;
			this.FlowControl = flowControl;

			_serial = new CommStudio.Connections.SerialConnection();
			_serial.SetOptions(_serialOptions);

			_transfer = new Transfer();
			_transfer.Connection = _serial;
			_transfer.BeginFile += new EventHandler(_transfer_BeginFile);
			_transfer.BeginSession += new EventHandler(_transfer_BeginSession);
			_transfer.EndFile += new EventHandler<Transfer.EndFileEventArgs>(_transfer_EndFile);
			_transfer.EndSession += new EventHandler(_transfer_EndSession);
			_transfer.PositionChanged += new EventHandler(_transfer_PositionChanged);

			_tasks = new FileTransferTaskCol();
		}
	}
}
