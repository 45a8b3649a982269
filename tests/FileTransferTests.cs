/*
 * Exercises file transfers end to end. ZModem runs over a pseudo-terminal made by socat, whose far
 * end executes each line it reads as a shell command in a device folder. FTP runs against a local
 * pyftpdlib server. Each test starts its external process, waits until it is reachable and stops
 * it in finally. Results are checked by comparing the bytes of random files on both sides.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using Quabedor.Communication;
using Quabedor.Communication.FileTransfers;
using Xunit;

namespace Communication.Tests
{
    public class FileTransferTests
    {
        /// <summary>
        /// Writes size random bytes to path and returns them, so the copy at the far end can be
        /// compared byte for byte.
        /// </summary>
        static byte[] RandomFile(string path, int size)
        {
            var data = new byte[size];
            new Random().NextBytes(data);
            File.WriteAllBytes(path, data);
            return data;
        }

        [Fact]
        public void ZModemUploadsAndDownloadsOverSerial()
        {
            string dir = Helpers.TempDir(), device = Helpers.TempDir();
            // socat links a pty at dir/COM3. Each line written to the pty is run by the shell loop
            // inside device, so "sz down.bin" or "rz -y" starts the device side of a transfer.
            var socat = Helpers.Start("socat", string.Format("pty,raw,echo=0,link={0}/COM3 SYSTEM:'cd {1}; while read -r cmd; do $cmd; done'", dir, device));
            try
            {
                Helpers.WaitFor(() => File.Exists(dir + "/COM3"));
                // The serial layer looks up the port name COM3 as an environment variable that
                // names the device path, here the pty link.
                Environment.SetEnvironmentVariable("COM3", dir + "/COM3");
                var port = new SerialInfo("COM3", 115200, DataBits.Eight, StopBits.One, Parity.None, FlowControl.None);
                // Checks that choosing software flow control in SerialInfo shows up as the created
                // ZModem transfer's FlowControl.
                Assert.Equal(FlowControl.Software, ((SaxZModemFileTransfer)FileTransferManager.CreateFileTransfer(
                    new SerialInfo("COM3", 115200, DataBits.Eight, StopBits.One, Parity.None, FlowControl.Software))).FlowControl);
                IFileTransfer transfer = FileTransferManager.CreateFileTransfer(port);
                bool started = false, completed = false;
                long progress = 0;
                transfer.OnFileTransferStarted += (s, e) => started = true;
                transfer.OnFileTransferCompleted += (s, e) => completed = true;
                transfer.OnTransfer += (s, e) => progress = Math.Max(progress, e.BytesTransferred);

                byte[] down = RandomFile(device + "/down.bin", 20000);
                // The download goes out with round 0. Its command makes the device send down.bin
                // with sz, and the file is saved locally as got.bin.
                transfer.Tasks.Add(new ZModemTransferTask(dir + "/got.bin", FileTransferDirections.Down, "sz down.bin\n"));
                // one Transfer() right after another on one port, each well inside lrzsz's 10 s timeout,
                // each upload after the first through a transfer of its own; the files are checked after
                var ups = new List<byte[]>();
                for (int round = 0; round < 12; round++)
                {
                    // Round 0 reuses the transfer that already holds the download task. Each later
                    // round gets a new transfer on the same port.
                    if (round > 0)
                        transfer = FileTransferManager.CreateFileTransfer(port);
                    ups.Add(RandomFile(dir + "/up" + round, 20000));
                    transfer.Tasks.Add(new ZModemTransferTask(dir + "/up" + round, FileTransferDirections.Up, "rz -y\n"));

                    // Transfer runs on a task, so a hang fails the round after 5 seconds instead
                    // of blocking the test run.
                    Assert.True(Task.Run(() => transfer.Transfer()).Wait(5000), "round " + round + " stalled");
                }
                for (int round = 0; round < 12; round++)
                    Assert.Equal(ups[round], File.ReadAllBytes(device + "/up" + round));
                Assert.Equal(down, File.ReadAllBytes(dir + "/got.bin"));
                Assert.True(started && completed);
                Assert.True(progress > 0);
            }
            finally
            {
                Helpers.Stop(socat);
            }
        }

        [Fact]
        public void ZModemRefusesUploadOfMissingFile()
        {
            Assert.Throws<Exception>(() => new ZModemTransferTask("/no/such/file", FileTransferDirections.Up, "rz -y\n"));
        }

        [Fact]
        public void FtpUploadsAndDownloads()
        {
            string dir = Helpers.TempDir(), server = Helpers.TempDir();
            byte[] up = RandomFile(dir + "/up.bin", 100000), down = RandomFile(server + "/remote.bin", 50000);
            int port = Helpers.FreePort();
            var ftpd = Helpers.Start("/usr/bin/python3", string.Format("-m pyftpdlib -i 127.0.0.1 -p {0} -w -d {1} -u user -P secret", port, server));
            try
            {
                Helpers.WaitFor(() => { try { new TcpClient("127.0.0.1", port).Close(); return true; } catch (SocketException) { return false; } });
                var transfer = (FTPFileTransfer)FileTransferManager.CreateFileTransfer(new NetworkInfo("127.0.0.1", port));
                transfer.RemotePort = port;
                transfer.User = "user";
                transfer.Password = "secret";
                long progress = 0;
                transfer.OnTransfer += (s, e) => progress = Math.Max(progress, e.BytesTransferred);

                // With no tasks queued, Transfer throws a FileTransferException with error code 6.
                var error = Assert.Throws<FileTransferException>(() => transfer.Transfer());
                Assert.Equal(6, error.ErrorCode);

                transfer.Tasks.Add(new FTPTransferTask(dir + "/up.bin", "up.bin", FileTransferDirections.Up));
                transfer.Tasks.Add(new FTPTransferTask(dir + "/got.bin", "remote.bin", FileTransferDirections.Down));
                transfer.Transfer();
                Assert.Equal(up, File.ReadAllBytes(server + "/up.bin"));
                Assert.Equal(down, File.ReadAllBytes(dir + "/got.bin"));
                // progress keeps the largest BytesTransferred reported. It should equal 100000,
                // the size of the uploaded file, which is larger than the 50000-byte download.
                Assert.Equal(100000, progress);
                // a file past 2 GB to upload (sparse): its whole size
                using (var big = File.Create(dir + "/big.bin")) big.SetLength(3L << 30);
                // 3L << 30 is 3221225472 bytes, which is past int range. TotalBytes has to carry
                // it as a long to match.
                Assert.Equal(3L << 30, new FTPTransferTask(dir + "/big.bin", "big.bin", FileTransferDirections.Up).TotalBytes);

                // With a wrong password, Transfer fails with error code 7 and again.bin never
                // reaches the server.
                transfer.Password = "wrong";
                transfer.Tasks.Add(new FTPTransferTask(dir + "/up.bin", "again.bin", FileTransferDirections.Up));
                error = Assert.Throws<FileTransferException>(() => transfer.Transfer());
                Assert.Equal(7, error.ErrorCode);
                Assert.False(File.Exists(server + "/again.bin"));
            }
            finally
            {
                Helpers.Stop(ftpd);
            }
        }
    }
}
