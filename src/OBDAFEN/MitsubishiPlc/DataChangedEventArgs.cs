using System;

namespace OBDAFEN.MitsubishiPlc
{
    /// <summary>
    /// 数值发生变化的变量
    /// </summary>
    public class DataChangedEventArgs : EventArgs
    {
        /// <summary>
        /// 以变化的变量构造
        /// </summary>
        /// <param name="variables">数值发生变化的变量</param>
        public DataChangedEventArgs(Variable[] variables)
        {
            Variables = variables;
        }

        /// <summary>
        /// 数值发生变化的变量
        /// </summary>
        public Variable[] Variables { get; private set; }
    }

    /// <summary>
    /// 线路状态变化的通知
    /// </summary>
    public class vmTcpIpNotifyEventArgs : EventArgs
    {
    }
}
