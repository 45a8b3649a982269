/*
 * Defines a framework exception that wraps an inner exception and tags it with an FwErrorType
 * category, whose only value marks communication errors.
 */
using System;

namespace Evvitor.PCCarer.Client.Framework
{
    /// <summary>
    /// 框架错误类型
    /// </summary>
    public enum FwErrorType
    {
        /// <summary>
        /// 通讯错误
        /// </summary>
        EM_ERROR_COMM
    }

    /// <summary>
    /// 框架异常
    /// </summary>
    public class FwException : Exception
    {
        public FwException(string message, Exception inner, FwErrorType type)
            : base(message, inner)
        {
            ErrorType = type;
        }

        public FwErrorType ErrorType { get; private set; }
    }
}
