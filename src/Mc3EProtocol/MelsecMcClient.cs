/*
 * Turns text addresses into a device code and point number, packs them into request payloads, and
 * exchanges them through the wrapped client, using the codec to build requests and parse replies.
 * Every request starts with the same 6-byte header: the point's low 24 bits low byte first, one
 * byte of device code, then a 16-bit count. Typed readers and writers turn values into
 * little-endian byte arrays and pass them to WriteBytesByCode or ReadBytesByCode. Bit methods pack
 * two points per byte instead. Each read takes the int from ParseResponse as its result and treats
 * 0 as success, then takes the reply data from state the shared Codec holds.
 */
using System;
using System.Collections.Generic;
using McProtocol;
using OBDAFEN.MitsubishiPlc;

namespace Mc3EProtocol
{
	internal partial class MelsecMcClient
	{
		/// <summary>
		/// Frame is set before the codec because the codec is built from Frame; swapping the
		/// two lines would hand the codec the property's default frame instead of MC3E.
		/// </summary>
		public MelsecMcClient(vmMelsecClient client)
		{
			this.client = client;
			this.Frame = McFrame.MC3E;
			this.Codec = new McFrameCodec(this.Frame);
		}

		/// <summary>
		/// Only the address parsing happens here; a malformed or unknown address throws from
		/// ParseDeviceAddress before anything is sent.
		/// </summary>
		public int WriteBits(string address, bool[] values)
		{
			DeviceCode devicecode;
			int devicepoint;
			ParseDeviceAddress(address, out devicecode, out devicepoint);
			return this.WriteBitsByCode(devicecode, devicepoint, values);
		}

		/// <summary>
		/// The count field holds the number of points, not bytes, and only its low 16 bits are
		/// sent; a point of 0x012345 goes out as 45 23 01.
		/// </summary>
		public int WriteBitsByCode(DeviceCode code, int point, bool[] values)
		{
			int codeValue = (int)code;
			List<byte> payload = new List<byte>(6)
			{
				(byte)point,
				(byte)(point >> 8),
				(byte)(point >> 16),
				(byte)codeValue,
				(byte)values.Length,
				(byte)(values.Length >> 8)
			};
			// Two points share one byte, the even index in the high nibble and the odd index in
			// the low one: {true,false,true} gives 0x10 after the pair, then 0x10 again for the
			// last value.
			byte b = 0;
			int i = 0;
			while (i < values.Length)
			{
				if (i % 2 == 0)
				{
					b = (byte)(values[i] ? 1 : 0);
					b <<= 4;
				}
				else
				{
					b = (byte)(b | (values[i] ? 1 : 0));
					payload.Add(b);
				}
				i++;
			}
			// With an odd count the last high-nibble byte is still pending when the loop ends and
			// must be added here, or the final point would never be sent.
			if (i % 2 != 0)
			{
				payload.Add(b);
			}
			// Bit-unit calls pass 1 as the second argument and the byte-level calls pass 0; writes
			// use 5121 and reads use 1025.
			byte[] byteSend = this.Codec.BuildRequest(5121, 1, payload.ToArray());
			byte[] message = this.SendAndCheck(byteSend);
			int result = this.Codec.ParseResponse(message);
			return result;
		}

		/// <summary>
		/// Because count is a byte here, this overload reads at most 255 points, while
		/// ReadBitsByCode accepts an int.
		/// </summary>
		public int ReadBits(string address, byte count, out bool[] values)
		{
			DeviceCode devicecode;
			int devicepoint;
			ParseDeviceAddress(address, out devicecode, out devicepoint);
			return this.ReadBitsByCode(devicecode, devicepoint, count, out values);
		}

