/*
 * Carries a link status change from NetLinker.ResponseNetEvents: the server the link is on or
 * falls back to, which may be null, and the NetEventType value as an int.
 */
using System;

namespace Zalrilia.Apis.Communication {
    using EPMTradeLib;
    using Data;

    /// <summary>
    /// 请求链路网络状态变化事件.
    /// </summary>
    public class NetEventsEventArgs :EventArgs {
        
        private ServerInfo m_serverInfo;

        private int m_code;

        public ServerInfo ServerInfo {
            get { return m_serverInfo; }
            set { m_serverInfo = value; }
        }
        public int Code {
            get { return m_code; }
        }

        public NetEventsEventArgs (ServerInfo ser, int code) {
            m_serverInfo = ser;
            m_code = code;
        }
    }

}
