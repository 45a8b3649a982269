/*
 * Wraps a CommStudio SerialConnection behind the ISerialPort interface and translates the
 * library's option types to and from the Quabedor enums. Every setting property writes into one
 * shared SerialOptions object and then pushes the whole object back with SetOptions, so the
 * constructor only has to assign each property once. Send writes a block synchronously and polls
 * until the library reports nothing unwritten. While it does so it holds a busy flag that rejects
 * overlapping sends, and it raises ReadyToSend when it finishes. Incoming data arrives through the
 * library's DataAvailable event and is turned into a DataReceive event carrying whatever bytes are
 * available at that moment; device errors become Error events.
 */
using System;
using System.Text;
using Quabedor.Communication;

namespace Quabedor.Communication.Connection2
{
    /// <summary>
    /// Summary description for SerialPort.
    /// </summary>
    internal class SaxSerialPort : ISerialPort
	{
		#region Private Members
		System.Diagnostics.BooleanSwitch _coreSerialPort;
		/// <summary>
		/// The underlying library connection; every operation and event of this class goes through
		/// it.
		/// </summary>
		CommStudio.Connections.SerialConnection _serial = null;
		/// <summary>
		/// True only while Send is inside its write-and-drain loop; Send checks it first and
		/// refuses a second call with PortBusyException.
		/// </summary>
		private bool _isBusy = false;
		/// <summary>
		/// The buffer sizes are only stored here and are not passed to the library;
		/// SerialConnection reads OutBufferSize to decide how large each chunk of a send is.
		/// </summary>
		private int _inBufferSize;
		private int _outBufferSize;
		/// <summary>
		/// One options object shared by all setting properties: each setter changes it and
		/// reapplies it in full, and each getter reads from it rather than from the connection.
		/// </summary>
		CommStudio.Connections.SerialOptions _serialOptions;
		/// <summary>
		/// Changes only in Open and Close, independently of _serial.IsOpen.
		/// </summary>
		PortStates _portState = Communication.PortStates.Closed;
		#endregion

		/// <summary>
		/// Both library objects must exist before the property setters run, because each setter
		/// calls _serial.SetOptions; event handlers are attached only after all settings are
		/// applied. Both buffer sizes default to 4096 bytes.
		/// </summary>
		public SaxSerialPort(int port, int baudRate, Quabedor.Communication.DataBits dataBits, StopBits stopBits, Quabedor.Communication.Parity parity, Quabedor.Communication.FlowControl flowControl)
		{
			this._serial = new CommStudio.Connections.SerialConnection();
			this._serialOptions = new CommStudio.Connections.SerialOptions();
			this.CommPort = port;
			this.BaudRate = baudRate;
			this.DataBits = dataBits;
			this.StopBits = stopBits;
			this.Parity = parity;
			this.FlowControl = flowControl;
			this._inBufferSize = 4096;
			this._outBufferSize = 4096;
			this.AttachEvents();
		}

		#region Public Members
		#region Events
		public event System.EventHandler ReadyToSend;
		#endregion
		#region Properties
		public int CommPort
		{
			get
			{
				// Recovers the number by lowercasing the name and removing "com", so "COM3"
				// becomes "com3", then "3", and parses to 3; a name containing any other text
				// makes int.Parse throw FormatException.
				return int.Parse(this._serialOptions.PortName.ToLower().Replace("com", ""));
			}
			set
			{
				// Builds the name from the number, so port 12 becomes "COM12".
				this._serialOptions.PortName = "COM" + value.ToString();
				this._serial.SetOptions(this._serialOptions);
			}
		}

		public int BaudRate
		{
			get
			{
				return this._serialOptions.BaudRate;
			}
			set
			{
				// No range check is made here; the value goes straight into the options.
				this._serialOptions.BaudRate = value;
				this._serial.SetOptions(this._serialOptions);
			}
		}

		public Quabedor.Communication.DataBits DataBits
		{
			get
			{
				// Only 7 and 8 map to enum values; any other count held in the options, such as 5
				// or 6, throws instead of being reported.
				switch (this._serialOptions.DataBits)
				{
					case 8:
						return Quabedor.Communication.DataBits.Eight;
					case 7:
						return Quabedor.Communication.DataBits.Seven;
					default:
						throw new Exception("Data bits must be either seven or eight");
				}
			}
			set
			{
				// An unknown enum value throws before the options are touched, so the previous
				// data bits and the applied settings stay as they were.
				switch (value)
				{
					case Quabedor.Communication.DataBits.Seven:
						this._serialOptions.DataBits = 7;
						break;
					case Quabedor.Communication.DataBits.Eight:
						this._serialOptions.DataBits = 8;
						break;
					default:
						throw new Exception("Data bits must be either seven or eight");
				}
				this._serial.SetOptions(this._serialOptions);
			}
		}

