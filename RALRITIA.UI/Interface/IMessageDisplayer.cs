/*
 * One output method taking a message plus optional arguments.
 */
using System;

namespace RALRITIA.UI.Interface
{
    /// <summary>
    /// 兼容各种输出消息的窗口...
    /// </summary>
    public interface IMessageDisplayer
    {
        void Console(string message, params object[] args);
    }
}
