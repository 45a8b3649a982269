/*
 * Runs queued ZModem uploads and downloads over a serial line through the CommStudio Transfer
 * object, and translates the line settings to and from its SerialOptions. Transfer raises the
 * start event, runs Transmit on the calling thread, then raises the completed event. For each
 * task, Transmit writes the remote command, starts the library transfer and polls until the
 * EndFile handler marks the task complete or Abort sets _abort. _currentTask is the shared link
 * that lets the event handlers find the running task.
 */
using System;
using System.Threading;
using CommStudio.Connections;
using CommStudio.Transfers;

namespace Quabedor.Communication.FileTransfers
{
	/// <summary>
	/// Summary description for SaxZModemFileTransfer.
	/// </summary>
	public partial class SaxZModemFileTransfer : IFileTransfer, ISerialCommParams
	{
		private CommStudio.Connections.SerialConnection _serial;
		private Transfer _transfer;
		
		
		private FileTransferTaskCol _tasks;
		private IFileTransferTask _currentTask;
		private bool _abort;

		public SaxZModemFileTransfer(SerialInfo serialInfo) : this(serialInfo.CommPort, serialInfo.BaudRate, serialInfo.DataBits, serialInfo.StopBits, serialInfo.Parity, serialInfo.FlowControl)
		{
		}
			
		#region Serial Closure Access
		private SerialOptions _serialOptions;

		public int CommPort
		{
			get
			{
				// Strips the prefix in any case, so a port name of "COM4" becomes "com4", then
				// "4", giving 4; a name without a trailing number makes int.Parse throw.
				return int.Parse(_serialOptions.PortName.ToLower().Replace("com", ""));
			}
			set
			{
				_serialOptions.PortName = "COM" + value;
			}
		}
		public int BaudRate
		{
			get { return _serialOptions.BaudRate; }
			set { _serialOptions.BaudRate = value; }
		}
		public Quabedor.Communication.DataBits DataBits
		{
			get
			{
				// The library keeps data bits as a plain int, so only 7 and 8 map back, and any
				// other count throws.
				switch(_serialOptions.DataBits)
				{
					case (int)Quabedor.Communication.DataBits.Eight:
						return Quabedor.Communication.DataBits.Eight;
					case (int)Quabedor.Communication.DataBits.Seven:
						return Quabedor.Communication.DataBits.Seven;
					default:
						throw new Exception("Data bits must be either seven or eight");
				}
			}
			set
			{
				switch(value)
				{
					case Quabedor.Communication.DataBits.Seven:
						_serialOptions.DataBits = (int)Quabedor.Communication.DataBits.Seven;
						break;
					case Quabedor.Communication.DataBits.Eight:
						_serialOptions.DataBits = (int)Quabedor.Communication.DataBits.Eight;
						break;					
					default:
						throw new Exception("Data bits must be either seven or eight");
				}
			}
		}
		public StopBits StopBits
		{
			get
			{
				switch(_serialOptions.StopBits)
				{
					case CommStopBits.StopbitsOne:
						return Quabedor.Communication.StopBits.One;
					case CommStopBits.StopbitsTwo:
						return Quabedor.Communication.StopBits.Two;
					// One and a half stop bits has no StopBits member, so it throws like any
					// unknown value.
					case CommStopBits.StopbitsOnePointFive:
					default:
						throw new Exception("Option not supported (1.5 stop bits)");
				}
			}
			set
			{
				switch(value)
				{
					case Quabedor.Communication.StopBits.One:
						_serialOptions.StopBits = CommStopBits.StopbitsOne;
						break;
					case Quabedor.Communication.StopBits.Two:
						_serialOptions.StopBits = CommStopBits.StopbitsTwo;
						break;					
					default:
						throw new Exception("Option not supported");
				}
			}
		}
		public Quabedor.Communication.Parity Parity
		{
			get
			{
				switch(_serialOptions.Parity)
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
				switch(value)
				{
					case Quabedor.Communication.Parity.None:
						_serialOptions.Parity = CommStudio.Connections.Parity.None;
						break;
					case Quabedor.Communication.Parity.Even:
						_serialOptions.Parity = CommStudio.Connections.Parity.Even;
						break;
					case Quabedor.Communication.Parity.Odd:
						_serialOptions.Parity = CommStudio.Connections.Parity.Odd;
						break;
					case Quabedor.Communication.Parity.Mark:
						_serialOptions.Parity = CommStudio.Connections.Parity.Mark;
						break;
					case Quabedor.Communication.Parity.Space:
						_serialOptions.Parity = CommStudio.Connections.Parity.Space;
						break;
					default:
						throw new Exception("Unsupported parity setting");
				}
			}
		}
		public Quabedor.Communication.FlowControl FlowControl
		{
			get
			{
				// Builds the flag set from both library switches: CTS/RTS alone gives Hardware,
				// XON/XOFF alone gives Software, and both together give Both (3).
				FlowControl fc = Quabedor.Communication.FlowControl.None;
				if(_serialOptions.FlowControlCtsRts)
				{
					fc = Quabedor.Communication.FlowControl.Hardware;
				}
				if(_serialOptions.FlowControlXonXoff)
				{
					fc = fc | Quabedor.Communication.FlowControl.Software;
				}
				else
				{
					fc = fc & ~Quabedor.Communication.FlowControl.Software;
				}
				return fc;
			}
			set
			{
				// Both switches are cleared first so that a flag left out of the value turns that
				// mode off; for example, None leaves both off and Both turns both on.
				_serialOptions.FlowControlCtsRts = false;
				_serialOptions.FlowControlXonXoff = false;
				if((value & Quabedor.Communication.FlowControl.Hardware) == Quabedor.Communication.FlowControl.Hardware)
				{
					_serialOptions.FlowControlCtsRts = true;
				}
				if((value & Quabedor.Communication.FlowControl.Software) == Quabedor.Communication.FlowControl.Software)
				{
					_serialOptions.FlowControlXonXoff = true;
				}
			}
		}
		#endregion
		
