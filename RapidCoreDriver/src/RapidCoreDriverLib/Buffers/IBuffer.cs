namespace RapidCoreDriverLib.Buffers
{
    /// <summary>
    /// A byte link to one unit.
    /// </summary>
    internal interface IBuffer
    {
        /// <summary>
        /// Opens the unit with this D2XX serial number. True on failure.
        /// </summary>
        bool Init(string SerialNumber);

        void Write(byte[] Data);

        /// <summary>
        /// Reads up to Data.Length bytes, waiting at most the read timeout; returns how many came.
        /// </summary>
        int Read(byte[] Data);
    }
}
