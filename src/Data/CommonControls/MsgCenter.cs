/*
 * Shows a message in a small always-on-top tool window placed in the bottom-right corner of the
 * primary screen's working area, with a bold title, the content, an optional confirm button and a
 * cancel button. A caller subscribes to UserConfirmed or UserCancel and then calls Show with a
 * message. Clicking either button raises the matching event with that message and then closes the
 * window. Because the window closes after one answer, each instance serves a single message.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Message = Evvitor.PCCarer.Client.Framework.Communication.Message;

namespace Evvitor.PCCarer.Client.Framework.CommonControls
{
    public delegate void MessageWindowEventHandler(object sender, MessageWindowEventArgs e);

    public class MessageWindowEventArgs : EventArgs
    {
        public MessageWindowEventArgs(Message message)
        {
            Message = message;
        }

        public Message Message { get; private set; }
    }

    /// <summary>
    /// 消息窗口
    /// </summary>
    public interface IMessageWindow
    {
        event MessageWindowEventHandler UserConfirmed;
        event MessageWindowEventHandler UserCancel;

        /// <summary>
        /// 显示消息; 确认按钮文字为空时不显示确认按钮
        /// </summary>
        void Show(Message message, string confirmText, string cancelText);
    }

    /// <summary>
    /// 右下角弹出的消息窗口: 标题, 内容, 确认和取消按钮
    /// </summary>
    public class MsgCenter : Form, IMessageWindow
    {
        /// <summary>
        /// The message from the latest Show call; Raise passes it to handlers in the event args.
        /// </summary>
        private Message message;

        public event MessageWindowEventHandler UserConfirmed;
        public event MessageWindowEventHandler UserCancel;

        public void Show(Message message, string confirmText, string cancelText)
        {
            this.message = message;
            Text = message.Title;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            TopMost = true;
            ShowInTaskbar = false;
            ClientSize = new Size(300, 160);
            StartPosition = FormStartPosition.Manual;
            // Width and Height already include the tool-window frame around the 300×160 client
            // area, so the frame's right and bottom edges meet the working area's edges, which
            // leave out the taskbar.
            Location = new Point(Screen.PrimaryScreen.WorkingArea.Right - Width, Screen.PrimaryScreen.WorkingArea.Bottom - Height);

            Controls.Add(new Label { Text = message.Title, Font = new Font(Font, FontStyle.Bold), Bounds = new Rectangle(10, 10, 280, 20) });
            Controls.Add(new Label { Text = message.Content, Bounds = new Rectangle(10, 35, 280, 80) });
            // With no confirm text only the cancel button is shown, at x 215; when present, the
            // confirm button sits to its left at x 130.
            if (!string.IsNullOrEmpty(confirmText))
            {
                Controls.Add(NewButton(confirmText, 130, delegate { Raise(UserConfirmed); }));
            }
            Controls.Add(NewButton(cancelText, 215, delegate { Raise(UserCancel); }));
            Show();
        }

        private static Button NewButton(string text, int left, EventHandler click)
        {
            Button button = new Button { Text = text, Bounds = new Rectangle(left, 125, 75, 25) };
            button.Click += click;
            return button;
        }

        /// <summary>
        /// Raises the event only if a handler is attached, but closes the window either way; the
        /// IsDisposed check skips Close when a handler has already disposed the window.
        /// </summary>
        private void Raise(MessageWindowEventHandler handler)
        {
            if (handler != null)
            {
                handler(this, new MessageWindowEventArgs(message));
            }
            if (!IsDisposed)
            {
                Close();
            }
        }
    }
}
