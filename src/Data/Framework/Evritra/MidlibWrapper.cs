/*
 * Declares the Midlib.dll entry points as static P/Invoke methods. Each one passes a STRINGPARAM
 * by reference for the library to fill and returns an int status, which DeviceID treats as success
 * only when it is 1.
 */
using System;
using System.Runtime.InteropServices;

namespace Evvitor.PCCarer.Client.Framework.Communication
{
    /// <summary>
    /// Midlib调用包装类
    /// </summary>
    abstract class MidlibWrapper
    {
        [DllImport("Midlib.dll")]
        public static extern int MID_GetPSN(ref STRINGPARAM StringParam);
        [DllImport("Midlib.dll")]
        public static extern int MID_GetUUID(ref STRINGPARAM StringParam);
        [DllImport("Midlib.dll")]
        public static extern int MID_GetMID(ref STRINGPARAM sType,ref STRINGPARAM StringParam);
        /// <summary>
        /// The managed name MID_GetHWID binds to the export MID_HWID through EntryPoint.
        /// </summary>
        [DllImport("Midlib.dll", EntryPoint = "MID_HWID")]
        public static extern int MID_GetHWID(ref Int32 hHWType, ref STRINGPARAM StringParam);
        [DllImport("Midlib.dll")]
        public static extern int MID_GetPCName(ref STRINGPARAM StringParam);
        [DllImport("midlib.dll")]
        public static extern int MID_GetProductVersion(ref STRINGPARAM StringParam);
        [DllImport("midlib.dll")]
        public static extern int MID_GetPNList(ref STRINGPARAM StringParam);
    }
}
