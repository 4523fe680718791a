/*
 * Reads and writes PLC device values as MC1E binary frames. Each public read or write first splits
 * a text address into a DeviceCode and a number, then packs the values into bytes and hands them
 * to one of four core senders: SendBitWrite, ReadBitsCore, WriteBytesCore or ReadWordsCore. Each
 * core builds an eight-byte body and lets the shared McRequestContext prefix the sub-header, PC
 * number and monitoring timer before sending it through the vmMelsecClient. The reply's end code
 * is returned to the caller, and its data bytes, held in the context's ResponseData, are decoded
 * low byte first. A zero return means the values were decoded; on any other value the out arrays
 * hold zeros or false and strings are empty.
 */
using System;
using System.Collections.Generic;
using System.Text;
using OBDAFEN.PubVarFuncs;
using OBDAFEN.MitsubishiPlc;
using McRequestModel;


namespace Mc1EProtocol
{
    //This class will send and recieve values to and from the Mitsubishi PLC
    //based off of information found in the MC Protocol User Manual.
    internal partial class MelsecDeviceAccessor
    {
        /// <summary>
        /// Transport that carries frames to the PLC and returns the reply; SendAndValidate also
        /// writes its ErrMsg when a reply fails the header check.
        /// </summary>
        private vmMelsecClient client;

        public McFrame Frame { get; set; }

        /// <summary>
        /// One context serves every request on this accessor, so each call overwrites its end code
        /// and ResponseData; the data of one reply must be read before the next request is sent.
        /// </summary>
        private McRequestContext RequestContext { get; set; }

        public MelsecDeviceAccessor(vmMelsecClient melsecClient)
        {
            client = melsecClient;
            Frame = McFrame.MC1E;
            RequestContext = new McRequestContext();
        }

        public int WriteBits(string address, bool[] values)
        {
            DeviceCode deviceCode;
            int deviceNumber;
            // ParseDeviceAddress throws on an unknown prefix or a bad number before anything is
            // sent.
            ParseDeviceAddress(address, out deviceCode, out deviceNumber);
            return SendBitWrite(deviceCode, deviceNumber, values);
        }

        public int SendBitWrite(DeviceCode deviceCode, int deviceNumber, bool[] values)
        {
            int code = (int)deviceCode;
            // Body layout shared by all four core senders: the device number in four bytes low
            // byte first, the device code in two bytes, then the point count in one byte and a
            // zero byte.
            List<byte> request = new List<byte>(8) { (byte)deviceNumber, (byte)(deviceNumber >> 8), (byte)(deviceNumber >> 16), (byte)(deviceNumber >> 24), (byte)code, (byte)(code >> 8), (byte)values.Length, 0 };
            // Two points share each data byte, the even-index point in the high nibble and the
            // next one in the low nibble; for {true, false, true} the loop adds 0x10 after the
            // second point, and the third point is added as 0x10 below.
            byte packed = 0;
            int index = 0;
            while (index < values.Length)
            {
                if (index % 2 == 0)
                {
                    packed = values[index] ? (byte)1 : (byte)0;
                    packed <<= 4;
                }
                else
                {
                    packed = (byte)(packed | (values[index] ? 1 : 0));
                    request.Add(packed);
                }
                index++;
            }
            // An odd count leaves the last point in packed without a partner, so it goes out alone
            // in the high nibble.
            if (index % 2 != 0)
            {
                request.Add(packed);
            }
            // Sub-header 2 marks this as a bit write; the reply is expected to echo it with the
            // top bit set.
            byte[] frame = RequestContext.BuildRequest(2, request.ToArray());
            byte[] response = SendAndValidate(frame);
            int endCode = RequestContext.ParseResponse(response);
            return endCode;
        }

        public int ReadBits(string address, byte count, out bool[] values)
        {
            DeviceCode deviceCode;
            int deviceNumber;
            ParseDeviceAddress(address, out deviceCode, out deviceNumber);
            return ReadBitsCore(deviceCode, deviceNumber, count, out values);
        }

