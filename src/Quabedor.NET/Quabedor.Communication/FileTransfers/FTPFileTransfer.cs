/*
 * Runs a queue of FTP upload and download tasks through the IPWorks Ftp component. Callers add
 * FTPTransferTask objects to Tasks, set the host, port and credentials, and call Transfer, which
 * logs on and processes the tasks in order. Each task is waited on by polling its Completed flag,
 * which the component's end-of-transfer event sets through _currentTask. Abort sets a flag that
 * ends those waits and interrupts the component. Afterwards Logoff is called, whatever the
 * outcome, and the task list is replaced with an empty one.
 */
using System;

using nsoftware.IPWorks;

namespace Quabedor.Communication.FileTransfers
{
    /// <summary>
    /// Summary description for FTPFileTransfer.
    /// </summary>
	public class FTPFileTransfer : IFileTransfer
	{
		#region Private Members

		/// <summary>
		/// A single component instance per object; its events are wired once in the constructor.
		/// </summary>
		private  nsoftware.IPWorks.Ftp _ftp;

		/// <summary>
		/// Defaults to 21, the standard FTP control port.
		/// </summary>
		private int _remotePort = 21;

        /// <summary>
        /// The task currently being transferred; the event handlers use it to attribute progress
        /// and to mark completion, and it is null between tasks.
        /// </summary>
        private IFileTransferTask _currentTask = null;

		private string _user;
		private string _password;
        private string _remoteAddress;

        private FileTransferTaskCol _tasks = new FileTransferTaskCol();

        /// <summary>
        /// Set by Abort, possibly from another thread, and polled by the wait loops in Transmit;
        /// reset at the start of each Transmit.
        /// </summary>
        private bool _abort = false;

		#endregion

		#region Public Members

		#region Events
		public event EventHandler OnFileTransferStarted ;

		public event EventHandler OnFileTransferCompleted;

		public event TransferEventHandler OnTransfer;

        public event EventHandler OnFileTransferAbort;

		#endregion
            
		#region Methods

        public FTPFileTransfer()
        {
            this._ftp = new nsoftware.IPWorks.Ftp();
            this._ftp.OnTransfer += new nsoftware.IPWorks.Ftp.OnTransferHandler(_ftp_OnTransfer);
            this._ftp.OnStartTransfer += new nsoftware.IPWorks.Ftp.OnStartTransferHandler(_ftp_OnStartTransfer);
            this._ftp.OnEndTransfer += new nsoftware.IPWorks.Ftp.OnEndTransferHandler(_ftp_OnEndTransfer);
        }

        /// <summary>
        /// The user name for the remote host
        /// </summary>
        public string User
        {
            get
            {
                return this._user;
            }
            set
            {
                this._user = value;
            }
        }

        /// <summary>
        /// The password for the remote host
        /// </summary>
        public string Password
        {
            get
            {
                return this._password;
            }
            set
            {
                this._password = value;
            }
        }

        /// <summary>
        /// The remote host
        /// </summary>
        public string RemoteAddress
        {
            set
            {
                this._remoteAddress = value;
            }
            get
            {
                return this._remoteAddress;
            }
        }

        /// <summary>
        /// The remote port
        /// </summary>
        public int RemotePort 
        {
            set
            {
                this._remotePort = value;
            }
            get
            {
                return this._remotePort;
            }
        }

        public void Upload(string sourcePath,string destinationPath,string remoteCommand)
        {

        }

        public void Download(string sourcePath,string destinationPath,string remoteCommand)
        {

        }

        /// <summary>
        /// Transfers the specified tasks
        /// </summary>
        public void Transfer()
        {
            this.Transmit();
        }

