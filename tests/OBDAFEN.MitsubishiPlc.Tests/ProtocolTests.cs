/*
 * Checks the MC protocol code at the byte level: McFrameCodec builds and parses 3E and 4E frames
 * and reports whether a reply is still missing bytes, and McRequestContext does the same for 1E
 * frames. The later tests start a FakePlc, answered by Answer, and a Host connected to it on
 * loopback. They take the client objects out of the host's control and compare each request the
 * PLC recorded with the expected bytes. Answer makes replies the way a PLC shapes them, so the
 * read results can be checked too.
 */
using System.Linq;
using Mc1EProtocol;
using Mc3EProtocol;
using McProtocol;
using McRequestModel;
using Xunit;

namespace OBDAFEN.MitsubishiPlc.Tests
{
    public class ProtocolTests
    {
        [Fact]
        public void CodecBuildsThe3EAnd4ELayouts()
        {
            byte[] data = { 1, 2 };
            // 3E layout: subheader 50 00, network 0, PC FF, I/O FF 03, station 0, then the length
            // 8, little-endian. The length counts the timer 0x0010, the command 0x0401, the
            // subcommand 2 and the two data bytes, which gives 2+2+2+2 = 8.
            Assert.Equal(new byte[] { 0x50, 0, 0, 0xFF, 0xFF, 0x03, 0, 8, 0, 0x10, 0, 0x01, 0x04, 0x02, 0, 1, 2 },
                new McFrameCodec(McFrame.MC3E).BuildRequest(0x0401, 2, data));
            // A 4E frame starts with 54 00, then a two-byte serial (1 here) and two zero bytes,
            // then the same fields as the 3E frame.
            Assert.Equal(new byte[] { 0x54, 0, 1, 0, 0, 0, 0, 0xFF, 0xFF, 0x03, 0, 8, 0, 0x10, 0, 0x01, 0x04, 0x02, 0, 1, 2 },
                new McFrameCodec(McFrame.MC4E).BuildRequest(0x0401, 2, data));
        }

        [Fact]
        public void CodecParsesReplies()
        {
            var codec = new McFrameCodec(McFrame.MC3E);
            // An empty reply gives 225, not a PLC end code.
            Assert.Equal(225, codec.ParseResponse(new byte[0]));
            // The length field is 4: a two-byte end code of 0 plus AA BB. The trailing CC lies
            // past the length and is left out of the buffer.
            Assert.Equal(0, codec.ParseResponse(new byte[] { 0xD0, 0, 0, 0xFF, 0xFF, 3, 0, 4, 0, 0, 0, 0xAA, 0xBB, 0xCC }));
            Assert.Equal(new byte[] { 0xAA, 0xBB }, codec.GetResponseBuffer());
            // With length 2 only an end code follows, and its bytes 59 C0 are read little-endian
            // as 0xC059.
            Assert.Equal(0xC059, codec.ParseResponse(new byte[] { 0xD0, 0, 0, 0xFF, 0xFF, 3, 0, 2, 0, 0x59, 0xC0 }));
            // Shorter than the header: a failure, even after a success.
            Assert.Equal(0, codec.ParseResponse(new byte[] { 0xD0, 0, 0, 0xFF, 0xFF, 3, 0, 2, 0, 0, 0 }));
            // Three bytes cannot hold the nine-byte header and the end code.
            Assert.Equal(225, codec.ParseResponse(new byte[] { 0xD0, 0, 0 }));
            // A length of 1 is too small to hold the two-byte end code.
            Assert.Equal(225, codec.ParseResponse(new byte[] { 0xD0, 0, 0, 0xFF, 0xFF, 3, 0, 1, 0, 0, 0 }));
            // The length says 6, but only three bytes follow it.
            Assert.Equal(225, codec.ParseResponse(new byte[] { 0xD0, 0, 0, 0xFF, 0xFF, 3, 0, 6, 0, 0, 0, 1 }));
        }

