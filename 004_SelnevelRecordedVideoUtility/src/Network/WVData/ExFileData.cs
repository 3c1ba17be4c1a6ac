/*
 * Downloads recorded files from the camera with the WVDATA ExFileData command, chosen either by a
 * colon-joined ID list or by record type and date range. Both public overloads build an
 * ExFileParameter and call one core routine. The routine connects and reads either a single file
 * body or a multipart/x-mixed-replace stream, passing each accepted part to a callback or adding
 * it to a list while counting it. For H.264/H.265 with a first file ID, an earlier request fetches
 * that file to read its moov start time, and parts are skipped until one with the same start time
 * arrives.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

using Selnevel.Common.NetWork;
using Selnevel.Common.Tools;
using Selnevel.RecordedVideoUtility.Data;
using Selnevel.RecordedVideoUtility.Tool;

using static Selnevel.RecordedVideoUtility.Network.WVData.ExFileParameter;

namespace Selnevel.RecordedVideoUtility.Network.WVData
{
    /// <summary>
    /// Connection, header and read helpers (Connect, GetResponseHeader, ReadLine, ReadByte,
    /// ReadAll, isEndOfStream, Disconnect) come from HttpProtocol; CameraCommunicator calls this
    /// class only under its WVData lock.
    /// </summary>
    public class ExFileData : HttpProtocol
    {
        /// <summary>
        /// 各ファイルの録画データ取得通知後に行う処理を通知するための委譲メソッドの宣言
        /// </summary>
        /// <param name="recordedFileData"></param>
        public delegate void GetRecordedFileDataDelegate(byte[] recordedFileData);

        /// <summary>
        /// ExFileDataのコンストラクタ
        /// </summary>
        /// <param name="connectData">ConnectionData</param>
        public ExFileData(ConnectionData connectData)
            : base(connectData)
        {
        }

        /// <summary>
        /// 記録用のファイル（MOV／JPG／MP4）を取得する（ID指定）
        /// </summary>
        /// <param name="codecType">CodecType</param>
        /// <param name="idList">ファイル名リスト</param>
        /// <param name="recordFileDataList">動画データ</param>
        /// <param name="requestSetting">RequestSettings</param>
        /// <param name="worker">ワーカー</param>
        /// <returns>取得結果</returns>
        public bool GetFile(BaseMovieData.CodecType codecType, List<string> idList, ref List<byte[]> recordFileDataList, GetRecordedFileDataDelegate getRecordedFileData, RequestSettings requestSetting, BackgroundWorker worker = null)
        {
            // Only idList is set, so the command uses the ID form and ignores type and dates; the
            // count stays local because this overload does not report it.
            ExFileParameter parameter = new ExFileParameter() { idList = idList };
            int recordedFileDataCount = 0;

            return GetFile(codecType, parameter, ref recordFileDataList, getRecordedFileData, ref recordedFileDataCount, requestSetting, worker);
        }

        /// <summary>
        /// 記録用のファイル（MOV／JPG／MP4）を取得する（日時指定）
        /// </summary>
        /// <param name="codecType">CodecType</param>
        /// <param name="type">指定ファイルタイプ</param>
        /// <param name="fromDate">FromDate</param>
        /// <param name="toDate">ToDate</param>
        /// <param name="firstFileID">先頭ファイルのID</param>
        /// <param name="recordFileDataList">動画データ</param>
        /// <param name="requestSetting">RequestSettings</param>
        /// <param name="worker">ワーカー。キャンセルされた場合はtrueを返却する</param>
        /// <returns>取得結果</returns>
        public bool GetFile(BaseMovieData.CodecType codecType, ExFileType type, DateTime fromDate, DateTime toDate, string firstFileID, ref List<byte[]> recordFileDataList, GetRecordedFileDataDelegate getRecordedFileData, ref int recordedFileDataCount, RequestSettings requestSetting, BackgroundWorker worker = null)
        {
            // idList stays null here, so the type-and-date form is used; type Other produces no
            // command and the call returns false.
            ExFileParameter parameter = new ExFileParameter() { type = type, fromDate = fromDate, toDate = toDate, firstFileID = firstFileID };

            return GetFile(codecType, parameter, ref recordFileDataList, getRecordedFileData, ref recordedFileDataCount, requestSetting, worker);
        }

        #region 記録用データ取得のコア処理

        /// <summary>
        /// マルチパートを使った記録用のファイル取得のコア処理
        /// </summary>
        /// <param name="codecType">CodecType</param>
        /// <param name="parameter">ExFileParameter</param>
        /// <param name="recordFileDataList">動画データ</param>
        /// <param name="requestSetting">RequestSettings</param>
        /// <param name="worker">ワーカー。キャンセルされた場合はtrueを返却する</param>
        /// <returns>取得結果</returns>
        private bool GetFile(BaseMovieData.CodecType codecType, ExFileParameter parameter, ref List<byte[]> recordFileDataList, GetRecordedFileDataDelegate getRecordedFileData, ref int recordedFileDataCount, RequestSettings requestSetting, BackgroundWorker worker = null)
        {
            // The outputs are reset first, so a caller sees a new list and a zero count, or only
            // the parts received before a failure.
            recordFileDataList = new List<byte[]>();
            recordedFileDataCount = 0;
            try
            {
                // 指定した記録用のファイルを取得するHTTPコマンドを文字列を取得
                string cmdString = GetCommandString(parameter);
                // The command is empty when the parameter is null, or when there is no ID list and
                // the type is Other.
                if (String.IsNullOrEmpty(cmdString))
                {
                    return false;
                }

                // While false, stream parts are skipped until one matches the first file's start
                // time.
                bool isNowRange = true;
                H264DataExtractor getFirstFileIdMoovInfoH264DataExtractor = null;

                #region getFirstFileIdMoovInfo

                // The skip step runs only for video codecs with a first file ID; JPEG requests and
                // calls without an ID deliver every part.
                if (codecType == BaseMovieData.CodecType.H264 || codecType == BaseMovieData.CodecType.H265)
                {
                    if (!String.IsNullOrEmpty(parameter.firstFileID))
                    {
                        ExFileParameter fileParameter = new ExFileParameter() { idList = new List<string>() { parameter.firstFileID } };
                        try
                        {
                            // 先頭ファイルのmoov情報を取得する
                            if (Connect(GetCommandString(fileParameter), requestSetting != null ? requestSetting : new RequestSettings()))
                            {
                                // コンテントタイプを取得
                                string contentType = GetResponseHeader("Content-Type");

                                // This block runs only for H.264/H.265, so only
                                // application/octet_stream can pass here; any other type aborts
                                // the whole download with false.
                                if ((contentType.Equals("image/jpeg", StringComparison.OrdinalIgnoreCase) &&
                                            (codecType == Data.BaseMovieData.CodecType.JPEG)) ||
                                         (contentType.Equals("application/octet_stream", StringComparison.OrdinalIgnoreCase) &&
                                            (codecType == Data.BaseMovieData.CodecType.H264 || codecType == Data.BaseMovieData.CodecType.H265)))
                                {
                                    // 動画・静止画ファイルを取得
                                    byte[] responseBytes = ReadAll();

                                    // An empty first-file body aborts the download.
                                    if (responseBytes == null || responseBytes.Length == 0)
                                    {
                                        return false;
                                    }

                                    getFirstFileIdMoovInfoH264DataExtractor = new H264DataExtractor();

                                    // The parsed moov supplies the start time used to recognise
                                    // the same file in the stream; if it cannot be parsed, the
                                    // download is aborted.
                                    if (!getFirstFileIdMoovInfoH264DataExtractor.AnalyzeMoov(responseBytes))
                                    {
                                        return false;
                                    }

                                    // Skip mode starts only after the first file was read and
                                    // parsed. If that Connect returned false, no skipping happens
                                    // and every part is delivered.
                                    isNowRange = false;
                                }
                                else
                                {
                                    return false;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                        finally
                        {
                            // Closes the first-file connection before the main request opens its
                            // own; the outer finally disconnects again after the main request.
                            Disconnect();
                        }
                    }
                }

                #endregion getFirstFileIdMoovInfo

                // 記録用のファイルを取得する
                if (Connect(cmdString, requestSetting != null ? requestSetting : new RequestSettings()))
                {
                    // コンテントタイプを取得
                    string contentType = GetResponseHeader("Content-Type");

                    // コンテントタイプがマルチパートの場合
                    if (contentType.StartsWith("multipart/x-mixed-replace", StringComparison.OrdinalIgnoreCase))
                    {
                        // Takes whatever follows the exact prefix
                        // "multipart/x-mixed-replace;boundary=". For
                        // "multipart/x-mixed-replace;boundary=abc" this gives "abc", so parts
                        // start at "--abc" and the stream ends at "--abc--". With a space after
                        // the semicolon the prefix is not found, and the whole header value
                        // becomes the boundary.
                        string boundary = contentType.Replace("multipart/x-mixed-replace;boundary=", string.Empty);

                        // Leaves only by return: on cancellation, end of stream, the closing
                        // boundary, an unacceptable part or a short read.
                        while (true)
                        {
                            //キャンセルされた場合は中断する
                            if (worker != null && worker.CancellationPending)
                            {
                                // Cancellation returns true; parts already delivered stay in the
                                // list or have already gone to the callback.
                                return true;
                            }
                            string responseLine;
                            // Blank lines between parts are skipped; an empty read at end of
                            // stream ends the download as a success.
                            if (string.IsNullOrEmpty(responseLine = ReadLine()))
                            {
                                if (isEndOfStream)
                                {
                                    return true;
                                }
                                continue;
                            }

                            if (responseLine.CompareTo("--" + boundary + "--") == 0)
                            {
                                return true;
                            }

                            if (responseLine.CompareTo("--" + boundary) == 0)
                            {
                                string newContentType = string.Empty;
                                string newContentLength = string.Empty;

                                int newContentLengthValue = 0;

                                // Content-Type、Content-Lengthの値を取得
                                while (!string.IsNullOrEmpty(responseLine = ReadLine()))
                                {
                                    // Part headers are read up to the blank line that ends them.
                                    // Whole lines are kept, so the type is checked with EndsWith
                                    // and the length parser strips the prefix; other headers are
                                    // ignored.
                                    if (responseLine.StartsWith("Content-Type: ", StringComparison.OrdinalIgnoreCase))
                                    {
                                        newContentType = responseLine;
                                    }
                                    else if (responseLine.StartsWith(
                                                 "Content-Length: ",
                                                 StringComparison.OrdinalIgnoreCase))
                                    {
                                        newContentLength = responseLine;
                                    }
                                }

                                // A part is taken only if its type matches the codec and its
                                // length parses above zero. A missing Content-Length (-1) or an
                                // unparsable one (0) ends the download with true. The length is
                                // assigned only after the type check has passed.
                                if (((newContentType.EndsWith(
                                         "image/jpeg",
                                         StringComparison.OrdinalIgnoreCase) &&
                                     (codecType == Data.BaseMovieData.CodecType.JPEG)) ||
                                     (newContentType.EndsWith(
                                         "application/octet_stream",
                                         StringComparison.OrdinalIgnoreCase) &&
                                     (codecType == Data.BaseMovieData.CodecType.H264 || codecType == Data.BaseMovieData.CodecType.H265))) &&
                                    (newContentLengthValue = GetContentLengthByMultiPart(newContentLength)) > 0)
                                {
                                    byte[] fileData = ReadByte(newContentLengthValue);

                                    // A short read, such as 600 bytes received when 1000 were
                                    // announced, aborts the download with false.
                                    if (fileData == null || fileData.Length != newContentLengthValue)
                                    {
                                        return false;
                                    }

                                    // In skip mode every part is parsed for its moov start time,
                                    // and a part that cannot be parsed aborts the download. The
                                    // first part whose start time equals the first file's turns
                                    // delivery on for that part and all later ones.
                                    if (!isNowRange)
                                    {
                                        H264DataExtractor setFileDataH264DataExtractor = new H264DataExtractor();

                                        if (!setFileDataH264DataExtractor.AnalyzeMoov(fileData))
                                        {
                                            return false;
                                        }

                                        if (setFileDataH264DataExtractor.VideoStartTime == getFirstFileIdMoovInfoH264DataExtractor.VideoStartTime)
                                        {
                                            isNowRange = true;
                                        }
                                    }

                                    if (isNowRange)
                                    {
                                        // With a callback, each file goes to the callback and the
                                        // list stays empty; without one, the file is added to the
                                        // list.
                                        if (getRecordedFileData != null)
                                        {
                                            getRecordedFileData(fileData);
                                        }
                                        else
                                        {
                                            recordFileDataList.Add(fileData);
                                        }

                                        // Counted only when delivered, so skipped parts do not
                                        // raise recordedFileDataCount.
                                        recordedFileDataCount++;
                                    }
                                    // Clears the local reference before the next part is read, so
                                    // this variable does not keep a large part alive.
                                    fileData = null;
                                }
                                else
                                {
                                    return true;
                                }
                            }
                        }
                    }
                    else if ((contentType.Equals("image/jpeg", StringComparison.OrdinalIgnoreCase) &&
                               (codecType == Data.BaseMovieData.CodecType.JPEG)) ||
                              (contentType.Equals("application/octet_stream", StringComparison.OrdinalIgnoreCase) &&
                               (codecType == Data.BaseMovieData.CodecType.H264 || codecType == Data.BaseMovieData.CodecType.H265)))
                    {
                        // 動画・静止画ファイルを取得
                        byte[] responseBytes = ReadAll();

                        // A non-multipart body is treated as one whole file. It is not matched
                        // against the first file's start time, and an empty body counts as a
                        // failure.
                        if (responseBytes == null || responseBytes.Length == 0)
                        {
                            return false;
                        }

                        if (getRecordedFileData != null)
                        {
                            getRecordedFileData(responseBytes);
                        }
                        else
                        {
                            recordFileDataList.Add(responseBytes);
                        }
                        recordedFileDataCount++;
                    }
                    else
                    {
                        // Any other content type is rejected, for example image/jpeg when H.264
                        // was requested.
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                Disconnect();
            }
            // Also reached when Connect fails for the main request, so that case returns true with
            // an empty list and a zero count.
            return true;
        }

        /// <summary>
        /// マルチパートのContent-Lengthを取得する
        /// </summary>
        /// <param name="contentLength">マルチパートのContent-Length</param>
        /// <returns>マルチパートのContent-Length。取得できない場合は -1</returns>
        private int GetContentLengthByMultiPart(string contentLength)
        {
            string strContentLength = "Content-Length: ";
            // Returns -1 when the line lacks the "Content-Length: " prefix or has nothing after
            // it.
            if (contentLength.Length > strContentLength.Length &&
                String.Compare(contentLength, 0, strContentLength, 0, strContentLength.Length) == 0)
            {
                int contentLengthByMultiPart = 0;
                // TryParse leaves 0 on failure, so "Content-Length: 2048" gives 2048 and
                // "Content-Length: abc" gives 0, which the caller treats as the end of the stream.
                int.TryParse(contentLength.Replace(strContentLength, ""), out contentLengthByMultiPart);

                return contentLengthByMultiPart;
            }

            return -1;
        }

        /// <summary>
        /// 録画ファイルのタイプをチェックする
        /// </summary>
        /// <param name="contentType">コンテンツタイプ</param>
        /// <param name="dstPath">書き込み先パス</param>
        /// <returns>指定した録画ファイルの場合 true、違う場合 false を返却する</returns>
        private bool FileTypeCheck(string contentType, string dstPath)
        {
            // The comparisons are exact and case-sensitive. JPEG must go to a path containing
            // ".jpg"; octet_stream must go to a path containing the movie extension for the App's
            // current hardware ID.
            if (contentType.Equals("image/jpeg") && dstPath.IndexOf(".jpg") >= 0)
            {
                return true;
            }
            else if (contentType.Equals("application/octet_stream") &&
                     dstPath.IndexOf("." + UtilFunction.GetMovieFileExt(((App)Application.Current).CurrentHWID)) >= 0)
            {
                return true;
            }

            return false;
        }

        #region コマンド生成

        /// <summary>
        /// コマンド文字列の生成
        /// 
        /// 【コマンドフォーマット】
        /// IDで指定する場合 http://<Camera_ipaddress>/-wvdata-/ExFileData?ID=<ファイル名>
        /// 日時で指定する場合 http://<Camera_ipaddress>/-wvdata-/ExFileData?type=<type>&date=<FromDate>:<ToDate>
        /// </summary>
        /// <param name="parameter">ExFileParameter</param>
        private string GetCommandString(ExFileParameter parameter)
        {
            string result = string.Empty;

            if (parameter != null)
            {
                // An ID list takes priority over the type and dates. IDs a and b give
                // "-wvdata-/ExFileData?ID=a:b", and an empty but non-null list still gives "ID="
                // with nothing after it.
                if (parameter.idList != null)
                {
                    result = string.Format("-wvdata-/ExFileData?ID={0}",
                        String.Join(":", parameter.idList.ToArray()));
                }
                else if (parameter.type != ExFileType.Other)
                {
                    result = string.Format("-wvdata-/ExFileData?type={0}", parameter.type.ToString());

                    // The date part is added when either bound is set. An unset bound
                    // (NULL_DATETIME) stays empty, so setting only fromDate gives an open range
                    // such as "date=<from>:".
                    if (parameter.fromDate != ExFileParameter.NULL_DATETIME || parameter.toDate != ExFileParameter.NULL_DATETIME)
                    {
                        result += string.Format("&date={0}:{1}",
                            parameter.fromDate != ExFileParameter.NULL_DATETIME
                            ? UtilFunction.DateTimeToString(parameter.fromDate, "yyyyMMddHHmmss") : String.Empty,
                            parameter.toDate != ExFileParameter.NULL_DATETIME
                            ? UtilFunction.DateTimeToString(parameter.toDate, "yyyyMMddHHmmss") : String.Empty);
                    }
                }
            }

            return result;
        }
        #endregion

        #endregion

    }
}
