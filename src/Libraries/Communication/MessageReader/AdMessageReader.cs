using System;
using System.Collections.Generic;
using System.ComponentModel;
using Evvitor.PCCarer.Client.Framework.Data;

using Evvitor.PCCarer.Client.Framework.Communication.MessageService;

namespace Evvitor.PCCarer.Client.Framework.Communication
{
    /// <summary>
    /// 广告消息监视器
    /// </summary>
    public class AdMessageReader : MessageMonitor
    {
        #region 读取远程消息操作         
        /// <summary>
        /// 从远程服务器获取消息对象
        /// </summary>
        /// <returns></returns>
        private IList<WebMessage> GetWebMessages(IList<int> escapedID)
        {
            // Stays null when the call fails, because the exception is swallowed here. doWork then
            // fails on the null list and reports a cancelled run.
            IList<WebMessage> webMessages= null;
            try
            {                
                using (MessageServiceSoapClient service = new MessageServiceSoapClient())
                {
                    ArrayOfInt ids = new ArrayOfInt();

                    // Every locally stored ad message ID is sent as escapedID, so the list grows
                    // with local storage.
                    foreach(int id in escapedID)
                    {
                        ids.Add(id);
                    }

                    WebMessage[] remoteMessages = service.GetMessages(ids);

                    webMessages = new List<WebMessage>();

                    foreach(WebMessage mes in remoteMessages)
                    {
                        webMessages.Add(mes);
                    }
                }
            }
            catch 
            { 
            };

            return webMessages;
        }
        #endregion

        /// <summary>
        /// Holds the four WebMessage fields that workCompleted turns into AdMessage objects.
        /// </summary>
        private struct _MessageInfo
        {
            public _MessageInfo(int id, string title, string content, string webLink)
            {
                ID = id; Title = title; Content = content; WebLink = webLink; 
            }

            public int ID;
            public string Title;
            public string Content;
            public string WebLink;
        } 

        /// <summary>
        /// Runs on the worker thread. It reads the local IDs, fetches remote messages and passes
        /// copies to workCompleted. Any failure, including an unreachable service, cancels the run.
        /// </summary>
        protected override void doWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                //1.  获取所有的本地消息
                IList<int> localMO = new List<int>();

                IList<AdMessage> localMessages = AdMessage.GetAll();

                foreach (AdMessage message in localMessages)
                {
                    localMO.Add(message.ID);
                }

                //2.  获取所有远程的消息
                IList<WebMessage> webMessages = GetWebMessages(localMO);

                List<_MessageInfo> messageInfos = new List<_MessageInfo>();

                foreach (WebMessage wMsg in webMessages)
                {
                    messageInfos.Add(new _MessageInfo(wMsg.ID, wMsg.Title, wMsg.Content, wMsg.WebLink));
                }

                e.Result = messageInfos;
                e.Cancel = false;
            }
            catch
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Each received message is stored unread with the current time before it is queued, so the
        /// next poll includes its ID in escapedID.
        /// </summary>
        protected override void workCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (!e.Cancelled)
                {
                    List<_MessageInfo> webMessages = (List<_MessageInfo>)e.Result;
                    IList<AdMessage> messages = new List<AdMessage>();

                    //将远程消息添加到本地并存储到数据库
                    foreach (_MessageInfo wMsg in webMessages)
                    {
                        AdMessage newMsg = new AdMessage(wMsg.ID, wMsg.Title, wMsg.Content, wMsg.WebLink, false, DateTime.Now);

                        newMsg.Insert();

                        messages.Add(newMsg);
                    }

                    // The messages are stored whether or not they are shown, because display still
                    // depends on GlobalProperty.Instance.PopupMessage.
                    MessageSender.ShowAdMessage(messages);
                }
            }
            catch
            {
            }
        }

        public AdMessageReader(int timerSeed)
            : base(timerSeed)
        {
        }
    }
}
