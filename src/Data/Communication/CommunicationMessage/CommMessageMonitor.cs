/*
 * Polls for communication messages and hands each non-empty batch to
 * MessageSender.ShowRemindMessage, which schedules the messages as reminders.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Evvitor.PCCarer.Client.Framework.Communication
{
    public class CommMessageMonitor : MessageMonitor
    {
        protected override void doWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                IList<CommunicationMessage> messages = CommunicationMessage.GetCommMessageList();
                e.Result = messages;
                // An empty list is marked cancelled, so workCompleted does nothing with it, and a
                // failed fetch is handled the same way.
                e.Cancel = (messages.Count == 0);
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
                    IList<CommunicationMessage> list = (IList<CommunicationMessage>)e.Result;

                    List<CommunicationMessage> _readedList = new List<CommunicationMessage>();

                    foreach (CommunicationMessage message in _readedList)
                    {
                        list.Remove(message);
                    }

                    // Any exception from the cast or the hand-off is swallowed and the batch is
                    // dropped; the next poll fetches the list again.
                    MessageSender.ShowRemindMessage(list);                    
                }
            }
            catch
            {
            }
        }

        public CommMessageMonitor(int timerSeed)
            : base(timerSeed)
        {
        }
    }
}