		public int ReadBitsByCode(DeviceCode code, int point, int count, out bool[] values)
		{
			// The array is created before the request, so every value stays false if the reply
			// carries no data.
			values = new bool[count];
			int codeValue = (int)code;
			List<byte> payload = new List<byte>(6)
			{
				(byte)point,
				(byte)(point >> 8),
				(byte)(point >> 16),
				(byte)codeValue,
				(byte)count,
				(byte)(count >> 8)
			};
			byte[] byteSend = this.Codec.BuildRequest(1025, 1, payload.ToArray());
			byte[] message = this.SendAndCheck(byteSend);
			int result = this.Codec.ParseResponse(message);
			// GetResponseBuffer takes no argument, so the data comes from state held in the shared
			// Codec; it is read right after ParseResponse for the same exchange.
			byte[] data = this.Codec.GetResponseBuffer();
			if (data != null && data.Length != 0)
			{
				for (int i = 0; i < count; i++)
				{
					// This reverses the packing in WriteBitsByCode: with data[0] = 0x10, values[0]
					// is true and values[1] is false. On a nonzero result every value is false,
					// even when data came back.
					if (i % 2 == 0)
					{
						values[i] = (result == 0 && (data[i / 2] >> 4 & 1) != 0);
					}
					else
					{
						values[i] = (result == 0 && (data[i / 2] & 1) != 0);
					}
				}
			}
			return result;
		}

		public int WriteWords(string address, ushort[] values)
		{
			DeviceCode devicecode;
			int devicepoint;
			ParseDeviceAddress(address, out devicecode, out devicepoint);
			// Each ushort is stored low byte first, so 0x1234 becomes 34 12.
			byte[] data = new byte[values.Length * 2];
			int i = 0;
			int offset = 0;
			while (i < values.Length)
			{
				data[offset++] = (byte)values[i];
				data[offset++] = (byte)(values[i] >> 8);
				i++;
			}
			return this.WriteBytesByCode(devicecode, devicepoint, data);
		}

		public int WriteInt16s(string address, short[] values)
		{
			DeviceCode devicecode;
			int devicepoint;
			ParseDeviceAddress(address, out devicecode, out devicepoint);
			// Signed values use the same layout, with the two's-complement bits kept: -2 becomes
			// FE FF.
			byte[] data = new byte[values.Length * 2];
			int i = 0;
			int offset = 0;
			while (i < values.Length)
			{
				data[offset++] = (byte)values[i];
				data[offset++] = (byte)(values[i] >> 8);
				i++;
			}
			return this.WriteBytesByCode(devicecode, devicepoint, data);
		}

		public int WriteUInt32s(string address, uint[] values)
		{
			DeviceCode devicecode;
			int devicepoint;
			ParseDeviceAddress(address, out devicecode, out devicepoint);
			// Four bytes per value, low byte first: 0x12345678 becomes 78 56 34 12, which
			// WriteBytesByCode sends as two words.
			byte[] data = new byte[values.Length * 4];
			int i = 0;
			int offset = 0;
			while (i < values.Length)
			{
				data[offset++] = (byte)values[i];
				data[offset++] = (byte)(values[i] >> 8);
				data[offset++] = (byte)(values[i] >> 16);
				data[offset++] = (byte)(values[i] >> 24);
				i++;
			}
			return this.WriteBytesByCode(devicecode, devicepoint, data);
		}

		public int WriteInt32s(string address, int[] values)
		{
			DeviceCode devicecode;
			int devicepoint;
			ParseDeviceAddress(address, out devicecode, out devicepoint);
			byte[] data = new byte[values.Length * 4];
			int i = 0;
			int offset = 0;
			while (i < values.Length)
			{
				data[offset++] = (byte)values[i];
				data[offset++] = (byte)(values[i] >> 8);
				data[offset++] = (byte)(values[i] >> 16);
				data[offset++] = (byte)(values[i] >> 24);
				i++;
			}
			return this.WriteBytesByCode(devicecode, devicepoint, data);
		}

		public int WriteFloats(string address, float[] values)
		{
			DeviceCode devicecode;
			int devicepoint;
			ParseDeviceAddress(address, out devicecode, out devicepoint);
			// BitConverter gives bytes in the host's byte order, unlike the shift loops used by
			// the integer writers.
			byte[] data = new byte[values.Length * 4];
			int i = 0;
			int offset = 0;
			while (i < values.Length)
			{
				byte[] bytes = BitConverter.GetBytes(values[i]);
				bytes.CopyTo(data, offset);
				offset += 4;
				i++;
			}
			return this.WriteBytesByCode(devicecode, devicepoint, data);
		}

