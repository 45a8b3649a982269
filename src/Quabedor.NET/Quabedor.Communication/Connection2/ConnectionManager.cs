using System;


namespace Quabedor.Communication.Connection2 {

	/// <summary>
	/// This class is responsible of creating and destroying ConnectionX objects
	/// One can configure this object to use different methods for creating connection objects, i.e.
	/// (a) via pooling or (b) Normal memeory allocation
	/// </summary>
	/// 
	public class ConnectionManager {

		#region Public Interface
		public static IConnection CreateConnection(string ipAddress, short port) {

			try {

				// Construction errors are passed on to the caller.
				return new NetworkConnection(ipAddress, port);

			} catch (Exception ex) {

				throw ex;
			}
		}

		public static IConnection CreateConnection(
			int				commPort, 
			int				baudRate, 
			DataBits 	dataBits,
			StopBits	stopBits,
			Parity		parity,
			FlowControl flowControl) {

			try {

				return new SerialConnection(commPort, baudRate, dataBits, stopBits, parity, flowControl);

			} catch (Exception ex) {

				throw ex;
			}
		}

		/// <summary>
		/// commInfo must not be null, and its CommType must match its concrete type, or the cast
		/// throws InvalidCastException.
		/// </summary>
		public static IConnection CreateConnection(IConnectionInfo commInfo) {
			
			if (commInfo.CommType == CommType.Network) {
				NetworkInfo info = (NetworkInfo)commInfo;
				return new NetworkConnection(info.IPAddress, info.Port);
			}
			else if (commInfo.CommType == CommType.Serial) {
				SerialInfo info = (SerialInfo)commInfo;
				return new SerialConnection(
					info.CommPort, 
					info.BaudRate, 
					info.DataBits, 
					info.StopBits, 
					info.Parity,
					info.FlowControl);
			}

			// Any other CommType yields null rather than an exception, so callers must check the
			// result.
			return null;
		}

		public static void DestroyConnection(IConnection connection) {

		}
		#endregion
	}
}
