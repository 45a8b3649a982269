/*
 * Queues pop-up messages and shows them one at a time in message windows, and holds communication
 * messages as reminders until their delay runs out. Callers use the static methods, which reach
 * the lazily created single instance. Two Windows Forms timers drive the class: messageTimer
 * dequeues and shows a message, and countingTimer moves due reminders into the queue through
 * AddMessage. The window callbacks act on the user's choice and then close the window, and
 * communication messages are deleted and dropped from the reminder table either way.
 */
using System;
using System.Collections.Generic;

using System.Diagnostics;
using System.Collections;
using System.Windows;
using System.Windows.Forms;

namespace Evvitor.PCCarer.Client.Framework.Communication
{
    /// <summary>
    /// 消息发送器
    /// </summary>
    public class MessageSender : IDisposable
    {
        #region 结构定义

        /// <summary>
        /// Pairs a message with the moment it becomes due, measured in DateTime ticks.
        /// </summary>
        public class RemindMessage
        {
            public Message messageObject;
            public long timeticks;
        }

        #endregion

        private static MessageSender instance;

        private static object lockObject = new object();
        /// <summary>
        /// Creates the single instance on the first call under lockObject, so concurrent first
        /// calls still share one sender.
        /// </summary>
        public static MessageSender GetInstance()
        {
            lock (lockObject)
            {
                if (instance == null)
                {
                    instance = new MessageSender();
                }
            }

            return instance;
        }

        #region 消息队列
        /// <summary>
        /// Holds messages waiting to be shown; every enqueue and dequeue is done under its lock.
        /// </summary>
        private Queue messageQueue;

        /// <summary>
        /// Reminders are keyed by message ID, so a message that is already waiting is not scheduled
        /// twice.
        /// </summary>
        private Dictionary<int, RemindMessage> remindMessageQueue;
        #endregion

        #region 计时器(控制推出消息的时间间隔)
        private Timer messageTimer;

        private Timer countingTimer;
        #endregion

        #region 常量定义
        public static readonly string RefreshDriver = "RefreshDriver";
        public static readonly string RefreshSoftware = "RefreshSoftware";
        #endregion

        /// <summary>
        /// True when the next added message may be shown at once. It turns false after a message is
        /// dequeued and turns true again only on a tick that finds the queue empty. messageTimer
        /// stops when it dequeues the last message, so a message added after one is shown waits for
        /// the next ten-second tick.
        /// </summary>
        private bool canShowMessage = true;

        /// <summary>
        /// 消息发送构造
        /// </summary>
        private MessageSender()
        {
            messageQueue = new Queue();

            remindMessageQueue = new Dictionary<int, RemindMessage>();

            messageTimer = new Timer();
            //每10秒定时显示消息队列上的消息
            messageTimer.Interval = 10000;
            messageTimer.Tick += new EventHandler(messageTimer_Tick);
            messageTimer.Enabled = true;

            countingTimer = new Timer();
            //每秒检查提醒消息是否到期
            countingTimer.Interval = 1000;
            countingTimer.Tick += new EventHandler(countingTimer_Tick);
            countingTimer.Enabled = true;
        }

