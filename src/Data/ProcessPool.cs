/*
 * Starts an external program with an argument string through one shared instance and returns the
 * Process; it keeps no record of what it started.
 */
using System.Diagnostics;

namespace Evvitor.PCCarer.Client.Framework
{
    /// <summary>
    /// 启动外部程序
    /// </summary>
    public class ProcessPool
    {
        private static readonly ProcessPool instance = new ProcessPool();

        public static ProcessPool Instance
        {
            get { return instance; }
        }

        public Process StartProcess(string file, string argument)
        {
            return Process.Start(file, argument);
        }
    }
}
