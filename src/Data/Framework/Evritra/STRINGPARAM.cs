/*
 * Marshals inline as a fixed 256-character ANSI buffer for native calls, so it holds at most 255
 * characters plus the terminating null.
 */
using System.Runtime.InteropServices;

namespace Evvitor.PCCarer.Client.Framework.Communication
{
    /// <summary>
    /// Midlib的字符串参数: 由Midlib填写的定长ANSI字符串缓冲区
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct STRINGPARAM
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string StringParam;
    }
}