		public int WriteDoubles(string address, double[] values)
		{
			DeviceCode devicecode;
			int devicepoint;
			ParseDeviceAddress(address, out devicecode, out devicepoint);
			byte[] data = new byte[values.Length * 8];
			int i = 0;
			int offset = 0;
			while (i < values.Length)
			{
				byte[] bytes = BitConverter.GetBytes(values[i]);
				bytes.CopyTo(data, offset);
				offset += 8;
				i++;
			}
			return this.WriteBytesByCode(devicecode, devicepoint, data);
		}

		/// <summary>
		/// ascii selects one byte per character; otherwise Encoding.Unicode gives two bytes per
		/// character, low byte first. No terminator is added. An odd ASCII length gets a zero pad
		/// byte in WriteBytesByCode.
		/// </summary>
		public int WriteString(string address, string text, bool ascii)
		{
			DeviceCode devicecode;
			int devicepoint;
			ParseDeviceAddress(address, out devicecode, out devicepoint);
			byte[] bytes;
			if (ascii)
			{
				bytes = System.Text.Encoding.ASCII.GetBytes(text);
			}
			else
			{
				bytes = System.Text.Encoding.Unicode.GetBytes(text);
			}
			return this.WriteBytesByCode(devicecode, devicepoint, bytes);
		}

		public int WriteBytesByCode(DeviceCode code, int point, byte[] data)
		{
			int codeValue = (int)code;
			// Addition binds tighter than the shift, so this is (length + 1) / 2: a 5-byte array
			// asks for 3 words.
			int wordCount = data.Length + 1 >> 1;
			List<byte> payload = new List<byte>(6)
			{
				(byte)point,
				(byte)(point >> 8),
				(byte)(point >> 16),
				(byte)codeValue,
				(byte)wordCount,
				(byte)(wordCount >> 8)
			};
			payload.AddRange(data);
			// The payload has to fill whole words, so an odd-length array gets one zero byte at
			// the end to match wordCount.
			if (data.Length % 2 == 1)
			{
				payload.Add(0);
			}
			byte[] byteSend = this.Codec.BuildRequest(5121, 0, payload.ToArray());
			byte[] message = this.SendAndCheck(byteSend);
			int result = this.Codec.ParseResponse(message);
			return result;
		}

		public int ReadWords(string address, int count, out ushort[] values)
		{
			DeviceCode devicecode;
			int devicepoint;
			ParseDeviceAddress(address, out devicecode, out devicepoint);
			byte[] bytes;
			// Each ushort takes two bytes, so count 3 asks for 6 bytes, which is 3 words.
			int result = this.ReadBytesByCode(devicecode, devicepoint, count * 2, out bytes);
			values = new ushort[count];
			for (int i = 0; i < count; i++)
			{
				// Reads from bytes are always in range, because ReadBytesByCode returns exactly
				// count*2 bytes. On a nonzero result every value is 0.
				values[i] = ((result == 0) ? BitConverter.ToUInt16(bytes, i * 2) : (ushort)0);
			}
			return result;
		}

		public int ReadInt16s(string address, int count, out short[] values)
		{
			DeviceCode devicecode;
			int devicepoint;
			ParseDeviceAddress(address, out devicecode, out devicepoint);
			byte[] bytes;
			int result = this.ReadBytesByCode(devicecode, devicepoint, count * 2, out bytes);
			values = new short[count];
			for (int i = 0; i < count; i++)
			{
				values[i] = ((result == 0) ? BitConverter.ToInt16(bytes, i * 2) : (short)0);
			}
			return result;
		}

		public int ReadUInt32s(string address, int count, out uint[] values)
		{
			DeviceCode devicecode;
			int devicepoint;
			ParseDeviceAddress(address, out devicecode, out devicepoint);
			byte[] bytes;
			// Four bytes per value means count 2 asks for 8 bytes, which is 4 words.
			int result = this.ReadBytesByCode(devicecode, devicepoint, count * 4, out bytes);
			values = new uint[count];
			for (int i = 0; i < count; i++)
			{
				values[i] = ((result == 0) ? BitConverter.ToUInt32(bytes, i * 4) : 0U);
			}
			return result;
		}

