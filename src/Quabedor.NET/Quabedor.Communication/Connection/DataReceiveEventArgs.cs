using System;

namespace Quabedor.Communication.Connection
{
	/// <summary>
	/// Summary description for DataReceiveEventArgs.
	/// </summary>
	public class DataReceiveEventArgs : EventArgs
	{
		//Data received
		private byte[] _data;

		public DataReceiveEventArgs(byte[] data)
		{
			// The array is kept by reference, so handlers share the caller's buffer.
			_data	= data;
		}
		//properties
		public byte[] Data
		{
			get { return _data; }
		}
	}//~DataReceiveEventArgs
}
