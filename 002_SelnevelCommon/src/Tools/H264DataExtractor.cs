/*
 * Parses a MOV/MP4 file held in memory. Each video sample is copied out as a Frame with its
 * duration in milliseconds and its key-frame flag, and the video start time, end time and size are
 * recorded. AnalyzeMoov must succeed first: it fills the frame array and keeps the parsed track
 * data, which GetSPSPPS and GetVPSSPSPPS read through GetSampleEntry. GetSPSPPSOtherFormat scans
 * the first key frame instead. Dispose, which each analysis also calls first, drops both, so the
 * object reads as empty.
 */
using System;
using System.Collections.Generic;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// MOV/MP4ファイルのmoovを解析し、映像フレームとコーデック情報(SPS/PPS, VPS)を取り出す
    /// </summary>
    public class H264DataExtractor : H264DataExtractorBase
    {
        /// <summary>
        /// サンプルエントリ(avc1/hvc1)の固定部分の大きさ。この後ろにavcC/hvcCが続く
        /// </summary>
        private const int SAMPLE_ENTRY_HEADER_SIZE = 86;

        /// <summary>
        /// Both fields are replaced together only when an analysis fully succeeds; an empty array,
        /// never null, stands for no video.
        /// </summary>
        private FileData fileData = null;
        private Frame[] videoFrames = new Frame[0];

        /// <summary>
        /// 映像の開始時刻（ビデオトラックの作成時刻＋freeアトムのミリ秒）
        /// </summary>
        public DateTime VideoStartTime { get; private set; }

        /// <summary>
        /// 映像の終了時刻（開始時刻＋トラックの長さ）
        /// </summary>
        public DateTime VideoEndTime { get; private set; }

        /// <summary>
        /// 映像の大きさ（ビデオトラックのtkhd）
        /// </summary>
        public System.Windows.Size VideoSize { get; private set; }

        /// <summary>
        /// 映像のフレーム数
        /// </summary>
        public uint TotalVideoFrameCount
        {
            get { return (uint)this.videoFrames.Length; }
        }

        /// <summary>
        /// ファイル全体からmoovを解析し、映像フレームを取り出す
        /// </summary>
        /// <param name="dataBuffer">[I] MOV/MP4ファイルのデータ</param>
        /// <returns>映像トラックを解析できたかどうか</returns>
        public bool AnalyzeMoov(byte[] dataBuffer)
        {
            // Clearing first means a failed analysis leaves no frames or track data from an
            // earlier file.
            this.Dispose();
            uint moovSize = 0;
            long moovOffset = this.Seek(dataBuffer, 0, "moov", ref moovSize);
            FileData data = new FileData();
            if (moovOffset < 0 || !this.AnalyzeTRAKAtom(dataBuffer, moovOffset, ref data))
            {
                data.Dispose();
                return false;
            }
            Track video = data.Tracks[(int)FileData.TrackType.Video];
            // A TimeScale of 0 would divide by zero in the millisecond conversions below, and a
            // SampleCount of 0 leaves nothing to extract, so both count as failure.
            if (video.TimeScale == 0 || video.SampleCount == 0)
            {
                data.Dispose();
                return false;
            }
            //ミリ秒はファイル先頭側のfreeアトム、無ければmoov内のfreeアトムから取得する
            if (!this.AnalyzeFREEAtom(dataBuffer, 0, ref data))
            {
                this.AnalyzeFREEAtom(dataBuffer, moovOffset, ref data);
            }
            DateTime startTime = video.CreationTime;
            // A negative CreationMilliSecondSection means no milliseconds were found, and the
            // start time stays at the track's creation time.
            if (data.CreationMilliSecondSection >= 0)
            {
                startTime = startTime.AddMilliseconds(data.CreationMilliSecondSection);
            }

            //サンプル毎のオフセットはSTSC・STCO・STSZから求めてある
            Frame[] frames = new Frame[video.SampleCount];
            for (int i = 0; i < frames.Length; i++)
            {
                Sample sample = video.Samples[i];
                // The sum is taken as long so a large offset plus size cannot wrap. A missing
                // sample, or one reaching past the end of the buffer, fails the whole analysis.
                if (sample == null || (long)sample.ChunkOffset + sample.SampleSize > dataBuffer.Length)
                {
                    data.Dispose();
                    return false;
                }
                byte[] frameData = new byte[sample.SampleSize];
                Array.Copy(dataBuffer, sample.ChunkOffset, frameData, 0, sample.SampleSize);
                // Duration is in milliseconds: a Delta of 3003 at TimeScale 90000 gives 3003 ×
                // 1000 / 90000 ≈ 33.37 ms.
                frames[i] = new Frame()
                {
                    Data = frameData,
                    Duration = sample.Delta * 1000.0D / video.TimeScale,
                    IsKeyFrame = sample.IsKeyFrame
                };
            }
            // State is committed only here, after every frame has been copied.
            this.fileData = data;
            this.videoFrames = frames;
            this.VideoStartTime = startTime;
            // The end time adds the track duration in milliseconds; 900000 units at a TimeScale of
            // 90000 add 10000 ms.
            this.VideoEndTime = startTime.AddMilliseconds(video.Duration * 1000.0D / video.TimeScale);
            this.VideoSize = video.VideoSize;
            return true;
        }

        /// <summary>
        /// 映像フレームの一覧を取得する（呼び出し毎に新しい配列）
        /// </summary>
        /// <param name="frames">[O] 映像フレーム</param>
        /// <returns>映像フレームがあるかどうか</returns>
        public bool GetVideoFrame(ref Frame[] frames)
        {
            if (this.videoFrames.Length == 0)
            {
                return false;
            }
            // Clone copies only the array; the Frame objects and their Data arrays are still
            // shared with this instance.
            frames = (Frame[])this.videoFrames.Clone();
            return true;
        }

        /// <summary>
        /// avcCからSPS/PPSを取得する
        /// </summary>
        /// <param name="sps">[O] SPS（取得できない場合はnull）</param>
        /// <param name="pps">[O] PPS（取得できない場合はnull）</param>
        public void GetSPSPPS(ref byte[] sps, ref byte[] pps)
        {
            byte[] entry = this.GetSampleEntry();
            uint atomSize = 0;
            // The search starts past the fixed part of the sample entry, and the returned offset
            // is used as the start of the avcC record.
            long offset = this.Seek(entry, SAMPLE_ENTRY_HEADER_SIZE, "avcC", ref atomSize);
            if (offset < 0)
            {
                return;
            }
            try
            {
                //version, profile, compatibility, level, lengthSize の後にSPS数
                int spsCount = entry[offset + 5] & 0x1F;
                offset += 6;
                byte[] firstSps = null;
                // Every SPS is read so that offset reaches the PPS count, but only the first SPS
                // is kept, and only the first PPS is read.
                for (int i = 0; i < spsCount; i++)
                {
                    byte[] nal = ReadNalUnit(entry, ref offset);
                    firstSps = firstSps ?? nal;
                }
                int ppsCount = entry[offset++];
                // The outputs are set only when both an SPS and a PPS exist. A truncated record
                // throws inside the try and leaves them unchanged.
                if (firstSps != null && ppsCount > 0)
                {
                    sps = firstSps;
                    pps = ReadNalUnit(entry, ref offset);
                }
            }
            catch (ArgumentException)
            {
            }
            catch (IndexOutOfRangeException)
            {
            }
        }

        /// <summary>
        /// avcCに無い場合に、先頭キーフレームのデータ内(長さ付きNAL)からSPS/PPSを取得する
        /// </summary>
        /// <param name="sps">[O] SPS（取得できない場合はnull）</param>
        /// <param name="pps">[O] PPS（取得できない場合はnull）</param>
        public void GetSPSPPSOtherFormat(ref byte[] sps, ref byte[] pps)
        {
            // Only the first key frame is scanned, and its NAL units are expected to carry 4-byte
            // big-endian length prefixes.
            Frame keyFrame = Array.Find(this.videoFrames, x => x.IsKeyFrame);
            if (keyFrame == null)
            {
                return;
            }
            byte[] foundSps = null;
            byte[] foundPps = null;
            try
            {
                long offset = 0;
                while (offset + 4 <= keyFrame.Data.Length && (foundSps == null || foundPps == null))
                {
                    // A length with its top bit set becomes negative, and new byte[] then throws
                    // OverflowException. A length past the end makes Array.Copy throw
                    // ArgumentException. Either one ends the scan with whatever was found so far.
                    int length = (keyFrame.Data[offset] << 24) | (keyFrame.Data[offset + 1] << 16) | (keyFrame.Data[offset + 2] << 8) | keyFrame.Data[offset + 3];
                    byte[] nal = new byte[length];
                    Array.Copy(keyFrame.Data, offset + 4, nal, 0, length);
                    offset += 4 + length;
                    // The NAL type is the low 5 bits of the first byte, where 7 is SPS and 8 is
                    // PPS; for example 0x67 gives 7. A zero-length unit counts as type 0 and is
                    // skipped.
                    int nalType = (length > 0) ? (nal[0] & 0x1F) : 0;
                    if (nalType == 7)
                    {
                        foundSps = foundSps ?? nal;
                    }
                    else if (nalType == 8)
                    {
                        foundPps = foundPps ?? nal;
                    }
                }
            }
            catch (ArgumentException)
            {
            }
            catch (OverflowException)
            {
            }
            // Unlike GetVPSSPSPPS, nothing is assigned unless both an SPS and a PPS were found.
            if (foundSps != null && foundPps != null)
            {
                sps = foundSps;
                pps = foundPps;
            }
        }

        /// <summary>
        /// hvcCからVPS/SPS/PPSを取得する
        /// </summary>
        /// <param name="vps">[O] VPS（取得できない場合はnull）</param>
        /// <param name="sps">[O] SPS（取得できない場合はnull）</param>
        /// <param name="pps">[O] PPS（取得できない場合はnull）</param>
        public void GetVPSSPSPPS(ref byte[] vps, ref byte[] sps, ref byte[] pps)
        {
            byte[] entry = this.GetSampleEntry();
            uint atomSize = 0;
            long offset = this.Seek(entry, SAMPLE_ENTRY_HEADER_SIZE, "hvcC", ref atomSize);
            if (offset < 0)
            {
                return;
            }
            try
            {
                //22バイトの構成情報の後に配列数、配列毎に NALタイプ、NAL数、(長さ＋NAL)...
                offset += 22;
                int arrayCount = entry[offset++];
                for (int i = 0; i < arrayCount; i++)
                {
                    // Each array's NAL type is the low 6 bits of its first byte, and its count is
                    // a 2-byte big-endian value. Units of any type other than 32, 33 or 34 are
                    // still read to advance the offset.
                    int nalType = entry[offset] & 0x3F;
                    int nalCount = (entry[offset + 1] << 8) | entry[offset + 2];
                    offset += 3;
                    for (int j = 0; j < nalCount; j++)
                    {
                        byte[] nal = ReadNalUnit(entry, ref offset);
                        switch (nalType)
                        {
                            case 32:
                                // The ?? keeps the first unit of each type, and also keeps any
                                // non-null value the caller passed in. Outputs assigned before an
                                // exception stay assigned.
                                vps = vps ?? nal;
                                break;
                            case 33:
                                sps = sps ?? nal;
                                break;
                            case 34:
                                pps = pps ?? nal;
                                break;
                        }
                    }
                }
            }
            catch (ArgumentException)
            {
            }
            catch (IndexOutOfRangeException)
            {
            }
        }

        public override void Dispose()
        {
            // The empty array makes TotalVideoFrameCount 0 and GetVideoFrame return false until
            // the next successful analysis.
            if (this.fileData != null)
            {
                this.fileData.Dispose();
                this.fileData = null;
            }
            this.videoFrames = new Frame[0];
        }

        /// <summary>
        /// 映像トラックの先頭サンプルエントリ(STSD-avc1/hvc1)を取得する
        /// </summary>
        private byte[] GetSampleEntry()
        {
            // Returns null before any successful analysis, and otherwise only the first codec
            // information entry of the video track.
            if (this.fileData == null)
            {
                return null;
            }
            List<byte[]> codecInformations = this.fileData.Tracks[(int)FileData.TrackType.Video].CodecInformations;
            return (codecInformations.Count > 0) ? codecInformations[0] : null;
        }

        /// <summary>
        /// 2バイトの長さ付きNALを読み出す
        /// </summary>
        private static byte[] ReadNalUnit(byte[] dataBuffer, ref long offset)
        {
            // The length is 2 bytes big-endian: 0x00 0x1A copies 26 bytes starting at offset + 2
            // and advances offset by 28.
            int length = (dataBuffer[offset] << 8) | dataBuffer[offset + 1];
            byte[] nal = new byte[length];
            Array.Copy(dataBuffer, offset + 2, nal, 0, length);
            offset += 2 + length;
            return nal;
        }
    }
}