        [Fact]
        public void CodecTellsCompleteReplies()
        {
            var codec = new McFrameCodec(McFrame.MC3E);
            // True means more bytes are still needed: an empty or two-byte buffer has not yet
            // reached the length field.
            Assert.True(codec.IsResponseComplete(new byte[0]));
            Assert.True(codec.IsResponseComplete(new byte[] { 0xD0, 0 }));
            // The two bytes after the length field match its count of 2, so the reply is whole and
            // the answer is false.
            Assert.False(codec.IsResponseComplete(new byte[] { 0xD0, 0, 0, 0xFF, 0xFF, 3, 0, 2, 0, 0x59, 0xC0 }));
            Assert.False(codec.IsResponseComplete(new byte[] { 0xD0, 0, 0, 0xFF, 0xFF, 3, 0, 3, 0, 0, 0, 7 }));
            // A length of 4 with only three bytes after it means the reply is not yet whole.
            Assert.True(codec.IsResponseComplete(new byte[] { 0xD0, 0, 0, 0xFF, 0xFF, 3, 0, 4, 0, 0, 0, 7 }));
        }

        [Fact]
        public void WordDevicesAreTold()
        {
            Assert.True(MelsecMcClient.IsWordDevice(MelsecMcClient.DeviceCode.D));
            Assert.False(MelsecMcClient.IsWordDevice(MelsecMcClient.DeviceCode.M));
        }

        [Fact]
        public void RequestContextBuildsAndChecks1EFrames()
        {
            var context = new McRequestContext();
            // A 1E request is the command byte, FF, 00 0A, then the data as given.
            Assert.Equal(new byte[] { 1, 0xFF, 0x00, 0x0A, 9 }, context.BuildRequest(1, new byte[] { 9 }));
            // The reply subheader is 0x80 ORed with the command. The second byte is the end code,
            // and what follows becomes ResponseData.
            Assert.Equal(0, context.ParseResponse(new byte[] { 0x81, 0, 5, 6 }));
            Assert.Equal(new byte[] { 5, 6 }, context.ResponseData);
            // A reply without its end-code byte, or an empty one, gives 225.
            Assert.Equal(225, context.ParseResponse(new byte[] { 0x81 }));
            Assert.Equal(225, context.ParseResponse(new byte[0]));

            byte[] request = { 1, 0xFF, 0, 0x0A };
            // A reply is accepted only if it has both bytes, its first byte is the request's first
            // byte ORed with 0x80, and its end code is 0.
            Assert.False(context.IsResponseInvalid(request, new byte[] { 0x81, 0 }));
            Assert.True(context.IsResponseInvalid(request, new byte[] { 0x81, 0x51 }));
            Assert.True(context.IsResponseInvalid(request, new byte[] { 0x80, 0 }));
            Assert.True(context.IsResponseInvalid(request, new byte[] { 0x81 }));
        }

        /// <summary>
        /// Answers 3E requests (subheader 0x50) and 1E requests (subheader 0 to 3) as a PLC does:
        /// reads get data, writes only an end code of 0.
        /// </summary>
        private static byte[] Answer(byte[] request)
        {
            // 0x50 is the 3E subheader; the 1E commands used here are 0 to 3.
            if (request[0] == 0x50)
            {
                // Byte 12 is the high byte of the little-endian command, so 0x0401 gives 04 there
                // and a read is recognised.
                bool read = request[12] == 0x04;
                byte[] data = read ? new byte[] { 0x10, 0x10 } : new byte[0];
                // The length counts the two end-code bytes plus the data: 4 for a read, 2 for a
                // write.
                return new byte[] { 0xD0, 0, 0, 0xFF, 0xFF, 3, 0, (byte)(data.Length + 2), 0, 0, 0 }.Concat(data).ToArray();
            }
            // The 1E reply echoes the command ORed with 0x80 and then an end code of 0.
            byte[] reply = { (byte)(request[0] | 0x80), 0 };
            if (request[0] == 0)
                return reply.Concat(new byte[] { 0x10, 0x10 }).ToArray();
            if (request[0] == 1)
                return reply.Concat(new byte[] { 7, 8, 9, 10 }).ToArray();
            return reply;
        }

