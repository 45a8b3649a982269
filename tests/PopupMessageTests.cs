/*
 * Tests the popup windows: MessageSender opens MsgCenter forms, AdMessage and CommunicationMessage
 * records are kept in the MessageStore file, and monitors and readers poll on timers. All UI work
 * runs on one STA thread with a message loop, reached through SynchronizationContext.Send, so each
 * call blocks until it has run. Most tests begin with Reset, which deletes the store file and
 * waits until the sender may show a message at once, so one test's window is not held back by the
 * previous test's.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Evvitor.PCCarer.Client.Framework;
using Evvitor.PCCarer.Client.Framework.CommonControls;
using Evvitor.PCCarer.Client.Framework.Communication;
using Evvitor.PCCarer.Client.Framework.Data;
using Xunit;

namespace Communication.Tests
{
    public class PopupMessageTests
    {
        // one WinForms thread for all these tests: MessageSender is a singleton whose timers live on it
        static readonly SynchronizationContext ui = StartUi();

        /// <summary>
        /// The context is published before Application.Run starts the loop, and the caller waits on
        /// the event, so it never gets null; the thread is a background thread so it does not keep
        /// the process alive, and STA is set because WinForms requires it.
        /// </summary>
        static SynchronizationContext StartUi()
        {
            SynchronizationContext context = null;
            var ready = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                context = SynchronizationContext.Current;
                ready.Set();
                Application.Run();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            return context;
        }

        /// <summary>
        /// The result is captured in the closure and read after Send returns.
        /// </summary>
        static T OnUi<T>(Func<T> function)
        {
            T result = default(T);
            ui.Send(_ => result = function(), null);
            return result;
        }

        static void OnUi(Action action)
        {
            ui.Send(_ => action(), null);
        }

        // MessageSender shows one message every 10 s: wait until it would show the next at once
        static void WaitUntilSenderIdle()
        {
            // Reads the singleton's private canShowMessage field on the UI thread at each poll; 25
            // s leaves margin over the sender's spacing.
            var canShow = typeof(MessageSender).GetField("canShowMessage", BindingFlags.NonPublic | BindingFlags.Instance);
            Helpers.WaitFor(() => OnUi(() => (bool)canShow.GetValue(MessageSender.GetInstance())), 25);
        }

        static MsgCenter Window(string title, int seconds = 10)
        {
            MsgCenter window = null;
            // The assignment inside the condition keeps the found window, so it can be returned
            // once the poll succeeds.
            Helpers.WaitFor(() => (window = OnUi(() => Application.OpenForms.OfType<MsgCenter>().FirstOrDefault(w => w.Text == title))) != null, seconds);
            return window;
        }

        static string[] Texts<T>(MsgCenter window) where T : Control
        {
            return OnUi(() => window.Controls.OfType<T>().Select(c => c.Text).ToArray());
        }

        static void Click(MsgCenter window, string button)
        {
            // Single fails unless exactly one button has that text; after the click the window
            // must be disposed.
            OnUi(() => window.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick());
            Assert.True(OnUi(() => window.IsDisposed));
        }

        static void Reset()
        {
            File.Delete(MessageStore.FileName);
            WaitUntilSenderIdle();
        }

        [Fact]
        public void AdPopupShowsLinkAndConfirmMarksRead()
        {
            Reset();
            OnUi(() => MessageSender.PopupMessage("Ad title", "Ad content", "http://127.0.0.1:9/ad"));
            var window = Window("Ad title");
            Assert.Equal(new[] { "Ad title", "Ad content" }, Texts<Label>(window));
            Assert.Equal(new[] { "查看", "关闭" }, Texts<Button>(window));
            // An ad popup stores one unread AdMessage, and the "查看" button marks it read.
            Assert.False(AdMessage.GetAll().Single().HasRead);

            Click(window, "查看");
            Assert.True(AdMessage.GetAll().Single().HasRead);
        }

        [Fact]
        public void NoticePopupAndPopupOff()
        {
            Reset();
            OnUi(() => MessageSender.PopupMessage("Notice", "Notice content"));
            var window = Window("Notice");
            Assert.Equal(new[] { "确定", "取消" }, Texts<Button>(window));
            Click(window, "取消");

            WaitUntilSenderIdle();
            // With PopupMessage off, neither overload opens a window or stores an ad; the 1 s
            // sleep gives the timers time to act, and finally turns popups back on for later
            // tests.
            GlobalProperty.Instance.PopupMessage = false;
            try
            {
                OnUi(() => MessageSender.PopupMessage("Off", "content", "http://127.0.0.1:9/ad"));
                OnUi(() => MessageSender.PopupMessage("Off", "content"));
                Thread.Sleep(1000);
                Assert.Empty(OnUi(() => Application.OpenForms.OfType<MsgCenter>().ToList()));
                Assert.Empty(AdMessage.GetAll());
            }
            finally
            {
                GlobalProperty.Instance.PopupMessage = true;
            }
        }

        [Fact]
        public void ReminderConfirmRunsProgramAndCancelRunsNothing()
        {
            string dir = Helpers.TempDir();
            foreach (string button in new[] { "确定", "取消" })
            {
                Reset();
                // Each reminder runs "touch" on a file in the temp directory named after its
                // button; the monitor is disposed as soon as the window shows, and after either
                // button no communication message is left.
                MessageSender.PushNewMessage("Reminder " + button, "content", "touch", dir + "/" + button, 0);
                var monitor = OnUi(() => new CommMessageMonitor(3000));
                var window = Window("Reminder " + button);
                OnUi(() => monitor.Dispose());
                Click(window, button);
                Assert.Empty(CommunicationMessage.GetCommMessageList());
            }
            // Only the confirm button runs the program: its file appears, and half a second later
            // the cancel file still does not exist.
            Helpers.WaitFor(() => File.Exists(dir + "/确定"));
            Thread.Sleep(500);
            Assert.False(File.Exists(dir + "/取消"));
        }

        [Fact]
        public void AdMonitorTellsWhetherUnreadMessagesAreStored()
        {
            File.Delete(MessageStore.FileName);
            AdMessage.CreateMessage("Unread", "content", "");
            int got = 0, none = 0;
            // Polling every 100 ms, the monitor raises MessageGot while an unread message is
            // stored and NoMessageGot once it has been read.
            var monitor = OnUi(() => new AdMessageMonitor(100));
            monitor.MessageGot += (s, e) => got++;
            monitor.NoMessageGot += (s, e) => none++;
            Helpers.WaitFor(() => got > 0);
            Assert.Equal(0, none);

            AdMessage.GetAll().Single().Read();
            Helpers.WaitFor(() => none > 0);
            OnUi(() => monitor.Dispose());
        }

        [Fact]
        public void ReaderStoresAndShowsRemoteMessagesOnce()
        {
            Reset();
            string data = Path.Combine(Helpers.TempDir(), "messages.xml");
            File.WriteAllText(data, "<Messages><Message ID='1' Title='Old' Content='seen' WebLink='' />" +
                "<Message ID='2' Title='Remote' Content='from the service' WebLink='http://127.0.0.1:9/r' /></Messages>");
            // Message 1 is already stored as read, so only message 2 gets a window.
            new AdMessage(1, "Old", "seen", "", true, DateTime.Now).Insert();
            var output = new List<string>();
            var server = Helpers.StartMessageServer(data, output);
            try
            {
                var reader = OnUi(() => new AdMessageReader(500));
                var window = Window("Remote");
                Assert.Equal(new[] { "Remote", "from the service" }, Texts<Label>(window));
                // The server logs each GetMessages call with the IDs sent as escaped and those
                // returned; after 2 is stored the reader sends [1,2] and gets nothing.
                Helpers.WaitFor(() => { lock (output) return output.Contains("GetMessages escaped [1,2] returned []"); });
                OnUi(() => reader.Dispose());
                // output[0] is the "listening" line, so output[1] is the first call: [1] sent, [2]
                // returned.
                Assert.Equal("GetMessages escaped [1] returned [2]", output[1]);
                Assert.Equal(new[] { "1 True", "2 False" }, AdMessage.GetAll().Select(m => m.ID + " " + m.HasRead));
                Click(window, "关闭");
            }
            finally
            {
                Helpers.Stop(server);
            }

            // With the server stopped, a reader polling every 200 ms for 1.5 s stores nothing.
            File.Delete(MessageStore.FileName);
            var unreachable = OnUi(() => new AdMessageReader(200));
            Thread.Sleep(1500);
            OnUi(() => unreachable.Dispose());
            Assert.Empty(AdMessage.GetAll());
        }
    }
}