        public int ReadBitsCore(DeviceCode deviceCode, int deviceNumber, int count, out bool[] values)
        {
            // values is allocated before sending, so the caller always gets count entries, all
            // false unless the read succeeds.
            values = new bool[count];
            int code = (int)deviceCode;
            List<byte> request = new List<byte>(6) { (byte)deviceNumber, (byte)(deviceNumber >> 8), (byte)(deviceNumber >> 16), (byte)(deviceNumber >> 24), (byte)code, (byte)(code >> 8), (byte)count, 0 };
            // Sub-header 0 requests a bit read of count points.
            byte[] frame = RequestContext.BuildRequest(0, request.ToArray());
            byte[] response = SendAndValidate(frame);
            byte endCode = RequestContext.ParseResponse(response);
            byte[] data = RequestContext.ResponseData;
            // With no reply data every point stays false.
            if (data != null && data.Length != 0)
            {
                for (int i = 0; i < count; i++)
                {
                    // Bits come back packed the way SendBitWrite sends them: point i sits in byte
                    // i / 2, in the high nibble for even i and the low nibble for odd i, so point
                    // 3 is bit 0 of data[1].
                    if (i % 2 == 0)
                    {
                        // The endCode test keeps every point false on a failed reply, even though
                        // ResponseData may still hold bytes from an earlier call.
                        values[i] = endCode == 0 && ((data[i / 2] >> 4) & 1) != 0;
                    }
                    else
                    {
                        values[i] = endCode == 0 && (data[i / 2] & 1) != 0;
                    }
                }
            }
            return endCode;
        }

        public int WriteUInt16s(string address, ushort[] values)
        {
            DeviceCode deviceCode;
            int deviceNumber;
            ParseDeviceAddress(address, out deviceCode, out deviceNumber);
            // Each 16-bit value becomes two bytes, low byte first, so one value fills one device
            // word.
            byte[] data = new byte[values.Length * 2];
            for (int i = 0, j = 0; i < values.Length; i++)
            {
                data[j++] = (byte)values[i];
                data[j++] = (byte)(values[i] >> 8);
            }
            return WriteBytesCore(deviceCode, deviceNumber, data);
        }

        public int WriteInt16s(string address, short[] values)
        {
            DeviceCode deviceCode;
            int deviceNumber;
            ParseDeviceAddress(address, out deviceCode, out deviceNumber);
            // Same layout as WriteUInt16s; the cast to byte keeps the two's-complement bits, so -1
            // is written as 0xFF 0xFF.
            byte[] data = new byte[values.Length * 2];
            for (int i = 0, j = 0; i < values.Length; i++)
            {
                data[j++] = (byte)values[i];
                data[j++] = (byte)(values[i] >> 8);
            }
            return WriteBytesCore(deviceCode, deviceNumber, data);
        }

        public int WriteUInt32s(string address, uint[] values)
        {
            DeviceCode deviceCode;
            int deviceNumber;
            ParseDeviceAddress(address, out deviceCode, out deviceNumber);
            // Each 32-bit value takes four bytes, low byte first, so it spans two consecutive
            // device words with the low word at the lower number; 0x12345678 is sent as 78 56 34
            // 12.
            byte[] data = new byte[values.Length * 4];
            for (int i = 0, j = 0; i < values.Length; i++)
            {
                data[j++] = (byte)values[i];
                data[j++] = (byte)(values[i] >> 8);
                data[j++] = (byte)(values[i] >> 16);
                data[j++] = (byte)(values[i] >> 24);
            }
            return WriteBytesCore(deviceCode, deviceNumber, data);
        }

        public int WriteInt32s(string address, int[] values)
        {
            DeviceCode deviceCode;
            int deviceNumber;
            ParseDeviceAddress(address, out deviceCode, out deviceNumber);
            // Signed values use the same four-byte, low-first layout as WriteUInt32s.
            byte[] data = new byte[values.Length * 4];
            for (int i = 0, j = 0; i < values.Length; i++)
            {
                data[j++] = (byte)values[i];
                data[j++] = (byte)(values[i] >> 8);
                data[j++] = (byte)(values[i] >> 16);
                data[j++] = (byte)(values[i] >> 24);
            }
            return WriteBytesCore(deviceCode, deviceNumber, data);
        }

