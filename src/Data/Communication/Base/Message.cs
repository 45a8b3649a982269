/*
 * Base class for the message kinds. It holds the ID, title and content, which the constructor sets
 * once; derived classes add their own fields and their own storage.
 */
namespace Evvitor.PCCarer.Client.Framework.Communication
{
    /// <summary>
    /// 消息基类
    /// </summary>
    public abstract class Message
    {
        protected Message(int id, string title, string content)
        {
            ID = id;
            Title = title;
            Content = content;
        }

        public int ID { get; private set; }

        /// <summary>
        /// 标题
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// 内容
        /// </summary>
        public string Content { get; private set; }
    }
}