		public StopBits StopBits
		{
			get
			{
				// 1.5 stop bits has no counterpart in the StopBits enum, so it shares the default
				// branch and throws.
				switch (this._serialOptions.StopBits)
				{
					case CommStudio.Connections.CommStopBits.Bits_1:
						return Quabedor.Communication.StopBits.One;
					case CommStudio.Connections.CommStopBits.Bits_2:
						return Quabedor.Communication.StopBits.Two;
					case CommStudio.Connections.CommStopBits.Bits_1_5:
					default:
						throw new Exception("Option not supported (1.5 stop bits)");
				}
			}
			set
			{
				// As with data bits, an unsupported value throws before any option is changed.
				switch (value)
				{
					case Quabedor.Communication.StopBits.One:
						this._serialOptions.StopBits = CommStudio.Connections.CommStopBits.Bits_1;
						break;
					case Quabedor.Communication.StopBits.Two:
						this._serialOptions.StopBits = CommStudio.Connections.CommStopBits.Bits_2;
						break;
					default:
						throw new Exception("Option not supported");
				}
				this._serial.SetOptions(this._serialOptions);
			}
		}

		public Quabedor.Communication.Parity Parity
		{
			get
			{
				// One-to-one mapping of the five parity modes in each direction; the default
				// branches only catch values outside those five.
				switch (this._serialOptions.Parity)
				{
					case CommStudio.Connections.Parity.None:
						return Quabedor.Communication.Parity.None;
					case CommStudio.Connections.Parity.Even:
						return Quabedor.Communication.Parity.Even;
					case CommStudio.Connections.Parity.Odd:
						return Quabedor.Communication.Parity.Odd;
					case CommStudio.Connections.Parity.Mark:
						return Quabedor.Communication.Parity.Mark;
					case CommStudio.Connections.Parity.Space:
						return Quabedor.Communication.Parity.Space;
					default:
						throw new Exception("Invalid option");
				}
			}
			set
			{
				switch (value)
				{
					case Quabedor.Communication.Parity.None:
						this._serialOptions.Parity = CommStudio.Connections.Parity.None;
						break;
					case Quabedor.Communication.Parity.Even:
						this._serialOptions.Parity = CommStudio.Connections.Parity.Even;
						break;
					case Quabedor.Communication.Parity.Odd:
						this._serialOptions.Parity = CommStudio.Connections.Parity.Odd;
						break;
					case Quabedor.Communication.Parity.Mark:
						this._serialOptions.Parity = CommStudio.Connections.Parity.Mark;
						break;
					case Quabedor.Communication.Parity.Space:
						this._serialOptions.Parity = CommStudio.Connections.Parity.Space;
						break;
					default:
						throw new Exception("Unsupported parity setting");
				}
				this._serial.SetOptions(this._serialOptions);
			}
		}

        public Quabedor.Communication.FlowControl FlowControl
		{
			get
			{
                // Rebuilt from the two boolean flags: both set gives Both, only XonXoff gives
                // Software, only CtsRts gives Hardware, and neither leaves None.
                FlowControl flowControl = Quabedor.Communication.FlowControl.None;
                if (this._serialOptions.FlowControlCtsRts && this._serialOptions.FlowControlXonXoff)
                {
                    flowControl = Quabedor.Communication.FlowControl.Both;
                }
                else if (this._serialOptions.FlowControlXonXoff && !this._serialOptions.FlowControlCtsRts)
                {
                    flowControl = Quabedor.Communication.FlowControl.Software;
                }
                else if (!this._serialOptions.FlowControlXonXoff && this._serialOptions.FlowControlCtsRts)
                {
                    flowControl = Quabedor.Communication.FlowControl.Hardware;
                }
                return flowControl;
			}

			set
			{
				// Both flags are cleared first so a previous mode does not linger. They are then
				// set from the bits present in value, so a value carrying both the Hardware and
				// the Software bits turns both on, and None turns both off.
				this._serialOptions.FlowControlCtsRts = false;
				this._serialOptions.FlowControlXonXoff = false;

				if ((value & Quabedor.Communication.FlowControl.Hardware) == Quabedor.Communication.FlowControl.Hardware)
				{
					this._serialOptions.FlowControlCtsRts = true;
				}
				if ((value & Quabedor.Communication.FlowControl.Software) == Quabedor.Communication.FlowControl.Software)
				{
					this._serialOptions.FlowControlXonXoff = true;
				}

				this._serial.SetOptions(this._serialOptions);
            }
        }

        #endregion

        #endregion

        #region ISerialPort members
        #region Events
        public event DataReceiveHandler DataReceive;
		public event PortOpenHandler PortOpen;
		public event PortCloseHandler PortClose;
		public event ErrorHandler Error;
		#endregion
		#region Methods
        public void Open()
        {
            // Opening a port that is already open throws SerialPortException with error code 0
            // instead of being ignored.
            if (this._serial.IsOpen)
            {
                throw new SerialPortException("Port is already open", 0);
            }

            try
            {
                this._serial.Open();
                // The state and the PortOpen event change only after the library open succeeds; a
                // failing Open leaves the state unchanged and the exception reaches the caller.
                this._portState = Communication.PortStates.Open;
                if (this.PortOpen != null)
                {
                    this.PortOpen(this, EventArgs.Empty);
                }
            }
            catch
            {
                throw;
            }
        }