        public int WriteSingles(string address, float[] values)
        {
            DeviceCode deviceCode;
            int deviceNumber;
            ParseDeviceAddress(address, out deviceCode, out deviceNumber);
            byte[] data = new byte[values.Length * 4];
            for (int i = 0, j = 0; i < values.Length; i++)
            {
                // BitConverter uses the host byte order, which on little-endian machines matches
                // the low-byte-first layout of the integer writers; each float fills two device
                // words.
                byte[] bytes = BitConverter.GetBytes(values[i]);
                bytes.CopyTo(data, j);
                j += 4;
            }
            return WriteBytesCore(deviceCode, deviceNumber, data);
        }

        public int WriteDoubles(string address, double[] values)
        {
            DeviceCode deviceCode;
            int deviceNumber;
            ParseDeviceAddress(address, out deviceCode, out deviceNumber);
            byte[] data = new byte[values.Length * 8];
            for (int i = 0, j = 0; i < values.Length; i++)
            {
                // Each double fills eight bytes, that is four device words.
                byte[] bytes = BitConverter.GetBytes(values[i]);
                bytes.CopyTo(data, j);
                j += 8;
            }
            return WriteBytesCore(deviceCode, deviceNumber, data);
        }

        public int WriteString(string address, string value, bool ascii)
        {
            DeviceCode deviceCode;
            int deviceNumber;
            ParseDeviceAddress(address, out deviceCode, out deviceNumber);
            byte[] data;
            // ASCII gives one byte per character and two characters per word, while UTF-16 gives
            // one word per character; no terminator is added.
            if (ascii)
                data = Encoding.ASCII.GetBytes(value);
            else
                data = Encoding.Unicode.GetBytes(value);
            return WriteBytesCore(deviceCode, deviceNumber, data);
        }

        public int WriteBytesCore(DeviceCode deviceCode, int deviceNumber, byte[] data)
        {
            int code = (int)deviceCode;
            // Words are rounded up: 5 bytes give (5 + 1) >> 1 = 3 words, and the pad byte added
            // below fills the last word's high byte.
            int wordCount = (data.Length + 1) >> 1;
            List<byte> request = new List<byte>(8) { (byte)deviceNumber, (byte)(deviceNumber >> 8), (byte)(deviceNumber >> 16), (byte)(deviceNumber >> 24), (byte)code, (byte)(code >> 8), (byte)wordCount, 0 };
            request.AddRange(data);
            if (data.Length % 2 == 1)
                request.Add(0);
            // Sub-header 3 marks a word write, with the data following the eight-byte body header.
            byte[] frame = RequestContext.BuildRequest(3, request.ToArray());
            byte[] response = SendAndValidate(frame);
            int endCode = RequestContext.ParseResponse(response);
            return endCode;
        }

        public int ReadUInt16s(string address, int count, out ushort[] values)
        {
            DeviceCode deviceCode;
            int deviceNumber;
            ParseDeviceAddress(address, out deviceCode, out deviceNumber);
            byte[] data;
            // count * 2 bytes are asked for, one word per value.
            int result = ReadWordsCore(deviceCode, deviceNumber, count * 2, out data);
            values = new ushort[count];
            for (int i = 0; i < count; i++)
                values[i] = result == 0 ? BitConverter.ToUInt16(data, i * 2) : (ushort)0;
            return result;
        }

        public int ReadUInt32s(string address, int count, out uint[] values)
        {
            DeviceCode deviceCode;
            int deviceNumber;
            ParseDeviceAddress(address, out deviceCode, out deviceNumber);
            byte[] data;
            // Two words per value; ToUInt32 combines the four bytes in host byte order.
            int result = ReadWordsCore(deviceCode, deviceNumber, count * 4, out data);
            values = new uint[count];
            for (int i = 0; i < count; i++)
                values[i] = result == 0 ? BitConverter.ToUInt32(data, i * 4) : 0u;
            return result;
        }

        public int ReadInt16s(string address, int count, out short[] values)
        {
            DeviceCode deviceCode;
            int deviceNumber;
            ParseDeviceAddress(address, out deviceCode, out deviceNumber);
            byte[] data;
            int result = ReadWordsCore(deviceCode, deviceNumber, count * 2, out data);
            values = new short[count];
            for (int i = 0; i < count; i++)
                values[i] = result == 0 ? BitConverter.ToInt16(data, i * 2) : (short)0;
            return result;
        }