		public int ReadInt32s(string address, int count, out int[] values)
		{
			DeviceCode devicecode;
			int devicepoint;
			ParseDeviceAddress(address, out devicecode, out devicepoint);
			byte[] bytes;
			int result = this.ReadBytesByCode(devicecode, devicepoint, count * 4, out bytes);
			values = new int[count];
			for (int i = 0; i < count; i++)
			{
				values[i] = ((result == 0) ? BitConverter.ToInt32(bytes, i * 4) : 0);
			}
			return result;
		}

		public int ReadFloats(string address, int count, out float[] values)
		{
			DeviceCode devicecode;
			int devicepoint;
			ParseDeviceAddress(address, out devicecode, out devicepoint);
			byte[] bytes;
			int result = this.ReadBytesByCode(devicecode, devicepoint, count * 4, out bytes);
			values = new float[count];
			for (int i = 0; i < count; i++)
			{
				values[i] = ((result == 0) ? BitConverter.ToSingle(bytes, i * 4) : 0f);
			}
			return result;
		}

		public int ReadDoubles(string address, int count, out double[] values)
		{
			DeviceCode devicecode;
			int devicepoint;
			ParseDeviceAddress(address, out devicecode, out devicepoint);
			byte[] bytes;
			// Eight bytes per value: count 2 asks for 16 bytes, which is 8 words.
			int result = this.ReadBytesByCode(devicecode, devicepoint, count * 8, out bytes);
			values = new double[count];
			for (int i = 0; i < count; i++)
			{
				values[i] = ((result == 0) ? BitConverter.ToDouble(bytes, i * 8) : 0.0);
			}
			return result;
		}

		/// <summary>
		/// length counts characters: the ASCII path reads length bytes and the other path reads
		/// length * 2. Bytes the reply does not cover stay zero and decode as '\0' characters in
		/// text.
		/// </summary>
		public int ReadString(string address, int length, out string text, bool ascii)
		{
			DeviceCode devicecode;
			int devicepoint;
			ParseDeviceAddress(address, out devicecode, out devicepoint);
			byte[] bytes;
			int result;
			if (ascii)
			{
				result = this.ReadBytesByCode(devicecode, devicepoint, length, out bytes);
				if (result == 0)
				{
					text = System.Text.Encoding.ASCII.GetString(bytes);
				}
				else
				{
					text = "";
				}
			}
			else
			{
				result = this.ReadBytesByCode(devicecode, devicepoint, length * 2, out bytes);
				if (result == 0)
				{
					text = System.Text.Encoding.Unicode.GetString(bytes);
				}
				else
				{
					text = "";
				}
			}
			return result;
		}

		public int ReadBytesByCode(DeviceCode code, int point, int length, out byte[] data)
		{
			int codeValue = (int)code;
			// The typed readers pass a byte length (count*2, count*4 or count*8); the count field of
			// a word-unit read takes whole 16-bit words, so 5 bytes ask for 3 words.
			int wordCount = length + 1 >> 1;
			List<byte> payload = new List<byte>(6)
			{
				(byte)point,
				(byte)(point >> 8),
				(byte)(point >> 16),
				(byte)codeValue,
				(byte)wordCount,
				(byte)(wordCount >> 8)
			};
			byte[] byteSend = this.Codec.BuildRequest(1025, 0, payload.ToArray());
			byte[] message = this.SendAndCheck(byteSend);
			int result = this.Codec.ParseResponse(message);
			// data always has the requested length, whatever the reply holds. Positions the reply
			// does not cover stay zero, so callers can index it without a length check.
			data = new byte[length];
			if (this.Codec.GetResponseBuffer() != null && this.Codec.GetResponseBuffer().Length != 0)
			{
				// The copy stops at the shorter of length and the reply buffer. When the buffer is
				// null or empty, nothing is copied and data stays all zero.
				for (int i = 0; i < length; i++)
				{
					if (i >= this.Codec.GetResponseBuffer().Length)
					{
						break;
					}
					data[i] = this.Codec.GetResponseBuffer()[i];
				}
			}
			return result;
		}

