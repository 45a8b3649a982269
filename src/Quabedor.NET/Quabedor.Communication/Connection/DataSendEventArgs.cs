/*
 * Carries a snapshot of send progress to event handlers: the total byte count of a transfer and
 * how many of those bytes have gone out so far.
 */
using System;

namespace Quabedor.Communication.Connection
{
	/// <summary>
	/// Summary description for DataSendEventArgs.
	/// </summary>
	public class DataSendEventArgs : EventArgs
	{
		private		int	_total			= 0;
		private		int	_sent			= 0;
		

		public DataSendEventArgs(int total, int sent)
		{
			_total	= total;
			_sent	 = sent;
		}
		//properties
		public int BytesTotal
		{
			get { return _total; }
		}
		public int BytesSent
		{
			get { return _sent; }
		}
	}//~DataSendEventArgs
}
