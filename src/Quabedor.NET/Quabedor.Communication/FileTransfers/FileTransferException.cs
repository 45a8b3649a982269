/*
 * Defines an exception that carries an integer error code alongside the message. FTPFileTransfer
 * raises it with code 6 when no tasks are defined and code 7 when wrapping an FTP component error.
 * GetObjectData stores the code under "_errorCode", and the protected constructor reads it back.
 */
using System;

namespace Quabedor.Communication.FileTransfers
{
    [Serializable]
    public class FileTransferException : Exception
    {
        int _errorCode = 0;

        #region Constructors

        public FileTransferException(string message, int errorCode, Exception innerException)
            :
            base(message, innerException)
        {
            this._errorCode = errorCode;
        }

        public FileTransferException(string message, int errorCode)
            :
            base(message)
        {
            this._errorCode = errorCode;
        }

        protected FileTransferException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            :
            base(info, context)
        {
            // Expects the "_errorCode" entry written by GetObjectData; GetInt32 throws if that
            // entry is missing.
            this._errorCode = info.GetInt32("_errorCode");
        }
        #endregion
        public int ErrorCode
        {
            get
            {
                return this._errorCode;
            }
        }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
        {
            // The code is added before the base call, so the base class still stores its message
            // and inner exception.
            info.AddValue("_errorCode", this._errorCode, typeof(int));
            base.GetObjectData(info, context);
        }
    }
}