		/// <summary>
		/// The comparisons run in order and the first match wins; a name that matches none gives
		/// DeviceCode.Max rather than an exception.
		/// </summary>
		public static DeviceCode ParseDeviceCode(string name)
		{
			if (name == StringResources.Decoder.Get(0)) return DeviceCode.M;
			if (name == StringResources.Decoder.Get(144)) return DeviceCode.SM;
			if (name == StringResources.Decoder.Get(152)) return DeviceCode.L;
			if (name == StringResources.Decoder.Get(158)) return DeviceCode.F;
			if (name == StringResources.Decoder.Get(164)) return DeviceCode.V;
			if (name == StringResources.Decoder.Get(6)) return DeviceCode.S;
			if (name == StringResources.Decoder.Get(12)) return DeviceCode.X;
			if (name == StringResources.Decoder.Get(18)) return DeviceCode.Y;
			if (name == StringResources.Decoder.Get(170)) return DeviceCode.B;
			if (name == StringResources.Decoder.Get(176)) return DeviceCode.SB;
			if (name == StringResources.Decoder.Get(184)) return DeviceCode.DX;
			if (name == StringResources.Decoder.Get(192)) return DeviceCode.DY;
			if (name == StringResources.Decoder.Get(24)) return DeviceCode.D;
			if (name == StringResources.Decoder.Get(200)) return DeviceCode.SD;
			if (name == StringResources.Decoder.Get(30)) return DeviceCode.R;
			if (name == StringResources.Decoder.Get(208)) return DeviceCode.ZR;
			if (name == StringResources.Decoder.Get(216)) return DeviceCode.W;
			if (name == StringResources.Decoder.Get(222)) return DeviceCode.SW;
			if (name == StringResources.Decoder.Get(230)) return DeviceCode.TC;
			if (name == StringResources.Decoder.Get(36)) return DeviceCode.TS;
			if (name == StringResources.Decoder.Get(44)) return DeviceCode.TN;
			if (name == StringResources.Decoder.Get(238)) return DeviceCode.CC;
			if (name == StringResources.Decoder.Get(52)) return DeviceCode.CS;
			if (name == StringResources.Decoder.Get(60)) return DeviceCode.CN;
			if (name == StringResources.Decoder.Get(246)) return DeviceCode.SC;
			if (name == StringResources.Decoder.Get(254)) return DeviceCode.SS;
			if (name == StringResources.Decoder.Get(262)) return DeviceCode.SN;
			if (name == StringResources.Decoder.Get(270)) return DeviceCode.Z;
			if (name == StringResources.Decoder.Get(276)) return DeviceCode.TT;
			if (name == StringResources.Decoder.Get(284)) return DeviceCode.TM;
			if (name == StringResources.Decoder.Get(292)) return DeviceCode.CT;
			if (name == StringResources.Decoder.Get(300)) return DeviceCode.CM;
			if (name == StringResources.Decoder.Get(308)) return DeviceCode.A;
			return DeviceCode.Max;
		}

		public static bool IsWordDevice(DeviceCode code)
		{
			return code == DeviceCode.D || code == DeviceCode.SD || code == DeviceCode.Z || code == DeviceCode.ZR || code == DeviceCode.R || code == DeviceCode.W;
		}

		/// <summary>
		/// ParseDeviceAddress uses this test to choose the radix of the point number: hexadecimal
		/// for the codes listed here, decimal for all others.
		/// </summary>
		public static bool IsBitDevice(DeviceCode code)
		{
			return code == DeviceCode.X || code == DeviceCode.Y || code == DeviceCode.B || code == DeviceCode.W;
		}

