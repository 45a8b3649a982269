// Stand-in for CommStudio's file transfers (Sax.net; no registry serves it). ZModem hands on to
// Debian's lrzsz: Upload runs `sz FILE`, Download runs `rz`, each with its stdout written to the
// connection and the connection's incoming bytes fed to its stdin.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using CommStudio.Connections;

namespace CommStudio.Transfers
{
	public enum TransferProtocol { ZModem }

	public class Transfer
	{
		public class EndFileEventArgs : EventArgs
		{
			public readonly bool Success;

			public EndFileEventArgs(bool success)
			{
				this.Success = success;
			}
		}

		public event EventHandler BeginSession;
		public event EventHandler BeginFile;
		public event EventHandler PositionChanged;
		public event EventHandler<EndFileEventArgs> EndFile;
		public event EventHandler EndSession;

		public TransferProtocol Protocol = TransferProtocol.ZModem;

		private Connection _connection;
		private Process _process;
		private long _position;

		public Connection Connection
		{
			get { return this._connection; }
			set
			{
				if (this._connection != null)
					this._connection.DataAvailable -= this.Connection_DataAvailable;
				this._connection = value;
				this._connection.DataAvailable += this.Connection_DataAvailable;
			}
		}

		public long Position
		{
			get { return Interlocked.Read(ref this._position); }
		}

		public void Upload(string path)
		{
			this.Run("sz", "\"" + path + "\"", null);
		}

		public void Download(string path)
		{
			this.Run("rz", "-y", path);
		}

		public void Cancel()
		{
			Process process = this._process;
			if (process != null && !process.HasExited)
				process.Kill();
		}

		// A download (rz) receives into a folder of its own; the file is then moved to downloadTo.
		private void Run(string program, string arguments, string downloadTo)
		{
			bool upload = downloadTo == null;
			string folder = upload ? null : Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			this._position = 0;
			ProcessStartInfo info = new ProcessStartInfo(program, arguments);
			info.UseShellExecute = false;
			info.RedirectStandardInput = true;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			if (!upload)
				info.WorkingDirectory = Directory.CreateDirectory(folder).FullName;
			this.Raise(this.BeginSession);
			this.Raise(this.BeginFile);
			Process process;
			try
			{
				process = Process.Start(info);
			}
			catch (Exception)
			{
				this.Finish(false, folder, downloadTo);
				return;
			}
			process.ErrorDataReceived += delegate { };
			process.BeginErrorReadLine();
			lock (this)
			{
				this._process = process;
				this._upload = upload;
			}
			this.Connection_DataAvailable(this, EventArgs.Empty);	// what arrived before the process started
			Thread pump = new Thread(delegate()
			{
				byte[] buffer = new byte[4096];
				Stream output = process.StandardOutput.BaseStream;
				int n;
				try
				{
					while ((n = output.Read(buffer, 0, buffer.Length)) > 0)
					{
						this._connection.Write(buffer, 0, n);
						if (upload)
							this.Moved(n);
					}
				}
				catch (Exception)
				{
					if (!process.HasExited)
						process.Kill();
				}
				process.WaitForExit();
				lock (this)
				{
					this._process = null;
				}
				this.Finish(process.ExitCode == 0, folder, downloadTo);
			});
			pump.IsBackground = true;
			pump.Start();
		}

		private bool _upload;

		private void Finish(bool success, string folder, string downloadTo)
		{
			if (folder != null)
			{
				string[] files = Directory.GetFiles(folder);
				success = success && files.Length == 1;
				if (success)
				{
					File.Delete(downloadTo);
					File.Move(files[0], downloadTo);
				}
				Directory.Delete(folder, true);
			}
			if (this.EndFile != null)
				this.EndFile(this, new EndFileEventArgs(success));
			this.Raise(this.EndSession);
		}

		private void Connection_DataAvailable(object sender, EventArgs e)
		{
			lock (this)
			{
				if (this._process == null)
					return;	// kept in the connection until a process takes it
				byte[] data = new byte[this._connection.Available];
				int n = this._connection.Read(data, 0, data.Length);
				try
				{
					this._process.StandardInput.BaseStream.Write(data, 0, n);
					this._process.StandardInput.BaseStream.Flush();
				}
				catch (IOException)
				{
				}
				if (!this._upload)
					this.Moved(n);
			}
		}

		private void Moved(int count)
		{
			if (count == 0)
				return;
			Interlocked.Add(ref this._position, count);
			this.Raise(this.PositionChanged);
		}

		private void Raise(EventHandler handler)
		{
			if (handler != null)
				handler(this, EventArgs.Empty);
		}
	}
}
