/*
 * Decodes H.264 video from a recording split into several MOV files and builds a slider timeline
 * across those files. AnalyzeData parses one file's moov data into h264Ext, and UpdateFrameInfo
 * then appends that file to frameInfoList, inserting a synthetic free-time entry for any gap since
 * the previous file. Every Write* method calls InitInfo, picks frames starting at the nearest
 * earlier key frame, and fills frameTimeList with display times. It then waits until IsDecodeH264
 * and IsPlayOneImage are both false and calls StartDecode, which converts the frames to Annex B
 * with SPS/PPS and hands them to the native decoder. Decoded images go to mcHandler, or for gaps
 * to UpdateOneImage, whose worker calls the one-image handler repeatedly until cancelled or until
 * CurrentFrameCount passes EndFrameCount.
 */
using System;
using Selnevel.Common.Tools;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Threading;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.RecordedVideoUtility.Tool.Mov
{
    /// <summary>
    /// H.264デコード管理クラス
    /// </summary>
    public class H264DecoderManager
    {
        #region 変数

        /// <summary>
        /// 分割ファイルからの映像情報取得ツール
        /// </summary>
        private H264DataExtractor h264Ext;
        /// <summary>
        /// 映像情報（単一）
        /// </summary>
        private H264DataExtractorBase.Frame[] frames = null;
        /// <summary>
        /// フレーム間隔（単一）
        /// </summary>
        private double frameDuration;
        /// <summary>
        /// フレーム時刻（複数）
        /// </summary>
        private DateTime[] frameTimeList;
        /// <summary>
        /// H.264デコード呼ぶ出しコールバックハンドラ
        /// </summary>
        private H264McDecControl.H264DecodedImageCallback decodedImageAndTimeCallback = null;
        /// <summary>
        /// コールバックハンドラ（メイン）
        /// </summary>
        private H264McDecControl.H264DecodedImageCallback mcHandler = null;
        ///<summary>
        ///コールバックハンドラ(単画像更新)
        ///</summary>
        private H264McDecControl.H264DecodedImageCallback mcHandlerUpdateOneImage = null;
        /// <summary>
        /// ワーカースレッド
        /// </summary>
        private BackgroundWorker dispOneImageBackgroundWorker = null;
        /// <summary>
        /// 分割ファイル順番リスト
        /// </summary>
        private List<int> fileNumberList;
        /// <summary>
        /// 1フレームの時間
        /// </summary>
        static int ONE_FRAME_TIME = 33;
        /// <summary>
        /// デコードキュー最大値
        /// </summary>
        static int MAX_FRAME_QUEUE_SIZE = 300;

        /// <summary>
        /// フレーム情報管理リスト
        /// </summary>
        private List<H264FrameInfo> frameInfoList = new List<H264FrameInfo>();

        /// <summary>
        /// 総フレーム数（リアルタイム再生）
        /// </summary>
        private uint realTimeFrameCount = 0;
        /// <summary>
        /// 総フレーム数（等間隔再生）
        /// </summary>
        private uint equalIntervalFrameCount = 0;
        #endregion

        #region プロパティ
        /// <summary>
        /// 実行状況取得
        /// </summary>
        public bool IsDecodeProcess
        {
            get
            {
                // Reads the private flag that StartMcDecode sets to true once native decoding has
                // been started and StopDecode sets back to false.
                return IsDecodeH264;
            }
        }
        /// <summary>
        /// 現在のフレーム位置
        /// </summary>
        public int CurrentFrameCount { get; set; }
        /// <summary>
        /// 終了フレーム位置
        /// </summary>
        public int EndFrameCount { get; private set; }
        /// <summary>
        /// 再生モード[リアルタイム]
        /// </summary>
        /// <remarks>falseの場合は等間隔再生となる</remarks>
        public bool IsRealTime { get; set; }
        /// <summary>
        /// 総フレーム数取得
        /// </summary>
        public uint TotalFrameCount
        {
            get
            {
                // realTimeFrameCount also counts the synthetic gap frames added by
                // UpdateFrameInfo, while equalIntervalFrameCount counts only real frames. For
                // example, two 100-frame files with a 1000 ms gap give 100 + 30 + 100 = 230 in
                // real-time mode (1000 / 33 = 30) and 200 otherwise.
                if (IsRealTime)
                {
                    return realTimeFrameCount;
                }
                else
                {
                    return equalIntervalFrameCount;
                }
            }
        }
        /// <summary>
        /// 線形補間用ID
        /// </summary>
        /// <remarks>デコード開始時刻を利用する</remarks>
        public long DecodeId { get; private set; }
        /// <summary>
        /// 再生済みフレーム数取得
        /// </summary>
        public int DisplayedFrameCount { get; set; }

        /// <summary>
        /// 映像ファイル係数取得
        /// </summary>
        public int MovDataFrameLeng
        {
            get
            {
                if (h264Ext != null)
                {
                    H264DataExtractorBase.Frame[] ret = null;
                    // The frame array is fetched again from the currently analyzed file on every
                    // read. The result is 0 when no file has been analyzed or the fetch fails.
                    if (h264Ext.GetVideoFrame(ref ret))
                    {
                        return ret.Length;
                    }
                }
                return 0;
            }
        }
        /// <summary>
        /// デコード中フラグ
        /// </summary>
        /// <returns>デコード中:TRUE</returns>
        private bool IsDecodeH264 { get; set; }

        /// <summary>
        /// 単画像描写中
        /// </summary>
        private bool IsPlayOneImage { get; set; }

        /// <summary>
        /// 画像ID
        /// </summary>
        private string ImageId { get; set; }
        /// <summary>
        /// 単画像更新フラグ　
        /// </summary>
        private bool _isUpdateOneImage { get; set; }
        #endregion

        #region コンストラクタ・デストラクタ
        /// <summary>
        /// デストラクタ
        /// </summary>
        ~H264DecoderManager()
        {
        }
        #endregion

        #region パブリック関数
        /// <summary>
        /// デコードクラス作成
        /// </summary>
        /// <param name="handler">コールバックハンドラ</param>
        /// <param name="oneImageHandler">描画直接</param>
        public H264DecoderManager(H264McDecControl.H264DecodedImageCallback handler, H264McDecControl.H264DecodedImageCallback oneImageHandler)
        {
            // mcHandler receives decoded images in normal decoding. The one-image handler is only
            // called from the DispOneImageWorker loop.
            this.mcHandler = handler;
            this.mcHandlerUpdateOneImage = oneImageHandler;
        }
        /// <summary>
        /// 映像情報
        /// </summary>
        /// <param name="dataBuffer">moovデータ</param>
        /// <param name="imageId">情報ID（ファイル名を指定）</param>
        /// <returns>成功：true、失敗：false</returns>
        public bool AnalyzeData(byte[] dataBuffer, string imageId)
        {
            // Only the text after the last '-' is kept, so "cam-0003" and "0003" name the same
            // file. Any exception, for example a null imageId or a parse failure inside
            // AnalyzeMoov, is swallowed and reported as false.
            try
            {
                //ファイル名を抽出
                imageId = imageId.Split('-').Last();

                //既に展開済みであれば何もしない
                if (IsLoaded(imageId))
                {
                    // An id that is already loaded keeps the existing extractor and leaves
                    // DisplayedFrameCount unchanged.
                    return true;
                }

                // ImageId is cleared before parsing so that a failed or throwing parse no longer
                // lets IsLoaded report the previous file. h264Ext is replaced regardless of the
                // outcome.
                ImageId = null;
                h264Ext = new H264DataExtractor();
                if (h264Ext.AnalyzeMoov(dataBuffer))
                {
                    // The displayed-frame position is reset only when a new file has been parsed
                    // successfully.
                    DisplayedFrameCount = 0;
                    ImageId = imageId;
                    return true;
                }
            }
            catch
            {
                //do nothing
            }
            return false;
        }
        /// <summary>
        /// 録画データの開始時間を取得する
        /// </summary>
        /// <returns>録画データの開始時間</returns>
        public DateTime GetVideoStartTime()
        {
            if (h264Ext == null)
            {
                // DateTime.MinValue signals that no file has been analyzed.
                return DateTime.MinValue;
            }
            return h264Ext.VideoStartTime;
        }

        /// <summary>
        /// 録画データの終了時間を取得する
        /// </summary>
        /// <returns>録画データの終了時間</returns>
        public DateTime GetVideoEndTime()
        {
            if (h264Ext == null)
            {
                return DateTime.MinValue;
            }
            return h264Ext.VideoEndTime;
        }
        #endregion

        #region プライベート関数
        /// <summary>
        /// H.264変換
        /// </summary>
        /// <param name="buffer">出力バッファ</param>
        /// <param name="sps">ヘッダ情報A</param>
        /// <param name="pps">ヘッダ情報B</param>
        /// <returns>バッファサイズ</returns>
        private int MovToAnnexB(out byte[] buffer, byte[] sps, byte[] pps)
        {
            //0x00000001
            byte[] sc4 = { 0x00, 0x00, 0x00, 0x01 };
            //0x000001
            byte[] sc3 = { 0x00, 0x00, 0x01 };

            //1データの長さ取得
            int sizeLeng = 0;
            // The first pass only measures and validates. Each frame becomes a 4-byte start code
            // plus SPS, a 4-byte start code plus PPS, and then its NAL units, the first prefixed
            // with a 4-byte start code and each later one with a 3-byte start code. The size sum
            // is checked for overflow.
            try
            {
                checked
                {
                    for (int i = 0; i < frames.Length; i++)
                    {
                        //1フレーム情報位置リセット
                        int frameIndex = 0;
                        //SPSデータ長加算
                        sizeLeng += sc4.Length;
                        sizeLeng += sps.Length;
                        //PPSデータ長加算
                        sizeLeng += sc4.Length;
                        sizeLeng += pps.Length;
                        //映像パケットデータ長加算
                        do
                        {
                            // Each NAL unit needs a 4-byte length prefix. Null data, empty data,
                            // or a trailing fragment shorter than 4 bytes rejects the whole
                            // conversion with -1.
                            if (frames[i].Data == null || frames[i].Data.Length - frameIndex < 4)
                            {
                                buffer = null;
                                return -1;
                            }
                            if (frameIndex == 0)
                            {
                                //0の場合のみ[0x00000001]
                                sizeLeng += sc4.Length;
                            }
                            else
                            {
                                //2回目は0x000001
                                sizeLeng += sc3.Length;
                            }
                            //パケットサイズ取得
                            int pSize = 0;
                            // The four prefix bytes are reversed before BitConverter reads them.
                            // On a little-endian machine this decodes the big-endian length, so 00
                            // 00 01 2C gives 300.
                            byte[] sizebyte = { frames[i].Data[frameIndex + 3], frames[i].Data[frameIndex + 2],
                                                    frames[i].Data[frameIndex + 1], frames[i].Data[frameIndex + 0]};
                            pSize += BitConverter.ToInt32(sizebyte, 0);
                            frameIndex += 4;
                            // A negative length, or one that runs past the end of the frame data,
                            // is rejected here. This lets the copy pass below index the data
                            // without checking again.
                            if (pSize < 0 || pSize > frames[i].Data.Length - frameIndex)
                            {
                                buffer = null;
                                return -1;
                            }
                            //位置を移動
                            frameIndex += pSize;
                            //サイズを追加
                            sizeLeng += pSize;
                        } while (frameIndex < frames[i].Data.Length);
                    }
                }
            }
            catch (OverflowException)
            {
                // Overflow of the total size is treated the same as malformed data.
                buffer = null;
                return -1;
            }

            //バッファ作成
            try
            {
                //バッファ丸め込み対応修正
                sizeLeng = checked(sizeLeng + 8192);
                // The buffer is allocated 8192 bytes larger than the measured size. The returned
                // length is the number of bytes actually written, so the extra tail is never
                // passed to the decoder.
                buffer = new byte[sizeLeng];
            }
            catch (Exception ex)
            {
                // An allocation failure, such as running out of memory, is reported as -1.
                sizeLeng = -1;
                buffer = null;
                return sizeLeng;
            }


            //バッファデータ作成
            try
            {
                // The copy pass repeats the exact layout of the measuring pass. bufferIndex
                // therefore ends at the measured size, which is 8192 less than the array length.
                int bufferIndex = 0;
                for (int i = 0; i < frames.Length; i++)
                {
                    int frameIndex = 0;
                    //SPSデータ長加算
                    Buffer.BlockCopy(sc4, 0, buffer, bufferIndex, sc4.Length);
                    bufferIndex += sc4.Length;
                    Buffer.BlockCopy(sps, 0, buffer, bufferIndex, sps.Length);
                    bufferIndex += sps.Length;
                    //PPSデータ長加算
                    Buffer.BlockCopy(sc4, 0, buffer, bufferIndex, sc4.Length);
                    bufferIndex += sc4.Length;
                    Buffer.BlockCopy(pps, 0, buffer, bufferIndex, pps.Length);
                    bufferIndex += pps.Length;
                    //映像パケットデータ長加算
                    do
                    {
                        // The start-code choice matches the measuring pass, so the offsets stay in
                        // step with the size computed there.
                        if (frameIndex == 0)
                        {
                            Buffer.BlockCopy(sc4, 0, buffer, bufferIndex, sc4.Length);
                            bufferIndex += sc4.Length;
                        }
                        else
                        {
                            //2回目は0x000001
                            Buffer.BlockCopy(sc3, 0, buffer, bufferIndex, sc3.Length);
                            bufferIndex += sc3.Length;
                        }
                        //パケットサイズ取得
                        int pSize = 0;
                        byte[] sizebyte = { frames[i].Data[frameIndex + 3], frames[i].Data[frameIndex + 2],
                                            frames[i].Data[frameIndex + 1], frames[i].Data[frameIndex + 0]};
                        pSize += BitConverter.ToInt32(sizebyte, 0);
                        frameIndex += 4;
                        // pSize was already bounded by the first pass, so this copy stays inside
                        // both arrays.
                        Buffer.BlockCopy(frames[i].Data, frameIndex, buffer, bufferIndex, pSize);
                        frameIndex += pSize;
                        bufferIndex += pSize;
                    } while (frameIndex < frames[i].Data.Length);

                }
                // The result is the count of bytes written, not the allocated length.
                sizeLeng = bufferIndex;
            }
            catch (Exception ex)
            {
                // Any failure while copying returns -1 even though buffer is already allocated.
                // The caller checks only the returned length.
                sizeLeng = -1;
            }

            return sizeLeng;
        }
        /// <summary>
        /// デコード処理開始
        /// </summary>
        /// <returns>true:正常　false:異常</returns>
        private bool StartDecode(int startIndex, int frameLength, bool play)
        {
            // The parameter sets are read from the analyzed file, with a second format as
            // fallback. If either one is still missing, no native call is made and false is
            // returned.
            byte[] sps = null;
            byte[] pps = null;
            //P0データ作成
            h264Ext.GetSPSPPS(ref sps, ref pps);
            if (sps == null || pps == null)
            {
                h264Ext.GetSPSPPSOtherFormat(ref sps, ref pps);
                if (sps == null || pps == null)
                {
                    return false;
                }
            }
            return StartMcDecode(startIndex, frameLength, sps, pps, play);
        }
        /// <summary>
        /// マルチコアデコード開始
        /// </summary>
        /// <returns>true:正常　false:異常</returns>
        private bool StartMcDecode(int startIndex, int frameLength, byte[] sps, byte[] pps, bool play)
        {
            //単画像更新フラグ確認
            if (_isUpdateOneImage)
            {
                // _isUpdateOneImage is set only by WriteFrameAdd(int) for a free-time gap. In that
                // case the decoded image is routed to UpdateOneImage, which starts the
                // repeat-drawing worker, instead of to the caller's handler.
                this.decodedImageAndTimeCallback = new H264McDecControl.H264DecodedImageCallback(UpdateOneImage);
            }
            else
            {
                this.decodedImageAndTimeCallback = this.mcHandler;
            }
            //コールバックハンドラ設定
            H264McDecControl.NativeMethods.SetDecodedImageCallback(decodedImageAndTimeCallback);

            //APIフォーマットに変更する(Work)
            byte[] buffer;
            // The conversion uses whatever the calling Write* method stored in frames just before.
            int bufferLeng = MovToAnnexB(out buffer, sps, pps);

            //変換エラー
            if (bufferLeng < 0)
            {
                // On conversion failure IsDecodeH264 stays false and DecodeId is left unchanged.
                return false;
            }

            //データをセット
            H264McDecControl.NativeMethods.PutData(buffer, bufferLeng);//MOV単位のアクセス

            // The single-frame Write* methods pass false. The playing WriteFrameAdd paths pass
            // true, except the gap case, which decodes one frame without playing.
            if (play)
            {
                //デコードスタート
                H264McDecControl.NativeMethods.StartDecodeAndPlay(startIndex, frameLength);
            }
            else
            {
                H264McDecControl.NativeMethods.StartDecode(startIndex, frameLength);
            }
            this.IsDecodeH264 = true;
            // DecodeId is the current local time written as the 15-digit number yyMMddHHmmssfff,
            // which fits in a long and changes with every decode started a millisecond or more
            // apart.
            this.DecodeId = long.Parse(DateTime.Now.ToString("yyMMddHHmmssfff"));
            return true;
        }

        /// <summary>
        /// デコード処理停止
        /// </summary>
        public void StopDecode()
        {
            //ワーカースレッドが処理されていたら止める
            if (dispOneImageBackgroundWorker != null)
            {
                // The worker checks CancellationPending between handler calls, so it exits after
                // its current call. IsPlayOneImage stays true until then, and the Write* methods
                // wait on that flag.
                if (dispOneImageBackgroundWorker.IsBusy)
                {
                    dispOneImageBackgroundWorker.CancelAsync();
                }
                // The reference is dropped at once, even if the worker has not yet finished.
                dispOneImageBackgroundWorker = null;
            }
            //デコードを止める
            H264McDecControl.NativeMethods.StopDecode();
            // The flag is cleared right after the native stop, so the wait loop in InitInfo
            // normally exits without sleeping.
            this.IsDecodeH264 = false;
            this.DecodeId = 0;

        }

        /// <summary>
        /// フレーム位置（線形補間用）クリア
        /// </summary>
        public void CountClear()
        {
            // Resets the positions that DispOneImageWorker compares in its loop condition.
            this.CurrentFrameCount = 0;
            this.EndFrameCount = 0;
        }

        /// <summary>
        /// ロード済み判定
        /// </summary>
        /// <returns></returns>
        public bool IsLoaded(string imageId)
        {
            // Uses the same suffix rule as AnalyzeData, so the full name and the trimmed id both
            // match.
            imageId = imageId.Split('-').Last();
            // It returns true only when a file has been analyzed successfully and its stored id
            // equals the suffix.
            if (!string.IsNullOrEmpty(ImageId))
            {
                if (ImageId.CompareTo(imageId) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// フレーム情報更新
        /// </summary>
        /// <param name="fileIndex">分割ファイル番号</param>
        /// <returns></returns>
        public bool UpdateFrameInfo(int fileIndex)
        {
            //空き時間チェック
            if (frameInfoList.Count > 0)
            {
                // Call this after AnalyzeData for each file, in playback order. The gap is
                // measured from the previous entry's end to the newly analyzed file's start.
                var diff = h264Ext.VideoStartTime - frameInfoList[frameInfoList.Count - 1].EndTime;
                //33ms以上離れている場合には空き時間とみなす
                if (diff.TotalMilliseconds >= ONE_FRAME_TIME)
                {
                    H264FrameInfo free = new H264FrameInfo();
                    //擬似データ作成
                    free.FrameCount = ((int)diff.TotalMilliseconds / ONE_FRAME_TIME);
                    for (int i = 0; i < free.FrameCount; i++)
                    {
                        free.AddDuration(ONE_FRAME_TIME);
                    }
                    var wkList = frameInfoList[frameInfoList.Count - 1].GetFrameDurationList();
                    double lastFrameTime = wkList[wkList.Count - 1];
                    // The gap starts at the beginning of the previous file's last frame, so its
                    // displayed time matches the image that is held on screen. This requires the
                    // previous entry to have at least one duration.
                    free.StartTime = frameInfoList[frameInfoList.Count - 1].EndTime.AddMilliseconds(-lastFrameTime);
                    free.EndTime = h264Ext.VideoStartTime;
                    // The gap is tied to the preceding file's index, so seeking into it works with
                    // that file's frames.
                    free.MovFileIndex = frameInfoList[frameInfoList.Count - 1].MovFileIndex;
                    free.IsFreeTime = true;

                    //総フレーム数を計算
                    realTimeFrameCount += (uint)(free.FrameCount);

                    frameInfoList.Add(free);

                }
            }

            H264FrameInfo info = new H264FrameInfo();
            //映像データ取得
            info.FrameCount = (int)h264Ext.TotalVideoFrameCount;
            //フレーム単位の情報
            H264DataExtractorBase.Frame[] ret = null;
            // A failure here returns false after any gap entry above has already been added and
            // counted.
            if (!h264Ext.GetVideoFrame(ref ret))
            {
                return false;
            }
            foreach (var frame in ret)
            {
                info.AddDuration(frame.Duration);
            }
            info.StartTime = h264Ext.VideoStartTime;
            info.EndTime = h264Ext.VideoEndTime;
            info.MovFileIndex = fileIndex;
            info.IsFreeTime = false;

            //総フレーム数を計算
            realTimeFrameCount += (uint)(info.FrameCount);
            equalIntervalFrameCount += (uint)(info.FrameCount);

            frameInfoList.Add(info);

            //ファイル一覧作成
            if (fileNumberList == null)
            {
                fileNumberList = new List<int>();
            }
            // File indices are kept in call order and duplicates are not checked.
            fileNumberList.Add(fileIndex);
            return true;
        }

        /// <summary>
        /// 分割ファイル数の取得
        /// </summary>
        /// <returns></returns>
        public int GetVideoFileCount()
        {
            if (fileNumberList != null)
            {
                return fileNumberList.Count;
            }
            return 0;
        }

        /// <summary>
        /// 分割ファイルのシーケンス取得
        /// </summary>
        /// <param name="fileNumber">分割ファイルの数</param>
        /// <returns></returns>
        public int GetVideoFileIndex(int fileNumber)
        {
            if (fileNumberList == null)
            {
                return 0;
            }
            // The result is the 1-based position in call order. It is 0 when the list is null or
            // the number is not found, because FindIndex returns -1.
            return fileNumberList.FindIndex(x => x == fileNumber) + 1;
        }

        /// <summary>
        /// 1映像の情報を取得するための再生位置情報を取得
        /// </summary>
        /// <param name="sliderIndex">スライダー位置</param>
        /// <returns>オフセット値</returns>
        public int GetFrameOffset(int sliderIndex)
        {
            // Subtracts each entry's frame count until the slider falls inside an entry and
            // returns the offset within it. With entries of 100, a 30-frame gap and 100, slider
            // 150 gives 20 in real-time mode (150 − 100 − 30) and 50 otherwise, because the gap is
            // skipped.
            foreach (var frameInfo in frameInfoList)
            {
                //リアルタイム再生以外は空き時間はスキップ
                if (!IsRealTime && frameInfo.IsFreeTime)
                {
                    continue;
                }
                //所属映像に到達したら処理終了
                if (sliderIndex < frameInfo.FrameCount)
                {
                    break;
                }
                sliderIndex -= frameInfo.FrameCount;
            }
            // A slider past the total returns what is left beyond the last entry.
            return sliderIndex;
        }

        /// <summary>
        /// スライダー位置からデコード用のデータ情報を取得
        /// </summary>
        /// <param name="sliderIndex">スライダー位置</param>
        /// <returns></returns>
        public H264FrameInfo GetFrameInfo(int sliderIndex)
        {
            // Uses the same walk as GetFrameOffset, so the two always refer to the same entry for
            // a given slider position. It returns null for an empty list and the last entry when
            // the slider runs past the end.
            H264FrameInfo ret = null;
            for (int i = 0; i < frameInfoList.Count; i++)
            {
                ret = frameInfoList[i];
                //リアルタイム再生以外は空き時間はスキップ
                if (!IsRealTime && ret.IsFreeTime)
                {
                    continue;
                }
                //所属映像に到達したら処理終了
                if (sliderIndex < ret.FrameCount)
                {
                    break;
                }
                sliderIndex -= ret.FrameCount;
            }
            return ret;
        }


        /// <summary>
        /// スライダー位置から現在表示中の画像のデータ情報を取得する 空き時間の場合は
        /// 直近の前映像のデータを返す
        /// </summary>
        /// <param name="sliderIndex"></param>
        /// <returns></returns>
        public H264FrameInfo GetCurrentPictureFrameInfo(int sliderIndex)
        {
            H264FrameInfo ret = null;
            for (int i = 0; i < frameInfoList.Count; i++)
            {
                ret = frameInfoList[i];
                //リアルタイム再生以外は空き時間はスキップ
                if (!IsRealTime && ret.IsFreeTime)
                {
                    continue;
                }
                //所属映像に到達したら処理終了
                if (sliderIndex < ret.FrameCount)
                {
                    //空き時間だった場合は直近の映像フレームまで戻る
                    if (ret.IsFreeTime && i >= 1)
                    {
                        ret = frameInfoList[i - 1];
                    }

                    break;
                }
                sliderIndex -= ret.FrameCount;
            }
            return ret;
        }

        /// <summary>
        /// 1映像再生用開始位置変更のスライダーindexを取得
        /// ※H264は1映像での再生のシークができない為、
        /// 一度、全映像再生にしてから再生を行う
        /// </summary>
        /// <param name="frameInfo">変更対象の映像情報</param>
        /// <param name="offsetIndex">映像情報内の再生位置</param>
        /// <returns>全映像でのスライダー位置</returns>
        public int ChangeSliderIndex(H264FrameInfo frameInfo, int offsetIndex)
        {
            // This is the inverse of GetFrameOffset plus GetFrameInfo. It sums the frame counts of
            // entries before the one whose UniqueID matches, then adds the offset. For entries of
            // 100, a 30-frame gap and 100, offset 20 in the third entry gives 150 in real-time
            // mode.
            int index = 0;
            for (int i = 0; i < frameInfoList.Count; i++)
            {
                var target = frameInfoList[i];
                //現在参照している映像情報だった場合はオフセット値を加算して処理終了
                if (target.UniqueID == frameInfo.UniqueID)
                {
                    //空き時間の場合は最後のフレーム
                    if (frameInfo.IsFreeTime)
                    {
                        // For a gap, the offset is ignored and the result is the first slider
                        // position that follows the preceding entries.
                        break;
                    }
                    index += offsetIndex;
                    break;
                }
                //リアルタイム再生以外は空き時間はスキップ
                if (!IsRealTime && target.IsFreeTime)
                {
                    continue;
                }
                index += target.FrameCount;
            }
            // If no entry matches, the result is the sum over the whole list.
            return index;
        }

        /// <summary>
        /// デコード（先頭フレーム）
        /// </summary>
        public bool WriteFirstFrame()
        {
            // InitInfo stops any running decode and clears the per-decode state before anything
            // new is set.
            InitInfo();
            frameTimeList = new DateTime[1];
            frameTimeList[0] = h264Ext.VideoStartTime;
            //映像データ取得
            H264DataExtractorBase.Frame[] ret = null;
            if (!h264Ext.GetVideoFrame(ref ret))
            {
                return false;
            }
            DisplayedFrameCount = 1;
            // Files with 300 or more frames are cut to their first 150, and any other file with
            // more than one frame is cut to 2. Only frame 0 is decoded, so the rest serve as a
            // shorter input.
            if (ret.Length >= MAX_FRAME_QUEUE_SIZE)
            {
                //キューを50%に戻す
                Array.Copy(ret, 0, ret, 0, MAX_FRAME_QUEUE_SIZE / 2);
                Array.Resize<H264DataExtractorBase.Frame>(ref ret, MAX_FRAME_QUEUE_SIZE / 2);
            }
            else if (ret.Length > 1)
            {
                //キューを2に戻す
                Array.Resize<H264DataExtractorBase.Frame>(ref ret, 2);
            }
            EndFrameCount = 1;
            frameDuration = 0;
            frames = ret;
            // IsDecodeH264 is already false after InitInfo, so this mainly waits for a cancelled
            // one-image worker to leave its loop.
            while (this.IsDecodeH264 || this.IsPlayOneImage)
            {
                Thread.Sleep(10);
            }

            //コールバック設定をもとに戻す
            this.decodedImageAndTimeCallback = this.mcHandler;

            // Decodes from index 0 for a length of 1 without playing.
            return StartDecode(0, 1, false);
        }
        /// <summary>
        /// デコード（次フレーム）
        /// </summary>
        public bool WriteNextFrame()
        {
            InitInfo();
            //映像データ取得
            H264DataExtractorBase.Frame[] ret = null;
            if (!h264Ext.GetVideoFrame(ref ret))
            {
                return false;
            }
            // The target index is DisplayedFrameCount clamped to 0 through Length−1. For example,
            // DisplayedFrameCount 5 in a 100-frame file targets frame 5, the count becomes 6, and
            // the time is start plus the durations of frames 0 to 4.
            int prevEndFrameCount = Math.Min(Math.Max(DisplayedFrameCount, 0), ret.Length - 1);

            DisplayedFrameCount++;

            //指定時刻を求める
            double ms = 0;
            for (int i = 0; i < prevEndFrameCount; i++)
            {
                ms += ret[i].Duration;
            }
            frameTimeList = new DateTime[1];
            frameTimeList[0] = h264Ext.VideoStartTime.AddMilliseconds(ms);

            //直前のIフレーム位置を特定
            int startIndex = prevEndFrameCount;
            // Walks back to the nearest key frame at or before the target, because the frames
            // after it cannot be decoded without it.
            for (; startIndex >= 0; startIndex--)
            {
                if (ret[startIndex].IsKeyFrame)
                {
                    break;
                }
            }
            if (startIndex > 0)
            {
                // The key frame is shifted to index 0. With the target at 5 and the key frame at
                // 3, decoding starts at 2 with an end of 3.
                Array.Copy(ret, startIndex, ret, 0, ret.Length - startIndex);
                Array.Resize<H264DataExtractorBase.Frame>(ref ret, ret.Length - startIndex);
            }
            // A remaining run of 300 or more frames is cut to 150.
            if (ret.Length >= MAX_FRAME_QUEUE_SIZE)
            {
                //キューを50%に戻す
                Array.Copy(ret, 0, ret, 0, MAX_FRAME_QUEUE_SIZE / 2);
                Array.Resize<H264DataExtractorBase.Frame>(ref ret, MAX_FRAME_QUEUE_SIZE / 2);
            }
            EndFrameCount = 1;
            frameDuration = 0;
            frames = ret;
            while (this.IsDecodeH264 || this.IsPlayOneImage)
            {
                Thread.Sleep(10);
            }

            // The second argument is always one past the first, so exactly the target frame is
            // requested.
            return StartDecode(prevEndFrameCount - startIndex, prevEndFrameCount - startIndex + 1, false);
        }
        /// <summary>
        /// デコード（最終フレーム）
        /// </summary>
        public bool WriteLastFrame()
        {
            InitInfo();
            //映像データ取得
            H264DataExtractorBase.Frame[] ret = null;
            if (!h264Ext.GetVideoFrame(ref ret))
            {
                return false;
            }

            //指定時刻を求める
            frameTimeList = new DateTime[1];
            // The last frame's time is the file's end time minus that frame's duration.
            frameTimeList[0] = h264Ext.VideoEndTime.AddMilliseconds(-ret[ret.Length - 1].Duration);

            //直前のIフレーム位置を特定
            int startIndex = ret.Length - 1;
            // The loop stops at index 0 even if no key frame is found, so index 0 is used as the
            // start.
            for (; startIndex > 0; startIndex--)
            {
                if (ret[startIndex].IsKeyFrame)
                {
                    break;
                }
            }
            DisplayedFrameCount = ret.Length;
            // With 100 frames and a key frame at 90, addFrame is 10. Frames 90 to 99 are kept and
            // index 9 is decoded with a length of 10.
            int addFrame = ret.Length - startIndex;
            if (startIndex > 0)
            {
                Array.Copy(ret, startIndex, ret, 0, addFrame);
                Array.Resize<H264DataExtractorBase.Frame>(ref ret, addFrame);
            }
            EndFrameCount = 1;
            frameDuration = 0;
            frames = ret;
            while (this.IsDecodeH264 || this.IsPlayOneImage)
            {
                Thread.Sleep(10);
            }
            return StartDecode(addFrame - 1, addFrame, false);
        }

        /// <summary>
        /// スライダー指定のフレーム再生
        /// </summary>
        /// <param name="sliderIndex">スライダー位置</param>
        public bool WriteSliderIndexFrame(int sliderIndex)
        {
            InitInfo();
            // The entry and its offset are both found from the same slider position. The frames,
            // however, come from the extractor's currently analyzed file, so that file must
            // already be the entry's file.
            int offset = GetFrameOffset(sliderIndex);
            H264FrameInfo info = GetFrameInfo(sliderIndex);
            var sec = info.GetOffsetTime(offset);
            frameTimeList = new DateTime[1];
            // A gap shows its own start time, which is the time of the previous file's last frame.
            if (info.IsFreeTime)
            {
                frameTimeList[0] = info.StartTime;
            }
            else
            {
                frameTimeList[0] = info.StartTime.AddMilliseconds(sec);
            }

            //映像データ取得
            H264DataExtractorBase.Frame[] ret = null;
            if (!h264Ext.GetVideoFrame(ref ret))
            {
                return false;
            }
            //空き時間の場合は最後の画像と一致させる
            if (info.IsFreeTime)
            {
                // For a gap, the last frame of the analyzed file is shown, matching the image that
                // is held during the gap.
                offset = ret.Length - 1;
            }
            //直前のIフレーム位置を特定
            int startIndex = offset;
            for (; startIndex >= 0; startIndex--)
            {
                if (ret[startIndex].IsKeyFrame)
                {
                    break;
                }
            }
            //Iフレームからの画像だけを表示する
            int addFrame = ret.Length - startIndex;
            // The copy runs even when startIndex is 0, which leaves the array whole.
            Array.Copy(ret, startIndex, ret, 0, addFrame);
            Array.Resize<H264DataExtractorBase.Frame>(ref ret, addFrame);
            EndFrameCount = 1;
            frameDuration = 0;
            frames = ret;
            while (this.IsDecodeH264 || this.IsPlayOneImage)
            {
                Thread.Sleep(10);
            }
            // Only the target frame is requested, with its index relative to the key frame that
            // now sits at 0.
            return StartDecode(offset - startIndex, offset - startIndex + 1, false);
        }

        /// <summary>
        /// デコード（フレーム数分を加える）
        /// </summary>
        public bool WriteFrameAdd()
        {
            InitInfo();

            //映像データ取得
            H264DataExtractorBase.Frame[] prefarray = null;
            if (!h264Ext.GetVideoFrame(ref prefarray))
            {
                return false;
            }
            // Clamping to Length−1 guarantees at least one frame remains. With 100 frames and 40
            // displayed, 60 frames play, and the first time is start plus the durations of frames
            // 0 to 39.
            if (DisplayedFrameCount >= prefarray.Length)
            {
                DisplayedFrameCount = prefarray.Length - 1;//再生済みフレームリセット
            }

            double ms = 0;
            int addFrames = prefarray.Length - DisplayedFrameCount;
            DateTime sTime = h264Ext.VideoStartTime;
            for (int i = 0; i < DisplayedFrameCount; i++)
            {
                ms += prefarray[i].Duration;
            }

            // One display time is stored for each frame from the current position to the end of
            // the file.
            frameTimeList = new DateTime[addFrames];
            for (int i = 0; i < addFrames; i++)
            {
                frameTimeList[i] = sTime.AddMilliseconds(ms);
                ms += prefarray[i + DisplayedFrameCount].Duration;
            }

            //直前のIフレーム位置を特定
            int startIndex = DisplayedFrameCount;
            for (; startIndex >= 0; startIndex--)
            {
                if (prefarray[startIndex].IsKeyFrame)
                {
                    break;
                }
            }
            if (startIndex > 0)
            {
                Array.Copy(prefarray, startIndex, prefarray, 0, prefarray.Length - startIndex);
                Array.Resize<H264DataExtractorBase.Frame>(ref prefarray, prefarray.Length - startIndex);
            }
            EndFrameCount = addFrames;
            // This is the average frame length over the file, so 10000 ms over 300 frames gives
            // about 33.3 ms. GetFrameDuration falls back to it once CurrentFrameCount passes the
            // frames array.
            frameDuration = (h264Ext.VideoEndTime - h264Ext.VideoStartTime).TotalMilliseconds / h264Ext.TotalVideoFrameCount;
            frames = prefarray;
            while (this.IsDecodeH264 || this.IsPlayOneImage)
            {
                Thread.Sleep(10);
            }
            // Playback starts at the current frame, relative to the key frame at 0, and runs to
            // the end of the trimmed array.
            return StartDecode(DisplayedFrameCount - startIndex, frames.Length, true);
        }

        /// <summary>
        /// スライダー位置指定のデコード（フレーム数を加える）
        /// </summary>
        /// <param name="sliderIndex">スライダー位置</param>
        public bool WriteFrameAdd(int sliderIndex)
        {
            InitInfo();

            // The offset and entry come from the same walk. addFrames is the number of frames left
            // in that entry from the offset onward.
            int offset = GetFrameOffset(sliderIndex);

            //取得したい時間の情報を取得
            H264FrameInfo info = GetFrameInfo(sliderIndex);
            //残りフレーム数から呼ばれた場合の補正をかける
            int addFrames = info.FrameCount - offset;

            var sec = info.GetOffsetTime(offset);
            List<double> durationList = info.GetFrameDurationList();
            bool isFreeTime = info.IsFreeTime;

            // Each remaining frame gets the entry's start time plus the running sum of durations,
            // for example start+0, start+33, start+66. In a gap every time equals the gap's start,
            // because the held image does not change.
            frameTimeList = new DateTime[addFrames];
            DateTime eTime = info.StartTime;
            //シーク位置の再生時刻のdurationを加算する
            for (int i = 0; i < addFrames; i++)
            {
                if (isFreeTime)
                {
                    frameTimeList[i] = eTime;//空き時間の場合はスタートと同じ情報を入れておく
                }
                else
                {
                    frameTimeList[i] = eTime.AddMilliseconds(sec);
                }

                // The index stays within the duration list, because addFrames = FrameCount −
                // offset and each entry holds one duration per frame.
                sec += durationList[offset + i];
            }
            //前のデータもとってくるので１ファイル分の映像データを取得する
            //映像データ取得
            H264DataExtractorBase.Frame[] prefarray = null;
            if (!h264Ext.GetVideoFrame(ref prefarray))
            {
                return false;
            }

            //空き時間の場合は最後の画像と一致させる
            if (isFreeTime)
            {
                // A gap holds the analyzed file's last frame, as in WriteSliderIndexFrame.
                offset = prefarray.Length - 1;
            }
            //直前のIフレーム位置を特定
            int startIndex = offset;
            for (; startIndex >= 0; startIndex--)
            {
                if (prefarray[startIndex].IsKeyFrame)
                {
                    break;
                }
            }
            if (startIndex > 0)
            {
                Array.Copy(prefarray, startIndex, prefarray, 0, prefarray.Length - startIndex);
                Array.Resize<H264DataExtractorBase.Frame>(ref prefarray, prefarray.Length - startIndex);
            }
            EndFrameCount = addFrames;
            frames = prefarray;
            while (this.IsDecodeH264 || this.IsPlayOneImage)
            {
                Thread.Sleep(10);
            }
            if (isFreeTime)
            {
                // For a gap, only the last frame is decoded, without playing. Its callback goes to
                // UpdateOneImage, and EndFrameCount bounds how long the image is repeated, with 33
                // ms reported per frame.
                frameDuration = ONE_FRAME_TIME;
                //単画像更新フラグON
                _isUpdateOneImage = true;
                return StartDecode(frames.Length - 1, frames.Length, false);
            }
            else
            {
                // A real entry plays from the offset to the end of the trimmed array, using the
                // same average frame length as WriteFrameAdd().
                frameDuration = (h264Ext.VideoEndTime - h264Ext.VideoStartTime).TotalMilliseconds / h264Ext.TotalVideoFrameCount;
                return StartDecode(offset - startIndex, frames.Length, true);
            }
        }

        /// <summary>
        /// 情報リセット
        /// </summary>
        private void InitInfo()
        {
            //デコード停止
            StopDecode();
            // StopDecode has already cleared the flag, so this normally returns without sleeping.
            while (this.IsDecodeH264)
            {
                Thread.Sleep(10);
            }
            frames = null;
            frameTimeList = null;
            this.CurrentFrameCount = 0;
            // Clearing the flag makes the next StartMcDecode use the caller's handler unless a gap
            // decode sets it again.
            _isUpdateOneImage = false;
        }
        /// <summary>
        /// 単一画像の描写を続けるループ
        /// </summary>
        /// <param name="imageInfo"></param>
        public void UpdateOneImage(DecodedImageInfo imageInfo)
        {
            //ワーカースレッドにした方が動作する
            dispOneImageBackgroundWorker = new BackgroundWorker();
            // This runs as the native decode callback for gaps. A new worker is created on each
            // call and replaces the stored reference, and cancellation is enabled so StopDecode
            // can end it.
            dispOneImageBackgroundWorker.WorkerSupportsCancellation = true;
            dispOneImageBackgroundWorker.DoWork += this.DispOneImageWorker;
            dispOneImageBackgroundWorker.RunWorkerAsync(imageInfo);
        }

        /// <summary>
        /// メモリのコピー
        /// </summary>
        /// <param name="intPtr">ローデータ各々</param>
        /// <param name="size">データ量</param>
        /// <returns>ローデータ</returns>
        private IntPtr CopyMemory(IntPtr intPtr, int size)
        {
            // The bytes are copied through a managed array into a new AllocHGlobal block. The
            // caller owns the returned pointer and must release it with Marshal.FreeHGlobal.
            byte[] sourceDir = new byte[size];
            IntPtr des = Marshal.AllocHGlobal(size);
            Marshal.Copy(intPtr, sourceDir, 0, size);
            Marshal.Copy(sourceDir, 0, des, size);
            return des;
        }

        /// <summary>
        /// 単一画像を動かすためのワーカースレッド
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args">描写用情報</param>
        private void DispOneImageWorker(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            // The handler unsubscribes itself so the worker runs it only once.
            worker.DoWork -= this.DispOneImageWorker;
            // While this flag is true, every Write* method waits before starting a new decode.
            IsPlayOneImage = true;

            DecodedImageInfo imageInfo = (DecodedImageInfo)args.Argument;
            imageInfo.decodeTime = 0;

            // This method never changes CurrentFrameCount. The loop ends through cancellation from
            // StopDecode or when the count is raised past EndFrameCount through its public setter.
            while (CurrentFrameCount <= EndFrameCount)
            {
                if (worker.CancellationPending)
                {
                    break;
                }
                this.mcHandlerUpdateOneImage(imageInfo);
            }
            IsPlayOneImage = false;
        }

        /// <summary>
        /// 管理ファイルで先頭映像のキャプチャ時間 + スライダーの現在時刻分の日時オブジェクトを返す
        /// </summary>
        /// <param name="dateOffset">スライダバーの現在時刻</param>
        /// <returns>変化した日時オブジェクト</returns>
        public DateTime GetStartTime(double dateOffset)
        {
            DateTime ret = DateTime.MinValue;
            if (h264Ext != null)
            {
                // The offset is read as minutes, so 1.5 gives a time 90 seconds after the analyzed
                // file's start.
                ret = h264Ext.VideoStartTime.AddMinutes(dateOffset);

            }
            return ret;
        }

        /// <summary>
        /// フレームの時刻リストを返す
        /// </summary>
        /// <returns></returns>
        public DateTime[] GetFrameTimeList()
        {
            // Returns the stored array itself. It is null after InitInfo until a Write* method
            // fills it.
            return frameTimeList;
        }

        /// <summary>
        /// フレーム間隔を返す
        /// </summary>
        /// <returns></returns>
        public double GetFrameDuration()
        {
            // The index is relative to the trimmed frames array, so position 0 is the key frame
            // the decode started from.
            if (frames != null && frames.Length != 0 && CurrentFrameCount < frames.Length)
            {
                return frames[CurrentFrameCount].Duration;
            }
            // The fallback is 0 after single-frame decodes, the file's average after playing
            // decodes, and 33 for gaps.
            return frameDuration;
        }
        #endregion
    }
}
