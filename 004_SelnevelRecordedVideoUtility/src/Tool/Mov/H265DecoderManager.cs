/*
 * Feeds frames of analyzed MOV clips to the native decoder behind H265McDecControl, alongside
 * cdecl P/Invoke bindings for two H.264 decode DLLs. AnalyzeData parses one clip, and
 * UpdateFrameInfo appends it to a timeline of H264FrameInfo segments, adding filler segments for
 * recording gaps; the slider methods use this timeline to map positions. Each Write* method stops
 * any decode, fills frameTimeList and trims frames back to a key frame. It then polls until
 * IsDecodeH265 and IsPlayOneImage clear, and StartDecode converts the frames to Annex B and starts
 * decoding with the chosen callback. CurrentFrameCount and EndFrameCount are shared with the
 * callbacks and the still-image worker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;

using Selnevel.Common.Tools;

namespace Selnevel.RecordedVideoUtility.Tool.Mov
{
    /// <summary>
    /// Static cdecl entry points of H264McDecodeController.dll, plus the delegate type that
    /// SetDecodedImageCallback accepts as a native function pointer.
    /// </summary>
    public class H264McDecControl
    {
        #region internal class NativeMethods
        internal class NativeMethods
        {
            const string H264McDecodeController = "H264McDecodeController.dll";
            [DllImport(H264McDecodeController, CallingConvention = CallingConvention.Cdecl)]
            public static extern void FreeDecLib();
            [DllImport(H264McDecodeController, CallingConvention = CallingConvention.Cdecl)]
            public static extern void PutData(byte[] buf, int size);
            [DllImport(H264McDecodeController, CallingConvention = CallingConvention.Cdecl)]
            public static extern bool StartDecode(Int32 startFrameIndex, Int32 decodeFrameLength);
            [DllImport(H264McDecodeController, CallingConvention = CallingConvention.Cdecl)]
            public static extern bool StartDecodeAndPlay(Int32 startFrameIndex, Int32 decodeFrameLength);
            [DllImport(H264McDecodeController, CallingConvention = CallingConvention.Cdecl)]
            public static extern void StopDecode();
            // コールバック設定
            [DllImport(H264McDecodeController, CallingConvention = CallingConvention.Cdecl)]
            public static extern void SetDecodedImageCallback([MarshalAs(UnmanagedType.FunctionPtr)] H264DecodedImageCallback callback);
        }
        #endregion // internal class NativeMethods

        // コールバック定義
        public delegate void H264DecodedImageCallback(DecodedImageInfo imageInfo);
    }

    /// <summary>
    /// Each method binds by name to an export of H264DecodeController.dll. Bool returns use the
    /// default four-byte Win32 BOOL marshaling, and the bool parameters are marked that way
    /// explicitly.
    /// </summary>
    public class H264DecControl
    {
        /// <summary>
        /// デコード用lib
        /// </summary>
        [DllImport("H264DecodeController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool LoadDecLib();
        /// <summary>
        /// デコード用lib
        /// </summary>
        [DllImport("H264DecodeController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void FreeDecLib();
        /// <summary>
        /// デコード用libのPWRITER初期化
        /// </summary>
        [DllImport("H264DecodeController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool DecodeInit(Int32 queueSize);
        /// <summary>
        /// デコード用libの終了
        /// </summary>
        [DllImport("H264DecodeController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void DecodeTerm();
        /// <summary>
        /// デコード用SPS/PPS設定
        /// </summary>
        [DllImport("H264DecodeController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PutSPSPPSData_Rec(byte[] buf, int size);
        /// <summary>
        /// デコード用開始
        /// </summary>
        [DllImport("H264DecodeController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void DecodeSPSPPS();
        /// <summary>
        /// デコードデータ設定(H264)
        /// </summary>
        [DllImport("H264DecodeController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PutData(byte[] buf, Int32 index, Int32 size);
        /// <summary>
        /// デコードデータ設定(FileWriter)
        /// </summary>
        [DllImport("H264DecodeController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool PutSliceData(byte[] buf, Int32 index, Int32 size, [MarshalAs(UnmanagedType.Bool)] bool isKey);
        /// <summary>
        /// デコード用開始
        /// </summary>
        [DllImport("H264DecodeController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool StartDecodeIndex(Int32 startFrameIndex, Int32 decodeFrameLength);
        /// <summary>
        /// デコード用libの終了
        /// </summary>
        [DllImport("H264DecodeController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void StopDecode();
        /// <summary>
        /// デコード用libの停止フラグ取得
        /// </summary>
        [DllImport("H264DecodeController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsPause();
        /// <summary>
        /// デコード用libの停止フラグ設定
        /// </summary>
        [DllImport("H264DecodeController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SetPause([MarshalAs(UnmanagedType.Bool)] bool isPause);
        /// <summary>
        /// デコード読み込みスレッド数
        /// </summary>
        [DllImport("H264DecodeController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SetSliceNum(Int32 sliceNum);
        /// <summary>
        /// デコード動作状態取得
        /// </summary>
        [DllImport("H264DecodeController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 GetDecodeStatus();
        /// <summary>
        /// デコード対象FrameQueSize取得
        /// </summary>
        [DllImport("H264DecodeController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 GetReaderQueueSize();
        // コールバック定義
        public delegate void DecodedImageAndTimeCallback(DecodedImageInfo imageInfo);
        /// <summary>
        /// The delegate is marshaled as a native function pointer, so the caller has to keep it
        /// referenced for as long as native code may call it; otherwise the garbage collector can
        /// reclaim it.
        /// </summary>
        [DllImport("H264DecodeController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetDecodedImageAndTimeCallback([MarshalAs(UnmanagedType.FunctionPtr)] DecodedImageAndTimeCallback callback);
    }

    /// <summary>
    /// H265デコードマネージャー
    /// </summary>
    public class H265DecoderManager
    {
        /// <summary>
        /// Set by StartDecode once all three parameter sets are found, and cleared by StopDecode;
        /// IsDecodeProcess and InitInfo test it to know whether a decode object exists.
        /// </summary>
        private H265McDecControl h265McDecControl;

        /// <summary>
        /// Extractor for the clip most recently passed to AnalyzeData, replaced on each new
        /// analysis. The Write* methods read frames and times from it without a null check, so an
        /// analysis must have run first.
        /// </summary>
        private H264DataExtractor h265Ext;
        /// <summary>
        /// Frames handed to the next decode, already trimmed so a key frame comes first.
        /// MovToAnnexB converts this array, and GetFrameDuration indexes it by CurrentFrameCount.
        /// </summary>
        private H264DataExtractorBase.Frame[] frames;
        /// <summary>
        /// Fallback duration in milliseconds that GetFrameDuration returns past the frames array: 0
        /// for single images, ONE_FRAME_TIME for gap playback, otherwise the clip's average.
        /// </summary>
        private double frameDuration;
        /// <summary>
        /// Display time of each frame the current request will output, in output order;
        /// GetFrameTimeList hands this array out as is.
        /// </summary>
        private DateTime[] frameTimeList;

        /// <summary>
        /// Callback registered with the native decoder in StartDecode. Holding it in a field keeps
        /// the delegate referenced while native code may still call it.
        /// </summary>
        private H265McDecControl.H265DecodedImageCallback decodedImageAndTimeCallback;
        private H265McDecControl.H265DecodedImageCallback handler;
        /// <summary>
        /// Receives the same still image repeatedly from DispOneImageWorker during gap playback.
        /// </summary>
        private H265McDecControl.H265DecodedImageCallback handlerUpdateOneImage;

        /// <summary>
        /// Worker that repeats one decoded image during a gap. StopDecode and the finalizer cancel
        /// it, and UpdateOneImage replaces it on every call.
        /// </summary>
        private BackgroundWorker dispOneImageBackgroundWorker;

        public bool IsDecodeProcess
        {
            get { return h265McDecControl != null && IsDecodeH265; }
        }
        public int CurrentFrameCount { get; set; }
        /// <summary>
        /// Set by each Write* method to the number of frames the current request outputs: 1 for
        /// single images, the remaining count for playback.
        /// </summary>
        public int EndFrameCount { get; private set; }
        /// <summary>
        /// Switches every slider mapping and TotalFrameCount between counting filler segments and
        /// counting only recorded ones.
        /// </summary>
        public bool IsRealTime { get; set; }
        /// <summary>
        /// In real-time mode the count includes filler frames for recording gaps; otherwise it
        /// counts only recorded frames, matching how the slider methods skip free segments.
        /// </summary>
        public uint TotalFrameCount
        {
            get
            {
                if (IsRealTime)
                {
                    return this.realTimeFrameCount;
                }
                return this.equalIntervalFrameCount;
            }
        }
        public long DecodeId { get; private set; }
        /// <summary>
        /// Position in the current clip of the next frame that WriteNextFrame and WriteFrameAdd()
        /// will show.
        /// </summary>
        public int DisplayedFrameCount { get; set; }
        /// <summary>
        /// Frame count of the last analyzed clip, read from the extractor on each access; 0 if
        /// nothing has been analyzed or its frames cannot be read.
        /// </summary>
        public int MovDataFrameLeng
        {
            get
            {
                if (h265Ext != null)
                {
                    H264DataExtractorBase.Frame[] frames = null;
                    if (h265Ext.GetVideoFrame(ref frames))
                    {
                        return frames.Length;
                    }
                }
                return 0;
            }
        }
        public bool IsDecodeH265 { get; set; }
        /// <summary>
        /// True while DispOneImageWorker is repeating a still image; the Write* methods wait for it
        /// to turn false.
        /// </summary>
        private bool IsPlayOneImage { get; set; }
        private string ImageId { get; set; }

        /// <summary>
        /// フレーム情報リスト
        /// </summary>
        private List<H264FrameInfo> frameInfoList = new List<H264FrameInfo>();

        /// <summary>
        /// Nominal frame length in milliseconds, used to size and time the filler frames that stand
        /// in for recording gaps.
        /// </summary>
        private static int ONE_FRAME_TIME = 33;
        /// <summary>
        /// When a frame array reaches this length, the first-frame and next-frame paths keep only
        /// its first 150 frames.
        /// </summary>
        private static int MAX_FRAME_QUEUE_SIZE = 300;

        /// <summary>
        /// handler receives images from normal decoding; oneImageHandler receives the repeated
        /// still image during gap playback.
        /// </summary>
        public H265DecoderManager(H265McDecControl.H265DecodedImageCallback handler, H265McDecControl.H265DecodedImageCallback oneImageHandler)
        {
            this.handler = handler;
            this.handlerUpdateOneImage = oneImageHandler;
        }

        /// <summary>
        /// Cancels a still-image worker that is still running when the manager is collected; it
        /// does not stop the native decoder.
        /// </summary>
        ~H265DecoderManager()
        {
            if (dispOneImageBackgroundWorker != null)
            {
                if (dispOneImageBackgroundWorker.IsBusy)
                {
                    dispOneImageBackgroundWorker.CancelAsync();
                }
                dispOneImageBackgroundWorker = null;
            }
        }

        /// <summary>
        /// 再生情報初期化
        /// </summary>
        /// <param name="dataBuffer">解析対象</param>
        /// <param name="imageId">image Id</param>
        public bool AnalyzeData(byte[] dataBuffer, string imageId)
        {
            try
            {
                // Only the text after the last '-' identifies the clip, so "cam-0012" compares as
                // "0012". A null id throws here and is reported as false.
                imageId = imageId.Split('-').Last();
                // An already analyzed clip is kept as is, along with its DisplayedFrameCount, so a
                // repeated call with the same id does not reparse.
                if (IsLoaded(imageId))
                {
                    return true;
                }

                // Cleared before analyzing so a failed analysis leaves no clip marked as loaded,
                // while h265Ext still points at the new extractor.
                this.ImageId = null;
                h265Ext = new H264DataExtractor();
                if (h265Ext.AnalyzeMoov(dataBuffer))
                {
                    // A new clip starts with no frames displayed; the Write* methods use this as
                    // the next-frame position.
                    this.DisplayedFrameCount = 0;

                    this.ImageId = imageId;
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// 動画データの撮影開始日時を取得する。
        /// </summary>
        /// <returns>動画データの撮影開始日時。解析されていない場合はDateTime.MinValueを返す。</returns>
        public DateTime GetVideoStartTime()
        {
            // DateTime.MinValue signals that AnalyzeData has never created an extractor.
            if (h265Ext == null)
            {
                return DateTime.MinValue;
            }

            return h265Ext.VideoStartTime;
        }

        /// <summary>
        /// 動画データの撮影終了日時を取得する。
        /// </summary>
        /// <returns>動画データの撮影終了日時。解析されていない場合はDateTime.MinValueを返す。</returns>
        public DateTime GetVideoEndTime()
        {
            if (h265Ext == null)
            {
                return DateTime.MinValue;
            }

            return h265Ext.VideoEndTime;
        }


        /// <summary>
        /// MOVバイトストリームをAnnexBバイトストリームに変換
        /// </summary>
        /// <param name="buffer">AnnexBバイトストリーム</param>
        /// <param name="vps">VPSバイトストリーム</param>
        /// <param name="sps">SPSバイトストリーム</param>
        /// <param name="pps">PPSバイトストリーム</param>
        /// <returns>AnnexBバイトストリームのデータ長(header+1byte＋servivinghint)</returns>
        private int MovToAnnexB(out byte[] buffer, byte[] vps, byte[] sps, byte[] pps)
        {
            // Writes the first unit of each frame after a four-byte header and each later unit in
            // the same frame after a three-byte one, in place of the length fields stored in the
            // MOV sample.
            byte[] annexb_header = new byte[] { 0x00, 0x00, 0x00, 0x01 };
            byte[] annexb_header2 = new byte[] { 0x00, 0x00, 0x01 };
            // Servicing hintを追加
            byte[] servivingHint = { (byte)0x4E, (byte)0x01, (byte)0x01, (byte)0x01, (byte)0x05, (byte)0x80 };
            int totalDataLength = 0;

            // Sizes the buffer as, for each frame, the frame data plus VPS, SPS and PPS each with
            // a four-byte header, then adds 8192 spare bytes.
            for (int fr = 0; fr < this.frames.Length; fr++)
            {
                totalDataLength += this.frames[fr].Data.Length + annexb_header.Length + vps.Length + annexb_header.Length + sps.Length + annexb_header.Length + pps.Length;
            }

            totalDataLength += 8192;
            buffer = new byte[totalDataLength];
            try
            {
                int offset = 0;
                // Every frame in the output carries its own VPS, SPS and PPS, each after a
                // four-byte header, before the frame's units.
                for (int fr = 0; fr < this.frames.Length; fr++)
                {
                    int offset2 = 0;
                    Buffer.BlockCopy(annexb_header, 0, buffer, offset, annexb_header.Length);
                    offset += annexb_header.Length;
                    Buffer.BlockCopy(vps, 0, buffer, offset, vps.Length);
                    offset += vps.Length;

                    Buffer.BlockCopy(annexb_header, 0, buffer, offset, annexb_header.Length);
                    offset += annexb_header.Length;
                    Buffer.BlockCopy(sps, 0, buffer, offset, sps.Length);
                    offset += sps.Length;

                    Buffer.BlockCopy(annexb_header, 0, buffer, offset, annexb_header.Length);
                    offset += annexb_header.Length;
                    Buffer.BlockCopy(pps, 0, buffer, offset, pps.Length);
                    offset += pps.Length;
                    do
                    {
                        // mpv変更箇所
                        if (offset2 == 0)
                        {
                            Buffer.BlockCopy(annexb_header, 0, buffer, offset, annexb_header.Length);
                            offset += annexb_header.Length;
                        }
                        else
                        {
                            Buffer.BlockCopy(annexb_header2, 0, buffer, offset, annexb_header2.Length);
                            offset += annexb_header2.Length;
                        }
                        //SEIを追加
                        int len = 0;
                        int point = 0;

                        // Scans the frame from its start for the six-byte servivingHint pattern.
                        // point becomes the index just after the first match, or stays 0 when the
                        // pattern is absent.
                        for (int num = 0; num < this.frames[fr].Data.Length; num++)
                        {
                            bool findFlg = true;
                            for (int s = 0; s < servivingHint.Length; s++)
                            {
                                //配列を抜けそうになったら探すの辞める。
                                if (num + s >= this.frames[fr].Data.Length)
                                {
                                    findFlg = false;
                                    break;
                                }
                                if (frames[fr].Data[num + s] != servivingHint[s])
                                {
                                    findFlg = false;
                                    break;
                                }
                            }
                            //見つけたらpointの値にして抜ける
                            if (findFlg)
                            {
                                point = num + servivingHint.Length;
                                break;
                            }
                        }

                        // The four bytes at offset2 + point are reversed so that BitConverter, on
                        // little-endian Windows, reads them as a big-endian length. For example,
                        // bytes 00 00 01 00 give len 256.
                        byte[] lenbuf = new byte[] { this.frames[fr].Data[offset2 + point + 3], this.frames[fr].Data[offset2 + point + 2], this.frames[fr].Data[offset2 + point + 1], this.frames[fr].Data[offset2 + point] };

                        len += BitConverter.ToInt32(lenbuf, 0);
                        // Skips the prefix and the four length bytes. With point 0 and len 256,
                        // offset2 advances by 4 and then by 256 after the body is copied.
                        offset2 += point + 4;

                        // ここでMOVスライスを(AVCC)得る前にデコードへとAnnexBにしておくﾆｬﾝ
                        Buffer.BlockCopy(this.frames[fr].Data, offset2, buffer, offset, len);
                        offset2 += len;
                        offset += len;
                    } while (offset2 < this.frames[fr].Data.Length);
                }
                // On success this returns the number of bytes actually written, which StartDecode
                // passes to PutData instead of the buffer size.
                totalDataLength = offset;
            }
            catch (Exception)
            {
                // Any exception, for example an index or copy running past the frame or the
                // buffer, returns -1, which StartDecode treats as failure.
                totalDataLength = -1;
            }
            return totalDataLength;
        }

        /// <summary>
        /// デコード開始
        /// </summary>
        /// <param name="startIndex">デコード開始フレーム</param>
        /// <param name="frameLength">デコードフレーム数</param>
        /// <param name="play">再生するフラグ</param>
        private bool StartDecode(Int32 startIndex, Int32 frameLength,  bool play)
        {
            byte[] vpsBuffer = null;
            byte[] spsBuffer = null;
            byte[] ppsBuffer = null;

            // All three parameter sets must be found; if any is missing, the decoder is not
            // started and no control object is created.
            h265Ext.GetVPSSPSPPS(ref vpsBuffer, ref spsBuffer, ref ppsBuffer);

            if (vpsBuffer == null || spsBuffer == null || ppsBuffer == null)
            {
                return false;
            }

            // Set before the conversion, so if MovToAnnexB fails below it stays non-null and the
            // next InitInfo calls StopDecode.
            this.h265McDecControl = new H265McDecControl();
            // Registers the callback that the calling Write* method selected, before any data is
            // put or decoding starts.
            H265McDecControl.NativeMethods.SetDecodedImageCallback(decodedImageAndTimeCallback);
            byte[] annexb;
            int total_length = MovToAnnexB(out annexb, vpsBuffer, spsBuffer, ppsBuffer);
            if (total_length < 0)
            {
                return false;
            }
            H265McDecControl.NativeMethods.PutData(annexb, total_length);
            // The WriteFrameAdd paths pass play true for continuous playback; the single-frame
            // paths pass false.
            if (play)
            {
                H265McDecControl.NativeMethods.StartDecodeAndPlay(startIndex, frameLength);
            }
            else
            {
                H265McDecControl.NativeMethods.StartDecode(startIndex, frameLength);
            }
            // Set after the native start call. The Write* methods poll this flag, and StopDecode
            // clears it.
            this.IsDecodeH265 = true;
            // A new id for each started decode: the current local time as yyMMddHHmmssfff, a
            // 15-digit number that fits in a long. StopDecode resets it to 0.
            this.DecodeId = long.Parse(DateTime.Now.ToString("yyMMddHHmmssfff"));
            return true;
        }

        public void StopDecode()
        {
            // Without a decode object only DecodeId is reset, so repeated calls have no further
            // effect.
            if (h265McDecControl != null)
            {
                // The still-image worker is only asked to cancel; its loop checks
                // CancellationPending between handler calls and then frees its image copy itself.
                if (dispOneImageBackgroundWorker != null)
                {
                    if (dispOneImageBackgroundWorker.IsBusy)
                    {
                        dispOneImageBackgroundWorker.CancelAsync();
                    }
                    dispOneImageBackgroundWorker = null;
                }
                H265McDecControl.NativeMethods.StopDecode();
                this.IsDecodeH265 = false;
                this.h265McDecControl = null;
            }
            this.DecodeId = 0;
        }

        /// <summary>
        /// Resets only the playback position counters; DisplayedFrameCount and the timeline stay as
        /// they are.
        /// </summary>
        public void CountClear()
        {
            this.CurrentFrameCount = 0;
            this.EndFrameCount = 0;
        }

        /// <summary>
        /// Mov読込済み判定用
        /// </summary>
        /// <param name="imageId">比較対象image Id</param>
        /// <returns>true:比較対象が前回と同様</returns>
        public bool IsLoaded(string imageId)
        {
            // Uses the same last-'-'-segment rule as AnalyzeData. CompareTo is culture-sensitive,
            // and nothing counts as loaded before the first successful analysis.
            imageId = imageId.Split('-').Last();
            if (!string.IsNullOrEmpty(this.ImageId) &&
                this.ImageId.CompareTo(imageId) == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Call after a successful AnalyzeData to append that clip to the timeline under fileIndex.
        /// The gap is measured from the last segment's EndTime, so clips are expected in time
        /// order.
        /// </summary>
        public bool UpdateFrameInfo(int fileIndex)
        {
            if (this.frameInfoList.Count > 0)
            {
                // Gap between the end of the previous segment and the start of the new clip. Gaps
                // shorter than ONE_FRAME_TIME, and negative ones, add no filler.
                var timeSpan = this.h265Ext.VideoStartTime - this.frameInfoList[this.frameInfoList.Count - 1].EndTime;
                if (timeSpan.TotalMilliseconds >= ONE_FRAME_TIME)
                {
                    var freeInfo = new H264FrameInfo();
                    // The cast happens before the division, so a 1000 ms gap gives 1000 / 33 = 30
                    // filler frames of 33 ms each, and the remainder is dropped.
                    freeInfo.FrameCount = (int)timeSpan.TotalMilliseconds / ONE_FRAME_TIME;
                    for (int idx = 0; idx < freeInfo.FrameCount; idx++)
                    {
                        freeInfo.AddDuration(ONE_FRAME_TIME);
                    }
                    List<double> listDuration = this.frameInfoList[this.frameInfoList.Count - 1].GetFrameDurationList();
                    double lastDuration = listDuration[listDuration.Count - 1];
                    // The filler starts at the display time of the previous clip's last frame (its
                    // EndTime minus that frame's duration) and belongs to the previous clip's
                    // file.
                    freeInfo.StartTime = this.frameInfoList[this.frameInfoList.Count - 1].EndTime.AddMilliseconds(-lastDuration);
                    freeInfo.EndTime = this.h265Ext.VideoStartTime;
                    freeInfo.MovFileIndex = this.frameInfoList[this.frameInfoList.Count - 1].MovFileIndex;
                    freeInfo.IsFreeTime = true;

                    // Filler frames count only toward the real-time total, never toward the
                    // equal-interval total.
                    this.realTimeFrameCount += (uint)freeInfo.FrameCount;
                    this.frameInfoList.Add(freeInfo);
                }
            }

            H264FrameInfo newInfo = new H264FrameInfo();
            // FrameCount comes from the extractor's total, while durations come from the frame
            // list. If the frames cannot be read, this returns false without adding the segment,
            // but a filler added above remains.
            newInfo.FrameCount = (int)this.h265Ext.TotalVideoFrameCount;
            H264DataExtractorBase.Frame[] frames = null;
            if (!this.h265Ext.GetVideoFrame(ref frames))
            {
                return false;
            }

            foreach (H264DataExtractorBase.Frame frame in frames)
            {
                newInfo.AddDuration(frame.Duration);
            }
            newInfo.StartTime = this.h265Ext.VideoStartTime;
            newInfo.EndTime = this.h265Ext.VideoEndTime;
            newInfo.MovFileIndex = fileIndex;
            newInfo.IsFreeTime = false;

            this.realTimeFrameCount += (uint)newInfo.FrameCount;
            this.equalIntervalFrameCount += (uint)newInfo.FrameCount;
            this.frameInfoList.Add(newInfo);

            // Created lazily, so GetVideoFileCount and GetVideoFileIndex handle null before the
            // first clip is added.
            if (this.fileNumberList == null)
            {
                this.fileNumberList = new List<int>();
            }
            this.fileNumberList.Add(fileIndex);

            return true;
        }

        public int GetVideoFileCount()
        {
            if (this.fileNumberList != null)
            {
                return this.fileNumberList.Count;
            }
            return 0;
        }

        public int GetVideoFileIndex(int fileNumber)
        {
            if (this.fileNumberList == null)
            {
                return 0;
            }

            // Returns the 1-based position of the file number in the order clips were added. A
            // number never added gives -1 + 1 = 0, the same as an empty timeline.
            return this.fileNumberList.FindIndex(x =>
            {
                return x == fileNumber;
            }) + 1;
        }

        /// <summary>
        /// Walks the segments, subtracting each counted segment's length until the index falls
        /// inside one; free segments count only in real-time mode. For segments 100 recorded, 30
        /// free, 50 recorded and index 120, real-time gives offset 20 into the free segment,
        /// otherwise offset 20 into the last recorded segment. An index past the end returns the
        /// remainder beyond the total.
        /// </summary>
        public int GetFrameOffset(int sliderIndex)
        {
            foreach (H264FrameInfo item in this.frameInfoList)
            {
                if (this.IsRealTime || item.IsFreeTime == false)
                {
                    if (sliderIndex < item.FrameCount)
                    {
                        break;
                    }

                    sliderIndex = sliderIndex - item.FrameCount;
                }
            }
            return sliderIndex;
        }

        /// <summary>
        /// Same walk as GetFrameOffset, but returns the segment. An index past the end returns the
        /// last segment, and an empty timeline returns null, so callers need at least one
        /// UpdateFrameInfo first.
        /// </summary>
        public H264FrameInfo GetFrameInfo(int sliderIndex)
        {
            H264FrameInfo retInfo = null;
            for (int i = 0; i < this.frameInfoList.Count; i++)
            {
                retInfo = this.frameInfoList[i];
                if (this.IsRealTime || retInfo.IsFreeTime == false)
                {
                    if (sliderIndex < retInfo.FrameCount)
                    {
                        break;
                    }

                    sliderIndex = sliderIndex - retInfo.FrameCount;
                }
            }
            return retInfo;
        }

        public H264FrameInfo GetCurrentPictureFrameInfo(int sliderIndex)
        {
            H264FrameInfo retInfo = null;
            for (int i = 0; i < this.frameInfoList.Count; i++)
            {
                retInfo = this.frameInfoList[i];
                if (this.IsRealTime || retInfo.IsFreeTime == false)
                {
                    if (sliderIndex < retInfo.FrameCount)
                    {
                        // A position inside a filler segment reports the recorded segment before
                        // it; a filler at list index 0 is returned as is.
                        if (retInfo.IsFreeTime == true && i >= 1)
                        {
                            retInfo = this.frameInfoList[i - 1];
                        }
                        break;
                    }

                    sliderIndex = sliderIndex - retInfo.FrameCount;
                }
            }
            return retInfo;
        }

        /// <summary>
        /// Inverse of the slider mapping: sums the lengths of the counted segments before frameInfo
        /// (matched by UniqueID) and adds offsetIndex. A free target returns its start without the
        /// offset, and a segment not in the list returns the total counted length. For 100
        /// recorded, 30 free, 50 recorded, non-real-time, the third segment with offset 5 gives
        /// 105.
        /// </summary>
        public int ChangeSliderIndex(H264FrameInfo frameInfo, int offsetIndex)
        {
            int changeIndex = 0;
            for (int i = 0; i < this.frameInfoList.Count; i++)
            {
                H264FrameInfo tmpInfo = this.frameInfoList[i];
                if (tmpInfo.UniqueID == frameInfo.UniqueID)
                {
                    if (frameInfo.IsFreeTime)
                    {
                        break;
                    }

                    changeIndex = changeIndex + offsetIndex;
                    break;
                }
                else if (this.IsRealTime ||
                         tmpInfo.IsFreeTime == false)
                {
                    changeIndex = changeIndex + tmpInfo.FrameCount;
                }
            }
            return changeIndex;
        }

        /// <summary>
        /// Mov情報が登録されているフレームリストを取得する
        /// </summary>
        /// <returns>0個目のフレーム情報取得結果（アサート禁止）</returns>
        public bool WriteFirstFrame()
        {
            // InitInfo stops any running decode first, so the wait below mostly waits for the
            // still-image worker to leave its loop.
            this.InitInfo();

            this.frameTimeList = new DateTime[1];
            this.frameTimeList[0] = this.h265Ext.VideoStartTime;

            H264DataExtractorBase.Frame[] frames = null;
            if (!this.h265Ext.GetVideoFrame(ref frames))
            {
                return false;
            }
            this.DisplayedFrameCount = 1;
            // Clips of 300 frames or more keep only their first 150 frames for this decode.
            if (frames.Length >= MAX_FRAME_QUEUE_SIZE)
            {
                Array.Copy(frames, 0, frames, 0, MAX_FRAME_QUEUE_SIZE / 2);
                Array.Resize(ref frames, MAX_FRAME_QUEUE_SIZE / 2);
            }
            this.EndFrameCount = 1;
            this.frameDuration = 0;
            this.frames = frames;

            // Polls every 10 ms on the calling thread, so a new decode never starts while the
            // previous decode or a still image is still running.
            while (this.IsDecodeH265 || IsPlayOneImage)
            {
                System.Threading.Thread.Sleep(10);
            }

            // Normal decoded images go to the constructor's handler; the decode runs from frame 0
            // for EndFrameCount (1) frame without playback.
            this.decodedImageAndTimeCallback = this.handler;
            // DataExtractorがデータ切り出しで破った関係値が守られていないので
            // IFrameがくる保証がない。ので、IFrame直前までスキップしてから止まるように
            return this.StartDecode(0, this.EndFrameCount, false);
        }

        public bool WriteNextFrame()
        {
            this.InitInfo();

            H264DataExtractorBase.Frame[] frames = null;
            if (!this.h265Ext.GetVideoFrame(ref frames))
            {
                return false;
            }

            // num is the frame to show: DisplayedFrameCount clamped to 0..Length-1, so repeated
            // calls at the end keep showing the last frame. The counter then advances.
            int num = Math.Min(Math.Max(this.DisplayedFrameCount, 0), frames.Length - 1);
            this.DisplayedFrameCount++;

            double offsetTime = 0;
            // Its display time is the clip start plus the durations of all frames before it.
            for (int idx = 0; idx < num; idx++)
            {
                offsetTime += frames[idx].Duration;
            }

            this.frameTimeList = new DateTime[1];
            this.frameTimeList[0] = this.h265Ext.VideoStartTime.AddMilliseconds(offsetTime);

            // Searches back from num for the nearest key frame. With num 10 and the key frame at
            // 6, the array is shifted to start at old index 6 and decoding is started as
            // StartDecode(4, 5), ending on the wanted frame.
            int iFrameOffset = num;
            for (; iFrameOffset >= 0; iFrameOffset--)
            {
                if (frames[iFrameOffset].IsKeyFrame)
                {
                    break;
                }
            }

            if (iFrameOffset > 0)
            {
                Array.Copy(frames, iFrameOffset, frames, 0, frames.Length - iFrameOffset);
                Array.Resize(ref frames, frames.Length - iFrameOffset);
            }

            // After trimming, a remainder of 300 frames or more is again cut to its first 150
            // frames.
            if (frames.Length >= MAX_FRAME_QUEUE_SIZE)
            {
                Array.Copy(frames, 0, frames, 0, MAX_FRAME_QUEUE_SIZE / 2);
                Array.Resize(ref frames, MAX_FRAME_QUEUE_SIZE / 2);
            }
            this.EndFrameCount = 1;
            this.frameDuration = 0;
            this.frames = frames;

            while (this.IsDecodeH265 || IsPlayOneImage)
            {
                System.Threading.Thread.Sleep(10);
            }

            this.decodedImageAndTimeCallback = this.handler;
            // DataExtractorがデータ切り出しで破った関係値が守られていないので
            // IFrameがくる保証がない。ので、IFrame直前までスキップしてから止まるように
            return this.StartDecode(num - iFrameOffset, (num - iFrameOffset) + 1, false);
        }

        public bool WriteLastFrame()
        {
            this.InitInfo();

            H264DataExtractorBase.Frame[] frames = null;
            if (!this.h265Ext.GetVideoFrame(ref frames))
            {
                return false;
            }

            this.frameTimeList = new DateTime[1];
            // The last frame's display time is the clip end minus that frame's own duration.
            this.frameTimeList[0] = this.h265Ext.VideoEndTime.AddMilliseconds(-frames[frames.Length - 1].Duration);

            int num = frames.Length - 1;

            // skip前にIフレームを探す
            int iFrameOffset = num;
            // This search stops at index 0, so iFrameOffset never goes negative and frame 0 is
            // used when no later key frame exists; no 300-frame cap applies here.
            for (; iFrameOffset > 0; iFrameOffset--)
            {
                if (frames[iFrameOffset].IsKeyFrame)
                {
                    break;
                }
            }

            this.DisplayedFrameCount = frames.Length;

            int size = frames.Length - iFrameOffset;
            if (iFrameOffset > 0)
            {
                Array.Copy(frames, iFrameOffset, frames, 0, size);
                Array.Resize(ref frames, size);
            }
            this.EndFrameCount = 1;
            this.frameDuration = 0;
            this.frames = frames;

            while (this.IsDecodeH265 || IsPlayOneImage)
            {
                System.Threading.Thread.Sleep(10);
            }

            this.decodedImageAndTimeCallback = this.handler;
            // Decodes the trimmed tail and stops at its last frame. DisplayedFrameCount already
            // equals the frame count, so a following WriteNextFrame stays on the last frame.
            return this.StartDecode(size - 1, size, false);
        }

        public bool WriteSliderIndexFrame(int sliderIndex)
        {
            this.InitInfo();

            // frameOffset indexes the frames of the clip currently in h265Ext, so that clip has to
            // belong to the segment found here.
            int frameOffset = GetFrameOffset(sliderIndex);
            H264FrameInfo frameInfo = GetFrameInfo(sliderIndex);

            double offsetTime = frameInfo.GetOffsetTime(frameOffset);

            this.frameTimeList = new DateTime[1];
            // A filler segment reports its StartTime for every position inside it.
            if (frameInfo.IsFreeTime)
            {
                this.frameTimeList[0] = frameInfo.StartTime;
            }
            else
            {
                this.frameTimeList[0] = frameInfo.StartTime.AddMilliseconds(offsetTime);
            }

            H264DataExtractorBase.Frame[] frames = null;
            if (!this.h265Ext.GetVideoFrame(ref frames))
            {
                return false;
            }

            if (frameInfo.IsFreeTime)
            {
                // For a filler segment, the last frame of the loaded clip is decoded instead of
                // the offset frame.
                frameOffset = frames.Length - 1;
            }

            int iFrameOffset = frameOffset;
            for (; iFrameOffset >= 0; iFrameOffset--)
            {
                if (frames[iFrameOffset].IsKeyFrame)
                {
                    break;
                }
            }

            // Trims so the key frame becomes index 0; no 300-frame cap applies here.
            int size = frames.Length - iFrameOffset;
            Array.Copy(frames, iFrameOffset, frames, 0, size);
            Array.Resize(ref frames, size);
            this.EndFrameCount = 1;
            this.frameDuration = 0;
            this.frames = frames;

            while (this.IsDecodeH265 || IsPlayOneImage)
            {
                System.Threading.Thread.Sleep(10);
            }

            // Decodes from the key frame through the wanted one: frameOffset 7 with the key frame
            // at 3 gives StartDecode(4, 5).
            this.decodedImageAndTimeCallback = this.handler;
            // DataExtractorがデータ切り出しで破った関係値が守られていないので
            // IFrameがくる保証がない。ので、IFrame直前までスキップしてから止まるように
            return this.StartDecode(frameOffset - iFrameOffset, (frameOffset - iFrameOffset) + 1, false);
        }

        public bool WriteFrameAdd()
        {
            this.InitInfo();

            H264DataExtractorBase.Frame[] frames = null;
            if (!this.h265Ext.GetVideoFrame(ref frames))
            {
                return false;
            }
            // Clamps so that at least the last frame plays when everything has already been shown.
            if (this.DisplayedFrameCount >= frames.Length)
            {
                this.DisplayedFrameCount = frames.Length - 1;
            }

            double offsetTime = 0;
            // size is the number of frames still to show, and frameTimeList gets one entry per
            // frame: the clip start plus all earlier durations. For 300 frames with
            // DisplayedFrameCount 100, this gives 200 entries, the first at the sum of durations 0
            // to 99.
            int size = frames.Length - this.DisplayedFrameCount;
            DateTime startTime = this.h265Ext.VideoStartTime;

            for (int idx = 0; idx < this.DisplayedFrameCount; idx++)
            {
                offsetTime += frames[idx].Duration;
            }

            this.frameTimeList = new DateTime[size];
            for (int idx = 0; idx < size; idx++)
            {
                this.frameTimeList[idx] = startTime.AddMilliseconds(offsetTime);
                offsetTime += frames[idx + this.DisplayedFrameCount].Duration;
            }

            // The key-frame search starts at the first frame still to show, and the trimmed array
            // runs to the clip end.
            int iFrameOffset = this.DisplayedFrameCount;
            for (; iFrameOffset >= 0; iFrameOffset--)
            {
                if (frames[iFrameOffset].IsKeyFrame)
                {
                    break;
                }
            }

            if (iFrameOffset > 0)
            {
                Array.Copy(frames, iFrameOffset, frames, 0, frames.Length - iFrameOffset);
                Array.Resize(ref frames, frames.Length - iFrameOffset);
            }
            // EndFrameCount is the number of frames this playback outputs. frameDuration is the
            // clip's average, so 10,000 ms over 300 frames gives about 33.3 ms, which is used once
            // CurrentFrameCount passes the frames array.
            this.EndFrameCount = size;
            this.frameDuration = (this.h265Ext.VideoEndTime - this.h265Ext.VideoStartTime).TotalMilliseconds / this.h265Ext.TotalVideoFrameCount;
            this.frames = frames;

            while (this.IsDecodeH265 || IsPlayOneImage)
            {
                System.Threading.Thread.Sleep(10);
            }

            this.decodedImageAndTimeCallback = this.handler;
            // Plays from the first frame still to show through the end of the trimmed array.
            return this.StartDecode(this.DisplayedFrameCount - iFrameOffset, this.frames.Length, true);
        }

        public bool WriteFrameAdd(int sliderIndex)
        {
            this.InitInfo();

            int frameOffset = GetFrameOffset(sliderIndex);
            H264FrameInfo frameInfo = GetFrameInfo(sliderIndex);

            // Frames remaining in the slider's segment from its offset; a 30-frame filler entered
            // at offset 10 gives 20 entries.
            int size = frameInfo.FrameCount - frameOffset;

            double offsetTime = frameInfo.GetOffsetTime(frameOffset);
            List<double> frameDurationList = frameInfo.GetFrameDurationList();
            bool isFreeTime = frameInfo.IsFreeTime;

            this.frameTimeList = new DateTime[size];
            DateTime targetTime = frameInfo.StartTime;
            // Recorded segments get the start time plus accumulated durations; a filler repeats
            // its StartTime for every entry.
            for (int idx = 0; idx < size; idx++)
            {
                if (isFreeTime)
                {
                    this.frameTimeList[idx] = targetTime;
                }
                else
                {
                    this.frameTimeList[idx] = targetTime.AddMilliseconds(offsetTime);
                }
                offsetTime += frameDurationList[frameOffset + idx];
            }

            H264DataExtractorBase.Frame[] frames = null;
            if (!this.h265Ext.GetVideoFrame(ref frames))
            {
                return false;
            }

            int iFrameOffset = frameOffset;
            // For a filler, the search starts at the last frame of the loaded clip, the still
            // image the gap shows.
            if (isFreeTime)
            {
                iFrameOffset = frames.Length - 1;
            }

            for (; iFrameOffset >= 0; iFrameOffset--)
            {
                if (frames[iFrameOffset].IsKeyFrame)
                {
                    break;
                }
            }

            if (iFrameOffset > 0)
            {
                Array.Copy(frames, iFrameOffset, frames, 0, frames.Length - iFrameOffset);
                Array.Resize(ref frames, frames.Length - iFrameOffset);
            }
            // EndFrameCount also bounds the still-image worker, which keeps repeating while
            // CurrentFrameCount <= EndFrameCount.
            this.EndFrameCount = size;
            this.frames = frames;

            while (this.IsDecodeH265 || IsPlayOneImage)
            {
                System.Threading.Thread.Sleep(10);
            }

            // Gap playback decodes only the last frame, routes it to UpdateOneImage instead of the
            // handler, and uses ONE_FRAME_TIME as frameDuration.
            if (isFreeTime)
            {
                this.frameDuration = ONE_FRAME_TIME;
                this.decodedImageAndTimeCallback = new H265McDecControl.H265DecodedImageCallback(UpdateOneImage);
                return this.StartDecode(this.frames.Length - 1, this.frames.Length, false);
            }
            // Recorded segments play from the wanted frame to the clip end at the clip's average
            // frame duration, with images going to the constructor's handler.
            this.frameDuration = (this.h265Ext.VideoEndTime - this.h265Ext.VideoStartTime).TotalMilliseconds / this.h265Ext.TotalVideoFrameCount;
            this.decodedImageAndTimeCallback = this.handler;
            return this.StartDecode(frameOffset - iFrameOffset, this.frames.Length, true);
        }

        /// <summary>
        /// Common reset before every Write* method: it stops a running decode and drops the
        /// previous frames and times, so GetFrameDuration falls back to frameDuration and
        /// GetFrameTimeList returns null until new values are set.
        /// </summary>
        private void InitInfo()
        {
            if (this.h265McDecControl != null)
            {
                this.StopDecode();
            }
            this.frames = null;
            this.frameTimeList = null;
            this.CurrentFrameCount = 0;
        }

        /// <summary>
        /// Copies the decoded image into unmanaged memory this manager frees later, then starts a
        /// fresh worker that repeats it; the field is overwritten on each call.
        /// </summary>
        public void UpdateOneImage(DecodedImageInfo imageInfo)
        {
            imageInfo.imageBuffer = CopyMemory(imageInfo.imageBuffer, imageInfo.imageSize);
            dispOneImageBackgroundWorker = new BackgroundWorker();
            dispOneImageBackgroundWorker.WorkerSupportsCancellation = true;
            dispOneImageBackgroundWorker.DoWork += new DoWorkEventHandler(this.DispOneImageWorker);
            dispOneImageBackgroundWorker.RunWorkerAsync(imageInfo);
        }

        /// <summary>
        /// イメージデータのコピー
        /// </summary>
        /// <param name="intPtr">対象データ</param>
        /// <param name="size">対象サイズ</param>
        /// <returns>コピー先データ</returns>
        /// <remarks>WPFで画像表示する為にデータ保持する</remarks>
        private IntPtr CopyMemory(IntPtr intPtr, int size)
        {
            // Copies through a managed array in two steps. The caller owns the returned HGlobal
            // block and must release it with Marshal.FreeHGlobal, as DispOneImageWorker does; size
            // must be the image's byte size at intPtr.
            var bufPtr = new byte[size];

            var otherPtr = Marshal.AllocHGlobal(size);
            Marshal.Copy(intPtr, bufPtr, 0, size);
            Marshal.Copy(bufPtr, 0, otherPtr, size);
            return otherPtr;
        }

        private void DispOneImageWorker(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            // Unhooks itself because each worker runs once; IsPlayOneImage makes the Write*
            // methods wait until this loop ends.
            worker.DoWork -= new DoWorkEventHandler(this.DispOneImageWorker);
            this.IsPlayOneImage = true;

            DecodedImageInfo imageInfo = (DecodedImageInfo)args.Argument;
            imageInfo.decodeTime = 0;
            // Hands the same image to the still-image handler repeatedly. The loop never changes
            // either counter itself, so it ends only when the handler or other code advances
            // CurrentFrameCount, or on cancel.
            while (this.CurrentFrameCount <= this.EndFrameCount)
            {
                if (worker.CancellationPending)
                {
                    // 中断
                    break;
                }

                this.handlerUpdateOneImage.Invoke(imageInfo);
            }

            // The copy made by UpdateOneImage is freed after the last handler call, so the handler
            // must not keep the pointer.
            if (imageInfo.imageBuffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(imageInfo.imageBuffer);
                imageInfo.imageBuffer = IntPtr.Zero;
            }

            this.IsPlayOneImage = false;
        }

        /// <summary>
        /// dateOffset is in minutes from the analyzed clip's start; returns MinValue when nothing
        /// has been analyzed.
        /// </summary>
        public DateTime GetStartTime(double dateOffset)
        {
            DateTime retTime = DateTime.MinValue;
            if (this.h265Ext != null)
            {
                retTime = this.h265Ext.VideoStartTime.AddMinutes(dateOffset);
            }
            return retTime;
        }

        /// <summary>
        /// Returns the array itself, which is null after InitInfo until a Write* method fills it.
        /// </summary>
        public DateTime[] GetFrameTimeList()
        {
            return this.frameTimeList;
        }

        /// <summary>
        /// Returns the duration of the frame at CurrentFrameCount in the trimmed frames array, so
        /// the counter is relative to the decode start, not the clip start. With no frames, or past
        /// the end, it returns the fallback frameDuration.
        /// </summary>
        public double GetFrameDuration()
        {
            if (this.frames != null && this.frames.Length > 0)
            {
                if (this.CurrentFrameCount < this.frames.Length)
                {
                    return this.frames[this.CurrentFrameCount].Duration;
                }
            }

            return this.frameDuration;
        }

        /// <summary>
        /// Timeline用1フレーム数
        /// </summary>
        private uint realTimeFrameCount;

        /// <summary>
        /// 等間隔タイムライン用1フレーム数
        /// </summary>
        private uint equalIntervalFrameCount;

        /// <summary>
        /// 動画ファイル番号リスト
        /// </summary>
        private List<int> fileNumberList;
    }
}
