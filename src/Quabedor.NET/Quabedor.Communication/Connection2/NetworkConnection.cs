using System;
using System.Net;
using System.IO;
using System.Text;
using System.Threading;
using System.Diagnostics;

namespace Quabedor.Communication.Connection2 {
	/// <summary>
	/// Summary description for NetworkConnection.
	/// </summary>
	public class NetworkConnection : IConnection {

		#region NetowrkPort
		private	INetworkPort _port;
		#endregion

		#region Communication Attributes
		private		bool				_readyToSend		= false;
		private		bool				_busy						= false;
		private		bool				_abort					= false;
		private		int					_lastBlockSize	= 0;
		private		int					_bytesSent			= 0;
		//Debugging switch
		static BooleanSwitch coreNetworkCommunicationSwitch =
			new BooleanSwitch("coreNetworkCommunicationSwitch", "coreNetworkCommunicationSwitch");
		#endregion

		#region Default Constructor
		/// <summary>
		/// Only a literal IP address is accepted here, since IPAddress.Parse rejects host names.
		/// RemoteHost and ChangeSettings do no such check.
		/// </summary>
		public NetworkConnection(string remoteAddress, int remotePort) {
			
			try {				

				IPAddress.Parse(remoteAddress);
			} 
			catch (Exception ex) {

				throw new Exception("Invalid IP Address", ex);
			}
	
			_port					= new IpWorksNetworkPort(remoteAddress, remotePort);

			_port.DataReceive		+= new DataReceiveHandler(_port_DataReceive);
			_port.Error				+= new ErrorHandler(_port_Error);
			_port.PortClose			+= new PortCloseHandler(_port_PortClose);
			_port.PortOpen			+= new PortOpenHandler(_port_PortOpen);	
			_port.ReadyToSend		+= new EventHandler(_port_ReadyToSend);
		}
		#endregion

		#region Remote host properties
		/// <summary>
		/// Endpoint changes are refused while the port is open, with error code 4.
		/// </summary>
		public	string	RemoteHost	{

			get {	return _port.RemoteHost;}

			set {	

				//error out
				if (_port.IsOpen())
					throw new NetworkPortException(
							"Illegal operation when port is open",
							4);

				//update
				_port.RemoteHost = value;
			}
		}
		//Remote host port
		public	int		RemotePort	{

			get {	return _port.RemotePort;}

			set {	

				//error out
				if (_port.IsOpen())
					throw new NetworkPortException(
							"Illegal operation when port is open", 
							4);

				//update
				_port.RemotePort = value;
			}
		}
		#endregion

		#region IConnectionX Implementation
		public event DataReceiveHandler DataReceive;
		public event ErrorHandler Error;
		public event DataSendHandler DataSent;
		public event PortOpenHandler PortOpen;
		public event PortCloseHandler PortClose;

		[DebuggerStepThrough]
		public bool IsBusy() {
			return _busy;
		}

		//Open
		[DebuggerStepThrough]
		public void Open() {	
			
			//error out
			if (_port.IsOpen()) {

				//post the error in the same thread
				//so it can be caught
				if (Error != null)
					Error(this, new ErrorEventArgs(new Exception("Port already open")));

				throw new Exception("Port already open");
			}

			//reset
			_readyToSend	= false;

			//open
			_port.Open();
		}//Open

		//
		[DebuggerStepThrough]
		public void Abort() {

			if (_busy)
				_abort = true;
		}//Abort

		//
		[DebuggerStepThrough]
		public ConnectionTypes Type() {
			return ConnectionTypes.Network;
		}//Type

		//Close
		[DebuggerStepThrough]
		public	void Close() {
			if (_port.IsOpen())
				_port.Close();
		}//Close

		//
		[DebuggerStepThrough]
		public bool IsOpen() {
			return _port.IsOpen();
		}//IsOpen
	
		/// <summary>
		/// Returns at once while SendA sends on a thread-pool thread. Results come only through
		/// DataSent and Error. _busy stays set until SendA ends, so a second Send meanwhile throws.
		/// </summary>
		[DebuggerStepThrough]
		public void Send(byte[] dataToSend) {
			
			//Define work delegate
			SendDelegate worker = new SendDelegate(this.SendA); 

			//Check if busy
			lock(this) {
				if (_busy)
					throw new ApplicationException("Port is busy");
				_busy = true;
			}

			//Perform async call
			worker.BeginInvoke(dataToSend,
				new AsyncCallback(this.SendingNotifyCompleted), null);
		
		}//Send

		//Sending a text string
		[DebuggerStepThrough]
		public void Send(string dataToSend) {

			// ASCII turns any non-ASCII character into '?'. Every exception, including Port is
			// busy, is swallowed, so the caller cannot tell whether sending started.
			try {
				byte[] byteDataToSend = Encoding.ASCII.GetBytes(dataToSend);
				Send(byteDataToSend);
			} catch (Exception) {
				//failures are ignored here
			}
		}//Send


		//Async send
		private delegate void	SendDelegate(byte[] dataToSend);

