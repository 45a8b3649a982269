/*
 * Implements IConnection for serial links on top of an ISerialPort, which the constructor creates
 * as a SaxSerialPort. Send starts a background chunked transfer through BeginInvoke and returns at
 * once. SendA splits the data into blocks of the port's OutBufferSize and sends each one
 * synchronously, raising DataSent with running totals and waiting up to ten seconds for the port
 * to become idle. The _busy flag spans the whole transfer, and Abort sets a flag that SendA checks
 * before each block. Failures during a transfer surface only as Error events, and all port events
 * are re-raised with this object as the sender.
 */
using System;
using System.Text;

namespace Quabedor.Communication.Connection2
{
    public class SerialConnection : IConnection
    {
        #region Private Members
        #region Delegates
        /// <summary>
        /// Lets SendA be started asynchronously through the delegate's BeginInvoke.
        /// </summary>
        private delegate void SendDelegate(byte[] dataToSend);
        #endregion

        #region Fields
        private ISerialPort _port = null;
        /// <summary>
        /// Cleared before each block and set again by the port's ReadyToSend event; read only
        /// through IsBufferEmpty.
        /// </summary>
        private bool _readyToSend = true;
        /// <summary>
        /// True from the moment Send accepts data until SendA's finally block; shared between the
        /// caller's thread and the background transfer.
        /// </summary>
        private bool _busy = false;
        /// <summary>
        /// Request flag that SendA checks at the top of each block and clears when it acts on it.
        /// </summary>
        private bool _abort = false;
        int _lastBlockSize = 0;
        /// <summary>
        /// Byte offset reached in the current transfer, written under lock(this).
        /// </summary>
        int _bytesSent = 0;

        /// <summary>
        /// Set by the timer's Elapsed handler, which runs on a timer thread, and polled by the wait
        /// loop in SendA.
        /// </summary>
        private bool _timeOut = false;
        private System.Timers.Timer _timer = new System.Timers.Timer();
        #endregion
        #endregion

        #region Public Members
        #region Events
        public event DataReceiveHandler DataReceive;
        public event ErrorHandler Error;
        public event DataSendHandler DataSent;
        public event PortOpenHandler PortOpen;
        public event PortCloseHandler PortClose;
        #endregion

        /// <summary>
        /// All handlers are wired here once, so port events are forwarded for the whole life of the
        /// object; the port is configured with the given settings but not opened.
        /// </summary>
        public SerialConnection(int port, int baudRate, DataBits dataBits, StopBits stopBits, Parity parity, FlowControl flowControl)
        {
            this._port = new SaxSerialPort(port, baudRate, dataBits, stopBits, parity, flowControl);
            this._port.ReadyToSend += new EventHandler(_port_ReadyToSend);
            this._port.DataReceive += new DataReceiveHandler(_port_DataReceive);
            this._timer.Elapsed += new System.Timers.ElapsedEventHandler(_timer_Elapsed);
            this._port.PortOpen += new PortOpenHandler(_port_PortOpen);
            this._port.PortClose += new PortCloseHandler(_port_PortClose);
            this._port.Error += new ErrorHandler(_port_Error);
        }

        #region Methods
        [System.Diagnostics.DebuggerStepThrough]
        public bool IsBusy()
        {
            // Busy when either a transfer is running here or the port itself is in the middle of a
            // write.
            if (this._busy || this._port.IsBusy())
            {
                return true;
            }
            return false;
        }

        [System.Diagnostics.DebuggerStepThrough]
        public bool IsOpen()
        {
            return this._port.IsOpen();
        }

        [System.Diagnostics.DebuggerStepThrough]
        public void Open()
        {
            // Calling Open on an open port does nothing here, unlike SaxSerialPort.Open, which
            // throws. A failure is reported twice: first as an Error event, then as an
            // ApplicationException wrapping the original exception.
            if (!this._port.IsOpen())
            {
                try
                {
                    this._port.Open();
                }
                catch (Exception e)
                {
                    if (this.Error != null)
                    {
                        this.Error(this, new ErrorEventArgs(e));
                    }
                    throw new ApplicationException("Port open failed", e);
                }
            }
        }

        [System.Diagnostics.DebuggerStepThrough]
        public void Close()
        {
            if (this._port.IsOpen())
            {
                this._port.Close();
            }
        }

        [System.Diagnostics.DebuggerStepThrough]
        public ConnectionTypes Type()
        {
            return ConnectionTypes.Serial;
        }

