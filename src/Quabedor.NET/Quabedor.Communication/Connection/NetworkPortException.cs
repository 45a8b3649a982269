/*
 * Defines an exception that carries an integer error code along with its message and optional
 * inner exception, and keeps that code through serialization.
 */
using System;
using System.Runtime.Serialization;


namespace Quabedor.Communication.Connection
{

	/// <summary>
	/// Summary description for NetworkPortException.
	/// </summary>
	[Serializable]
	public class NetworkPortException : Exception
	{
		private int _errorCode = 0;


		public NetworkPortException(string message, int errorCode, Exception innerException) : base(message, innerException)
		{
			_errorCode = errorCode;
		}

		public NetworkPortException(string message, int errorCode) : base(message)
		{
			_errorCode = errorCode;
		}

		protected NetworkPortException(SerializationInfo info, StreamingContext context) : base (info, context)
		{
			_errorCode = info.GetInt32("_errorCode");
		}

		public int ErrorCode
		{
			get { return _errorCode; }
		}
		
		public override void GetObjectData(SerializationInfo info, StreamingContext context) 
		{
			// The key written here must match the one the protected constructor reads, or
			// deserialization throws because the entry is missing.
			info.AddValue("_errorCode", _errorCode);
			base.GetObjectData(info, context);
		}
	}
}