		/// <summary>
		/// Sends in blocks of at most OutBufferSize and waits for ReadyToSend after each. With
		/// 20000 bytes and a size of 8192 the blocks are 8192, 8192, then 3616. Each block is
		/// followed by DataSent carrying 20000 and the running total.
		/// </summary>
		private void SendA(byte[] dataToSend) {

			//send tools
			long	sendingOffset			= 0;
			long	dataLength				= 0;
			byte	[] sendingBlock					= null;
			long	blockSize				= 0;
			
			//memory stream for data
			MemoryStream	data = new MemoryStream(dataToSend);

			//get total length needed
			dataLength			= data.Length;

			try {

				// Because this is a do-while, an empty array still makes one pass and sends a
				// zero-length block.
				do {

					//what to do when aborting?
					if (_abort) {
						// Abort is checked only between blocks, so a block already handed to the
						// port is finished first.
						_abort = false;
						throw new ApplicationException("Operation aborted");
					}

					//sending it
					try {
						//
						//set
						_readyToSend	= false;

						//determine how much to send
						if ((dataLength - sendingOffset) > _port.OutBufferSize) {
							blockSize = _port.OutBufferSize;
							sendingBlock = new byte[blockSize];
							data.Read(sendingBlock, 0, (int)blockSize);
						}
						else {
							blockSize = dataLength - sendingOffset;
							sendingBlock = new byte[blockSize];
							data.Read(sendingBlock, 0, (int)blockSize);
						}

						//send it
						_port.Send(sendingBlock);

						//set the amount of stuff sent
						_lastBlockSize = (int)blockSize;

						//add this
						data.Position = sendingOffset + blockSize;
						sendingOffset = data.Position;

						lock(this) {

							_bytesSent = (int)data.Position;
						}

						//regardless always notify this
						if (DataSent != null){
							//in different thread
							DataSent(this,
								new DataSendEventArgs((int)dataLength, _bytesSent));
						 }
					

						//wait untill data has reached the server
						while (!_readyToSend) {

							// Polls every 20 ms with no limit, so _busy stays set until
							// ReadyToSend arrives.
							Thread.Sleep(20);
						}
					} catch(Exception ex) {

						//propagate error to current port
						if (Error != null)
							Error(this, new ErrorEventArgs(ex));

						// Any error ends the whole send, and the finally below still clears _busy.
						return;
					}//try
				} while (sendingOffset < data.Length); //while

			} catch (Exception ex) {

				//propagate error to current port
				if (Error != null)
					Error(this, new ErrorEventArgs(ex));

				return;

			} finally {
				//reset flag
				_busy = false;
			}//try

		}//Send

		//Change communication settings
		[DebuggerStepThrough]
		public void ChangeSettings(IConnectionInfo connectionInfo) {
			if (_port.IsOpen())
				throw new Exception("Settings cannot be changed when port is open");
			if (!(connectionInfo is NetworkInfo))
				throw new Exception("Only NetworkInfo is supported by this object");

			NetworkInfo	networkInfo = (NetworkInfo)connectionInfo;
			_port.RemoteHost = networkInfo.IPAddress;
			_port.RemotePort = networkInfo.Port;

		}//ChangeSettings

		//
		public IConnectionInfo GetSettings() {
			NetworkInfo info = new NetworkInfo(
				_port.RemoteHost,
				_port.RemotePort);
			return info;
		}//GetSettings


		#endregion

		#region Port State
		public PortStates PortState {
			get { return _port.PortState;}
		}

		#endregion

		#region  Receiving Handlers

		//Handle receiving and preset the callback
		private void _port_DataReceive(object sender, DataReceiveEventArgs e) {

			// A multicast delegate cannot be BeginInvoked, so each handler starts separately on
			// the thread pool. Handlers may therefore run concurrently and in a different order
			// than the data arrived.
			if (DataReceive != null)
				foreach (DataReceiveHandler handler in DataReceive.GetInvocationList())
					handler.BeginInvoke(this, e, new AsyncCallback(this.portReceiveCallback), handler);

		}//receiveHandler

		//propagagte errors
		private void _port_Error(object sender,	ErrorEventArgs e) {

			if (Error != null)
					Error(this, e);
		}

		// PortCloseX
		private void _port_PortClose(object sender, EventArgs e) {

			if (PortClose != null)
					PortClose(this, new EventArgs());

		}//_port_PortClose

		//PortOpenX
		private void _port_PortOpen(object sender, EventArgs e) {
	
			if (PortOpen != null)
					PortOpen(this, new EventArgs());
		}//_port_PortOpen

		//Synchornizing receive process
		private void portReceiveCallback(IAsyncResult ar) {

			// EndInvoke rethrows a handler's exception, which is then reported through Error.
			try {
				((DataReceiveHandler)ar.AsyncState).EndInvoke(ar);
			} catch (Exception ex) {
				if (Error != null)
					Error(this, new ErrorEventArgs(ex));
			}
		}//receiveAsync
		#endregion

		#region Sending Handlers
		//
		private void SendingNotifyCompleted(IAsyncResult ar) {

		}//SendingNotifyCompleted

		//Caution...
		private void _port_ReadyToSend(object sender, System.EventArgs e) {

			// Set from the port's event thread and polled by SendA's wait loop.
			_readyToSend		= true;
		}//_port_ReadyToSend

		#endregion

	}//~NetworkConnection
}