        [System.Diagnostics.DebuggerStepThrough]
        public void Abort()
        {
            // Only records the request: the current block still finishes, and the transfer stops
            // before the next one, reporting "Operation aborted" through Error. With no transfer
            // running the call is ignored, so the flag cannot cancel a later send.
            if (this._busy)
            {
                this._abort = true;
            }
        }

        [System.Diagnostics.DebuggerStepThrough]
        public void Send(byte[] dataToSend)
        {
            try
            {
                // A busy connection does not throw; the rejection is reported as an Error event
                // carrying PortBusyException, and the data is dropped.
                if (this._busy || this._port.IsBusy()) 
                {
                    if (this.Error != null)
                    {
                        this.Error(this, new ErrorEventArgs(new PortBusyException()));
                    }
                    return;
                }
                // _busy is set before the background work starts, so a second Send that arrives in
                // between is already refused.
                this._busy = true;

                SendDelegate send = new SendDelegate(this.SendA);
                AsyncCallback callBack = new AsyncCallback(SendingNotifyCompleted);

                // Send returns as soon as the transfer is started; progress and failure are
                // reported only through DataSent and Error.
                send.BeginInvoke(dataToSend, callBack, null);

            }
            catch
            {
                // Reached if raising Error or starting the delegate throws; the flag is cleared so
                // the connection is not left marked busy, and the exception is not passed on.
                this._busy = false;
            }
        }

        [System.Diagnostics.DebuggerStepThrough]
        public void Send(string dataToSend)
        {
            this.Send(Encoding.Default.GetBytes(dataToSend));
        }

        [System.Diagnostics.DebuggerStepThrough]
        public void ChangeSettings(IConnectionInfo connectionInfo)
        {
            // Settings may only change while the port is closed; each rejection raises Error first
            // and then throws.
            if (this._port.IsOpen())
            {
                if (this.Error != null)
                {
                    this.Error(this, new ErrorEventArgs(new Exception("Settings cannot be changed when port is open")));
                }
                throw new Exception("Settings cannot be changed when port is open");
            }
            if (! (connectionInfo is SerialInfo))
            {
                if (this.Error != null)
                {
                    this.Error(this, new ErrorEventArgs(new Exception("Only SerialInfo is supported by this object")));
                }
                throw new Exception("Only SerialInfo is supported by this object");
            }
            SerialInfo info = (SerialInfo)connectionInfo;
            // Each assignment calls SetOptions on the port separately, so if a later one throws
            // (unsupported stop bits, for example), the earlier settings are already applied.
            this._port.CommPort = info.CommPort;
            this._port.BaudRate = info.BaudRate;
            this._port.DataBits = info.DataBits;
            this._port.FlowControl = info.FlowControl;
            this._port.StopBits = info.StopBits;
            this._port.Parity = info.Parity;
        }

        [System.Diagnostics.DebuggerStepThrough]
        public IConnectionInfo GetSettings()
        {
            // Builds a fresh SerialInfo from the port's current values; the port getters throw if
            // it holds a setting with no enum counterpart, such as 1.5 stop bits.
            SerialInfo info = new SerialInfo(this._port.CommPort, this._port.BaudRate, this._port.DataBits, 
                this._port.StopBits, this._port.Parity, this._port.FlowControl);
            return info;
        }
        #endregion

        #region Properties
        public PortStates PortState
        {
            get
            {
                return this._port.PortState;
            }
        }
        #endregion
        #endregion

        #region Private Members
		/// <summary>
		/// Reports whether the port has raised ReadyToSend since the last block was started.
		/// </summary>
		private bool IsBufferEmpty()
		{
			return this._readyToSend ;
		}

