using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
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
            connection.DataSent += (s, e) => lastSent = e.BytesSent == e.BytesTotal ? e.BytesTotal : -1;
            connection.DataReceive += (s, e) => { lock (received) received.Append(Encoding.ASCII.GetString(e.Data)); };

            connection.Open();
            Assert.True(opened);
            Assert.Equal(PortStates.Open, connection.PortState);
            using (TcpClient peer = listener.AcceptTcpClient())
            {
                var stream = peer.GetStream();
                connection.Send("hello ");
                Helpers.WaitFor(() => lastSent == 6 && !connection.IsBusy());
                connection.Send(Encoding.ASCII.GetBytes("world"));
                Helpers.WaitFor(() => lastSent == 5 && !connection.IsBusy());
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
            Assert.Throws<Exception>(() => ConnectionManager.CreateConnection("no.such.address", 21));

            var listener = Helpers.Listen();
            IConnection connection = ConnectionManager.CreateConnection(new NetworkInfo("127.0.0.1", listener.Port()));
            Exception reported = null;
            connection.Error += (s, e) => reported = e.Exception;
            connection.Open();
            Assert.Throws<Exception>(() => connection.Open());
            Assert.Equal("Port already open", reported.Message);

            // two DataReceive handlers: handing data on fails, and the port's error reaches the host
            reported = null;
            connection.DataReceive += (s, e) => { };
            connection.DataReceive += (s, e) => { };
            using (TcpClient peer = listener.AcceptTcpClient())
            {
                peer.GetStream().Write(new byte[] { 1 }, 0, 1);
                Helpers.WaitFor(() => reported != null);
            }
            connection.Close();
            listener.Stop();
        }

        [Fact]
        public void SerialConnectionSendsReceivesAndKeepsSettings()
        {
            string dir = Helpers.TempDir();
            var socat = Helpers.Start("socat", string.Format("pty,raw,echo=0,link={0}/COM3 pty,raw,echo=0,link={0}/COM3-device", dir));
            try
            {
                Helpers.WaitFor(() => File.Exists(dir + "/COM3") && File.Exists(dir + "/COM3-device"));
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
                }

                var settings = (SerialInfo)connection.GetSettings();
                Assert.Equal(info.ToString(), settings.ToString());

                Assert.Throws<Exception>(() => connection.ChangeSettings(info));
                Assert.Equal("Settings cannot be changed when port is open", reported.Message);

                connection.Close();
                Assert.True(closed);
                Assert.False(connection.IsOpen());

                // the device end goes away: the host hears of it
                connection.Open();
                reported = null;
                Helpers.Stop(socat);
                Helpers.WaitFor(() => reported is IOException);
            }
            finally
            {
                Helpers.Stop(socat);
            }
        }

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