        public int ReadInt32s(string address, int count, out int[] values)
        {
            DeviceCode deviceCode;
            int deviceNumber;
            ParseDeviceAddress(address, out deviceCode, out deviceNumber);
            byte[] data;
            // Two words per value, decoded the same way as ReadUInt32s but as signed.
            int result = ReadWordsCore(deviceCode, deviceNumber, count * 4, out data);
            values = new int[count];
            for (int i = 0; i < count; i++)
                values[i] = result == 0 ? BitConverter.ToInt32(data, i * 4) : 0;
            return result;
        }

        public int ReadSingles(string address, int count, out float[] values)
        {
            DeviceCode deviceCode;
            int deviceNumber;
            ParseDeviceAddress(address, out deviceCode, out deviceNumber);
            byte[] data;
            // Two words per float, rebuilt from the same four-byte layout WriteSingles sends.
            int result = ReadWordsCore(deviceCode, deviceNumber, count * 4, out data);
            values = new float[count];
            for (int i = 0; i < count; i++)
                values[i] = result == 0 ? BitConverter.ToSingle(data, i * 4) : 0f;
            return result;
        }

        public int ReadDoubles(string address, int count, out double[] values)
        {
            DeviceCode deviceCode;
            int deviceNumber;
            ParseDeviceAddress(address, out deviceCode, out deviceNumber);
            byte[] data;
            // Four words per double.
            int result = ReadWordsCore(deviceCode, deviceNumber, count * 8, out data);
            values = new double[count];
            for (int i = 0; i < count; i++)
                values[i] = result == 0 ? BitConverter.ToDouble(data, i * 8) : 0d;
            return result;
        }

        public int ReadString(string address, int length, out string value, bool ascii)
        {
            DeviceCode deviceCode;
            int deviceNumber;
            ParseDeviceAddress(address, out deviceCode, out deviceNumber);
            byte[] data;
            int result;
            if (ascii)
            {
                // For ASCII, length is the byte count; an odd length still reads a whole last
                // word, and ReadWordsCore drops its extra byte.
                result = ReadWordsCore(deviceCode, deviceNumber, length, out data);
                value = result == 0 ? Encoding.ASCII.GetString(data) : "";
            }
            else
            {
                // For UTF-16 each character takes two bytes, so length characters need length * 2
                // bytes; zero bytes read come back as '\0' characters and do not end the string.
                result = ReadWordsCore(deviceCode, deviceNumber, length * 2, out data);
                value = result == 0 ? Encoding.Unicode.GetString(data) : "";
            }
            return result;
        }

        public int ReadWordsCore(DeviceCode deviceCode, int deviceNumber, int byteCount, out byte[] data)
        {
            int code = (int)deviceCode;
            // The word count rounds up, so 3 bytes ask for 2 words.
            int wordCount = (byteCount + 1) >> 1;
            List<byte> request = new List<byte>(8) { (byte)deviceNumber, (byte)(deviceNumber >> 8), (byte)(deviceNumber >> 16), (byte)(deviceNumber >> 24), (byte)code, (byte)(code >> 8), (byte)wordCount, 0 };
            // Sub-header 1 marks a word read.
            byte[] frame = RequestContext.BuildRequest(1, request.ToArray());
            byte[] response = SendAndValidate(frame);
            int endCode = RequestContext.ParseResponse(response);
            // data is always byteCount long; if the reply carries fewer bytes the rest stay zero,
            // and reply bytes past byteCount are dropped.
            data = new byte[byteCount];
            for (int i = 0; i < byteCount && i < RequestContext.ResponseData.Length; i++)
                data[i] = RequestContext.ResponseData[i];
            return endCode;
        }

