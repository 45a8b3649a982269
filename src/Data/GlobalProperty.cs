/*
 * Holds client settings in one shared instance, created when the class is first used. The instance
 * reads its initial values from appSettings, and both values can be changed at runtime.
 */
using System.Configuration;

namespace Evvitor.PCCarer.Client.Framework
{
    /// <summary>
    /// 客户端设置, 初值取自宿主程序的appSettings
    /// </summary>
    public class GlobalProperty
    {
        private static readonly GlobalProperty instance = new GlobalProperty();

        public static GlobalProperty Instance
        {
            get { return instance; }
        }

        private GlobalProperty()
        {
            // The comparison is exact and case-sensitive, so a missing key, "False" or any other
            // value leaves popups on.
            PopupMessage = ConfigurationManager.AppSettings["PopupMessage"] != "false";
            EvritraServerURL = ConfigurationManager.AppSettings["EvritraServerURL"];
        }

        /// <summary>
        /// 是否弹出消息(默认弹出)
        /// </summary>
        public bool PopupMessage { get; set; }

        /// <summary>
        /// Evritra机器信息服务器地址
        /// </summary>
        public string EvritraServerURL { get; set; }
    }
}
