/*
 * Defines an application exception for a busy port. It has only the three standard message and
 * inner-exception constructors and holds no extra state.
 */
using System;

namespace Quabedor.Communication.Connection2 {
	/// <summary>
	/// Summary description for PortBusyException.
	/// </summary>
	public class PortBusyException : ApplicationException {

		public PortBusyException() : base() {
		}
		public PortBusyException(string message) : base(message) {
		}
		public PortBusyException(string message, Exception innerException) : base(message, innerException) {
		}
	}
}