		#region Events
		public event EventHandler OnFileTransferStarted;
		public event EventHandler OnFileTransferCompleted;
		public event TransferEventHandler OnTransfer;
		public event EventHandler OnFileTransferAbort;		
		#endregion



		#region IFileTransfer Members
		/// <summary>
		/// Has no effect; transfers run only from the tasks held in Tasks.
		/// </summary>
		public void Upload(string sourcePath, string destinationPath, string remoteCommand)
		{
			//not used
			
		}

		public void Transfer()
		{
			// If Transmit throws, the completed event is not raised; after an abort it still is,
			// because Transmit returns normally.
			if(OnFileTransferStarted != null)
				OnFileTransferStarted(this, new EventArgs());
			
			this.Transmit();
			
			if(OnFileTransferCompleted != null)
				OnFileTransferCompleted(this, new EventArgs());
		}

		void Transmit()
		{
			// With no tasks the connection is never opened, but the task collection is still
			// replaced below.
			if(_tasks.Count>0)
			{
				//Set Protocol mode to ZModem
				_transfer.Protocol = TransferProtocol.ZModem;

				// The loop casts each item in _tasks to ZModemTransferTask, so any other task type
				// throws InvalidCastException; exceptions are rethrown after the finally block
				// closes the connection. The connection is polled every 20 ms until it reports
				// open, and only then are commands written.
				try
				{
					_transfer.Connection.Open();	//open connection
					
					while(!_transfer.Connection.IsOpen)		//wait until is open
					{
						Thread.Sleep(20);
					}						
					
					//foreach task we execute
					foreach(ZModemTransferTask task in _tasks)
					{
						
						//if this is an upload task...
						//**************************** U P L O A D ********************************
						if(task.Direction==FileTransferDirections.Up)
						{
							//**** SEND COMMAND TO MODEM *****
							_transfer.Connection.Write(task.RemoteCommand);
							//********************************
							
							_currentTask = task;

							// The remote command has already been written, so the device side is
							// ready to receive, and _currentTask is set before the upload starts
							// so that the EndFile and PositionChanged handlers see this task.
							_transfer.Upload(task.LocalPath);
							Thread.Sleep(400);

							// Completed is set by the EndFile handler and _abort by Abort; the
							// loop rechecks both every 300 ms.
							while(!task.Completed && !_abort)
							{
								Thread.Sleep(300);
							}
								
							if(_abort == true)
							{
								_transfer.Cancel();
								// The flag is reset so the next Transmit starts fresh, and break
								// skips every remaining task; the finally block still closes the
								// connection.
								_abort = false;
								if (OnFileTransferAbort != null)
									OnFileTransferAbort(this, new EventArgs());
								break;		//stop the process
							}
						}
						//****************************** D O W N L O A D *******************************
						else if(task.Direction==FileTransferDirections.Down)
						{
							//**** SEND COMMAND TO MODEM *****
							_transfer.Connection.Write(task.RemoteCommand);
							//********************************

							_currentTask = task;

							_transfer.Download(task.LocalPath);

							while(!task.Completed && !_abort)
							{
								Thread.Sleep(100);
							}
								
							if(_abort == true)
							{
								_transfer.Cancel();
								_abort = false;
								if (OnFileTransferAbort != null)
									OnFileTransferAbort(this, new EventArgs());
								break;		//stop the process
							}
						}
						//*******************************************************************************
						Thread.Sleep(500);
						_currentTask = null;
					}
				}
				catch(Exception)
				{
					throw;
				}
				finally
				{
					// Closes the line, then waits at most about 2 seconds, in 50 ms steps, for it
					// to report closed.
					_transfer.Connection.Close();

					DateTime t = DateTime.Now.Add(new TimeSpan(0, 0, 2));
					while(_transfer.Connection.IsOpen && t.Ticks > DateTime.Now.Ticks )
					{
						Thread.Sleep(50);
					}
				}
			}
			// Replacing the collection means each queued task runs once; this line is skipped when
			// an exception leaves Transmit, so those tasks stay queued.
			_tasks = new FileTransferTaskCol();
		}

