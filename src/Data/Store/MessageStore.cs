/*
 * Keeps messages as child elements of a Messages root in Messages.xml in the application's base
 * directory. Each call takes the same lock and reloads the whole file. Saves and deletes rewrite
 * the file in full, so calls from this process never interleave.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Evvitor.PCCarer.Client.Framework.Data
{
    /// <summary>
    /// 本地消息库: 应用程序目录下的一个XML文件, 每条消息一个元素(元素名为消息类型, 以ID区分)
    /// </summary>
    public static class MessageStore
    {
        private static readonly object lockObject = new object();

        public static string FileName
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Messages.xml"); }
        }

        public static IList<XElement> Select(string kind)
        {
            lock (lockObject)
            {
                return Load().Elements(kind).ToList();
            }
        }

        /// <summary>
        /// 保存消息, 替换同类型同ID的消息
        /// </summary>
        public static void Save(XElement message)
        {
            lock (lockObject)
            {
                XElement root = Load();
                // Every element of the same kind and ID is removed before the new one is added, so
                // saving twice leaves one copy; the int cast throws if the element has no ID.
                Find(root, message.Name.LocalName, (int)message.Attribute("ID")).Remove();
                root.Add(message);
                root.Save(FileName);
            }
        }

        public static void Delete(string kind, int id)
        {
            lock (lockObject)
            {
                XElement root = Load();
                Find(root, kind, id).Remove();
                root.Save(FileName);
            }
        }

        public static int NextID(string kind)
        {
            lock (lockObject)
            {
                // Returns one more than the highest ID of that kind: with IDs 3 and 7 stored it
                // gives 8, and with none it gives 1.
                return Load().Elements(kind).Select(e => (int)e.Attribute("ID")).DefaultIfEmpty(0).Max() + 1;
            }
        }

        private static IEnumerable<XElement> Find(XElement root, string kind, int id)
        {
            return root.Elements(kind).Where(e => (int)e.Attribute("ID") == id).ToList();
        }

        private static XElement Load()
        {
            // A missing file acts as an empty store, and the first Save or Delete creates it.
            return File.Exists(FileName) ? XElement.Load(FileName) : new XElement("Messages");
        }
    }
}
