using System;

namespace Quabedor.Communication.Connection2 {

	/// <summary>
	/// Summary description for ErrorEventArgs.
	/// </summary>
	public class ErrorEventArgs : EventArgs {

		private Exception _exception = null;

		/// <summary>
		/// The exception is stored as given and may be null.
		/// </summary>
		public ErrorEventArgs(Exception ex) {

			_exception = ex;
		}

		public Exception Exception {

			get { return _exception; }
		}
	}//~ErrorEventArgs
}
