/*
 * Numeric kinds of connection event: timeout, enabled, disabled, user logon.
 */
namespace Zalrilia.Apis.Communication
{
    public enum NetEventType
    {
        ConnectTimeout = 0,
        Enabled = 1,
        Disabled = 2,
        UserLogOn = 3
    }
}
