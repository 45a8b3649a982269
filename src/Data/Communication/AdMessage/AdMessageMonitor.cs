/*
 * Polls for advertising messages on a background thread and reports through two events whether the
 * fetched list holds any unread message. The base class's timer starts each poll. doWork fetches
 * the list off the UI thread, and workCompleted inspects it on the thread that started the worker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Evvitor.PCCarer.Client.Framework.Communication
{
    /// <summary>
    /// 广告消息监视器
    /// </summary>
    public class AdMessageMonitor : MessageMonitor
    {
        public event EventHandler MessageGot;

        public event EventHandler NoMessageGot;

        /// <summary>
        /// A failed fetch sets Cancel, so the completion sees Cancelled and skips the list. Reading
        /// Result of a cancelled run throws, which is why that check comes first.
        /// </summary>
        protected override void doWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                e.Result = AdMessage.GetAdMessageList();
                e.Cancel = false;
            }
            catch
            {
                e.Cancel = true;
            }
        }

        protected override void workCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (!e.Cancelled)
                {
                    IList<AdMessage> list = (IList<AdMessage>)e.Result;

                    bool hasNewMessage = false;

                    // The loop stops at the first unread message, so MessageGot fires at most once
                    // per poll however many messages are unread. An empty list, or one with every
                    // message read, raises NoMessageGot instead.
                    foreach (AdMessage message in list)
                    {
                        if (!message.HasRead)
                        {
                            hasNewMessage = true;
                            if (MessageGot != null)
                            {
                                MessageGot(this, EventArgs.Empty);
                            }
                            break;
                        }
                    }

                    if (!hasNewMessage)
                    {
                        if (NoMessageGot != null)
                        {
                            NoMessageGot(this, EventArgs.Empty);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        public AdMessageMonitor(int timerSeed)
            : base(timerSeed)
        {
        }
    }
}
