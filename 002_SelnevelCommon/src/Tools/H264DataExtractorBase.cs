/*
 * Parses an MP4-style atom tree held in a byte array and rebuilds per-sample tables for a video
 * track: each sample's byte position, size, duration and key-frame flag, plus the raw codec sample
 * entries and the frame size. AnalyzeTRAKAtom drives the work. It locates child atoms with the
 * Seek overloads and passes one shared Track slot to the stsd, stts, stss, stsc, stsz, stco and
 * tkhd readers in that order, because later readers depend on sample arrays and chunk indexes
 * filled by earlier ones. AnalyzeFREEAtom separately reads a small integer from a free atom into
 * FileData. Multi-byte fields are converted from big-endian by reversing them before BitConverter
 * reads them, which assumes a little-endian host.
 */
using System;
using System.IO;
using System.Windows;
using System.Collections.Generic;
using System.Text;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// Keeps no fields of its own; the protected members work only on the buffer and FileData
    /// passed in.
    /// </summary>
    public class H264DataExtractorBase : IDisposable
    {
        /// <summary>
        /// Result container for one parsed file: one Track per TrackType slot, plus a stream and
        /// data buffer held for the caller and the value read from the free atom.
        /// </summary>
        public class FileData : IDisposable
        {
            /// <summary>
            /// The values double as indexes into Tracks. MaxSize is only the array length (3), and
            /// None (-1) marks a track the parser skips.
            /// </summary>
            public enum TrackType
            {
                None = -1,
                Video = 0,		//ビデオトラック
                Audio,			//オーディオトラック
                Text,			//テキストトラック
                MaxSize,		//配列サイズ指定用
            }
            public FileStream Stream { get; set; }
            /// <summary>
            /// Stays int.MinValue until AnalyzeFREEAtom finds a value in 0..999, so int.MinValue
            /// means not found.
            /// </summary>
            public int CreationMilliSecondSection { get; set; }
            public byte[] Data { get; set; }
            public Track[] Tracks { get; private set; }
            public FileData()
            {
                this.CreationMilliSecondSection = int.MinValue;
                this.Stream = null;
                // Every slot gets a Track up front, so the parser can write into
                // fileData.Tracks[(int)trackType] without null checks.
                this.Tracks = new Track[(int)TrackType.MaxSize];
                for (int i = 0; i < this.Tracks.Length; i++)
                {
                    this.Tracks[i] = new Track();
                }
            }
            /// <summary>
            /// The finalizer and Dispose share one path. The null checks make a second call do
            /// nothing, and after disposal Tracks is null.
            /// </summary>
            ~FileData()
            {
                this.Dispose();
            }
            public void Dispose()
            {
                if (this.Stream != null)
                {
                    this.Stream.Close();
                    this.Stream = null;
                }
                if (this.Tracks != null)
                {
                    for (int i = 0; i < this.Tracks.Length; i++)
                    {
                        if (this.Tracks[i] != null)
                        {
                            this.Tracks[i].Dispose();
                            this.Tracks[i] = null;
                        }
                    }
                    this.Tracks = null;
                }
            }
        }
        /// <summary>
        /// Per-track tables built by the atom readers; all sample data lives in Samples, indexed by
        /// zero-based sample number.
        /// </summary>
        public class Track : IDisposable
        {
            /// <summary>
            /// This is a public field rather than a property so the readers can grow it with
            /// Array.Resize(ref ...), which needs a variable. It starts empty, so SampleCount reads
            /// 0 before stts or stsz sizes it.
            /// </summary>
            public Sample[] Samples = new Sample[0];
            public DateTime CreationTime { get; set; }
            public uint TimeScale { get; set; }
            public uint Duration { get; set; }
            public Size VideoSize { get; set; }
            public uint KeyFrameCount { get; set; }
            /// <summary>
            /// Derived from the array length, so resizing Samples is the only way the count
            /// changes; a disposed track reports 0.
            /// </summary>
            public uint SampleCount { get { return (Samples == null) ? 0 : (uint)Samples.Length; } }
            public List<byte[]> CodecInformations { get; set; }
            public Track()
            {
                // Starts at the MP4 timestamp base. GetTrackDataFromMDHDAtom adds the mdhd
                // creation seconds to whatever value is already here.
                this.CreationTime = new DateTime(1904, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                this.TimeScale = 0;
                this.Duration = 0;
                this.VideoSize = Size.Empty;
                this.KeyFrameCount = 0;
                this.CodecInformations = new List<byte[]>();
            }
            ~Track()
            {
                this.Dispose();
            }
            /// <summary>
            /// Only drops references; the null checks make repeated calls harmless.
            /// </summary>
            public void Dispose()
            {
                if (this.Samples != null)
                {
                    for (int i = 0; i < this.Samples.Length; i++)
                    {
                        if (this.Samples[i] != null)
                        {
                            this.Samples[i] = null;
                        }
                    }
                    this.Samples = null;
                }
                if (this.CodecInformations != null)
                {
                    for (int i = 0; i < this.CodecInformations.Count; i++)
                    {
                        if (this.CodecInformations[i] != null)
                        {
                            this.CodecInformations[i] = null;
                        }
                    }
                    this.CodecInformations.Clear();
                    this.CodecInformations = null;
                }
            }
        }
        /// <summary>
        /// One sample (frame) of a track. Each field comes from a different table reader, so a
        /// Sample is complete only after the whole chain in AnalyzeTRAKAtom succeeds.
        /// </summary>
        public class Sample
        {
            /// <summary>
            /// Duration in the track's TimeScale units, taken from stts.
            /// </summary>
            public uint Delta { get; set; }
            public bool IsKeyFrame { get; set; }
            public uint SampleSize { get; set; }
            /// <summary>
            /// Absolute byte position computed in the stco step: the chunk's offset for the first
            /// sample of a chunk, otherwise the previous sample's offset plus its size.
            /// </summary>
            public uint ChunkOffset { get; set; }
            /// <summary>
            /// Zero-based stsd entry index. -1 means stsc has not assigned one yet, and the stsc
            /// reader fills only entries still at -1.
            /// </summary>
            public int SampleDescriptionIndex { get; set; }
            /// <summary>
            /// Zero-based chunk number assigned from stsc; samples the stsc mapping never reaches
            /// keep 0.
            /// </summary>
            public uint ChunkIndex { get; set; }
            public Sample()
            {
                this.Delta = 0;
                this.IsKeyFrame = false;
                this.SampleSize = 0;
                this.ChunkOffset = 0;
                this.SampleDescriptionIndex = -1;
            }
        }
        /// <summary>
        /// Holds one frame's bytes with its time, duration, key-frame flag and codec entry;
        /// Duration -1 and Time DateTime.MinValue are the defaults until these are set.
        /// </summary>
        public class Frame
        {
            public byte[] Data { get; set; }
            public DateTime Time { get; set; }
            public double Duration { get; set; }
            public bool IsKeyFrame { get; set; }
            public byte[] CodecInformation { get; set; }
            public Frame()
            {
                this.Data = null;
                this.Time = DateTime.MinValue;
                this.Duration = -1;
                this.IsKeyFrame = false;
                this.CodecInformation = null;
            }
            ~Frame()
            {
                this.Dispose();
            }
            public void Dispose()
            {
                if (this.Data != null)
                {
                    this.Data = null;
                }
                if (this.CodecInformation != null)
                {
                    this.CodecInformation = null;
                }
            }
        }

        /// <summary>
        /// Nothing to release at this level; derived classes can override it.
        /// </summary>
        public virtual void Dispose()
        {
        }

        /// <summary>
        /// TRAKアトムを解析する
        /// </summary>
        /// <param name="dataBuffer">[I] H.264データ</param>
        /// <param name="offset">[I] 解析開始オフセット値</param>
        /// <param name="fileData">[O] 解析データ</param>
        /// <returns>解析データにTRAKアトムがあるか</returns>
        protected bool AnalyzeTRAKAtom(byte[] dataBuffer, long offset, ref FileData fileData)
        {
            // offset must point at an atom's size field inside the buffer, and fileData must still
            // hold its Tracks array.
            if (dataBuffer == null || offset < 0 || offset >= dataBuffer.Length)
            {
                return false;
            }
            bool isGetTrak = false;
            uint atomSize = 0;
            long retOffset = 0;
            long addOffset = offset;

            // Each pass finds the next trak from addOffset. Seek returns the payload start and
            // sets atomSize to the payload length, so retOffset + atomSize is the first byte after
            // this trak, where the next search begins.
            while ((retOffset = this.Seek(dataBuffer, addOffset, "trak", ref atomSize)) >= 0) //TRAK取得
            {
                FileData.TrackType trackType = FileData.TrackType.None;
                long trakOffset = retOffset;
                addOffset = retOffset + atomSize;
                // Child atoms are searched from the parent's payload start, walking sibling
                // headers forward.
                if ((retOffset = this.Seek(dataBuffer, trakOffset, "mdia")) < 0)
                {
                    break;
                }
                long mdiaOffset = retOffset;
                // Tracks whose hdlr type is not video are skipped with continue, so only the Video
                // slot is ever filled.
                if (((retOffset = this.Seek(dataBuffer, mdiaOffset, "hdlr")) < 0) || (trackType = this.GetTrackTypeFromMDIA_HDLRAtom(dataBuffer, retOffset)) == FileData.TrackType.None)
                {
                    continue;
                }
                // From here on, a missing or malformed atom ends the whole loop with break, so the
                // result reflects only tracks finished before it. A second video trak writes into
                // the same Track slot.
                if ((retOffset = this.Seek(dataBuffer, mdiaOffset, "mdhd")) < 0 || this.GetTrackDataFromMDHDAtom(dataBuffer, retOffset, ref fileData.Tracks[(int)trackType]) == false)
                {
                    break;
                }
                if (((retOffset = this.Seek(dataBuffer, mdiaOffset, "minf")) < 0) || (retOffset = this.Seek(dataBuffer, retOffset, "stbl")) < 0)
                {
                    break;
                }
                long stblOffset = retOffset;
                // The order matters. stts sizes Samples, and stss and stsc refuse an empty track.
                // stsz checks its count against that size. stco needs ChunkIndex from stsc and
                // SampleSize from stsz to compute offsets.
                if (((retOffset = this.Seek(dataBuffer, stblOffset, "stsd", ref atomSize)) < 0) || this.GetCodecInformationFromSTSDAtom(dataBuffer, retOffset, ref fileData.Tracks[(int)trackType]) == false)
                {
                    break;
                }
                if (((retOffset = this.Seek(dataBuffer, stblOffset, "stts")) < 0) || this.GetTrackDataFromSTTSAtom(dataBuffer, retOffset, ref fileData.Tracks[(int)trackType]) == false)
                {
                    break;
                }
                if (((retOffset = this.Seek(dataBuffer, stblOffset, "stss")) < 0) || this.GetTrackDataFromSTSSAtom(dataBuffer, retOffset, ref fileData.Tracks[(int)trackType]) == false)
                {
                    break;
                }
                if (((retOffset = this.Seek(dataBuffer, stblOffset, "stsc")) < 0) || this.GetTrackDataFromSTSCAtom(dataBuffer, retOffset, ref fileData.Tracks[(int)trackType]) == false)
                {
                    break;
                }
                if (((retOffset = this.Seek(dataBuffer, stblOffset, "stsz")) < 0) || this.GetTrackDataFromSTSZAtom(dataBuffer, retOffset, ref fileData.Tracks[(int)trackType]) == false)
                {
                    break;
                }
                if ((retOffset = this.Seek(dataBuffer, stblOffset, "stco")) < 0 || this.GetTrackDataFromSTCOAtom(dataBuffer, retOffset, ref fileData.Tracks[(int)trackType]) == false)
                {
                    break;
                }
                // tkhd sits directly in trak, so it is searched from trakOffset rather than from
                // mdia; only the video slot reads the frame size.
                if (((int)trackType == (int)FileData.TrackType.Video) && ((retOffset = this.Seek(dataBuffer, trakOffset, "tkhd")) < 0 || this.GetTrackDataFromTKHDAtom(dataBuffer, retOffset, ref fileData.Tracks[(int)trackType]) == false))
                {
                    break;
                }
                // Set only after every reader for this track succeeded.
                isGetTrak = true;
            }
            return isGetTrak;
        }


        /// <summary>
        /// ストリームにアクセスしてアトムを探す
        /// </summary>
        /// <param name="fileStream">[I] 検索対象ストリーム</param>
        /// <param name="seekAtomType">[I] 探すアトムの名前</param>
        /// <param name="atomSize">[O] 見つかったアトムの大きさ</param>
        /// <returns>アトムが見つかったかどうか。見つからない場合はストリーム位置を元に戻す</returns>
        protected bool Seek(FileStream fileStream, string seekAtomType, ref uint atomSize)
        {
            // Reads 8-byte headers from the stream's current position and skips each payload until
            // the type matches. On success the stream sits just after the matching header, and
            // atomSize holds that atom's payload length.
            atomSize = 0;
            if (fileStream == null)
            {
                return false;
            }
            long rollbackPosition = fileStream.Position;
            byte[] atomSizeBytes = new byte[sizeof(uint)];
            byte[] atomTypeBytes = new byte[sizeof(uint)];
            string atomType = string.Empty;
            while (atomType != seekAtomType)
            {
                // On the first pass atomSize is 0, so the header at the current position is read
                // first; later passes skip the previous atom's payload.
                fileStream.Seek(atomSize, SeekOrigin.Current);
                if (atomSizeBytes.Length != fileStream.Read(atomSizeBytes, 0, atomSizeBytes.Length))
                {
                    // A short read means the end of the stream. The position is restored so a
                    // failed search leaves the stream where the caller had it.
                    fileStream.Position = rollbackPosition;
                    return false;
                }
                if (atomTypeBytes.Length != fileStream.Read(atomTypeBytes, 0, atomTypeBytes.Length))
                {
                    fileStream.Position = rollbackPosition;
                    return false;
                }
                Array.Reverse(atomSizeBytes);
                // Atom sizes include the 8-byte header, so 8 is subtracted: header bytes 00 00 00
                // 18 give a 24-byte atom and a 16-byte payload to skip.
                atomSize = BitConverter.ToUInt32(atomSizeBytes, 0) - (sizeof(uint) * 2);
                atomType = Encoding.ASCII.GetString(atomTypeBytes);
            }
            return true;
        }
        /// <summary>
        /// 引数のデータに含まれるアトムを探す
        /// </summary>
        /// <param name="dataBuffer">[I] 検索対象バッファ</param>
        /// <param name="offset">[I] 検索開始オフセット（アトムサイズ位置を指定）</param>
        /// <param name="seekAtomType">[I] 探すアトムの名前</param>
        /// <returns>-1以外：発見した位置のオフセット</returns>
        /// <returns>-1：探しているアトムが見つかっていない・異常値のどちらか</returns>
        protected long Seek(byte[] dataBuffer, long offset, string seekAtomType)
        {
            // Same search for callers that do not need the atom size.
            uint atomSize = 0;
            return Seek(dataBuffer, offset, seekAtomType, ref atomSize);
        }
        protected long Seek(byte[] dataBuffer, long offset, string seekAtomType, ref uint atomSize)
        {
            atomSize = 0;
            // Returns -1 when offset lies outside the buffer.
            if (dataBuffer == null || offset < 0 || dataBuffer.Length - 1 < offset)
            {
                return -1;
            }
            long retOffset = offset;
            byte[] atomSizeBytes = new byte[sizeof(uint)];
            byte[] atomTypeBytes = new byte[sizeof(uint)];
            string atomType = string.Empty;
            // Walks sibling atoms. From offset 0 with a 24-byte first atom, the first pass reads
            // the header at 0 and leaves retOffset at 8 and atomSize at 16. If the type differs,
            // the next pass reads the header at 24 and, on a match, returns 32, the start of that
            // atom's payload.
            while (atomType != seekAtomType)
            {
                retOffset += atomSize;
                // Stops with -1 when the next 8-byte header would pass the buffer end; this is how
                // a missing atom is reported.
                if (dataBuffer.Length < (retOffset + (sizeof(uint) * 2)))
                {
                    return -1;
                }
                Array.Copy(dataBuffer, retOffset, atomSizeBytes, 0, atomSizeBytes.Length);
                retOffset += atomSizeBytes.Length;
                Array.Copy(dataBuffer, retOffset, atomTypeBytes, 0, atomTypeBytes.Length);
                retOffset += atomTypeBytes.Length;
                Array.Reverse(atomSizeBytes);
                atomSize = BitConverter.ToUInt32(atomSizeBytes, 0) - (sizeof(uint) * 2);
                atomType = Encoding.ASCII.GetString(atomTypeBytes);
            }
            return retOffset;
        }
        /// <summary>
        /// MDIA内のHDLRからトラック種別を取得する
        /// </summary>
        /// <param name="dataBuffer">[I] 対象バッファ</param>
        /// <param name="offset">[I] HDLRのオフセット</param>
        /// <returns>取得したトラック種別</returns>
        private FileData.TrackType GetTrackTypeFromMDIA_HDLRAtom(byte[] dataBuffer, long offset)
        {
            // offset is the hdlr payload start. The handler type is the third 4-byte field, after
            // version/flags and a predefined field, so 12 bytes must be present.
            if (dataBuffer == null || offset < 0 || dataBuffer.Length < (offset + (sizeof(uint) * 3)))
            {
                return FileData.TrackType.None;
            }
            byte[] typeBytes = new byte[sizeof(uint)];
            FileData.TrackType retType = FileData.TrackType.None;
            Array.Copy(dataBuffer, offset + (sizeof(uint) * 2), typeBytes, 0, typeBytes.Length);
            // Only "vide" maps to a type. Every other handler returns None, so Audio and Text are
            // never produced.
            if (Encoding.ASCII.GetString(typeBytes) == "vide")
            {
                retType = FileData.TrackType.Video;
            }
            else
            {
                retType = FileData.TrackType.None;
            }
            return retType;
        }
        /// <summary>
        /// MDIA内のMDHDからトラック情報を取得する
        /// </summary>
        /// <param name="dataBuffer">[I] 対象バッファ</param>
        /// <param name="offset">[I] MDHDのオフセット</param>
        /// <param name="track">[O] 取得したトラック情報</param>
        /// <returns>MDHDが取得できたかどうか</returns>
        private bool GetTrackDataFromMDHDAtom(byte[] dataBuffer, long offset, ref Track track)
        {
            // Reads the 32-bit layout of the mdhd payload: creation time at +4, timescale at +12
            // and duration at +16, skipping version/flags and modification time; 20 bytes must be
            // present.
            if (dataBuffer == null || offset < 0 || dataBuffer.Length < (offset + (sizeof(uint) * 5)) || track == null)
            {
                return false;
            }
            byte[] byteData = new byte[sizeof(uint)];
            Array.Copy(dataBuffer, offset + sizeof(uint), byteData, 0, byteData.Length);
            Array.Reverse(byteData);
            // The seconds are added to the track's current CreationTime, so a value of 3600 gives
            // one hour after the base.
            track.CreationTime = track.CreationTime.AddSeconds(BitConverter.ToUInt32(byteData, 0));
            Array.Copy(dataBuffer, offset + (sizeof(uint) * 3), byteData, 0, byteData.Length);
            Array.Reverse(byteData);
            // TimeScale counts units per second; Duration and each Sample.Delta are in these
            // units.
            track.TimeScale = BitConverter.ToUInt32(byteData, 0);
            Array.Copy(dataBuffer, offset + (sizeof(uint) * 4), byteData, 0, byteData.Length);
            Array.Reverse(byteData);
            track.Duration = BitConverter.ToUInt32(byteData, 0);
            return true;
        }
        /// <summary>
        /// MDIA-MINF-STBL内のSTSDを解析し、Codec情報を取得する
        /// </summary>
        /// <param name="dataBuffer">[I] 対象バッファ</param>
        /// <param name="offset">[I] STSDのオフセット</param>
        /// <param name="track">[O] 取得したトラック情報</param>
        /// <returns>STSDが取得できたかどうか</returns>
        /// <remarks>STSD-avc1(H.265はhvc1/hev1)を配列に格納</remarks>
        private bool GetCodecInformationFromSTSDAtom(byte[] dataBuffer, long offset, ref Track track)
        {
            // offset is the stsd payload start: 4 bytes of version/flags, a 4-byte entry count
            // (read into widthSize), then the sample entries.
            if (dataBuffer == null || offset < 0 || dataBuffer.Length < (offset + (sizeof(uint) * 2)))
            {
                return false;
            }
            bool isAVCCProcess = false;
            byte[] widthBytes = new byte[sizeof(uint)];
            offset += sizeof(uint); //Version+Flagsバイト分
            Array.Copy(dataBuffer, offset, widthBytes, 0, widthBytes.Length);
            offset += widthBytes.Length;
            Array.Reverse(widthBytes);
            uint widthSize = BitConverter.ToUInt32(widthBytes, 0);
            // Copies entries in order while they are avc1, hvc1 or hev1. The first entry of any
            // other type stops the loop, and the result is true if at least one entry was stored.
            for (uint i = 0; i < widthSize; i++)
            {
                byte[] codecInformationBytes;
                if (this.GetCodecInformation(dataBuffer, ref offset, out codecInformationBytes) == true)
                {
                    isAVCCProcess = true;
                    track.CodecInformations.Add(codecInformationBytes);
                }
                else
                {
                    break;
                }
            }
            return isAVCCProcess;
        }
        private bool GetCodecInformation(byte[] dataBuffer, ref long offset, out byte[] codecInformation)
        {
            // offset points at a sample entry's size field. On success the whole entry, including
            // its 8-byte header, is copied and offset moves past it, so the next call reads the
            // next entry.
            codecInformation = null;
            if (dataBuffer == null || offset < 0 || dataBuffer.Length < (offset + (sizeof(uint) * 2)))
            {
                return false;
            }
            byte[] byteData = new byte[sizeof(uint)];
            bool isCodecInformation = false;
            Array.Copy(dataBuffer, offset, byteData, 0, byteData.Length);
            Array.Reverse(byteData);
            uint avc1Size = BitConverter.ToUInt32(byteData, 0);
            Array.Copy(dataBuffer, offset + sizeof(uint), byteData, 0, byteData.Length);
            string sampleEntryType = Encoding.ASCII.GetString(byteData);
            // Besides the type check, the declared size must cover at least the header and the
            // entry must lie fully inside the buffer; otherwise offset is left unchanged.
            if ((sampleEntryType == "avc1" || sampleEntryType == "hvc1" || sampleEntryType == "hev1") && (avc1Size >= (sizeof(uint) * 2)) && (dataBuffer.Length >= (offset + avc1Size)))
            {
                codecInformation = new byte[avc1Size];
                Array.Copy(dataBuffer, offset, codecInformation, 0, avc1Size);
                offset = offset + avc1Size;
                isCodecInformation = true;
            }
            return isCodecInformation;
        }
        /// <summary>
        /// MDIA-MINF-STBL内のSTTSを解析し、Frame単位の再生時間情報を取得する
        /// </summary>
        /// <param name="dataBuffer">[I] 対象バッファ</param>
        /// <param name="offset">[I] STTSのオフセット</param>
        /// <param name="track">[O] 取得したトラック情報</param>
        /// <returns>STTSが取得できたかどうか</returns>
        private bool GetTrackDataFromSTTSAtom(byte[] dataBuffer, long offset, ref Track track)
        {
            // offset is the stts payload start: version/flags, an entry count, then pairs of
            // sampleCount and sampleDelta.
            if (dataBuffer == null || offset < 0 || dataBuffer.Length < (offset + (sizeof(uint) * 2)) || track == null)
            {
                return false;
            }
            byte[] byteData = new byte[sizeof(uint)];
            bool isFindTimeToSampleAtom = false;
            offset += sizeof(uint); //Version+Flagsバイト分
            Array.Copy(dataBuffer, offset, byteData, 0, byteData.Length);
            offset += byteData.Length;
            Array.Reverse(byteData);
            uint entryCount = BitConverter.ToUInt32(byteData, 0);
            // The whole table of 8-byte entries must fit in the buffer; otherwise nothing is read
            // and false is returned.
            if (dataBuffer.Length >= (offset + (entryCount * byteData.Length * 2)))
            {
                uint j = 0;
                uint targetSampleIndex = 0;
                for (j = 0; j < entryCount; j++)
                {
                    uint sampleCount;
                    uint sampleDelta;
                    Array.Copy(dataBuffer, offset, byteData, 0, byteData.Length);
                    offset += byteData.Length;
                    Array.Reverse(byteData);
                    sampleCount = BitConverter.ToUInt32(byteData, 0);
                    Array.Copy(dataBuffer, offset, byteData, 0, byteData.Length);
                    offset += byteData.Length;
                    Array.Reverse(byteData);
                    sampleDelta = BitConverter.ToUInt32(byteData, 0);
                    // Samples grows run by run when it is not yet long enough. If it was already
                    // sized earlier, a run that would cross its end stops the loop. From an empty
                    // track, entries (3,1001) and (2,2002) give 5 samples with deltas 1001, 1001,
                    // 1001, 2002, 2002.
                    if (track.SampleCount <= targetSampleIndex)
                    {
                        // Guards Array.Resize, whose length is an int.
                        if (((long)targetSampleIndex + sampleCount) > int.MaxValue)
                        {
                            break;
                        }
                        Array.Resize(ref track.Samples, (int)(targetSampleIndex + sampleCount));
                    }
                    else if (track.SampleCount < (targetSampleIndex + sampleCount))
                    {
                        break;
                    }
                    for (uint i = targetSampleIndex; i < targetSampleIndex + sampleCount; i++)
                    {
                        if (track.Samples[i] == null)
                        {
                            track.Samples[i] = new Sample();
                        }
                        track.Samples[i].Delta = sampleDelta;
                    }
                    targetSampleIndex += sampleCount;
                }
                // True only when every entry was applied; an early break returns false.
                isFindTimeToSampleAtom = (j == entryCount) ? true : false;
            }
            return isFindTimeToSampleAtom;
        }
        /// <summary>
        /// MDIA-MINF-STBL内のSTSSを解析し、Frame単位のキーフレーム情報を取得する
        /// </summary>
        /// <param name="dataBuffer">[I] 対象バッファ</param>
        /// <param name="offset">[I] STSSのオフセット</param>
        /// <param name="track">[O] 取得したトラック情報</param>
        /// <returns>STSSが取得できたかどうか</returns>
        private bool GetTrackDataFromSTSSAtom(byte[] dataBuffer, long offset, ref Track track)
        {
            // Needs Samples already sized by stts. The entries are 1-based sample numbers of key
            // frames.
            if (dataBuffer == null || offset < 0 || dataBuffer.Length < (offset + (sizeof(uint) * 2)) || track.SampleCount <= 0)
            {
                return false;
            }
            byte[] byteData = new byte[sizeof(uint)];
            bool isFindSyncSampleAtom = false;
            offset += sizeof(uint); //Version+Flagsバイト分
            Array.Copy(dataBuffer, offset, byteData, 0, byteData.Length);
            offset += byteData.Length;
            Array.Reverse(byteData);
            uint entryCount = BitConverter.ToUInt32(byteData, 0);
            if (dataBuffer.Length >= (offset + (entryCount * byteData.Length)))
            {
                uint j = 0;
                for (j = 0; j < entryCount; j++)
                {
                    uint sampleNumber;
                    Array.Copy(dataBuffer, offset, byteData, 0, byteData.Length);
                    offset += byteData.Length;
                    Array.Reverse(byteData);
                    sampleNumber = BitConverter.ToUInt32(byteData, 0);
                    // A sample number of 0, one beyond SampleCount, or a missing Sample stops the
                    // loop, so the method returns false.
                    if (sampleNumber == 0 || track.SampleCount < sampleNumber || track.Samples[sampleNumber - 1] == null)
                    {
                        break;
                    }
                    track.Samples[sampleNumber - 1].IsKeyFrame = true;
                    // A sample number listed twice is counted twice here.
                    track.KeyFrameCount++;
                }
                isFindSyncSampleAtom = (j == entryCount) ? true : false;
            }
            return isFindSyncSampleAtom;
        }
        /// <summary>
        /// MDIA-MINF-STBL内のSTSCを解析し、Frame単位のチャンクオフセット取得する為の情報を作成する
        /// </summary>
        /// <param name="dataBuffer">[I] 対象バッファ</param>
        /// <param name="offset">[I] STSCのオフセット</param>
        /// <param name="track">[IO] 取得したトラック情報</param>
        /// <returns>STSCが取得できたかどうか</returns>
        private bool GetTrackDataFromSTSCAtom(byte[] dataBuffer, long offset, ref Track track)
        {
            // Each entry holds firstChunk (1-based), samplesPerChunk and sampleDescriptionIndex,
            // 12 bytes in all; Samples must already be sized.
            if (dataBuffer == null || offset < 0 || dataBuffer.Length < (offset + (sizeof(uint) * 2)) || track == null || track.SampleCount <= 0)
            {
                return false;
            }
            byte[] byteData = new byte[sizeof(uint)];
            bool isFindSampleToChunkAtom = false;
            offset += sizeof(uint); //Version+Flagsバイト分
            Array.Copy(dataBuffer, offset, byteData, 0, byteData.Length);
            offset += byteData.Length;
            Array.Reverse(byteData);
            uint entryCount = BitConverter.ToUInt32(byteData, 0);
            if (dataBuffer.Length >= (offset + (entryCount * byteData.Length * 3)))
            {
                uint[] firstChunk = new uint[entryCount];
                uint[] samplesPerChunk = new uint[entryCount];
                uint[] sampleDescriptionIndex = new uint[entryCount];
                uint i = 0;
                for (i = 0; i < entryCount; i++)
                {
                    Array.Copy(dataBuffer, offset, byteData, 0, byteData.Length);
                    offset += byteData.Length;
                    Array.Reverse(byteData);
                    firstChunk[i] = BitConverter.ToUInt32(byteData, 0);
                    Array.Copy(dataBuffer, offset, byteData, 0, byteData.Length);
                    offset += byteData.Length;
                    Array.Reverse(byteData);
                    samplesPerChunk[i] = BitConverter.ToUInt32(byteData, 0);
                    Array.Copy(dataBuffer, offset, byteData, 0, byteData.Length);
                    offset += byteData.Length;
                    Array.Reverse(byteData);
                    sampleDescriptionIndex[i] = BitConverter.ToUInt32(byteData, 0);
                }
                // Walks the entries from last to first and fills only samples still at -1. Each
                // position from firstChunk[i]-1 onward therefore keeps the index of the last entry
                // starting at or below it. With firstChunk 1 and 5 and description indexes 1 and
                // 2, positions 0-3 get 0 and positions 4 onward get 1. A firstChunk of 0 wraps to
                // uint.MaxValue and assigns nothing.
                if (entryCount > 0)
                {
                    i = entryCount - 1;
                    while (true)
                    {
                        for (uint k = firstChunk[i] - 1; k < track.SampleCount; k++)
                        {
                            if (track.Samples[k] != null && track.Samples[k].SampleDescriptionIndex < 0)
                            {
                                track.Samples[k].SampleDescriptionIndex = (int)sampleDescriptionIndex[i] - 1;
                            }
                        }
                        if (i == 0)
                        {
                            break;
                        }
                        i--;
                    }
                }
                //サンプル毎の所属チャンク（1チャンクに複数のサンプルが入る場合がある）
                uint sampleIndex = 0;
                // Each entry covers chunks from firstChunk-1 up to the next entry's firstChunk-2,
                // and each chunk takes samplesPerChunk consecutive samples; the last entry runs
                // until the samples run out. With 8 samples and entries (1,3),(3,2), chunks 0 and
                // 1 take samples 0-5 and chunk 2 takes 6-7. An entry with samplesPerChunk 0 ends
                // the mapping.
                for (i = 0; i < entryCount && samplesPerChunk[i] > 0; i++)
                {
                    uint nextFirstChunk = (i + 1 < entryCount) ? firstChunk[i + 1] : uint.MaxValue;
                    for (uint chunk = firstChunk[i] - 1; chunk < nextFirstChunk - 1 && sampleIndex < track.SampleCount; chunk++)
                    {
                        for (uint k = 0; k < samplesPerChunk[i] && sampleIndex < track.SampleCount; k++, sampleIndex++)
                        {
                            if (track.Samples[sampleIndex] != null)
                            {
                                track.Samples[sampleIndex].ChunkIndex = chunk;
                            }
                        }
                    }
                }
                // True once the table fits, even if some samples were left without a chunk.
                isFindSampleToChunkAtom = true;
            }
            return isFindSampleToChunkAtom;
        }
        /// <summary>
        /// MDIA-MINF-STBL内のSTSZを解析し、Frame単位のサイズ情報を取得する
        /// </summary>
        /// <param name="dataBuffer">[I] 対象バッファ</param>
        /// <param name="offset">[I] STSZのオフセット</param>
        /// <param name="track">[IO] 取得したトラック情報</param>
        /// <returns>STSZが取得できたかどうか</returns>
        private bool GetTrackDataFromSTSZAtom(byte[] dataBuffer, long offset, ref Track track)
        {
            // offset is the stsz payload start: version/flags, a uniform sampleSize, sampleCount,
            // then per-sample sizes only when sampleSize is 0.
            if (dataBuffer == null || offset < 0 || dataBuffer.Length < (offset + (sizeof(uint) * 3)) || track == null)
            {
                return false;
            }
            byte[] byteData = new byte[sizeof(uint)];
            bool isFindSampleSizeAtom = false;
            offset += sizeof(uint); //Version+Flagsバイト分
            Array.Copy(dataBuffer, offset, byteData, 0, byteData.Length);
            offset += byteData.Length;
            Array.Reverse(byteData);
            uint sampleSize = BitConverter.ToUInt32(byteData, 0);
            Array.Copy(dataBuffer, offset, byteData, 0, byteData.Length);
            offset += byteData.Length;
            Array.Reverse(byteData);
            uint sampleCount = BitConverter.ToUInt32(byteData, 0);
            // An empty track is sized from sampleCount. A track that is already sized must hold at
            // least sampleCount samples, and any samples beyond that count keep their previous
            // size.
            if (track.SampleCount <= 0)
            {
                if (sampleCount > int.MaxValue)
                {
                    return false;
                }
                Array.Resize(ref track.Samples, (int)sampleCount);
            }
            else
            {
                if (track.SampleCount < sampleCount)
                {
                    return false;
                }
            }
            // A nonzero sampleSize means all samples share it and no table follows.
            if (sampleSize != 0)
            {
                for (uint i = 0; i < sampleCount; i++)
                {
                    if (track.Samples[i] == null)
                    {
                        track.Samples[i] = new Sample();
                    }
                    track.Samples[i].SampleSize = sampleSize;
                }
                isFindSampleSizeAtom = true;
            }
            else if (dataBuffer.Length >= (offset + (sampleCount * byteData.Length)))
            {
                uint i = 0;
                for (i = 0; i < sampleCount; i++)
                {
                    Array.Copy(dataBuffer, offset, byteData, 0, byteData.Length);
                    offset += byteData.Length;
                    if (track.Samples[i] == null)
                    {
                        track.Samples[i] = new Sample();
                    }
                    Array.Reverse(byteData);
                    track.Samples[i].SampleSize = BitConverter.ToUInt32(byteData, 0);
                }
                isFindSampleSizeAtom = true;
            }
            return isFindSampleSizeAtom;
        }
        /// <summary>
        /// MDIA-MINF-STBL内のSTCOを解析し、Frame単位のチャンクオフセットを取得する
        /// </summary>
        /// <param name="dataBuffer">[I] 対象バッファ</param>
        /// <param name="offset">[I] STCOのオフセット</param>
        /// <param name="track">[IO] 取得したトラック情報</param>
        /// <returns>STCOが取得できたかどうか</returns>
        private bool GetTrackDataFromSTCOAtom(byte[] dataBuffer, long offset, ref Track track)
        {
            // offset is the stco payload start: version/flags, an entry count, then 32-bit chunk
            // offsets.
            if (dataBuffer == null || offset < 0 || dataBuffer.Length < (offset + (sizeof(uint) * 2)) || track == null)
            {
                return false;
            }
            byte[] byteData = new byte[sizeof(uint)];
            bool isFindChunkOffsetAtom = false;
            offset += sizeof(uint); //Version+Flagsバイト分
            Array.Copy(dataBuffer, offset, byteData, 0, byteData.Length);
            offset += byteData.Length;
            Array.Reverse(byteData);
            uint entryCount = BitConverter.ToUInt32(byteData, 0);
            // When samples are present, more chunks than samples is rejected. An empty track
            // instead gets one sample per chunk.
            if (track.SampleCount > 0)
            {
                if (track.SampleCount < entryCount)
                {
                    return false;
                }
            }
            else
            {
                if (entryCount > int.MaxValue || dataBuffer.Length < (offset + (entryCount * byteData.Length)))
                {
                    return false;
                }
                Array.Resize(ref track.Samples, (int)entryCount);
            }
            if (dataBuffer.Length >= (offset + (entryCount * byteData.Length)))
            {
                uint[] chunkOffsets = new uint[entryCount];
                for (uint i = 0; i < entryCount; i++)
                {
                    Array.Copy(dataBuffer, offset, byteData, 0, byteData.Length);
                    offset += byteData.Length;
                    Array.Reverse(byteData);
                    chunkOffsets[i] = BitConverter.ToUInt32(byteData, 0);
                }
                //チャンク内の2つ目以降のサンプルは、直前のサンプルの後ろに続く
                for (uint i = 0; i < track.SampleCount; i++)
                {
                    if (track.Samples[i] == null)
                    {
                        track.Samples[i] = new Sample();
                    }
                    Sample previous = (i > 0) ? track.Samples[i - 1] : null;
                    // A ChunkIndex with no matching chunk offset returns false, and samples
                    // processed before it stay updated.
                    if (track.Samples[i].ChunkIndex >= entryCount)
                    {
                        return false;
                    }
                    // Chunk 0 at 1000 holding samples of size 100, 200 and 50 gives offsets 1000,
                    // 1100 and 1300; the first sample of the next chunk takes that chunk's own
                    // offset. This needs SampleSize from stsz to be read first.
                    track.Samples[i].ChunkOffset = (previous != null && previous.ChunkIndex == track.Samples[i].ChunkIndex) ?
                        previous.ChunkOffset + previous.SampleSize : chunkOffsets[track.Samples[i].ChunkIndex];
                }
                isFindChunkOffsetAtom = true;
            }
            return isFindChunkOffsetAtom;
        }
        /// <summary>
        /// TRAK内のTKHDを解析し、Videoサイズ情報を取得する
        /// </summary>
        /// <param name="dataBuffer">[I] 対象バッファ</param>
        /// <param name="offset">[I] TKHDのオフセット</param>
        /// <param name="track">[O] 取得したトラック情報</param>
        /// <returns>TKHDが取得できたかどうか</returns>
        private bool GetTrackDataFromTKHDAtom(byte[] dataBuffer, long offset, ref Track track)
        {
            // In the 32-bit tkhd payload, width and height are 16.16 fixed-point values at +76 and
            // +80, so 84 bytes must be present.
            if (dataBuffer == null || offset < 0 || dataBuffer.Length < (offset + 84) || track == null)
            {
                return false;
            }
            byte[] byteSize = new byte[sizeof(ushort)];
            byte[] byteHeight = new byte[sizeof(ushort)];
            // Only the first two bytes of each value are read, which is the integer part: 07 80 00
            // 00 gives a width of 1920.
            Array.Copy(dataBuffer, offset + 76, byteSize, 0, byteSize.Length);
            Array.Copy(dataBuffer, offset + 80, byteHeight, 0, byteHeight.Length);
            Array.Reverse(byteSize);
            Array.Reverse(byteHeight);
            track.VideoSize = new System.Windows.Size(BitConverter.ToUInt16(byteSize, 0), BitConverter.ToUInt16(byteHeight, 0));
            return true;
        }
        protected bool AnalyzeFREEAtom(byte[] dataBuffer, long offset, ref FileData fileData)
        {
            // Reads a big-endian signed int from the first 4 bytes of the first free atom found
            // from offset.
            if (dataBuffer == null || offset < 0 || dataBuffer.Length < (offset + (sizeof(uint) * 5)) || fileData == null)
            {
                return false;
            }
            // Reset first, so a failed call never leaves an earlier value behind.
            fileData.CreationMilliSecondSection = int.MinValue;
            uint freeAtomSize = 0;
            long retOffset = 0;
            // The free payload must be at least 12 bytes long.
            if (((retOffset = this.Seek(dataBuffer, offset, "free", ref freeAtomSize)) >= 0) && freeAtomSize >= (sizeof(uint) * 3))
            {
                byte[] byteData = new byte[sizeof(uint)];
                Array.Copy(dataBuffer, retOffset, byteData, 0, byteData.Length);
                Array.Reverse(byteData);
                int splitFreeSection = BitConverter.ToInt32(byteData, 0);
                // Values outside 0..999 are rejected, and the field stays int.MinValue.
                if (0 <= splitFreeSection && 999 >= splitFreeSection) //ビデオでざっくり取得するので0,1などの可能性も考慮する
                {
                    fileData.CreationMilliSecondSection = splitFreeSection;
                    return true;
                }
            }
            return false;
        }
    }
}