        /// <summary>
        /// Due entries are gathered first and removed after the loop, because a Dictionary cannot
        /// be changed while its Values are being enumerated. The counter stops once no reminders
        /// remain.
        /// </summary>
        private void countingTimer_Tick(object sender, EventArgs e)
        {
            if (remindMessageQueue.Count > 0)
            {
                List<RemindMessage> delList = new List<RemindMessage>();

                lock (remindMessageQueue)
                {
                    foreach (RemindMessage rm in remindMessageQueue.Values)
                    {
                        // Example: a reminder added with RemindInMinute 5 is due 5 × 600,000,000 =
                        // 3,000,000,000 ticks later, and it is enqueued on the first one-second
                        // tick after that.
                        if (rm.timeticks <= DateTime.Now.Ticks)
                        {
                            AddMessage(rm.messageObject);
                            delList.Add(rm);
                        }
                    }
                }

                foreach (RemindMessage rm in delList)
                {
                    remindMessageQueue.Remove(rm.messageObject.ID);

                    if (remindMessageQueue.Count == 0)
                    {
                        countingTimer.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// 定时器钩子方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void messageTimer_Tick(object sender,EventArgs e)
        {
            // Each call takes at most one message off the queue. The window is built outside the
            // lock. The type check is exact, so a message of any other type is dequeued but not
            // shown, and it still clears canShowMessage.
            Message message = null;

            lock(messageQueue)
            {
                //如果当前消息队列上有消息,则显示出来
                if (messageQueue.Count > 0)
                {
                    message =(Message)messageQueue.Dequeue();

                    //如果队列上已经没有消息需要显示，则关闭计时器
                    if (messageQueue.Count == 0)
                    {
                        messageTimer.Stop();
                    }
                }
            }

            if (message != null)
            {
                //显示AdMessage类型的消息
                if (message.GetType() == typeof(AdMessage))
                {
                    //如果有URL则显示转到和关闭两个按钮,否则只显示关闭按钮
                    if ((((AdMessage)message).WebLink != null && ((AdMessage)message).WebLink != string.Empty) && ((AdMessage)message).WebLink != "")
                    {
                        CommonControls.IMessageWindow window = new CommonControls.MsgCenter();
                        window.UserConfirmed += new CommonControls.MessageWindowEventHandler(onAdConfirm);
                        window.UserCancel += new CommonControls.MessageWindowEventHandler(onAdCancel);
                        window.Show(message, "查看", "关闭");
                    }
                    else
                    {
                        CommonControls.IMessageWindow window = new CommonControls.MsgCenter();
                        window.UserCancel += new CommonControls.MessageWindowEventHandler(onAdCancel);
                        window.Show(message, string.Empty, "关闭");
                    }
                }
                //显示CommunicationMessage类型的消息
                else if (message.GetType() == typeof(CommunicationMessage))
                {
                    CommonControls.IMessageWindow window = new CommonControls.MsgCenter();
                    window.UserConfirmed += new CommonControls.MessageWindowEventHandler(onComConfirm);
                    window.UserCancel += new CommonControls.MessageWindowEventHandler(onComCancel);
                    window.Show(message, "确定","取消");
                }

                canShowMessage = false;
            }
            else
            {
                //如果没有可显示的消息则消息显示控制位复位
                canShowMessage = true;
            }
        }

        /// <summary>
        /// 添加消息到消息队列
        /// </summary>
        /// <param name="message">消息</param>
        public void AddMessage(Message message)
        {
            // Runs the tick handler directly when canShowMessage allows, so the message appears at
            // once. Otherwise the message stays queued, and the timer is restarted if stopped so
            // that it is still drained.
            lock(messageQueue)
            {
                messageQueue.Enqueue(message);
            }

            //如果消息监视是可用的话，即上一条消息显示动作已经完成，则即时显示该消息
            if (canShowMessage)
            {
                messageTimer_Tick(null,EventArgs.Empty);
            }

            //如果消息计时器未启动则启动消息计时器
            if (!messageTimer.Enabled)
            {
                messageTimer.Start();
            }
        }

        /// <summary>
        /// 添加消息到消息队列
        /// </summary>
        /// <param name="messageList">消息</param>
        public void AddMessage(IList messageList)
        {
            // Every element must be a Message, since the tick handler casts each one on dequeue.
            // With several elements, at most one is shown right away and the rest follow one per
            // tick.
            lock (messageQueue)
            {
                foreach (Object obj in messageList)
                {
                    messageQueue.Enqueue(obj);
                }
            }

            //如果消息监视是可用的话，即上一条消息显示动作已经完成，则即时显示该消息
            if (canShowMessage)
            {
                messageTimer_Tick(null, EventArgs.Empty);
            }

            //如果消息计时器未启动则启动消息计时器
            if (!messageTimer.Enabled)
            {
                messageTimer.Start();
            }
        }

        /// <summary>
        /// Schedules each CommunicationMessage to appear RemindInMinute minutes from now, and a
        /// message whose ID is already waiting keeps its first due time. A delay of 0 makes the
        /// message due at once, so the counter enqueues it on its next tick.
        /// </summary>
        public void AddRemindMessage(IList messageList)
        {
            lock (remindMessageQueue)
            {
                foreach (var obj in messageList)
                {
                    CommunicationMessage cm = obj as CommunicationMessage;
                    if (!remindMessageQueue.ContainsKey(cm.ID))
                    {
                        RemindMessage rm = new RemindMessage();

                        rm.messageObject = cm;
                        rm.timeticks = DateTime.Now.Ticks + TimeSpan.FromMinutes(cm.RemindInMinute).Ticks;

                        remindMessageQueue.Add(cm.ID, rm);

                        if (!countingTimer.Enabled)
                        {
                            countingTimer.Start();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 从提醒消息队列中删除消息，并且清除队列上对应的计时器
        /// </summary>
        /// <param name="message"></param>
        private void DelRemindMessage(Message message)
        {
            // Drops any pending reminder for an answered message so it cannot pop up again. An ID
            // with no reminder leaves the table unchanged.
            if (remindMessageQueue.ContainsKey(message.ID))
            {
                lock (remindMessageQueue)
                {
                    remindMessageQueue.Remove(message.ID);
                }
            }

            if (remindMessageQueue.Count == 0)
            {
                countingTimer.Stop();
            }
        }

        #region 静态方法：用于推送消息到消息队列

        /// <summary>
        /// Only creates the message through CommunicationMessage.CreateMessage; nothing is queued
        /// or shown here.
        /// </summary>
        public static void PushNewMessage(string title, string content, string processFile, string argument, int remindInMinute)
        {
            CommunicationMessage.CreateMessage(title, content, processFile, argument, remindInMinute);
        }

        /// <summary>
        /// 弹出广告消息
        /// </summary>
        /// <param name="title">标题</param>
        /// <param name="content">内容</param>
        /// <param name="linkURL">链接URL</param>
        public static void PopupMessage(string title, string content,string linkURL)
        {
            // Nothing is created or shown while the global PopupMessage setting is off. The static
            // entry points below apply the same check.
            if(GlobalProperty.Instance.PopupMessage)
            {
                AdMessage msg = AdMessage.CreateMessage(title,content,linkURL);
                GetInstance().AddMessage(msg);
            }
        }

        /// <summary>
        /// 弹出公告消息
        /// </summary>
        /// <param name="title">标题</param>
        /// <param name="content">内容</param>
        public static void PopupMessage(string title, string content)
        {
            if (GlobalProperty.Instance.PopupMessage)
            {
                // The notice goes straight to the display queue with an empty process file, an
                // empty argument and a delay of 0.
                CommunicationMessage msg = CommunicationMessage.CreateMessage(title,content,string.Empty,String.Empty,0);
                GetInstance().AddMessage(msg);
            }
        }

        /// <summary>
        /// 显示公告消息
        /// </summary>
        /// <param name="messageList"></param>
        public static void ShowComMessage(IList<CommunicationMessage> messageList)
        {
            if (GlobalProperty.Instance.PopupMessage)
            {
                GetInstance().AddMessage((IList)messageList);
            }
        }

        /// <summary>
        /// Unlike ShowComMessage, this sends the list to the reminder table, so each message
        /// appears only after its own delay.
        /// </summary>
        public static void ShowRemindMessage(IList<CommunicationMessage> messageList)
        {
            if (GlobalProperty.Instance.PopupMessage)
            {
                GetInstance().AddRemindMessage((IList)messageList);
            }
        }
        /// <summary>
        /// 显示弹出消息
        /// </summary>
        /// <param name="messageList"></param>
        public static void ShowAdMessage(IList<AdMessage> messageList)
        {
            if (GlobalProperty.Instance.PopupMessage)
            {
                GetInstance().AddMessage((IList)messageList);
            }
        }
        #endregion

        #region 回调方法
        private static object lock2=new object();
        /// <summary>
        /// 确认动作回调方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void onAdConfirm(object sender, CommonControls.MessageWindowEventArgs e)
        {
            // The link is opened only when it parses as an absolute http or https URI. Any other
            // link, or a failure to start it, is ignored, and Read and Close still run.
            AdMessage message = (AdMessage)e.Message;
            try
            {
                Uri link;
                if (Uri.TryCreate(message.WebLink, UriKind.Absolute, out link)
                    && (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps))
                {
                    Process.Start(link.AbsoluteUri);
                }
            }
            catch
            {
            }

            message.Read();
            
            (sender as CommonControls.MsgCenter).Close();
        }

        /// <summary>
        /// Closing without confirming only closes the window; Read is not called on the message.
        /// </summary>
        private static void onAdCancel(object sender, CommonControls.MessageWindowEventArgs e)
        {
            AdMessage message = (AdMessage)e.Message;
            (sender as CommonControls.MsgCenter).Close();
        }

        /// <summary>
        /// Each step has its own try, so a failed process start still deletes the message and its
        /// reminder before the window closes.
        /// </summary>
        private static void onComConfirm(object sender, CommonControls.MessageWindowEventArgs e)
        {
            CommunicationMessage message = (CommunicationMessage)e.Message;
            try
            {
                ProcessPool.Instance.StartProcess(message.ProcessFile, message.Argument); 
            }
            catch
            {
            }

            try
            {
                message.Delete();
                GetInstance().DelRemindMessage(message);
            }
            catch
            {                
            }

            (sender as CommonControls.MsgCenter).Close();
        }

        /// <summary>
        /// Cancelling deletes the message and its reminder just as confirming does, but without
        /// starting the process.
        /// </summary>
        private static void onComCancel(object sender, CommonControls.MessageWindowEventArgs e)
        {
            CommunicationMessage message = (CommunicationMessage)e.Message;

            try
            {
                message.Delete();
                GetInstance().DelRemindMessage(message);
            }
            catch
            {
            }

            (sender as CommonControls.MsgCenter).Close();
        }
        #endregion

        #region IDisposable 成员

        /// <summary>
        /// Empties both queues and disposes both timers, so this instance shows and counts down
        /// nothing more.
        /// </summary>
        public void Dispose()
        {
            messageQueue.Clear();
            remindMessageQueue.Clear();
            messageTimer.Dispose();
            countingTimer.Dispose();
        }

        #endregion
    }
}
