// Stand-in for CommStudio (Sax.net's serial library), which no registry serves.
// Only the members the library calls. Port "COMn" is the device file named by the
// environment variable COMn (e.g. COM3=/tmp/COM3), else /dev/ttyS{n-1}, opened with a
// FileStream because Mono's SerialPort cannot open a pseudo-terminal, and read and written
// with libc on its handle because Mono's FileStream can hang a write to one.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace CommStudio.Connections
{
	public enum CommStopBits
	{
		Bits_1 = 0, Bits_1_5 = 1, Bits_2 = 2,
		StopbitsOne = Bits_1, StopbitsOnePointFive = Bits_1_5, StopbitsTwo = Bits_2
	}

	public enum Parity { None, Odd, Even, Mark, Space }

	public class SerialOptions
	{
		public string PortName = "COM1";
		public int BaudRate = 9600;
		public int DataBits = 8;
		public CommStopBits StopBits = CommStopBits.Bits_1;
		public Parity Parity = Parity.None;
		public bool FlowControlCtsRts;
		public bool FlowControlXonXoff;
	}

	public abstract class Connection
	{
		public delegate void DataAvailableEventHandler(object sender, EventArgs e);
		public delegate void DeviceErrorEventHandler(object sender, CommErrorEventArgs e);

		public class CommErrorEventArgs : EventArgs
		{
			public readonly Exception Error;

			public CommErrorEventArgs(Exception error)
			{
				this.Error = error;
			}
		}

		public event DataAvailableEventHandler DataAvailable;
		public event DeviceErrorEventHandler DeviceError;

		private FileStream _stream;
		private MemoryStream _received = new MemoryStream();
		private readonly object _writing = new object();
		private volatile bool _isOpen;

		[StructLayout(LayoutKind.Sequential)]
		private struct PollFd
		{
			public int Fd;
			public short Events;
			public short Revents;
		}

		[DllImport("libc", SetLastError = true)]
		private static extern int poll([In, Out] PollFd[] fds, uint count, int timeout);

		[DllImport("libc", SetLastError = true)]
		private static extern unsafe IntPtr read(int fd, byte* buffer, IntPtr count);

		[DllImport("libc", SetLastError = true)]
		private static extern unsafe IntPtr write(int fd, byte* buffer, IntPtr count);

		// libc's read or write on the stream's handle: Mono's FileStream can spin forever in a write to a pty
		private static unsafe int Io(bool writing, FileStream stream, byte[] buffer, int offset, int count)
		{
			int fd = (int)stream.SafeFileHandle.DangerousGetHandle();
			fixed (byte* p = buffer)
			{
				while (true)
				{
					long n = (writing ? write(fd, p + offset, (IntPtr)count) : read(fd, p + offset, (IntPtr)count)).ToInt64();
					if (n >= 0 || Marshal.GetLastWin32Error() != 4)	// EINTR: again
						return (int)n;
				}
			}
		}

		protected abstract FileStream OpenStream();

		public bool IsOpen
		{
			get { return this._isOpen; }
		}

		public int Available
		{
			get { lock (this._received) { return (int)this._received.Length; } }
		}

		// Writes go straight to the device, so nothing is ever left unwritten.
		public int Unwritten
		{
			get { return 0; }
		}

		public void Open()
		{
			if (this._isOpen)
				throw new InvalidOperationException("Connection is already open");
			FileStream stream = this.OpenStream();
			this._stream = stream;
			this._isOpen = true;
			Thread reader = new Thread(delegate() { this.ReadLoop(stream); });
			reader.IsBackground = true;
			reader.Start();
		}

		public void Close()
		{
			FileStream stream = this._stream;
			if (stream == null)
				return;	// never opened
			lock (stream)	// once closed, the reader takes nothing more
			{
				this._isOpen = false;
			}
		}

		public void Write(byte[] buffer, int offset, int count)
		{
			FileStream stream = this._stream;
			if (stream == null)
				throw new InvalidOperationException("Connection is not open");
			lock (this._writing)	// one write at a time, on a handle that is still open
			{
				if (!this._isOpen || this._stream != stream)
					throw new InvalidOperationException("Connection is not open");
				while (count > 0)
				{
					int n = Io(true, stream, buffer, offset, count);
					if (n < 0)
						throw new IOException("The device cannot be written");
					offset += n;
					count -= n;
				}
			}
		}

		public void Write(string text)
		{
			byte[] data = System.Text.Encoding.Default.GetBytes(text);
			this.Write(data, 0, data.Length);
		}

		public int Read(byte[] buffer, int offset, int count)
		{
			lock (this._received)
			{
				byte[] all = this._received.ToArray();
				int n = Math.Min(count, all.Length);
				Array.Copy(all, 0, buffer, offset, n);
				this._received.SetLength(0);
				this._received.Write(all, n, all.Length - n);
				return n;
			}
		}

		private void ReadLoop(FileStream stream)
		{
			PollFd[] fds = new PollFd[] { new PollFd() };
			fds[0].Fd = (int)stream.SafeFileHandle.DangerousGetHandle();
			fds[0].Events = 1;	// POLLIN
			byte[] buffer = new byte[4096];
			try
			{
				while (this._isOpen && this._stream == stream)
				{
					if (poll(fds, 1, 50) <= 0 || (fds[0].Revents & 1) == 0)
					{
						if ((fds[0].Revents & 0x18) != 0)	// POLLERR, POLLHUP: the other end went away
							Thread.Sleep(50);
						continue;
					}
					int n;
					lock (stream)
					{
						if (!this._isOpen || this._stream != stream)
							break;	// closed: what the device sends now is the next connection's
						n = Io(false, stream, buffer, 0, buffer.Length);
					}
					if (n <= 0)	// readable but empty: the other end went away
						throw new IOException("The device is gone");
					lock (this._received)
					{
						this._received.Write(buffer, 0, n);
					}
					if (this.DataAvailable != null)
						this.DataAvailable(this, EventArgs.Empty);
				}
			}
			catch (Exception ex)
			{
				if (this._stream != stream)
					return;
				this._isOpen = false;
				if (this.DeviceError != null)
					this.DeviceError(this, new CommErrorEventArgs(ex));
			}
			finally
			{
				lock (this._writing)
				lock (stream)
				{
					stream.Dispose();
				}
			}
		}
	}

	public class SerialConnection : Connection
	{
		private SerialOptions _options = new SerialOptions();

		public void SetOptions(SerialOptions options)
		{
			this._options = options;
		}

		protected override FileStream OpenStream()
		{
			string name = this._options.PortName.ToUpper().Replace(":", "");
			string path = Environment.GetEnvironmentVariable(name);
			if (string.IsNullOrEmpty(path))
				path = "/dev/ttyS" + (int.Parse(name.Replace("COM", "")) - 1);
			return new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
		}
	}
}
