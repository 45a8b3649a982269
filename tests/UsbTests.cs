/*
 * Drives one USB instance through connect, sending, reply handling, disconnect, dispose and
 * repeated reconnects, reading its two private waiting threads by reflection. Replies come as "ACK
 * " plus the command and CRLF, and a command that already ends in CRLF gets no second one.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using SelneRen.USP.Communication;
using Xunit;

namespace Communication.Tests
{
    public class UsbTests
    {
        static Thread WaitingThread(USB usb, string name)
        {
            return (Thread)typeof(USB).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(usb);
        }

        [Fact]
        public void RepliesReachTheHandlerFromTheWaitingThread()
        {
            var usb = new USB();
            // Sending fails before connection parameters are set and Connect succeeds.
            Assert.False(usb.ToPort("PING", 0));

            usb.SetConnectionParameters(USB.THERMO_VID, USB.VARIOSKAN_PID, "SN");
            var replies = new List<string>();
            var raisedOn = new List<Thread>();
            g_eFromPort handler = message => { lock (replies) { replies.Add(message); raisedOn.Add(Thread.CurrentThread); } };
            usb.m_eventFromPort += handler;
            Assert.True(usb.Connect());
            Assert.True(usb.ToPort("READ 1", 0));
            Assert.True(usb.ToPort("READ 2\r\n", 0));
            Helpers.WaitFor(() => { lock (replies) return string.Concat(replies) == "ACK READ 1\r\nACK READ 2\r\n"; });
            // Every handler call ran on the response waiting thread.
            Assert.All(raisedOn, thread => Assert.Same(WaitingThread(usb, "m_wait_response_thread"), thread));

            // With no handler, replies wait for FromPort, which gives one reply and then "" when
            // none is left.
            usb.m_eventFromPort -= handler;
            Assert.True(usb.ToPort("READ 3", 0));
            Thread.Sleep(100);
            Assert.Equal("ACK READ 3\r\n", usb.FromPort());
            Assert.Equal("", usb.FromPort());

            // a disconnect while a reply is being handed on returns once the waiting threads have ended
            var handling = new ManualResetEvent(false);
            // The handler sleeps 300 ms, so Disconnect is called while a reply is still being
            // handled.
            usb.m_eventFromPort += message => { handling.Set(); Thread.Sleep(300); };
            Assert.True(usb.ToPort("READ 4", 0));
            Assert.True(handling.WaitOne(2000));
            Assert.True(usb.Disconnect());
            Assert.False(WaitingThread(usb, "m_wait_response_thread").IsAlive);
            Assert.False(WaitingThread(usb, "m_wait_error_thread").IsAlive);
            Assert.False(usb.ToPort("READ 5", 0));

            // disposing of a connected instance ends its waiting threads
            Assert.True(usb.Connect());
            usb.Dispose();
            Assert.False(WaitingThread(usb, "m_wait_response_thread").IsAlive);
            Assert.False(WaitingThread(usb, "m_wait_error_thread").IsAlive);

            // quick disconnects: the waiting threads find no instrument and end
            for (int i = 0; i < 20; i++)
            {
                Assert.True(usb.Connect());
                Assert.True(usb.Disconnect());
                // Join with a 2 s limit makes a thread that fails to end fail the test.
                Assert.True(WaitingThread(usb, "m_wait_response_thread").Join(2000));
                Assert.True(WaitingThread(usb, "m_wait_error_thread").Join(2000));
            }
        }
    }
}
