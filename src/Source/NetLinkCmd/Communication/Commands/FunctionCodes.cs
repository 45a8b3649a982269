/*
 * Numeric function codes that identify request types; the internal set and the public App set give
 * LogOn, LoginOff and ModifyPassword the same values.
 */
using EPMTradeLib;

namespace Zalrilia.Apis.Communication
{
    internal enum LinkerCheckFunctionCode
    {
        None = 0,
        LogOn = 4,
        LoginOff = 2,
        ValidateServer = 999,
        ModifyPassword = 38
    }
    /// <summary>
    /// App端业务功能号
    /// </summary>
    public enum AppFunctionCode
    {
        Unknow = 0,
        LoginOff = 2,
        LogOn = 4,
        UserInfoQuery = 9,
        ModifyPassword = 38,
        End = 1000
    }
}
