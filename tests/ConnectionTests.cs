using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Quabedor.Communication;
using Quabedor.Communication.Connection2;
using Xunit;

namespace Communication.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void NetworkConnectionSendsAndReceives()
        {
            var listener = Helpers.Listen();
            IConnection connection = ConnectionManager.CreateConnection("127.0.0.1", (short)listener.Port());
            bool opened = false, closed = false;
            int lastSent = 0;
            var received = new StringBuilder();
            connection.PortOpen += (s, e) => opened = true;
            connection.PortClose += (s, e) => closed = true;
            // lastSent is set only when an event reports everything sent. A partial report sets it
            // to -1, so the waits below fail on partial progress.
            connection.DataSent += (s, e) => lastSent = e.BytesSent == e.BytesTotal ? e.BytesTotal : -1;
            connection.DataReceive += (s, e) => { lock (received) received.Append(Encoding.ASCII.GetString(e.Data)); };

            connection.Open();
            Assert.True(opened);
            Assert.Equal(PortStates.Open, connection.PortState);
            using (TcpClient peer = listener.AcceptTcpClient())
            {
                var stream = peer.GetStream();
                connection.Send("hello ");
                // "hello " is 6 bytes. The wait also needs IsBusy false, or the next Send would be
                // refused.
                Helpers.WaitFor(() => lastSent == 6 && !connection.IsBusy());
                // a send while another is under way (here held by a DataSent handler) is refused
                var sending = new ManualResetEvent(false);
                // This handler stays blocked until sending.Set(). That set must come before the
                // WaitFor below, or the wait never ends.
                connection.DataSent += (s, e) => sending.WaitOne();
                connection.Send(Encoding.ASCII.GetBytes("world"));
                // Assert.Throws checks the exact type, so a subclass of ApplicationException would
                // fail here.
                Assert.Throws<ApplicationException>(() => connection.Send(Encoding.ASCII.GetBytes("!")));
                sending.Set();
                Helpers.WaitFor(() => lastSent == 5 && !connection.IsBusy());
                // 11 bytes is "hello " (6) plus "world" (5).
                Assert.Equal("hello world", ReadText(stream, 11));

                stream.Write(Encoding.ASCII.GetBytes("reply"), 0, 5);
                Helpers.WaitFor(() => { lock (received) return received.ToString() == "reply"; });

                connection.Close();
                Helpers.WaitFor(() => closed);
                Assert.False(connection.IsOpen());
            }
            listener.Stop();
        }

        [Fact]
        public void NetworkConnectionRefusesBadAddressAndSecondOpen()
        {
            // The connection must throw exactly System.Exception here, not a subclass.
            Assert.Throws<Exception>(() => ConnectionManager.CreateConnection("no.such.address", 21));

            var listener = Helpers.Listen();
            IConnection connection = ConnectionManager.CreateConnection(new NetworkInfo("127.0.0.1", listener.Port()));
            Exception reported = null;
            connection.Error += (s, e) => reported = e.Exception;
            connection.Open();
            Assert.Throws<Exception>(() => connection.Open());
            // Error is raised, with this message, before the second Open throws.
            Assert.Equal("Port already open", reported.Message);

            // two DataReceive handlers: each gets the data
            reported = null;
            int first = 0, second = 0;
            connection.DataReceive += (s, e) => first += e.Data.Length;
            connection.DataReceive += (s, e) => second += e.Data.Length;
            using (TcpClient peer = listener.AcceptTcpClient())
            {
                peer.GetStream().Write(new byte[] { 1 }, 0, 1);
                Helpers.WaitFor(() => first == 1 && second == 1);
            }
            Assert.Null(reported);
            connection.Close();
            listener.Stop();
        }

        [Fact]
        public void SerialConnectionSendsReceivesAndKeepsSettings()
        {
            string dir = Helpers.TempDir();
            // socat joins two ptys. COM3 is the host's end and COM3-device the device's end.
            var socat = Helpers.Start("socat", string.Format("pty,raw,echo=0,link={0}/COM3 pty,raw,echo=0,link={0}/COM3-device", dir));
            try
            {
                // socat makes the links after it starts, so they are awaited before use.
                Helpers.WaitFor(() => File.Exists(dir + "/COM3") && File.Exists(dir + "/COM3-device"));
                // The serial stub resolves the port name COM3 through this environment variable.
                Environment.SetEnvironmentVariable("COM3", dir + "/COM3");
                var info = new SerialInfo("COM3", 115200, DataBits.Seven, StopBits.Two, Parity.Even, FlowControl.Hardware);
                var connection = (SerialConnection)ConnectionManager.CreateConnection(info);
                var received = new StringBuilder();
                bool closed = false;
                Exception reported = null;
                connection.DataReceive += (s, e) => { lock (received) received.Append(Encoding.ASCII.GetString(e.Data)); };
                connection.PortClose += (s, e) => closed = true;
                connection.Error += (s, e) => reported = e.Exception;

                connection.Open();
                using (var device = new FileStream(dir + "/COM3-device", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1))
                {
                    connection.Send("ping");
                    Assert.Equal("ping", ReadText(device, 4));
                    device.Write(Encoding.ASCII.GetBytes("pong"), 0, 4);
                    device.Flush();
                    Helpers.WaitFor(() => { lock (received) return received.ToString() == "pong"; });

                    // a send while another is under way is refused, and nothing of it reaches the device
                    var errors = new List<Exception>();
                    connection.Error += (s, e) => { lock (errors) errors.Add(e.Exception); };
                    string block = new string('a', 1 << 20);  // more than the ptys hold: the send waits for the device to read
                    connection.Send(block);
                    // Unlike the network connection above, this refusal is not thrown. It arrives
                    // through Error as a PortBusyException.
                    connection.Send("x");
                    // If "x" had reached the device, the text read would be longer and this check
                    // would fail.
                    Assert.Equal(block, ReadText(device, block.Length));
                    Helpers.WaitFor(() => !connection.IsBusy());
                    Assert.IsType<PortBusyException>(Assert.Single(errors));
                }

                var settings = (SerialInfo)connection.GetSettings();
                // The settings are compared by their ToString output, not by reference.
                Assert.Equal(info.ToString(), settings.ToString());

                Assert.Throws<Exception>(() => connection.ChangeSettings(info));
                Assert.Equal("Settings cannot be changed when port is open", reported.Message);

                connection.Close();
                Assert.True(closed);
                Assert.False(connection.IsOpen());

                // Settings can be changed once the port is closed.
                connection.ChangeSettings(new SerialInfo("COM3", 9600, DataBits.Eight, StopBits.One, Parity.None, FlowControl.Software));
                Assert.Equal(FlowControl.Software, ((SerialInfo)connection.GetSettings()).FlowControl);

                // the device end goes away: the host hears of it
                connection.Open();
                // Cleared so that only the error caused by stopping socat is awaited.
                reported = null;
                // Ending socat closes both ptys, and the connection must report an IOException
                // through Error.
                Helpers.Stop(socat);
                Helpers.WaitFor(() => reported is IOException);
            }
            finally
            {
                // On the normal path this runs after the Stop above, so Stop is called twice.
                Helpers.Stop(socat);
            }
        }

        /// <summary>
        /// This reads until at least length characters have arrived and can return more. It gives
        /// up with a failed assertion after 10 seconds.
        /// </summary>
        static string ReadText(Stream stream, int length)
        {
            var text = new StringBuilder();
            var buffer = new byte[256];
            Task read = Task.Run(() =>
            {
                while (text.Length < length)
                    text.Append(Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length)));
            });
            Assert.True(read.Wait(10000), "nothing read");
            return text.ToString();
        }
    }
}
