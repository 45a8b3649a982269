/*
 * Chooses a file-transfer implementation from connection info and provides the task collection it
 * works on. CreateFileTransfer returns an FTPFileTransfer for network connections and a
 * SaxZModemFileTransfer for serial ones. FileTransferTaskCol is a thin ArrayList wrapper that
 * FTPFileTransfer iterates.
 */
using System.Collections.Generic;
using nsoftware.IPWorks;

namespace Quabedor.Communication.FileTransfers
{
    /// <summary>
    /// This class is responsible for managing file transfers
    /// </summary>
    public class FileTransferManager
    {
        /// <summary>
        /// internal, never initiated 
        /// </summary>
        internal FileTransferManager()
        {
        }

        /// <summary>
        /// Static method to instantiate file transfer components
        /// </summary>
        /// <param name="commInfo"></param>
        /// <returns></returns>
        public static IFileTransfer CreateFileTransfer(IConnectionInfo commInfo)
        {
            // The casts require CommType to match the concrete info type; a Network CommType on
            // anything other than NetworkInfo throws InvalidCastException. Only the address is
            // copied, so the port and credentials keep FTPFileTransfer's defaults until the caller
            // sets them.
            if (commInfo.CommType == CommType.Network)
            {
                NetworkInfo nInfo = (NetworkInfo)commInfo;
                FTPFileTransfer ft = new FTPFileTransfer();
                
                ft.RemoteAddress = nInfo.IPAddress;
                
                return ft;
            }
            else if (commInfo.CommType == CommType.Serial)
            {
                SerialInfo sInfo = (SerialInfo)commInfo;

                return new SaxZModemFileTransfer(sInfo);
            }

            // Any other CommType yields null rather than an exception.
            return null;
        }
    }

    /// <summary>
    /// Summary description for FileTransferTaskCol.
    /// </summary>
    public class FileTransferTaskCol : System.Collections.IEnumerable
    {
        /// <summary>
        /// Untyped list: Add accepts only IFileTransferTask, but enumeration yields plain objects
        /// that consumers must cast.
        /// </summary>
        System.Collections.ArrayList _list = new System.Collections.ArrayList();

        public FileTransferTaskCol()
        {
        }

        /// <summary>
        /// An index outside 0 to Count-1 throws ArgumentOutOfRangeException.
        /// </summary>
        public IFileTransferTask Item(int index)
        {
            return (IFileTransferTask)this._list[index];
        }

        public void Remove(int index)
        {
            this._list.RemoveAt(index);
        }

        public void Remove(IFileTransferTask task)
        {
            // Removes only the first entry that Equals the task; a task that is not present is
            // ignored.
            this._list.Remove(task);
        }

        public int Count
        {
            get
            {
                return this._list.Count;
            }
        }

        public int Add(IFileTransferTask item)
        {
            // Returns the index at which the item was stored, which is the Count before the call.
            return this._list.Add(item);
        }

        #region IEnumerable Members

        public System.Collections.IEnumerator GetEnumerator()
        {
            // Changing the list while enumerating makes the enumerator throw
            // InvalidOperationException.
            return this._list.GetEnumerator();
        }

        #endregion
    }

}