        /// <summary>
        /// Points the host's client at the fake PLC on loopback and asserts that Start succeeds
        /// before returning it.
        /// </summary>
        private static Host Connected(FakePlc plc, string name)
        {
            var host = new Host(name);
            host.Client.IpAddr = "127.0.0.1";
            host.Client.PortNum = plc.Port;
            Assert.True(host.Client.Start());
            return host;
        }

        [Fact]
        public void FramesOf3EClientReachThePlcThroughTheControl()
        {
            using (var plc = new FakePlc(Answer))
            using (var host = Connected(plc, "frames3E"))
            {
                // Takes the object the control holds under the name m_extReadwriteManager.
                var client = Harness.Get<MelsecMcClient>(host.Client, "m_extReadwriteManager");

                Assert.Equal(0, client.WriteBitsByCode(MelsecMcClient.DeviceCode.M, 0x10, new[] { true, false, true }));
                // The length 14 covers timer, command 0x1401, subcommand 1, a three-byte address
                // 0x10, device code 0x90, count 3 and the data. The three bits are packed as
                // nibbles, high nibble first, so true,false → 0x10 and true plus a zero pad →
                // 0x10.
                Assert.Equal(new byte[] { 0x50, 0, 0, 0xFF, 0xFF, 3, 0, 14, 0, 0x10, 0, 0x01, 0x14, 1, 0, 0x10, 0, 0, 0x90, 3, 0, 0x10, 0x10 },
                    plc.Requests.Last());

                // A whole reply is not logged: ErrMsg does not hold its hex.
                host.Client.ErrMsg = "";
                bool[] bits;
                Assert.Equal(0, client.ReadBitsByCode(MelsecMcClient.DeviceCode.M, 0x10, 3, out bits));
                Assert.DoesNotContain("D0 00 00 FF FF 03 00 04 00 00 00 10 10", host.Client.ErrMsg);
                // From offset 11: command 0x0401, subcommand 1, address 0x10, device code 0x90 and
                // a count of 3.
                Assert.Equal(new byte[] { 0x01, 0x04, 1, 0, 0x10, 0, 0, 0x90, 3, 0 }, plc.Requests.Last().Skip(11).ToArray());
                // The reply data 10 10 unpacks high nibble first, and only the three bits asked
                // for are kept.
                Assert.Equal(new[] { true, false, true }, bits);

                // Eight bytes are four words: the count field of a word read holds 4.
                byte[] data;
                client.ReadBytesByCode(MelsecMcClient.DeviceCode.D, 100, 8, out data);
                // Offset 19 is where the two-byte count starts, after the header, timer, command,
                // subcommand, address and device code.
                Assert.Equal(new byte[] { 4, 0 }, plc.Requests.Last().Skip(19).ToArray());
            }
        }

        [Fact]
        public void WordFramesOf1EAccessorReachThePlcThroughTheControl()
        {
            using (var plc = new FakePlc(Answer))
            using (var host = Connected(plc, "frames1E"))
            {
                var accessor = Harness.Get<MelsecDeviceAccessor>(host.Client, "m_readwriteManager");

                Assert.Equal(0, accessor.WriteBytesCore(MelsecDeviceAccessor.DeviceCode.D, 100, new byte[] { 1, 2, 3 }));
                // Command 3, a four-byte head address 100 and device bytes 20 44. Three bytes
                // round up to 2 words, so a zero pads the data to 1 2 3 0.
                Assert.Equal(new byte[] { 3, 0xFF, 0, 0x0A, 100, 0, 0, 0, 0x20, 0x44, 2, 0, 1, 2, 3, 0 }, plc.Requests.Last());

                byte[] data;
                // The 3 is a byte count: the request asks for 2 words, and of the four bytes
                // Answer returns only the first three are kept.
                Assert.Equal(0, accessor.ReadWordsCore(MelsecDeviceAccessor.DeviceCode.D, 100, 3, out data));
                Assert.Equal(new byte[] { 1, 0xFF, 0, 0x0A, 100, 0, 0, 0, 0x20, 0x44, 2, 0 }, plc.Requests.Last());
                Assert.Equal(new byte[] { 7, 8, 9 }, data);
            }
        }
    }
}
