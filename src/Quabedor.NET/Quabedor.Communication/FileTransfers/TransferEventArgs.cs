/*
 * Event data for transfer progress: a public byte count and the task in progress, kept in a
 * private field.
 */
using System;

namespace Quabedor.Communication.FileTransfers
{
	/// <summary>
	/// Summary description for TransferEventArgs.
	/// </summary>
	public class TransferEventArgs : System.EventArgs
	{
		public readonly long BytesTransferred;

		private IFileTransferTask _currentTask = null;


		public TransferEventArgs(long bytes, IFileTransferTask task)
		{
			BytesTransferred = bytes;
			this._currentTask = task;
		}
	}
}
