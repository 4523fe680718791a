using System;


namespace OBDAFEN.MitsubishiPlc
{
    /// <summary>
    /// Message frame version.
    /// </summary>
    public enum McFrame
    {
        /// <summary>
        /// Version 1.
        /// </summary>
        MC1E,
        /// <summary>
        /// Version 3.
        /// </summary>
        MC3E,
        /// <summary>
        /// Version 4.
        /// </summary>
        MC4E
    }
}
