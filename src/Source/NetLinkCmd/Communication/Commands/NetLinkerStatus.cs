/*
 * Link states as integers: negatives for start, error and disconnect, zero for none, positives for
 * connection, user, server and validation outcomes, plus End.
 */
namespace Zalrilia.Apis.Communication
{
    internal enum NetLinkerStatus
    {
        Start = -1000,
        Error = -100,
        Disconnect = -1,
        None = 0,
        Connected = 100,
        Skip = 101,
        UserNotLogOn = 102,
        UserAlreadyLogOn = 103,
        UserLosed = 104,
        ServerLosed = 111,

        ValidateSuccess = 198,
        ValidateFailed = 199,
        End = 1000
    }
}
