/*
 * Describes one FTP transfer: a local path, a remote path and a direction, plus a completion flag
 * that FTPFileTransfer sets from its end-of-transfer event while another thread polls it.
 */
using System;
using System.IO;

namespace Quabedor.Communication.FileTransfers
{
    public class FTPTransferTask : IFileTransferTask
    {
        #region Private Members
        #region Fields
		private string _localPath;
		private string _remotePath;
		private FileTransferDirections _direction;

		private bool _completed = false;

        /// <summary>
        /// -1 means the size is unknown; only uploads get a size, read from the local file at
        /// construction.
        /// </summary>
        private long _totalBytes = -1;
        #endregion
        #endregion

        #region Public Members
        #region Methods
		public FTPTransferTask(string localPath, string remotePath, FileTransferDirections direction)
		{
			// An upload whose local file does not exist is rejected at construction; downloads are
			// not checked.
			if (direction == FileTransferDirections.Up && !File.Exists(localPath)) 
			{
                throw new Exception(String.Format("{0} doesn't exist.", localPath));
			}

            if (direction == FileTransferDirections.Up)
            {
                // The size is captured once, so later changes to the file are not reflected in
                // TotalBytes.
                this._totalBytes = new System.IO.FileInfo(localPath).Length;
            }

			this._localPath = localPath;
			this._remotePath = remotePath;
			this._direction = direction;
        }
        #endregion

        #region Events
        // none
        #endregion

        #region Properties
        public string LocalPath
		{
			get
			{
				return this._localPath;
			}
		}

        public FileTransferDirections Direction
		{
			get
			{
				return this._direction;
			}
		}

		public string RemotePath
		{
			get
			{
				return this._remotePath;
			}
		}
        #endregion
        #endregion

		#region Internal Members

		#region Methods
		/// <summary>
		/// Locks together with the Completed getter, so a flag set on the component's event thread
		/// is seen by the thread polling it.
		/// </summary>
		internal void SetCompleted()
		{
			lock(this)
			{
				this._completed = true;
			}
		}
		#endregion
		#endregion
		#region Interface Members
		#region Properties
		public Quabedor.Communication.FileTransfers.FileTransferType FileTransferType
		{
			get
			{
				return FileTransferType.FTP;
			}
		}

		public bool Completed
		{
			get
			{
				lock(this)
				{
					return this._completed;
				}
			}
		}

		public long TotalBytes
		{
			get
			{
                return this._totalBytes;
			}
		}
		#endregion
		#endregion
    }
}