        public void Close()
        {
            // The state is set to Closed right after the library call. The loop then waits in 10
            // ms steps for as long as the library still reports the port open, so PortClose is
            // raised only once the port is actually shut.
            this._serial.Close();
            this._portState = Communication.PortStates.Closed;
            while (this._serial.IsOpen)
            {
                System.Threading.Thread.Sleep(10);
            }
            if (this.PortClose != null)
            {
                this.PortClose(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Only sleeps the calling thread for 10 ms; nothing is pumped or processed here.
        /// </summary>
        public void DoEvents()
        {
            System.Threading.Thread.Sleep(10);
        }

        public bool IsOpen()
        {
            return this._serial.IsOpen;
        }

        public bool IsBusy()
        {
            return this._isBusy;
        }

        public void Send(string dataToSend)
        {
            // Converts with Encoding.Default, so the bytes sent depend on the machine's default
            // encoding rather than on a fixed one.
            this.Send(Encoding.Default.GetBytes(dataToSend));
        }

        public void Send(byte[] dataToSend)
        {
            // A second Send while one is still draining is refused with PortBusyException;
            // SerialConnection checks IsBusy before calling.
            if (this._isBusy)
            {
                throw new PortBusyException("Port is busy");
            }

            try
            {
                this._isBusy = true;
                // Write hands the whole array to the library. The loop below polls Unwritten every
                // 10 ms, so Send returns only once the library has no bytes left to transmit.
                this._serial.Write(dataToSend,0,dataToSend.Length);

                try
                {
                    while (this._serial.Unwritten > 0)
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
            catch
            {
                throw;
            }
            finally
            {
            	// Runs on success and failure alike, so the busy flag is cleared and ReadyToSend
            	// is raised even when Write throws. A null array fails at dataToSend.Length after
            	// the flag is set and still passes through here.
            	this._isBusy = false;
                this.OnReadyToSend(this, EventArgs.Empty);
            }
        }
		#endregion
		#region Properties
        public int InBufferSize
		{
			get
			{
				return this._inBufferSize;
			}
			set
			{
				this._inBufferSize = value;
			}
		}

        public int OutBufferSize
		{
			get
			{
				return this._outBufferSize;
			}
			set
			{
				this._outBufferSize = value;
			}
		}

		public Quabedor.Communication.PortStates PortState
		{
			get
			{
				return this._portState;
			}
		}
		// Not used
		public int BytesSent
		{
			get { return 0; }
		}
        #endregion
        #endregion

        #region Private Members

        /// <summary>
        /// Only forwards the notification; the bytes are read in OnDataReceive.
        /// </summary>
        private void _serial_DataAvailable(object sender, EventArgs e)
        {
            OnDataReceive(sender, e);
        }

        /// <summary>
        /// Wraps the library's error value in ErrorEventArgs with this port as the sender.
        /// </summary>
        private void _serial_DeviceError(object sender, CommStudio.Connections.Connection.CommErrorEventArgs e)
        {
            if (this.Error != null)
            {
                this.Error(this, new ErrorEventArgs(e.Error));
            }		
        }

		/// <summary>
		/// Exceptions from ReadyToSend handlers are swallowed, so a failing subscriber cannot turn
		/// a completed Send into a failed one from inside its finally block.
		/// </summary>
		private void OnReadyToSend(object sender, EventArgs e)
		{
			if (ReadyToSend != null)
			{
				try
				{
					this.ReadyToSend(sender, e);
				}
				catch 
				{
				}
			}
		}

        /// <summary>
        /// When no DataReceive handler is attached, nothing is read and the bytes stay in the
        /// library's buffer.
        /// </summary>
        private void OnDataReceive(object sender, EventArgs e)
		{
            if (this.DataReceive != null)
            {
                try
                {
					// Reads exactly the count that Available reports at this moment, so one event
					// can carry any number of bytes, including zero; bytes arriving later are
					// delivered by a later DataAvailable. Failures while reading or inside a
					// handler go to Error instead of being thrown back into the library's event.
					byte[] data = new byte[this._serial.Available];
					this._serial.Read(data, 0, data.Length);
                    this.DataReceive(this, new DataReceiveEventArgs(data));
                }
                catch (Exception ex)
                {
                    if (this.Error != null)
                    {
                        this.Error(this, new ErrorEventArgs(ex));
                    }
                }
            }
		}

        private void DetachEvents()
        {
            // The delegates created here compare equal by target and method to the ones added in
            // AttachEvents, so the removal matches even though they are new instances.
            this._serial.DataAvailable -= new CommStudio.Connections.Connection.DataAvailableEventHandler(_serial_DataAvailable);
            this._serial.DeviceError -= new CommStudio.Connections.Connection.DeviceErrorEventHandler(_serial_DeviceError);
        }

        private void AttachEvents()
        {
            this._serial.DataAvailable += new CommStudio.Connections.Connection.DataAvailableEventHandler(_serial_DataAvailable);
            this._serial.DeviceError += new CommStudio.Connections.Connection.DeviceErrorEventHandler(_serial_DeviceError);
        }
		#endregion
	}
}
