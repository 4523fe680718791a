using System;
using System.Collections.Generic;
using OBDAFEN.MitsubishiPlc;


namespace McRequestModel
{
    // this class is responsible for building the request frames and converting the replies back for consumption.
    internal class McRequestContext
    {
        private McFrame Frame { get; set; }

        private byte PcNumber { get; set; }

        private ushort MonitoringTimer { get; set; }

        private byte EndCode { get; set; }

        public byte[] ResponseData { get; private set; }

        public McRequestContext()
        {
            Frame = McFrame.MC1E;
            PcNumber = 255;
            MonitoringTimer = 2560;
        }

        /// <summary>
        /// The header is sub-header, PC number, then the monitoring timer low byte first, so 2560
        /// is sent as 0x00, 0x0A. The device body follows.
        /// </summary>
        public byte[] BuildRequest(byte subHeader, byte[] body)
        {
            List<byte> request = new List<byte>();
            request.Add(subHeader);
            request.Add(PcNumber);
            request.Add((byte)MonitoringTimer);
            request.Add((byte)(MonitoringTimer >> 8));
            request.AddRange(body);
            return request.ToArray();
        }

        public byte ParseResponse(byte[] response)
        {
            // An empty reply, or one too short to hold the end code, gets a nonzero end code, so
            // callers always see a failure.
            if (response.Length < 2)
            {
                EndCode = 225;
            }
            else
            {
                // The first reply byte echoes the sub-header and the second is the end code.
                // Everything after them becomes ResponseData.
                int headerLength = 2;
                if (response.Length >= headerLength)
                {
                    EndCode = response[headerLength - 1];
                    ResponseData = new byte[response.Length - 2];
                    Buffer.BlockCopy(response, headerLength, ResponseData, 0, ResponseData.Length);
                }
            }
            return EndCode;
        }

        public bool IsResponseInvalid(byte[] request, byte[] response)
        {
            // A reply is valid only if it has at least two bytes, the first equals the request
            // sub-header with the high bit set (0x01 gives 0x81), and the end code is zero.
            // Short-circuiting keeps response[1] from being read on a shorter reply.
            return !(response.Length > 1 && response[0] == (request[0] | 128)) || response[1] != 0;
        }
    }
}
