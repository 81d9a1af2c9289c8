/*
 * Blocks the calling thread for the given milliseconds by passing them straight to Thread.Sleep.
 */
using System.Threading;

namespace Raldalin.Infrastructure.Utilities
{
    /// <summary>
    /// 线程工具
    /// </summary>
    public static class ThreadHelper
    {
        /// <summary>
        /// 当前线程休眠指定毫秒
        /// </summary>
        public static void Sleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }
    }
}
