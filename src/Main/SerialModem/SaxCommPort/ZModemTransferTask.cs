/*
 * Describes one ZModem job: a local file, a direction, and the command sent to the remote side
 * first. Completion is a locked flag that the EndFile handler sets and the waiting loop reads, so
 * a write on one thread is seen by a read on another.
 */
using System;
using System.IO;

namespace Quabedor.Communication.FileTransfers
{
	/// <summary>
	/// Summary description for ZModemTransferTask.
	/// </summary>
	public class ZModemTransferTask : IFileTransferTask
	{
		#region Data members
		private string _localPath;
		private FileTransferDirections _direction;
		private string _remoteCommand;
		private long _totalBytes = -1;		// default is indeterminate size
		
		#endregion

		/// <summary>
		/// An upload needs an existing file and takes its length as TotalBytes; downloads and any
		/// other direction skip the existence check and keep -1.
		/// </summary>
		public ZModemTransferTask(string localPath, FileTransferDirections direction, string remoteCommand)
		{
			// check for file exists
			if(!File.Exists(localPath) && direction == FileTransferDirections.Up)
				throw new Exception(string.Format("{0} doesn't exist.", localPath));

			// get file size
			if(direction == FileTransferDirections.Up)
				_totalBytes = new FileInfo(localPath).Length;


			_localPath = localPath;
			_direction = direction;
			_remoteCommand = remoteCommand;
		}
		#region Properties
		public string LocalPath
		{
			get{return _localPath;}
		}

		public FileTransferDirections Direction
		{
			get{return _direction;}
		}

		public string RemoteCommand
		{
			get{return _remoteCommand;}
		}
		#endregion		

		private bool _completed = false;
		internal void SetCompleted()
		{
			lock(this){_completed = true;}
		}

		#region IFileTransferTask Members
		public FileTransferType FileTransferType
		{
			get{return FileTransferType.ZModem;}
		}

		public bool Completed
		{
			get
			{
				lock (this)
				{
					return _completed;
				}
			}
		}

		public long TotalBytes
		{
			get{return _totalBytes;}
		}
		#endregion
	}
}