        public static DeviceCode ParseDeviceCode(string prefix)
        {
            // Table entries are compared in order and the first match wins, and a prefix matching
            // none of the ten returns DeviceCode.CC; ParseDeviceAddress only passes prefixes that
            // match one of the ten, so CC comes back only from direct calls.
            if (prefix == StringResources.Table.Get(0)) return DeviceCode.M;
            if (prefix == StringResources.Table.Get(6)) return DeviceCode.S;
            if (prefix == StringResources.Table.Get(12)) return DeviceCode.X;
            if (prefix == StringResources.Table.Get(18)) return DeviceCode.Y;
            if (prefix == StringResources.Table.Get(24)) return DeviceCode.D;
            if (prefix == StringResources.Table.Get(30)) return DeviceCode.R;
            if (prefix == StringResources.Table.Get(36)) return DeviceCode.TS;
            if (prefix == StringResources.Table.Get(44)) return DeviceCode.TN;
            if (prefix == StringResources.Table.Get(52)) return DeviceCode.CS;
            if (prefix == StringResources.Table.Get(60)) return DeviceCode.CN;
            return DeviceCode.CC;
        }

        public static bool IsBitDevice(DeviceCode deviceCode)
        {
            // Every code except D and R counts as a bit device.
            return deviceCode != DeviceCode.D && deviceCode != DeviceCode.R;
        }

        public static bool IsHexAddressed(DeviceCode deviceCode)
        {
            // Only X and Y numbers are read as hexadecimal by ParseDeviceAddress.
            return deviceCode == DeviceCode.X || deviceCode == DeviceCode.Y;
        }

        public static void ParseDeviceAddress(string address, out DeviceCode deviceCode, out int deviceNumber)
        {
            // Uppercasing lets lowercase addresses match the table entries; an empty address
            // throws from Substring before any check.
            string upper = address.ToUpper();
            string number;
            string prefix = upper.Substring(0, 1);
            // A first character matching one of these six entries is the whole prefix, and the
            // rest of the address is the number.
            if (prefix == StringResources.Table.Get(0) || prefix == StringResources.Table.Get(6) || prefix == StringResources.Table.Get(12)
                || prefix == StringResources.Table.Get(18) || prefix == StringResources.Table.Get(24) || prefix == StringResources.Table.Get(30))
            {
                number = upper.Length > 0 ? upper.Substring(1) : "";
            }
            else if (prefix == StringResources.Table.Get(68))
            {
                // Entries 68 and 74 are lead characters of two-character prefixes; the first two
                // characters must then match one of the two allowed pairs, otherwise the same
                // exception as for an unknown prefix is thrown.
                prefix = upper.Substring(0, 2);
                if (prefix != StringResources.Table.Get(60) && prefix != StringResources.Table.Get(52))
                    throw new Exception(StringResources.Table.Get(80));
                number = upper.Substring(2);
            }
            else if (prefix == StringResources.Table.Get(74))
            {
                prefix = upper.Substring(0, 2);
                if (prefix != StringResources.Table.Get(44) && prefix != StringResources.Table.Get(36))
                    throw new Exception(StringResources.Table.Get(80));
                number = upper.Substring(2);
            }
            else
            {
                throw new Exception(StringResources.Table.Get(80));
            }
            deviceCode = ParseDeviceCode(prefix);
            // For X and Y a remainder of 1F gives 31; for other codes the same text, or an empty
            // remainder, makes Convert.ToInt32 throw FormatException.
            deviceNumber = IsHexAddressed(deviceCode) ? Convert.ToInt32(number, 16) : Convert.ToInt32(number);
        }

        protected byte[] SendFrame(byte[] frame)
        {
            // Within this class every core sender reaches the client through SendAndValidate,
            // which calls this.
            return client.SendAndWaitResponse(frame);
        }

        private byte[] SendAndValidate(byte[] frame)
        {
            byte[] response = SendFrame(frame);
            // A reply fails the check when it is shorter than two bytes, when its first byte is
            // not the request's sub-header with bit 7 set (0x81 for a word read), or when its
            // second byte is nonzero. A failure only sets the client's ErrMsg to the reply in hex;
            // the reply is still returned and parsed, so the caller learns of the failure from the
            // end code.
            if (RequestContext.IsResponseInvalid(frame, response))
                client.ErrMsg = StringResources.Table.Get(114) + vmPubVarFuncs.BytesToHexString(response, true);
            return response;
        }
    }

}
