// Stand-in for /n software's IPWorks (the package a registry serves has another API and a
// licence check). Only the members the library calls, over System.Net.Sockets.TcpClient.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace nsoftware.IPWorks
{
	public class IpportConnectedEventArgs : EventArgs { }
	public class IpportDisconnectedEventArgs : EventArgs { }
	public class IpportReadyToSendEventArgs : EventArgs { }
	public class IpportConnectionStatusEventArgs : EventArgs { }

	public class IpportDataInEventArgs : EventArgs
	{
		public readonly byte[] TextB;

		public IpportDataInEventArgs(byte[] textB)
		{
			this.TextB = textB;
		}
	}

	public class IpportErrorEventArgs : EventArgs
	{
		public readonly string Description;

		public IpportErrorEventArgs(string description)
		{
			this.Description = description;
		}
	}

	public class Ipport
	{
		public delegate void OnConnectedHandler(object sender, IpportConnectedEventArgs e);
		public delegate void OnDisconnectedHandler(object sender, IpportDisconnectedEventArgs e);
		public delegate void OnDataInHandler(object sender, IpportDataInEventArgs e);
		public delegate void OnReadyToSendHandler(object sender, IpportReadyToSendEventArgs e);
		public delegate void OnErrorHandler(object sender, IpportErrorEventArgs e);
		public delegate void OnConnectionStatusHandler(object sender, IpportConnectionStatusEventArgs e);

		public event OnConnectedHandler OnConnected;
		public event OnDisconnectedHandler OnDisconnected;
		public event OnDataInHandler OnDataIn;
		public event OnReadyToSendHandler OnReadyToSend;
		public event OnErrorHandler OnError;
		/// <summary>
		/// Never raised in this stub, unlike IPWorks, which reports connection progress through it.
		/// </summary>
		public event OnConnectionStatusHandler OnConnectionStatus;

		public string RemoteHost;
		public int RemotePort;
		public string LocalHost;
		public int LocalPort;
		public int Timeout = 60;
		public bool Linger = true;

		private TcpClient _client;
		private int _bytesSent;

		public int BytesSent
		{
			get { return this._bytesSent; }
		}

		public bool Connected
		{
			get { return this._client != null; }
			set
			{
				if (value && this._client == null)
					this.Connect();
				else if (!value && this._client != null)
					this.Disconnect(this._client);
			}
		}

		private void Connect()
		{
			TcpClient client = new TcpClient(new IPEndPoint(
				string.IsNullOrEmpty(this.LocalHost) ? IPAddress.Any : IPAddress.Parse(this.LocalHost), this.LocalPort));
			// A Timeout of 0 here ends the wait at once and fails the connect unless it has
			// already completed, whereas in IPWorks 0 selects asynchronous operation.
			if (!client.ConnectAsync(this.RemoteHost, this.RemotePort).Wait(this.Timeout * 1000))
			{
				client.Close();
				throw new TimeoutException("Timeout connecting to " + this.RemoteHost + ":" + this.RemotePort);
			}
			client.LingerState = new LingerOption(this.Linger, this.Timeout);
			this._client = client;
			Thread reader = new Thread(delegate() { this.ReadLoop(client); });
			reader.IsBackground = true;
			reader.Start();
			if (this.OnConnected != null)
				this.OnConnected(this, new IpportConnectedEventArgs());
			if (this.OnReadyToSend != null)
				this.OnReadyToSend(this, new IpportReadyToSendEventArgs());
		}

		private void Disconnect(TcpClient client)
		{
			lock (this)
			{
				if (this._client != client)
					return;
				this._client = null;
			}
			client.Close();
			if (this.OnDisconnected != null)
				this.OnDisconnected(this, new IpportDisconnectedEventArgs());
		}

		public void Send(byte[] data)
		{
			if (this._client == null)
				throw new InvalidOperationException("Not connected");
			this._bytesSent = 0;
			this._client.GetStream().Write(data, 0, data.Length);
			this._bytesSent = data.Length;
		}

		private void ReadLoop(TcpClient client)
		{
			byte[] buffer = new byte[8192];
			try
			{
				int n;
				while ((n = client.GetStream().Read(buffer, 0, buffer.Length)) > 0)
				{
					byte[] data = new byte[n];
					Array.Copy(buffer, data, n);
					if (this.OnDataIn != null)
						this.OnDataIn(this, new IpportDataInEventArgs(data));
				}
			}
			catch (Exception ex)
			{
				if (this._client == client && this.OnError != null)
					this.OnError(this, new IpportErrorEventArgs(ex.Message));
			}
			this.Disconnect(client);
		}
	}
}