		public static void ParseDeviceAddress(string address, out DeviceCode devicecode, out int devicepoint)
		{
			// Uppercasing lets lowercase addresses match. An empty address throws at the next
			// Substring before any comparison.
			string text = address.ToUpper();
			string number;
			string first = text.Substring(0, 1);
			string name = first;
			// Every first letter in this list names a device by itself, so the rest of the text is
			// the number.
			if (first == StringResources.Decoder.Get(308) || first == StringResources.Decoder.Get(170) || first == StringResources.Decoder.Get(24) || first == StringResources.Decoder.Get(158) || first == StringResources.Decoder.Get(152) || first == StringResources.Decoder.Get(0) || first == StringResources.Decoder.Get(30) || first == StringResources.Decoder.Get(164) || first == StringResources.Decoder.Get(216) || first == StringResources.Decoder.Get(12) || first == StringResources.Decoder.Get(18))
			{
				number = (text.Length > 0) ? text.Substring(1) : "";
			}
			else if (first == StringResources.Decoder.Get(270))
			{
				// Two characters are taken, so an address in this branch needs at least two. Only
				// a match with index 208 keeps the two-letter name; otherwise the name falls back
				// to the first letter and the number starts at the second character.
				name = text.Substring(0, 2);
				bool twoLetters = name.Equals(StringResources.Decoder.Get(208));
				number = text.Substring(twoLetters ? 2 : 1);
				if (!twoLetters)
				{
					name = first;
				}
			}
			else if (first == StringResources.Decoder.Get(68))
			{
				// Under this first letter, only the listed two-letter names are accepted, and the
				// number starts after them. The same string indexes map to codes in
				// ParseDeviceCode.
				name = text.Substring(0, 2);
				if (!(name == StringResources.Decoder.Get(238) || name == StringResources.Decoder.Get(300) || name == StringResources.Decoder.Get(60) || name == StringResources.Decoder.Get(52) || name == StringResources.Decoder.Get(292)))
				{
					throw new Exception(StringResources.Decoder.Get(80));
				}
				number = text.Substring(2);
			}
			else if (first == StringResources.Decoder.Get(6))
			{
				name = text.Substring(0, 2);
				if (!(name == StringResources.Decoder.Get(200) || name == StringResources.Decoder.Get(144)))
				{
					throw new Exception(StringResources.Decoder.Get(80));
				}
				number = text.Substring(2);
			}
			else if (first == StringResources.Decoder.Get(74))
			{
				name = text.Substring(0, 2);
				if (!(name == StringResources.Decoder.Get(230) || name == StringResources.Decoder.Get(284) || name == StringResources.Decoder.Get(44) || name == StringResources.Decoder.Get(36) || name == StringResources.Decoder.Get(276)))
				{
					throw new Exception(StringResources.Decoder.Get(80));
				}
				number = text.Substring(2);
			}
			else
			{
				// Any other first letter is rejected here with the same message as a bad
				// two-letter name.
				throw new Exception(StringResources.Decoder.Get(80));
			}
			devicecode = ParseDeviceCode(name);
			// Number text "1F" becomes 31 for a code IsBitDevice accepts; for any other code "100"
			// stays 100 and "1F" throws FormatException.
			devicepoint = (IsBitDevice(devicecode) ? Convert.ToInt32(number, 16) : Convert.ToInt32(number));
		}

		protected byte[] SendFrame(byte[] frame)
		{
			// This is the only place a frame leaves the class; everything else reaches the client
			// through SendAndCheck.
			return this.client.SendAndWaitResponse(frame);
		}

		private byte[] SendAndCheck(byte[] frame)
		{
			byte[] response = this.SendFrame(frame);
			// When the reply is non-empty and IsResponseComplete returns true, the client's ErrMsg
			// is set to a fixed prefix plus the reply in hex. Either way the reply is returned
			// unchanged for ParseResponse.
			if (response.Length != 0 && this.Codec.IsResponseComplete(response))
			{
				this.client.ErrMsg = StringResources.Decoder.Get(114) + OBDAFEN.PubVarFuncs.vmPubVarFuncs.BytesToHexString(response, true);
			}
			return response;
		}

		/// <summary>
		/// Set once in the constructor and used for every exchange and for ErrMsg.
		/// </summary>
		private vmMelsecClient client;

		public McFrame Frame { get; set; }

		/// <summary>
		/// One codec serves every call and holds each reply's data between ParseResponse and
		/// GetResponseBuffer, so each exchange must finish before the next one starts.
		/// </summary>
		private McFrameCodec Codec { get; set; }
	}
}
