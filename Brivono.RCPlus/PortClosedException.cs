/*
 * An exception type that passes a message and the causing exception straight to the base Exception
 * and adds no members.
 */
using System;

namespace Brivono.RCPlus
{
    /// <summary>
    /// 写入过程中端口已关闭
    /// </summary>
    public class PortClosedException : Exception
    {
        public PortClosedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
