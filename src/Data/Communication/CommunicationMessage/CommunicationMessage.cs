/*
 * Represents a notice or reminder message that names a program and an argument to run, plus a
 * reminder delay in minutes, kept in the local message store as CommunicationMessage elements.
 * CreateMessage takes the next ID for this kind, builds the object and writes its element.
 * GetCommMessageList reads every such element back into an object. Delete removes the stored
 * element with this ID. The element is written only at creation; no instance method saves later
 * changes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Evvitor.PCCarer.Client.Framework.Data;

namespace Evvitor.PCCarer.Client.Framework.Communication
{
    /// <summary>
    /// 公告/提醒消息: 确认后运行指定程序
    /// </summary>
    public class CommunicationMessage : Message
    {
        private const string Kind = "CommunicationMessage";

        public CommunicationMessage(int id, string title, string content, string processFile, string argument, int remindInMinute)
            : base(id, title, content)
        {
            ProcessFile = processFile;
            Argument = argument;
            RemindInMinute = remindInMinute;
        }

        /// <summary>
        /// 确认后运行的程序
        /// </summary>
        public string ProcessFile { get; private set; }

        /// <summary>
        /// 程序参数
        /// </summary>
        public string Argument { get; private set; }

        /// <summary>
        /// 几分钟后提醒
        /// </summary>
        public int RemindInMinute { get; private set; }

        /// <summary>
        /// 从本地消息库删除
        /// </summary>
        public void Delete()
        {
            // Removes every stored element of this kind with this ID; if none exists nothing is
            // removed, but the file is still rewritten.
            MessageStore.Delete(Kind, ID);
        }

        public static IList<CommunicationMessage> GetCommMessageList()
        {
            // The int cast throws if RemindInMinute is missing or not a number; a missing
            // ProcessFile or Argument reads as null.
            return MessageStore.Select(Kind).Select(e => new CommunicationMessage((int)e.Attribute("ID"), (string)e.Attribute("Title"),
                (string)e.Attribute("Content"), (string)e.Attribute("ProcessFile"), (string)e.Attribute("Argument"),
                (int)e.Attribute("RemindInMinute"))).ToList();
        }

        /// <summary>
        /// 创建一条消息并存入本地消息库
        /// </summary>
        public static CommunicationMessage CreateMessage(string title, string content, string processFile, string argument, int remindInMinute)
        {
            CommunicationMessage message = new CommunicationMessage(MessageStore.NextID(Kind), title, content, processFile, argument, remindInMinute);
            // A null processFile or argument is stored as an empty string, while the returned
            // object keeps the null, so it can differ from what GetCommMessageList later returns.
            MessageStore.Save(new XElement(Kind, new XAttribute("ID", message.ID), new XAttribute("Title", title),
                new XAttribute("Content", content), new XAttribute("ProcessFile", processFile ?? string.Empty),
                new XAttribute("Argument", argument ?? string.Empty), new XAttribute("RemindInMinute", remindInMinute)));
            return message;
        }
    }
}
