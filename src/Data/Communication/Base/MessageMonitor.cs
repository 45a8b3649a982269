/*
 * Base for pollers that run one fetch at a time on a timer. Each tick of a Windows Forms timer
 * starts a BackgroundWorker whose DoWork and RunWorkerCompleted are the subclass's doWork and
 * workCompleted. Polling begins as soon as the constructor runs.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.ServiceModel;

namespace Evvitor.PCCarer.Client.Framework.Communication
{
    /// <summary>
    /// 消息监视器
    /// </summary>
    public abstract class MessageMonitor : IDisposable
    {
        private Timer timer = null;
        private System.ComponentModel.BackgroundWorker worker = null;

        /// <summary>
        /// 消息监视器
        /// </summary>
        /// <param name="timerSeed">监视时间间隔</param>
        protected MessageMonitor(int timerSeed)
        {
            timer = new Timer();
            worker = new System.ComponentModel.BackgroundWorker();

            worker.DoWork += new DoWorkEventHandler(doWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(workCompleted);
            timer.Tick += new EventHandler(startSyncWork);
            // timerSeed is the poll interval in milliseconds, and the Windows Forms timer rejects
            // values below 1.
            timer.Interval = timerSeed;
            timer.Enabled = true;

            timer.Start();
        }

        private void startSyncWork(object sender,EventArgs e)
        {
            // A tick that arrives while a poll is still running is skipped, so a slow fetch never
            // overlaps the next one.
            if (!worker.IsBusy)
            {
                worker.RunWorkerAsync(); 
            }
        }

        protected abstract void doWork(object sender, DoWorkEventArgs e);
        protected abstract void workCompleted(object sender, RunWorkerCompletedEventArgs e);

        #region IDisposable 成员

        public void Dispose()
        {
            // Disposing the timer ends further ticks, but a poll already running is left to
            // finish.
            if (timer != null) timer.Dispose();
        }

        #endregion
    }
}