        /// <summary>
        /// Runs on the caller's thread and blocks until every task finishes or an abort occurs; an
        /// empty task list throws FileTransferException with code 6 before any connection is made.
        /// </summary>
        private void Transmit()
        {
            if (this._tasks.Count == 0)
            {
                throw new FileTransferException("No tasks is defined", 6);
            }

            this._abort = false;

            try
            {
                this._ftp.RemoteHost = this._remoteAddress;
                this._ftp.RemotePort = this._remotePort;
                // Binary mode, so files are transferred byte for byte without line-ending
                // conversion.
                this._ftp.TransferMode = FtpTransferModes.tmBinary;
 
                this._ftp.User = this._user; 
                this._ftp.Password = this._password;

                // After Logon the loop waits in 100 ms steps until the component reports a
                // connection; only Abort ends this wait early.
                this._ftp.Logon();

                while (!this._ftp.Connected && !this._abort)
                {
                    System.Threading.Thread.Sleep(100);
                }

                // The foreach casts every entry to FTPTransferTask, so the collection must hold
                // only that type; any other task type raises InvalidCastException, which is not
                // wrapped below.
                foreach (FTPTransferTask task in this._tasks)
                {
                    // upload?
                    if (task.Direction == FileTransferDirections.Up)
                    {
                        this._ftp.LocalFile = task.LocalPath;
                        this._ftp.RemoteFile = task.RemotePath;
                        // Uploads replace any existing remote file.
                        this._ftp.Overwrite = true;

                        // _currentTask must be set before Upload starts, because the
                        // end-of-transfer handler marks the task completed through it.
                        this._currentTask = task;
                        this._ftp.Upload();

                        // Polls Completed every 100 ms; an abort ends the wait even though the
                        // task has not completed.
                        while (!task.Completed && !this._abort) 
                        {
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                    else if (task.Direction == FileTransferDirections.Down) 
                    {
                        this._ftp.LocalFile = task.LocalPath;
                        this._ftp.RemoteFile = task.RemotePath;
                        this._currentTask = task;
                        this._ftp.Download();
                        while (!task.Completed && !this._abort) 
                        {
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                    this._currentTask = null;
                }
            }
            catch (nsoftware.IPWorks.IPWorksException ex)
            {
                // Only IPWorks errors are wrapped, with code 7 and the original as the inner
                // exception; other exceptions pass through unchanged.
                throw new FileTransferException("FTP port exception", 7, ex);
            }
            finally
            {
                // Runs after success, failure and abort: the session is closed and Tasks is
                // replaced, so a caller still holding the old collection no longer affects later
                // transfers.
                this._ftp.Logoff();
                this._tasks = new FileTransferTaskCol();
            }
        }

        /// <summary>
        /// Raises OnFileTransferAbort before stopping the component, so its handlers run while
        /// Transmit may still be waiting; the flag makes the wait loops in Transmit exit.
        /// </summary>
        public void Abort()
        {
            this._abort = true;

            if (this.OnFileTransferAbort != null)
            {
                this.OnFileTransferAbort(this, new EventArgs());
            }

            this._ftp.Interrupt();
            this._ftp.Abort();
        }

		#endregion

		#region Properties

		// n/a
        public FileTransferStatus Status
		{
			get
			{
				return FileTransferStatus.Transferring;
			}
		}

		// n/a
		public int BytesTransferred
		{
			get
			{
				return 0;
			}
		}

        public FileTransferDirections SupportedDirections
		{
			get
			{
                return FileTransferDirections.Up | FileTransferDirections.Down;
			}
		}

        /// <summary>
        /// Returns the live collection: tasks are added to it before Transfer is called, and it is
        /// swapped for a new, empty one when Transmit finishes.
        /// </summary>
        public FileTransferTaskCol Tasks
        {
            get
            {
                return this._tasks;
            }
        }
		#endregion

		#endregion

		#region Private Members

		/// <summary>
		/// Passes on the component's byte count together with the task in progress.
		/// </summary>
		private void _ftp_OnTransfer(object sender, nsoftware.IPWorks.FtpTransferEventArgs e)
		{
            if (this.OnTransfer != null)
            {
                this.OnTransfer(this,
                    new TransferEventArgs(e.BytesTransferred, this._currentTask));
            }
		}

		private void _ftp_OnStartTransfer(object sender, nsoftware.IPWorks.FtpStartTransferEventArgs e)
		{
            if (this.OnFileTransferStarted != null)
            {
                this.OnFileTransferStarted(this, new EventArgs());
            }
		}

		/// <summary>
		/// Marks the current task completed, which releases the wait loop in Transmit; the cast
		/// requires the current task to be an FTPTransferTask.
		/// </summary>
		private void _ftp_OnEndTransfer(object sender, nsoftware.IPWorks.FtpEndTransferEventArgs e)
		{
            ((FTPTransferTask)this._currentTask).SetCompleted();

            if (this.OnFileTransferCompleted != null)
            {
                this.OnFileTransferCompleted(this, new EventArgs()); 
            }
		}

		#endregion
	}

}
