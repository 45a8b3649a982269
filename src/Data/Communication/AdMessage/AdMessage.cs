/*
 * Represents an advertisement message with a link, a read flag and a timestamp, kept in the local
 * message store as AdMessage elements whose attributes mirror the properties. CreateMessage takes
 * the next ID for this kind, stamps the current time, marks the message unread and saves it. Read
 * sets the flag and saves again, which replaces the stored element with the same ID. GetAll turns
 * every stored element back into an object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Evvitor.PCCarer.Client.Framework.Data;

namespace Evvitor.PCCarer.Client.Framework.Communication
{
    /// <summary>
    /// 广告消息
    /// </summary>
    public class AdMessage : Message
    {
        private const string Kind = "AdMessage";

        public AdMessage(int id, string title, string content, string webLink, bool hasRead, DateTime time)
            : base(id, title, content)
        {
            WebLink = webLink;
            HasRead = hasRead;
            Time = time;
        }

        /// <summary>
        /// 链接URL
        /// </summary>
        public string WebLink { get; private set; }

        /// <summary>
        /// 是否已读
        /// </summary>
        public bool HasRead { get; private set; }

        public DateTime Time { get; private set; }

        /// <summary>
        /// 存入本地消息库(同ID的消息被替换)
        /// </summary>
        public void Insert()
        {
            // A null WebLink is written as an empty string, so after a reload it comes back empty
            // rather than null.
            MessageStore.Save(new XElement(Kind, new XAttribute("ID", ID), new XAttribute("Title", Title),
                new XAttribute("Content", Content), new XAttribute("WebLink", WebLink ?? string.Empty),
                new XAttribute("HasRead", HasRead), new XAttribute("Time", Time)));
        }

        /// <summary>
        /// 标记为已读
        /// </summary>
        public void Read()
        {
            HasRead = true;
            Insert();
        }

        public static IList<AdMessage> GetAll()
        {
            // The int, bool and DateTime casts throw if ID, HasRead or Time is missing from an
            // element; a missing Title, Content or WebLink reads as null.
            return MessageStore.Select(Kind).Select(e => new AdMessage((int)e.Attribute("ID"), (string)e.Attribute("Title"),
                (string)e.Attribute("Content"), (string)e.Attribute("WebLink"), (bool)e.Attribute("HasRead"),
                (DateTime)e.Attribute("Time"))).ToList();
        }

        public static IList<AdMessage> GetAdMessageList()
        {
            return GetAll();
        }

        /// <summary>
        /// 创建一条未读的广告消息并存入本地消息库
        /// </summary>
        public static AdMessage CreateMessage(string title, string content, string linkURL)
        {
            // IDs are counted per kind: one more than the highest stored AdMessage ID, or 1 when
            // none is stored.
            AdMessage message = new AdMessage(MessageStore.NextID(Kind), title, content, linkURL, false, DateTime.Now);
            message.Insert();
            return message;
        }
    }
}
