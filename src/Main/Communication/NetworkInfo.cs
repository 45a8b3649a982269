/*
 * Holds a network endpoint as an address string and a port, and reports itself as a Network
 * connection with a two-line text description.
 */
using System;

namespace Quabedor.Communication
{
	/// <summary>
	/// Summary description for NetworkInfo.
	/// </summary>
	public class NetworkInfo : IConnectionInfo
	{
		private string _ipAddress;
		private int _port = 0;


		public NetworkInfo(string ipAddress, int port)
		{
			_ipAddress = ipAddress;
			_port = port;
		}

		public string IPAddress 
		{
			get{return _ipAddress;}
			// Only this setter checks the text with IPAddress.Parse, and the constructor stores
			// any string; a malformed address raises a general Exception wrapping the
			// FormatException and keeps the old value.
			set
			{
				try
				{
					System.Net.IPAddress.Parse(value);
				}
				catch(FormatException fe)
				{
					throw new Exception("Illegal IP Address", fe);
				}
				_ipAddress = value;
			}
		}

		public int Port
		{
			get{return _port;}
			set{_port = value;}
		}

		public override string ToString()
		{
			System.Text.StringBuilder str = new System.Text.StringBuilder();
			str.Append(string.Format("IP Address: {0}\n", _ipAddress));
			str.Append(string.Format("Port: {0}\n", _port.ToString()));
			return str.ToString();
		}

		#region IConnectionParams Members

		public CommType CommType
		{
			get{return CommType.Network;}
		}
		#endregion
	}
}
