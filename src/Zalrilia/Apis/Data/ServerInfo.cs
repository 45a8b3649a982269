/*
 * Describes one server a link can connect to: its address, its port, whether it is the main or a
 * backup server, and which kind of link it serves. Both enums set their values explicitly,
 * starting at zero.
 */
namespace Zalrilia.Apis.Data {
    /// <summary>
    /// 服务器级别: 主服务器或备份服务器.
    /// </summary>
    public enum ServerLevel {
        Main = 0,
        Backup = 1
    }

    /// <summary>
    /// 链路类型: 应用(客户端)链路, 密码修改服务链路, 需要校验码验证的行情链路.
    /// </summary>
    public enum ServerType {
        Application = 0,
        Password = 1,
        Quote = 2
    }

    /// <summary>
    /// 链路可连接的一个服务器.
    /// </summary>
    public class ServerInfo {
        public ServerInfo(string address, short port, ServerLevel level, ServerType serverType) {
            Address = address;
            Port = port;
            Level = level;
            ServerType = serverType;
        }

        public string Address { get; set; }
        /// <summary>
        /// Stored as a short, so the largest port it can hold is 32767.
        /// </summary>
        public short Port { get; set; }
        public ServerLevel Level { get; set; }
        public ServerType ServerType { get; set; }
    }
}
