using System;
using Quabedor.Communication;
using Quabedor.Communication.Connection;

namespace Quabedor.Communication.FileTransfers
{
	/// <summary>
	/// Used for selecting which direction the FileTransfer class supports.
	/// 
	///	NOTE: It is expected that since this will be a number, in the event that we need more directions we can 
	///	add them in the future using the 3rd, 4th... bits....
	/// </summary>
	[Flags]
	public enum FileTransferDirections{None=0,Up=1,Down=2}
	/// <summary>
	/// Failure is -1 so that Success stays 0. Transferring and Aborting are both positive.
	/// </summary>
	public enum FileTransferStatus{Failure=-1, Success=0, Transferring=1, Aborting=2}
	public enum FileTransferType{ZModem=1,FTP=2}
	
	public delegate void TransferEventHandler(object sender, TransferEventArgs e);

	/// <summary>
	/// This interface describes all the elements that make up a completely generic filetransfer object.
	/// 
	/// All classes wishing to support the Zmodem filetransfer protocol.
	/// NOTE: Our devices do not actually implement the full zmodem protocol rather some variant of it.
	/// NOTE: this interface was developed around Zmodem but should not be hindered and can also
	/// be used for FTP etc etc
	/// </summary>
	public interface IFileTransfer
	{
		#region Events
		event EventHandler OnFileTransferStarted;
		event EventHandler OnFileTransferCompleted;
		event TransferEventHandler OnTransfer;
		event EventHandler OnFileTransferAbort;
		#endregion

		#region Methods
		void Upload(string sourcePath, string destinationPath, string remoteCommand);
		void Download(string sourcePath, string destinationPath, string remoteCommand);
		
		//starts the transfers in the _tasks collection
		void Transfer();
		void Abort();
		#endregion

		FileTransferStatus Status{get;}
		int BytesTransferred{get;}
		/// <summary>
		/// This is a bit set, so test it with &amp; because a class may support Up and Down
		/// together.
		/// </summary>
		FileTransferDirections SupportedDirections{get;}

		//the actual transferring task
		FileTransferTaskCol Tasks{get;}
	}
}
