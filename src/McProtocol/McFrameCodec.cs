/*
 * Builds MC protocol request frames in the 3E or 4E format chosen at construction, and parses
 * replies in that same format. BuildRequest puts a fixed header, filled from the connection fields
 * set in the constructor, in front of the caller's command, subcommand and data. ParseResponse
 * reads the length and end code from a reply, keeps its data part for GetResponseBuffer and
 * returns the end code, so GetResponseBuffer only has data after a parse got that far.
 * IsResponseComplete reads the same header fields but stores nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBDAFEN.MitsubishiPlc;

namespace McProtocol
{
    /// <summary>
    /// Mcプロトコル通信における、メッセージ組立/解析ヘルパ
    /// </summary>
    internal class McFrameCodec
    {
        #region 内部変数

        /// <summary>
        /// Picks the header layout for every build and parse; a value other than MC3E or MC4E
        /// leaves the subheader at 0 in BuildRequest and is parsed with the 4E offsets.
        /// </summary>
        private McFrame _mcFrame;

        /// <summary>
        /// コネクション情報
        /// シリアルNo.
        /// </summary>
        private uint _serialNo;
        /// <summary>
        /// コネクション情報
        /// ネットワーク番号
        /// </summary>
        private uint _networkNo;
        /// <summary>
        /// コネクション情報
        /// PCNo.
        /// </summary>
        private uint _rackNo;
        /// <summary>
        /// コネクション情報
        /// 要求先ユニットI/O番号
        /// </summary>
        private uint _modNo;
        /// <summary>
        /// コネクション情報
        /// 要求先ユニット局番号
        /// </summary>
        private uint _stationNo;

        /// <summary>
        /// 監視タイマ
        /// </summary>
        private uint _timeout;

        /// <summary>
        /// 終了コード
        /// </summary>
        private int _endCode;

        /// <summary>
        /// 応答読み込み時、解析対象となるデータ
        /// </summary>
        private Byte[] _receiveData;
        #endregion


        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public McFrameCodec(McFrame mcFrame)
        {
            _mcFrame = mcFrame;
            // Fixed connection defaults; nothing in this class changes them after construction, so
            // every request carries the same values.
            _serialNo = 0x01;
            _networkNo = 0x00;
            _rackNo = 0xFF;
            _modNo = 0x3FF;
            _stationNo = 0x00;
            _timeout = 0x10;
        }
        #endregion

        /// <summary>
        /// 応答データ部取得
        /// </summary>
        /// <returns></returns>
        public Byte[] GetResponseBuffer()
        {
            // Null until ParseResponse has copied a data part.
            return _receiveData;
        }

        /// <summary>
        /// 要求データ取得
        /// データ部を組み合わせて、送信データを組み立て来る
        /// </summary>
        /// <param name="command"></param>
        /// <param name="sub"></param>
        /// <param name="senddata"></param>
        /// <returns></returns>
        public Byte[] BuildRequest(UInt32 command, UInt32 sub, Byte[] senddata)
        {
            // The length field counts everything after it: the 2-byte timer, the 2-byte command,
            // the 2-byte subcommand and the data, hence +6; for 4 data bytes it is 10.
            UInt32 length = (UInt32)senddata.Length + 6;

            // Only a sizing hint; the 4E header plus command part is 19 bytes and the 3E one 15.
            List<Byte> rc_data = new List<Byte>(senddata.Length + 20);

            // サブヘッダ
            UInt32 subheader = 0;
            if (_mcFrame == McFrame.MC3E)
            {
                subheader = 0x0050;
            }
            else if (_mcFrame == McFrame.MC4E)
            {
                subheader = 0x0054;
            }

            // サブヘッダー
            rc_data.Add((byte)subheader);
            // Every multi-byte field is written low byte first.
            rc_data.Add((byte)(subheader >> 8));


            // Only 4E frames carry the serial number and two blank bytes, the same four-byte
            // difference as between the 3E and 4E reply offsets used when parsing.
            if (_mcFrame == McFrame.MC4E)
            {
                // シリアル No.
                // 対象のシステム上固定値
                rc_data.Add((byte)_serialNo);
                rc_data.Add((byte)(_serialNo >> 8));

                // 空き
                rc_data.Add((byte)0);
                rc_data.Add((byte)0);
            }

            // ネットワーク番号
            // 対象のシステム上、固定値
            rc_data.Add((byte)_networkNo);

            // PCNo.
            rc_data.Add((byte)_rackNo);


            // 要求先ユニットI/O番号
            rc_data.Add((byte)_modNo);

            // Network, PC and station numbers go out as one byte each, keeping only their low 8
            // bits, while the I/O number takes two; the default 0x3FF becomes 0xFF then 0x03.
            rc_data.Add((byte)(_modNo >> 8));

            // 要求先ユニット局番号
            rc_data.Add((byte)_stationNo);

            // 要求データ長
            rc_data.Add((byte)length);

            // 要求データ長
            rc_data.Add((byte)(length >> 8));


            // 監視タイマ
            rc_data.Add((byte)_timeout);
            rc_data.Add((byte)(_timeout >> 8));

            // コマンド部


            // コマンド1
            rc_data.Add((byte)command);

            // コマンド2
            rc_data.Add((byte)(command >> 8));


            // サブコマンド
            // 対象のシステム上設定必要。
            rc_data.Add((byte)sub);
            // Command and subcommand keep only their low 16 bits.
            rc_data.Add((byte)(sub >> 8));

            // 要求データ部
            rc_data.AddRange(senddata);

            // A 3E frame with 4 data bytes comes out 19 bytes long.
            return rc_data.ToArray();

        }

        /// <summary>
        /// 応答データ解析
        /// </summary>
        /// <param name="recv">PLCからの応答</param>
        /// <returns></returns>
        public Int32 ParseResponse(byte[] recv)
        {
            // An empty reply gets 225 without touching _receiveData, so GetResponseBuffer still
            // returns the previous data part, or null if none was parsed.
            if (recv.Length == 0)
            {
                _endCode = 225;
                return _endCode;
            }


            // 通信フレームで違いがある
            int pos = 0;

            // 3Eフレームの場合
            if (_mcFrame == McFrame.MC3E)
            {
                // pos is the header length: the reply's length field sits at pos-4, the end code
                // at pos-2 and the data part starts at pos.
                pos = 11;
            }

            else
            {
                pos = 15;
            }
            




            // A reply shorter than the header reports 225 and, like an empty one, keeps the
            // previous data part.
            if (pos <= recv.Length)
            {
                // 応答データ長を取得
                byte[] lByte = new byte[2] { recv[pos - 4], recv[pos - 3] };

                // 終了コードを取得
                byte[] eByte = new byte[2] { recv[pos - 2], recv[pos - 1] };

                // The length field counts the 2-byte end code plus the data part; a 13-byte 3E
                // reply with length 4 has its end code at bytes 9-10 and 2 data bytes at 11-12.
                int rlen = BitConverter.ToUInt16(lByte, 0);

                // Rejects a length too small to hold the end code or larger than what was
                // received; bytes past the declared length are ignored.
                if (rlen < 2 || rlen - 2 > recv.Length - pos)
                {
                    _endCode = 225;
                    return _endCode;
                }

                // The end code is returned as is, and the data part is copied even when it is
                // nonzero.
                _endCode = BitConverter.ToUInt16(eByte, 0);

                // 終了コードチェックは呼び出し先のほうでやるので、気にするな

                _receiveData = new byte[rlen - 2];

                // データ部を抜き取る。
                System.Buffer.BlockCopy(recv, pos, _receiveData, 0, _receiveData.Length);
            }
            else
            {
                _endCode = 225;
            }

            return _endCode;
        }


        /// <summary>
        /// その他の応答データが取得されていないかどうかをチェック処理
        /// </summary>
        /// <param name="recv">解析対象となる応答データ</param>
        /// <returns></returns>
        public bool IsResponseComplete(byte[] recv)
        {
            // Unlike ParseResponse, nothing is stored here; an empty reply or one shorter than the
            // header returns true.
            if (recv.Length == 0)
            {
                return true;
            }

            int pos = 0;
            // 3Eフレームの場合
            if (_mcFrame == McFrame.MC3E)
            {
                pos = 11;
            }

            else
            {
                pos = 15;
            }






            if (recv.Length < pos)
            {
                return true;
            }

            // 応答データ長を取得
            byte[] lByte = new byte[2] { recv[pos - 4], recv[pos - 3] };

            // 終了コードを取得
            byte[] eByte = new byte[2] { recv[pos - 2], recv[pos - 1] };

            // rlen is the expected data-part length, the length field minus the 2-byte end code.
            int rlen = BitConverter.ToUInt16(lByte, 0) - 2;

            UInt16 endCode = BitConverter.ToUInt16(eByte, 0);

            // A nonzero end code returns false whatever the length.
            if (endCode != 0)
            {
                return false;
            }

            // False when the bytes after the header match the declared data length exactly, true
            // when shorter or longer; for a 13-byte 3E reply with length 4, 2 equals 2 and the
            // result is false.
            if (rlen == (recv.Length - pos))
            {
                return false;
            }

            return true;
        }
    }
}
