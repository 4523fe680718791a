namespace Mc1EProtocol
{
    internal partial class MelsecDeviceAccessor
    {
        /// <summary>
        /// 1E device codes, sent as two bytes low byte first.
        /// </summary>
        public enum DeviceCode
        {
            M = 0x4D20,
            S = 0x5320,
            X = 0x5820,
            Y = 0x5920,
            D = 0x4420,
            R = 0x5220,
            TS = 0x5453,
            TN = 0x544E,
            CS = 0x4353,
            CN = 0x434E,
            CC = 0x4343
        }
    }
}
