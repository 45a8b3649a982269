/*
 * Wraps an IPWorks Ipport TCP client behind INetworkPort. The constructor wires the component's
 * connect, disconnect, data, ready-to-send and error callbacks to private handlers, which update
 * the port state and raise them again as this class's own events. Open and Close set the
 * component's Connected property, and the state stays Opening or Closing until a connect or
 * disconnect callback sets Open or Closed. Send blocks its caller, polling every 25 ms until the
 * component reports that all bytes are sent. _isBusy lets only one send run at a time, and Abort
 * sets a flag that the polling loop checks.
 */
using System;
using System.Text;
using System.Threading;
using System.Runtime.CompilerServices;
using nsoftware.IPWorks;
using System.Diagnostics;

namespace Quabedor.Communication.Connection2 {
	/// <summary>
	/// Summary description for NetworkCommunication.
	/// </summary>
	public class IpWorksNetworkPort : INetworkPort, IPort {

		#region	FrameWorkEventHandlers
		private DataReceiveHandler		_dataReceiveHandler;
		public	event DataReceiveHandler DataReceive {
			// Synchronized accessors lock on this instance, which is the same monitor Send locks
			// for its busy check, so subscribing and sending contend briefly.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add			{ _dataReceiveHandler	+= value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove	{ _dataReceiveHandler	-= value; }
		}