        /// <summary>
        /// Example with the default OutBufferSize of 4096 and 10000 bytes: blocks of 4096, 4096 and
        /// 1808 are sent, DataSent reports 4096, 8192 and 10000 of 10000, and the loop ends when
        /// currentPointer reaches 10000. An empty array still makes one pass, sending a zero-length
        /// block and reporting 0 of 0, because the test sits at the bottom of a do-while.
        /// OutBufferSize is read anew for every block.
        /// </summary>
        private void SendA(byte[] dataToSend)
        {
            long currentPointer = 0;

            long totalLength = 0;

            byte[] sendingBlock = null;

            long sendingBlockLength = 0;

			// MemoryStream wraps the caller's array without copying it, so changes the caller
			// makes to the array during the transfer affect the bytes still to be sent.
			System.IO.MemoryStream ms = new System.IO.MemoryStream(dataToSend);
		   
            totalLength = ms.Length;

            try
            {
                this._busy = true;

                do
                {

                    if (this._abort)
                    {
                        this._abort = false;
                        throw new ApplicationException("Operation aborted");
                    }

                    try
                    {
                        this._readyToSend = false;


                        if (totalLength - currentPointer > this._port.OutBufferSize)
                        {
                            sendingBlockLength = this._port.OutBufferSize;

                            sendingBlock = new byte[sendingBlockLength];

                            ms.Read(sendingBlock, 0, (int)sendingBlockLength);
                        }
                        else
                        {
                            sendingBlockLength = totalLength - currentPointer;

					        sendingBlock = new byte[sendingBlockLength];

                            ms.Read(sendingBlock, 0, (int)sendingBlockLength);
                        }

                        // Blocks until SaxSerialPort has drained this block; its exceptions,
                        // including PortBusyException, are caught below and end the transfer.
                        this._port.Send(sendingBlock);

                        this._lastBlockSize = (int)sendingBlockLength ;

						ms.Position = currentPointer + sendingBlockLength;

                        currentPointer = ms.Position;

						lock(this)
						{
							this._bytesSent = (int)ms.Position ;
						}

					    // raise event
					    if (this.DataSent != null)
					    {
					        // SendA runs on the background thread started by BeginInvoke, so
					        // DataSent handlers run there too.
					        this.DataSent(this,new DataSendEventArgs((int)totalLength,this._bytesSent));
					    }

                        // A fresh 10000 ms timer guards the wait below; the Elapsed handler stops
                        // it after one firing, and the finally block disables it when the transfer
                        // ends.
                        this._timeOut = false;
                        this._timer.Interval = 10000;
                        this._timer.Start();

                        // SaxSerialPort clears its busy flag before Send returns, so this loop
                        // waits only if another send has taken the port in the meantime. It ends
                        // as soon as the port is idle or the timeout fires.
                        while (this._port.IsBusy() && !this._timeOut)
                        {
                            System.Threading.Thread.Sleep(15);
                        }

                        // A timeout abandons the remaining blocks and reports "Time out" through
                        // Error; blocks already sent stay sent.
                        if (this._timeOut)
                        {
                            if (this.Error != null)
                            {
                                this.Error(this, new ErrorEventArgs(new Exception("Time out")));
                            }
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure within a block is reported once through Error and ends the
                        // transfer; the return still runs the outer finally, which clears _busy.
                        if (this.Error != null)
                        {
                            this.Error(this, new ErrorEventArgs(e));
                        }
                        return;
                    }
                }
                while (currentPointer < ms.Length);
            }
            catch (Exception e)
            {
                // Reached by the abort exception and by anything thrown outside the per-block try.
                if (this.Error != null)
                {
                    this.Error(this, new ErrorEventArgs(e));
                }
                return;
            }
            finally
            {
                // Runs however the transfer ended, so the timer is stopped and the connection
                // becomes free again.
                this._timer.Enabled = false;
                this._busy = false;
            }
        }

        /// <summary>
        /// For SaxSerialPort this runs on the sending thread, inside the finally block of the
        /// port's Send.
        /// </summary>
        private void _port_ReadyToSend(object sender, EventArgs e)
        {
            this._readyToSend = true;
        }

        private void _port_DataReceive(object sender, DataReceiveEventArgs e)
        {
            if (this.DataReceive != null)
            {
                this.DataReceive(this, e);
            }
        }

        /// <summary>
        /// Runs on a timer thread; stopping the timer here makes it fire once per Start.
        /// </summary>
        private void _timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            this._timeOut = true;
            this._timer.Stop();
        }

        private void SendingNotifyCompleted(IAsyncResult ar)
        {
        }

        /// <summary>
        /// The open and close handlers re-raise with this connection as the sender and fresh
        /// EventArgs, so subscribers do not see the inner port.
        /// </summary>
        private void _port_PortOpen(object sender, EventArgs e)
        {
            if (this.PortOpen != null)
            {
                this.PortOpen(this, new EventArgs());
            }
        }

        private void _port_PortClose(object sender, EventArgs e)
        {
            if (this.PortClose != null)
            {
                this.PortClose(this, new EventArgs());
            }
        }

        /// <summary>
        /// Passes the port's ErrorEventArgs through unchanged, but with this connection as the
        /// sender.
        /// </summary>
        private void _port_Error(object sender, ErrorEventArgs e)
        {
            if (this.Error != null)
            {
                this.Error(this, e);
            }
        }
        #endregion
    }
}
