namespace Quabedor.Communication.FileTransfers
{
	/// <summary>
	/// Summary description for IFileTransferTask.
	/// </summary>
	public interface IFileTransferTask
	{
		FileTransferType FileTransferType{get;}
		bool Completed{get;}
		/// <summary>
		/// ZModemTransferTask reports -1 here when the size is not known.
		/// </summary>
		long TotalBytes{get;}
		
	}
}
