/*
 * Writes H.264 frames into an MP4 file in the order the file needs: the constructor writes ftyp
 * and an mdat header, WriteFrame appends each frame's bytes to mdat, and Close builds the moov
 * index after them. WriteFrame records four parallel lists, holding each sample's size, duration,
 * file offset and whether it is a key frame. Close turns these lists into the sample tables. It
 * then seeks back to patch the mdat size. Dispose deletes the file unless Close succeeded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Selnevel.Common.Tools;

namespace Selnevel.RecordedVideoUtility.Tool.Mov
{
    /// <summary>
    /// mp4書き出し用。H.264の映像フレーム（長さ付きNAL）をMP4ファイルに書き出す。
    /// ftyp, mdat（1チャンク1サンプル）, moov（映像トラック1つ）の順に書く
    /// </summary>
    public class Mp4FileWriter : IDisposable
    {
        /// <summary>
        /// タイムスケール（1秒あたりの単位数）
        /// </summary>
        private const uint TIME_SCALE = 90000;

        private string path;
        private FileStream stream;
        private long mdatOffset;
        private bool isClosed = false;
        /// <summary>
        /// Parallel per-sample lists: each index in sampleSizes, sampleDeltas and chunkOffsets is
        /// the same frame.
        /// </summary>
        private List<uint> sampleSizes = new List<uint>();
        private List<uint> sampleDeltas = new List<uint>();
        private List<uint> chunkOffsets = new List<uint>();
        /// <summary>
        /// 1-based sample numbers of key frames, written as the stss table.
        /// </summary>
        private List<uint> keyFrameNumbers = new List<uint>();

        /// <summary>
        /// 書き出し先を作成し、ftypとmdatのヘッダを書く
        /// </summary>
        /// <param name="path">出力先パス</param>
        public Mp4FileWriter(string path)
        {
            this.path = path;
            this.stream = new FileStream(path, FileMode.Create, FileAccess.Write);
            // Brand fields are major brand "mp42", minor version 0, then the compatible brands
            // "mp42" and "isom".
            this.Write(Box("ftyp", Encoding.ASCII.GetBytes("mp42"), UInt32Bytes(0), Encoding.ASCII.GetBytes("mp42isom")));
            // Remembered so Close can seek back here and overwrite the mdat size field.
            this.mdatOffset = this.stream.Position;
            //mdatの大きさはCloseで書く
            this.Write(Box("mdat"));
        }

        /// <summary>
        /// フレームを1サンプルとしてmdatに書く
        /// </summary>
        /// <param name="frame">映像フレーム</param>
        public void WriteFrame(H264DataExtractorBase.Frame frame)
        {
            // Each frame is its own chunk, so its offset is the chunk offset that stco needs.
            this.chunkOffsets.Add((uint)this.stream.Position);
            this.Write(frame.Data);
            this.sampleSizes.Add((uint)frame.Data.Length);
            // Duration is scaled by TIME_SCALE/1000, so a Duration of 40 becomes 3600 ticks.
            this.sampleDeltas.Add((uint)Math.Round(frame.Duration * TIME_SCALE / 1000.0D));
            if (frame.IsKeyFrame)
            {
                // Counted after the size is added, so the first frame is number 1.
                this.keyFrameNumbers.Add((uint)this.sampleSizes.Count);
            }
        }

        /// <summary>
        /// moovを書き、mdatの大きさを確定してファイルを閉じる
        /// </summary>
        /// <param name="sps">SPS</param>
        /// <param name="pps">PPS</param>
        /// <param name="videoSize">映像の大きさ</param>
        /// <returns>書き出せたかどうか</returns>
        public bool Close(byte[] sps, byte[] pps, Size videoSize)
        {
            // A false return leaves the file unclosed, so Dispose will delete it; sps needs at
            // least 4 bytes for the avcC header fields.
            if (sps == null || pps == null || sps.Length < 4 || this.sampleSizes.Count == 0)
            {
                return false;
            }
            // Summed as long before narrowing to uint.
            uint duration = (uint)this.sampleDeltas.Sum(x => (long)x);
            byte[] width = UInt16Bytes((int)videoSize.Width);
            byte[] height = UInt16Bytes((int)videoSize.Height);
            // Identity transform in 16.16 fixed point, with the last entry 1.0 in 2.30.
            byte[] matrix = Concat(UInt32Bytes(0x00010000), new byte[12], UInt32Bytes(0x00010000), new byte[12], UInt32Bytes(0x40000000));

            //stts: 同じ長さが続くサンプルを1エントリにまとめる
            List<byte[]> timeToSamples = new List<byte[]>();
            for (int i = 0; i < this.sampleDeltas.Count; )
            {
                int count = 1;
                // Deltas of 3000, 3000, 3003 give the entries (2, 3000) and (1, 3003).
                while (i + count < this.sampleDeltas.Count && this.sampleDeltas[i + count] == this.sampleDeltas[i])
                {
                    count++;
                }
                timeToSamples.Add(Concat(UInt32Bytes((uint)count), UInt32Bytes(this.sampleDeltas[i])));
                i += count;
            }

            // sps[1..3] are the profile, compatibility and level bytes; 0xFF sets 4-byte NAL
            // length prefixes and 0xE1 sets one SPS, followed by one PPS.
            byte[] avcC = Box("avcC", new byte[] { 1, sps[1], sps[2], sps[3], 0xFF, 0xE1 }, UInt16Bytes(sps.Length), sps, new byte[] { 1 }, UInt16Bytes(pps.Length), pps);
            // Fields include 72 dpi resolution, a frame count of 1, a depth of 24 and a
            // pre_defined value of -1.
            byte[] avc1 = Box("avc1", new byte[6], UInt16Bytes(1), new byte[16], width, height, UInt32Bytes(0x00480000), UInt32Bytes(0x00480000),
                new byte[4], UInt16Bytes(1), new byte[32], UInt16Bytes(0x18), UInt16Bytes(0xFFFF), avcC);
            byte[] stbl = Box("stbl",
                Box("stsd", new byte[4], UInt32Bytes(1), avc1),
                Box("stts", new byte[4], UInt32Bytes((uint)timeToSamples.Count), Concat(timeToSamples.ToArray())),
                Box("stss", new byte[4], Table(this.keyFrameNumbers)),
                Box("stsz", new byte[4], UInt32Bytes(0), Table(this.sampleSizes)),
                Box("stsc", new byte[4], UInt32Bytes(1), UInt32Bytes(1), UInt32Bytes(1), UInt32Bytes(1)),
                Box("stco", new byte[4], Table(this.chunkOffsets)));
            byte[] minf = Box("minf",
                Box("vmhd", UInt32Bytes(1), new byte[8]),
                Box("dinf", Box("dref", new byte[4], UInt32Bytes(1), Box("url ", UInt32Bytes(1)))),
                stbl);
            byte[] mdia = Box("mdia",
                Box("mdhd", new byte[12], UInt32Bytes(TIME_SCALE), UInt32Bytes(duration), UInt16Bytes(0x55C4), new byte[2]),
                Box("hdlr", new byte[8], Encoding.ASCII.GetBytes("vide"), new byte[12], Encoding.ASCII.GetBytes("VideoHandler\0")),
                minf);
            byte[] trak = Box("trak",
                Box("tkhd", UInt32Bytes(3), new byte[8], UInt32Bytes(1), new byte[4], UInt32Bytes(duration), new byte[16], matrix, width, new byte[2], height, new byte[2]),
                mdia);
            byte[] mvhd = Box("mvhd", new byte[12], UInt32Bytes(TIME_SCALE), UInt32Bytes(duration), UInt32Bytes(0x00010000), UInt16Bytes(0x0100), new byte[10],
                matrix, new byte[24], UInt32Bytes(2));

            // Taken before moov is appended, so the size covers the 8-byte header plus all frames;
            // frames of 100 and 200 bytes give 308.
            long mdatSize = this.stream.Position - this.mdatOffset;
            this.Write(Box("moov", mvhd, trak));
            this.stream.Position = this.mdatOffset;
            this.Write(UInt32Bytes((uint)mdatSize));
            this.stream.Dispose();
            this.isClosed = true;
            return true;
        }

        /// <summary>
        /// Closeされずに破棄された場合は書き出し途中のファイルを削除する
        /// </summary>
        public void Dispose()
        {
            // Disposing after Close disposes the stream a second time.
            this.stream.Dispose();
            if (!this.isClosed)
            {
                File.Delete(this.path);
                this.isClosed = true;
            }
        }

        private void Write(byte[] data)
        {
            this.stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// エントリ数と値の表（stss/stsz/stco）
        /// </summary>
        private static byte[] Table(List<uint> values)
        {
            // The entry count comes first, then each value as 4 bytes.
            return Concat(UInt32Bytes((uint)values.Count), Concat(values.Select(UInt32Bytes).ToArray()));
        }

        private static byte[] Box(string type, params byte[][] contents)
        {
            byte[] content = Concat(contents);
            // The size counts the 4-byte size and 4-byte type, so an empty Box("mdat") is 8 bytes.
            return Concat(UInt32Bytes((uint)content.Length + 8), Encoding.ASCII.GetBytes(type), content);
        }

        private static byte[] Concat(params byte[][] parts)
        {
            return parts.SelectMany(x => x).ToArray();
        }

        private static byte[] UInt32Bytes(uint value)
        {
            byte[] byteData = BitConverter.GetBytes(value);
            // Box fields are most significant byte first; reversing BitConverter's output gives
            // that order on a little-endian host.
            Array.Reverse(byteData);
            return byteData;
        }

        private static byte[] UInt16Bytes(int value)
        {
            // Values outside 0–65535 wrap when cast to ushort.
            byte[] byteData = BitConverter.GetBytes((ushort)value);
            Array.Reverse(byteData);
            return byteData;
        }
    }
}
