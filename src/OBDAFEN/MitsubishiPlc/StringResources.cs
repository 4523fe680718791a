namespace OBDAFEN.MitsubishiPlc
{
    /// <summary>
    /// The product's hidden string table, which the device address parsers and some error messages
    /// read by offset. By the project's rule it is neither decoded nor replaced by plain text, so
    /// every lookup gives null: the parsers refuse every device address, and no read or write
    /// frame reaches a PLC.
    /// </summary>
    internal sealed class StringResources
    {
        /// <summary>
        /// The table as the 1E parser reads it.
        /// </summary>
        public static readonly StringResources Table = new StringResources();

        /// <summary>
        /// The same table as the 3E/4E parser reads it.
        /// </summary>
        public static readonly StringResources Decoder = Table;

        private StringResources()
        {
        }

        /// <summary>
        /// The string at that offset; null, since the table is not decoded.
        /// </summary>
        public string Get(int offset)
        {
            return null;
        }
    }
}
