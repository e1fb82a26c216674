namespace tons
{
    public static class ExtTools
    {
        /// <summary>
        /// The value's bytes, least significant first: 0x00112233 gives {33, 22, 11, 00}.
        /// </summary>
        public static byte[] Get4bytes(uint v)
        {
            return exTools.fConvert4bytes((int)v);
        }

        public static byte[] Get3bytes(uint v)
        {
            return new byte[] { (byte)v, (byte)(v >> 8), (byte)(v >> 16) };
        }

        public static byte[] Get2Bytes(ushort v)
        {
            return new byte[] { (byte)v, (byte)(v >> 8) };
        }

        /// <summary>
        /// A len of -1 runs to the end of the data.
        /// </summary>
        public static string GetHexStringFromBin(byte[] data, int start, int len)
        {
            return exTools.fGetHexFromBinary(data, start, len < 0 ? 0 : len);
        }

        public static byte[] GetBinFromHexString(string hex)
        {
            return exTools.fGetBinaryFromHex(hex);
        }

        public static string GetDateTimeString(DateTime dt, bool bWithTime)
        {
            return dt.ToString(bWithTime ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd");
        }
    }
}