		public void Download(string sourcePath, string destinationPath, string remoteCommand)
		{
			//not used			
		}

		public void Abort()
		{
			// Sets the flag that the Transmit wait loops watch and cancels the library transfer at
			// once; Transmit cancels again when it sees the flag.
			_abort = true;
			_transfer.Cancel();
		}

		public FileTransferStatus Status
		{
			get{return FileTransferStatus.Aborting;}
		}

		public int BytesTransferred
		{
			get{return 0;}
		}

		public FileTransferDirections SupportedDirections
		{
			get
			{
				return (FileTransferDirections.Up | FileTransferDirections.Down);
			}
		}

		public FileTransferTaskCol Tasks
		{
			get{return _tasks;}
		}
		
		#endregion

		private void _transfer_BeginFile(object sender, EventArgs e)
		{
		}

		private void _transfer_BeginSession(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Marks the running task complete, which ends the Transmit wait loop; because it casts
		/// _currentTask, a task must be running.
		/// </summary>
		private void _transfer_EndFile(object sender, Transfer.EndFileEventArgs e)
		{
			//finished
			((ZModemTransferTask)this._currentTask).SetCompleted();
		}

		private void _transfer_EndSession(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Passes the transfer position and the current task to OnTransfer listeners; any exception
		/// a listener throws is swallowed here and goes no further.
		/// </summary>
		private void _transfer_PositionChanged(object sender, EventArgs e)
		{
			try
			{
				if (OnTransfer != null)
				{
					OnTransfer(this, new TransferEventArgs(_transfer.Position, _currentTask));
				}
			}
			catch
			{
			}
		}
	}
}