		private PortOpenHandler				_portOpenHandler;
		public	event PortOpenHandler		PortOpen {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add			{ _portOpenHandler	+= value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove	{ _portOpenHandler	-= value; }
		}

		private PortCloseHandler			_portCloseHandler;
		public	event PortCloseHandler		PortClose {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add			{ _portCloseHandler	+= value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove	{ _portCloseHandler	-= value; }
		}

		private ErrorHandler					_errorHandler;
		public	event ErrorHandler	Error {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add			{ _errorHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove	{ _errorHandler	-= value; }
		}

		/// <summary>
		/// Raised from two places: the component's own ready-to-send callback, and the end of every
		/// Send that completes without abort.
		/// </summary>
		private EventHandler _readyToSend_EventHandler;
		public	event EventHandler	ReadyToSend {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add			{ _readyToSend_EventHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove	{ _readyToSend_EventHandler -= value; }
		}

		#endregion
	
		#region Class Attributes
		//Network port member
		private	Ipport										_networkPort	= new Ipport();

		//Bytes transmittes
		private	int												_bytesSent		= 0;

		//port status
		private bool											_isBusy 			= false;

		//Port state
		private bool											_abort				= false;
		/// <summary>
		/// These sizes are only stored and returned here. NetworkConnection reads OutBufferSize to
		/// cut a payload into blocks, so 20000 bytes go out as 8192, 8192 and 3616.
		/// </summary>
		private int												_inBufferSize = 8192;			//8k
		private int												_outBufferSize= 8192;
		private PortStates								_portState		= PortStates.Closed;

		//Debugging switch
		static BooleanSwitch coreNetworkCommunicationSwitch =
			new BooleanSwitch("coreNetworkCommunicationSwitch", "coreNetworkCommunicationSwitch");

		#endregion

		#region Default Constructor
		public IpWorksNetworkPort(string remoteHost, int remotePort) {

			_networkPort.OnConnected += new
				Ipport.OnConnectedHandler(_networkPort_OnConnected);

			_networkPort.OnDisconnected += new
				Ipport.OnDisconnectedHandler(_networkPort_OnDisconnected);

			_networkPort.OnDataIn += new
				Ipport.OnDataInHandler(_networkPort_OnDataIn);

			_networkPort.OnReadyToSend += new
				Ipport.OnReadyToSendHandler(_networkPort_OnReadyToSend);

			_networkPort.OnError += new
				Ipport.OnErrorHandler(_networkPort_OnError);

			_networkPort.OnConnectionStatus += new
				Ipport.OnConnectionStatusHandler(_networkPort_OnConnectionStatus);

			_networkPort.RemoteHost = remoteHost;
			_networkPort.RemotePort = remotePort;
			// The component gives up on a connection attempt after 5 seconds.
			_networkPort.Timeout    = 5; //5 sec or failire
		}
		#endregion

		#region Public Properties

		//Setting and getting remote host
		public string RemoteHost {

			get						{ return _networkPort.RemoteHost; }
			set						{ _networkPort.RemoteHost = value; }
		}

		//Setting and getting remote port
		public int RemotePort {

			get						{ return _networkPort.RemotePort; }
			set						{ _networkPort.RemotePort = value; }
		}

		//Setting and getting local host
		public string LocalHost {

			get						{ return _networkPort.LocalHost; }
			set						{ _networkPort.LocalHost = value; }
		}

		//Setting and getting local port
		public int LocalPort {

			get						{ return _networkPort.LocalPort; }
			set						{ _networkPort.LocalPort = value; }
		}

		//getting transmiting bytes
		public int BytesSent {

			get						{ return _bytesSent;}
		}

		//Linger until all data is received
		public bool Linger {

			get						{ return _networkPort.Linger;	}
			set						{ _networkPort.Linger = value; }
		}
		#endregion


		#region Public Procedures

		//Open port
		public void Open() {

			// Checks the component's Connected flag, not _portState, to decide whether the port is
			// already open.
			if (_networkPort.Connected)
				throw new Exception("Port is already open");

			try {
				//open port for communcation
				_portState		 = PortStates.Opening;
				// Setting Connected starts the connection, and the state stays Opening until
				// _networkPort_OnConnected sets it to Open.
				_networkPort.Connected = true;
			}
			catch (Exception ex) {
				//Deal with errors here
				_portState		 = PortStates.Closed;
				// A failed open puts the state back to Closed and wraps the cause.
				throw new Exception("Port failed to open", ex);
			}
		}//Open

		//close port
		public void Close() {

			try {
				//close port
				_portState		 = PortStates.Closing;
				_networkPort.Connected = false;	

			} catch (Exception ex)  {
				//Deal with errors here
				_portState = PortStates.Open;
				// A failed close restores the Open state and reports error code 1. The finally
				// block clears _isBusy whether or not the close succeeded.
				throw new NetworkPortException("Port failed to close", 1, ex);
			} finally {
				//done
				_isBusy		 = false;
			}//try
		}//Close

		//port is opened?
		public bool	IsOpen() {

			return	_networkPort.Connected;
		}//IsOpen

		//port is busy?
		public bool IsBusy() {

			return _isBusy;

		}//IsBusy

		//Yield to OS
		public	void DoEvents() {

			// Only sleeps for 25 ms. This sets the polling interval of the Send loop.
			System.Threading.Thread.Sleep(25);

		}//DoEvents

		//Sending a text string
		public void Send(string dataToSend) {

			// Uses the system's default encoding, so how non-ASCII characters become bytes depends
			// on the machine's code page. Any failure is wrapped with code 0, even one the byte
			// overload has already wrapped.
			byte[] byteDataToSend = Encoding.Default.GetBytes(dataToSend);
			try {
				Send(byteDataToSend);
			}
			catch (Exception e) {
				throw new NetworkPortException(e.Message, 0, e);
			}
		}//Send

		//Sending a byte string
		public void Send(byte[] dataToSend) {

			//lets's make sure we are not busy doing something else!
			//and indicate port is busy doing something else...
			lock(this) {
				// Doing the check and the set under one lock keeps two threads from both passing
				// the check. A second concurrent Send throws "Port is busy" instead.
				if (_isBusy)
					throw new NetworkPortException("Port is busy", 0);
				_isBusy = true;
			}

			long startTime	= 0l;
			long endTime	= 0l;
			startTime = DateTime.Now.Ticks;
			
			try {

				//send bytes
				_networkPort.Send(dataToSend);
				// Compares the component's BytesSent with the payload length. A 3000-byte payload
				// keeps looping until BytesSent reaches 3000 or Abort sets _abort.
				while (_networkPort.BytesSent < dataToSend.Length && !_abort)
					DoEvents();
				
				//ready to send
				if (!_abort && _readyToSend_EventHandler != null)
					_readyToSend_EventHandler(this, new EventArgs());

			} catch (Exception e)	{

				//catch remaining errors here
				throw new NetworkPortException("Port failure", 0, e);

			} finally {

				//done
				_isBusy = false;
			}//try

			//check if abort....
			if (_abort)
			{
				// Clearing _abort here lets the next Send start clean. An abort reaches the caller
				// as an ApplicationException rather than a NetworkPortException.
				_isBusy = false;
				_abort = false;
				throw new ApplicationException("Abort by user");
			}//if

			//transmit time
			endTime = System.DateTime.Now.Ticks;
			TimeSpan timeDiff = new TimeSpan(endTime - startTime);

		}//Send

		//Abort current transfer operation
		public	void Abort() {
			// Sets the flag only while a send is in progress, so calling Abort while idle cannot
			// cancel the next send.
			if (_isBusy)
				_abort = true;
		}//Abort
		#endregion

		#region Buffer Attributes
		public int InBufferSize {
			get { return _inBufferSize;}
			set { _inBufferSize = value;}
		}
		public int OutBufferSize {
			get { return _outBufferSize;}
			set { _outBufferSize = value;}
		}
		#endregion

		#region Port States
		public PortStates PortState {
			get { return _portState; }
		}
		#endregion

		#region IPWorks Events
		/// <summary>
		/// The state is set before handlers run, so a handler that reads PortState already sees
		/// Open.
		/// </summary>
		private void _networkPort_OnConnected(object sender, IpportConnectedEventArgs e) {

			//set state first
			_portState = PortStates.Open;

			if (_portOpenHandler != null)
				_portOpenHandler(this, new EventArgs());

		}//_networkPort_OnConnected

		private void _networkPort_OnDisconnected(object sender, IpportDisconnectedEventArgs e) {

			//set state first
			_portState = PortStates.Closed;

			if (_portCloseHandler != null)
				_portCloseHandler(this, new EventArgs());
		}//_networkPort_OnDisconnected

		//DataInIn
		private void _networkPort_OnDataIn(object sender, 
			IpportDataInEventArgs e) {

			// Passes the component's received bytes, e.TextB, straight to subscribers.
			if (_dataReceiveHandler != null)
				_dataReceiveHandler(this, new DataReceiveEventArgs(e.TextB));

		}

		private void _networkPort_OnReadyToSend(object sender,
			IpportReadyToSendEventArgs e) {

			if (_readyToSend_EventHandler != null)
				_readyToSend_EventHandler(this, new EventArgs());
		}

		private void _networkPort_OnError(object sender, IpportErrorEventArgs e) {

			// Only the component's error description is carried, wrapped in a new Exception for
			// Error subscribers.
			if (_errorHandler != null)
				_errorHandler(this, new ErrorEventArgs(new Exception(e.Description)));
		}//_networkPort_OnError

		private void _networkPort_OnConnectionStatus(object sender,
			IpportConnectionStatusEventArgs e) {

		}//_networkPort_OnConnectionStatus
		#endregion

	}//~NetworkCommunication
}
