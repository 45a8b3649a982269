// Stand-in for /n software's IPWorks Ftp: only the members the library calls, handing on to
// System.Net.FtpWebRequest. A server's refusal is thrown as IPWorksException.
using System;
using System.IO;
using System.Net;

namespace nsoftware.IPWorks
{
	public enum FtpTransferModes { tmDefault, tmASCII, tmBinary }

	public class IPWorksException : Exception
	{
		public IPWorksException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	public class FtpStartTransferEventArgs : EventArgs { }
	public class FtpEndTransferEventArgs : EventArgs { }

	public class FtpTransferEventArgs : EventArgs
	{
		public readonly long BytesTransferred;

		public FtpTransferEventArgs(long bytesTransferred)
		{
			this.BytesTransferred = bytesTransferred;
		}
	}

	public class Ftp
	{
		public delegate void OnStartTransferHandler(object sender, FtpStartTransferEventArgs e);
		public delegate void OnTransferHandler(object sender, FtpTransferEventArgs e);
		public delegate void OnEndTransferHandler(object sender, FtpEndTransferEventArgs e);

		public event OnStartTransferHandler OnStartTransfer;
		public event OnTransferHandler OnTransfer;
		public event OnEndTransferHandler OnEndTransfer;

		public string RemoteHost;
		public int RemotePort = 21;
		public string User;
		public string Password;
		public FtpTransferModes TransferMode = FtpTransferModes.tmDefault;
		public string LocalFile;
		public string RemoteFile;
		public bool Overwrite;

		private bool _connected;
		private volatile bool _interrupted;
		private FtpWebRequest _request;

		public bool Connected
		{
			get { return this._connected; }
		}

		// Checks the credentials with the server.
		public void Logon()
		{
			// No connection is kept open here; IPWorks Logon instead opens a control connection
			// that later commands reuse.
			this.Call(WebRequestMethods.Ftp.PrintWorkingDirectory, "").Close();
			this._connected = true;
		}

		public void Logoff()
		{
			// Only clears the flag and sends nothing to the server, unlike IPWorks, whose Logoff
			// sends QUIT and closes the control connection.
			this._connected = false;
		}

		public void Upload()
		{
			using (Stream local = File.OpenRead(this.LocalFile))
			{
				FtpWebRequest request = this.Request(WebRequestMethods.Ftp.UploadFile, this.RemoteFile);
				this.Copy(local, () => request.GetRequestStream());
				this.Finish(request).Close();
			}
		}

		public void Download()
		{
			if (!this.Overwrite && File.Exists(this.LocalFile))
				throw new IPWorksException("Local file exists: " + this.LocalFile, null);
			using (FtpWebResponse response = this.Call(WebRequestMethods.Ftp.DownloadFile, this.RemoteFile))
			using (Stream remote = response.GetResponseStream())
			{
				this.Copy(remote, () => File.Create(this.LocalFile));
			}
		}

		public void Interrupt()
		{
			this._interrupted = true;
			FtpWebRequest request = this._request;
			if (request != null)
				request.Abort();
		}

		public void Abort()
		{
			this.Interrupt();
		}

		private FtpWebRequest Request(string method, string path)
		{
			if (!this._connected && method != WebRequestMethods.Ftp.PrintWorkingDirectory)
				throw new IPWorksException("Not logged on", null);
			FtpWebRequest request = (FtpWebRequest)WebRequest.Create(
				"ftp://" + this.RemoteHost + ":" + this.RemotePort + "/" + path);
			request.Method = method;
			request.Credentials = new NetworkCredential(this.User, this.Password);
			request.UseBinary = this.TransferMode != FtpTransferModes.tmASCII;
			request.KeepAlive = false;
			this._interrupted = false;
			this._request = request;
			return request;
		}

		private FtpWebResponse Finish(FtpWebRequest request)
		{
			try
			{
				return (FtpWebResponse)request.GetResponse();
			}
			catch (WebException ex)
			{
				throw new IPWorksException(ex.Message, ex);
			}
		}

		private FtpWebResponse Call(string method, string path)
		{
			return this.Finish(this.Request(method, path));
		}

		private void Copy(Stream from, Func<Stream> openTarget)
		{
			if (this.OnStartTransfer != null)
				this.OnStartTransfer(this, new FtpStartTransferEventArgs());
			long total = 0;
			try
			{
				using (Stream to = openTarget())
				{
					byte[] buffer = new byte[8192];
					int n;
					while (!this._interrupted && (n = from.Read(buffer, 0, buffer.Length)) > 0)
					{
						to.Write(buffer, 0, n);
						total += n;
						if (this.OnTransfer != null)
							this.OnTransfer(this, new FtpTransferEventArgs(total));
					}
				}
			}
			catch (WebException ex)
			{
				throw new IPWorksException(ex.Message, ex);
			}
			if (this.OnEndTransfer != null)
				this.OnEndTransfer(this, new FtpEndTransferEventArgs());
		}
	}
}
