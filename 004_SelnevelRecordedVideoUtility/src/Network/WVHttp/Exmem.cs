/*
 * Drives the camera's -wvhttp-01-/exmem.cgi commands for files on external memory: taking and
 * releasing the lock, listing files, fetching one file, deleting by file ID or by date range, and
 * acknowledging receipt. Most commands go through DoConnect, which sends a CommandData, stores the
 * reply as text or bytes and always disconnects; GetFileList uses the connection directly so it
 * can read a streamed multipart reply. Replies carry a "result=NNN" line that ExmemResponce parses
 * and GetErrorCode maps to the public ErrorCode values. No method here takes the lock itself; Lock
 * and Unlock are separate calls the caller places around the other commands.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using Selnevel.Common.NetWork;
using Selnevel.RecordedVideoUtility.Tool;

namespace Selnevel.RecordedVideoUtility.Network.WVHttp
{
    /// <summary>
    /// WVHttp/Exmemの処理を行うクラスです。
    /// </summary>
    public class Exmem : HttpProtocol
    {
        /// <summary>
        /// エラーコード
        /// </summary>
        public enum ErrorCode
        {
            /// <summary>
            /// 正常
            /// </summary>
            CODE_NORMAL = 0,

            /// <summary>
            /// HWID取得失敗
            /// </summary>
            CODE_ERROR_HWID = 1,
            
            /// <summary>
            /// ロック中
            /// </summary>
            CODE_ERROR_204 = 204,

            /// <summary>
            /// 未挿入
            /// </summary>
            CODE_ERROR_205 = 205,
           
            /// <summary>
            /// マウント前
            /// </summary>
            CODE_ERROR_301 = 301,

            /// <summary>
            /// 無効な指定
            /// </summary>
            CODE_ERROR_400 = 400,

            /// <summary>
            /// 起床
            /// </summary>
            CODE_ERROR_501 = 501,
        }

        /// <summary>
        /// レスポンスの読取方法
        /// </summary>
        private enum ResponseReadType
        {
            /// <summary>
            /// バイナリー
            /// </summary>
            BINARY = 0,

            /// <summary>
            /// 文字列
            /// </summary>
            STRING = 1
        }

        /// <summary>
        /// 排他制御を開始
        /// </summary>
        private const string URI_WVHTTP_EXMEM_LOCK = "-wvhttp-01-/exmem.cgi?command=lock&timeout=60&s={0}";
        /// <summary>
        /// 排他制御を解除
        /// </summary>
        private const string URI_WVHTTP_EXMEM_UNLOCK = "-wvhttp-01-/exmem.cgi?command=unlock&s={0}";
        /// <summary>
        /// 通知ファイル情報を取得
        /// </summary>
        private const string URI_WVHTTP_EXMEM_ENUM = "-wvhttp-01-/exmem.cgi?command=enum&s={0}";
        /// <summary>
        /// 通知ファイル情報を取得(日時指定)
        /// </summary>
        private const string URI_WVHTTP_EXMEM_ENUM_DATE = "-wvhttp-01-/exmem.cgi?command=enum&s={0}&date={1}:{2}";
        /// <summary>
        /// ファイル受信確認を通知
        /// </summary>
        private const string URI_WVHTTP_EXMEM_ACK = "-wvhttp-01-/exmem.cgi?command=ack&s={0}";
        /// <summary>
        /// ファイルデータを取得
        /// </summary>
        private const string URI_WVHTTP_EXMEM_DATA = "-wvhttp-01-/exmem.cgi?command=data&iid={0}&s={1}";
        /// <summary>
        /// ファイルデータを削除
        /// </summary>
        private const string URI_WVHTTP_EXMEM_RPDEL = "-wvhttp-01-/exmem.cgi?command=rpdel&type=";

        /// <summary>
        /// Exmemコマンドの送受信データ
        /// </summary>
        private class CommandData
        {
            /// <summary>
            /// レスポンスの読み取りタイプ
            /// </summary>
            public ResponseReadType Type
            {
                // Chooses how DoConnect reads the reply: STRING always as text, BINARY as bytes
                // only when the content type is image/jpeg.
                get;
                set;
            }

            /// <summary>
            /// 接続情報
            /// </summary>
            public string ConnetionString
            {
                get;
                set;
            }

            /// <summary>
            /// コネクスション情報
            /// </summary>
            public RequestSettings RequestSettings
            {
                // May be null; DoConnect substitutes default settings.
                get;
                set;
            }

            /// <summary>
            /// レスポンス受信結果
            /// </summary>
            public object ResponseResult
            {
                // Holds a string for STRING commands and for BINARY replies that are not JPEG, and
                // a byte array for JPEG replies; it stays null when Connect reports false.
                get;
                set;
            }

            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="type">レスポンスの読み取りタイプ</param>
            /// <param name="connectionString">接続情報</param>
            /// <param name="reqSettings">リクエストの設定</param>
            public CommandData(ResponseReadType type, string connectionString, RequestSettings reqSettings)
            {
                this.Type = type;
                this.ConnetionString = connectionString;
                this.RequestSettings = reqSettings;
                // Starting at null lets DoConnect and Ack tell a command that received nothing
                // apart from one that got a reply.
                this.ResponseResult = null;
            }
        }

        /// <summary>
        /// Exmemコマンドのレスポンス解釈
        /// </summary>
        private class ExmemResponce
        {
            /// <summary>
            /// Exmemレスポンスコード抽出キーワード
            /// </summary>
            private const string RESULT_PREFIX = "result=";

            /// <summary>
            /// 結果コード
            /// </summary>
            public enum ResponceCode
            {
                /// <summary>
                /// リザルトコード無し
                /// </summary>
                CODE_NONE = 0,

                /// <summary>
                /// 正常
                /// </summary>
                CODE_NORMAL = 100,

                /// <summary>
                /// ロック中
                /// </summary>
                CODE_LOCKED = 201,

                /// <summary>
                /// 未挿入
                /// </summary>
                CODE_NOTINSERT_SDCARD = 304,

                /// <summary>
                /// 書き込み禁止
                /// </summary>
                CODE_WRITE_PROTECTED = 308,

                /// <summary>
                /// マウント前
                /// </summary>
                CODE_NOTMOUNT_SDCARD = 310,

                /// <summary>
                /// JPGデータが見つからない
                /// </summary>
                CODE_GET_JPEG_ERROR = 321,

                /// <summary>
                /// JPEGデータ無し
                /// </summary>
                CODE_EMPTY_JPEG_IMAGE = 410
            }

            /// <summary>
            /// Exmemの返答よりResponceCodeを返します
            /// </summary>
            /// <param name="line">対象とするResponce内容</param>
            /// <returns>Exmemレスポンスのリザルトコード(パースに失敗した場合はResponceCode.CODE_NONE)</returns>
            public static ResponceCode GetResponceCode(string line)
            {
                // Only lines beginning exactly with "result=" are parsed; the rest is read as an
                // integer and cast, so "result=201" gives CODE_LOCKED and "result=999" gives a
                // value outside the named members. int.Parse accepts trailing white space, so a CR
                // left by splitting on LF alone, as in "result=100\r", still parses as 100.
                if (!string.IsNullOrEmpty(line) && line.StartsWith(RESULT_PREFIX))
                {
                    try
                    {
                        return (ResponceCode)int.Parse(line.Substring(RESULT_PREFIX.Length));
                    }
                    catch {}
                }
                // Lines without the prefix, and unparsable text such as "result=abc", give
                // CODE_NONE, which GetErrorCode treats as normal.
                return ResponceCode.CODE_NONE;
            }
        }
        
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="connectData">接続情報</param>
        public Exmem(ConnectionData connectData)
            : base(connectData)
        {
        }

        /// <summary>
        /// ファイル参照、削除コマンドを実行する前に排他制御処理を実行します
        /// </summary>
        /// <param name="sessionID">指定するセッションID</param>
        /// <param name="requestSetting">コマンドリクエストの設定</param>
        /// <returns>Exmemのエラーコード</returns>
        public ErrorCode Lock(string sessionID, RequestSettings requestSetting)
        {
            // アクセス要求
            CommandData command = new CommandData(ResponseReadType.STRING,
                string.Format(URI_WVHTTP_EXMEM_LOCK, sessionID),
                requestSetting);
            // Lock returns CODE_NORMAL or CODE_ERROR_204 from the reply, CODE_ERROR_501 or
            // CODE_ERROR_400 from a WebException, CODE_ERROR_205 in every other case, and rethrows
            // only on 401 or 407 responses.
            try
            {
                this.DoConnect(ref command);
                //受信したレスポンスが受理はないが、万が一レスポンスが複数行返ってきちゃった場合に備え、全レスポンスを解釈
                string[] responses = ((string)command.ResponseResult).Split('\n');
                // The reply is split on LF only, and the first line carrying 100 or 201 decides;
                // lines with other codes, such as 304, are passed over and can leave the result at
                // CODE_ERROR_205.
                foreach (string response in responses)
                {
                    ExmemResponce.ResponceCode respCode = ExmemResponce.GetResponceCode(response);
                    switch (respCode)
                    {
                        case ExmemResponce.ResponceCode.CODE_NORMAL:
                            return ErrorCode.CODE_NORMAL;
                        case ExmemResponce.ResponceCode.CODE_LOCKED:
                            // このエラーコードはExmemインスタンスを生成し、Lockが失敗すると万が一発生する
                            return ErrorCode.CODE_ERROR_204;
                    }
                }
            }
            catch(WebException ex)
            {
                // A WebException without an HTTP response, such as a connection failure, goes
                // straight to CODE_ERROR_400.
                HttpWebResponse httpWebResponse = ex.Response as HttpWebResponse;
                if (null != httpWebResponse)
                {
                    switch (httpWebResponse.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            if (ex.Message.StartsWith("Livescope-Status:"))
                            {
                                //Livescope-Status:501 やLivescope-Status:508 が返ってきても、「起床」のエラーとして処理
                                string statusString = ex.Message.Substring(("Livescope-Status:").Length, 3);
                                // The three characters after the prefix are compared, so
                                // "Livescope-Status:508" and "Livescope-Status:501" both give
                                // CODE_ERROR_501, while any other status, or a message without the
                                // prefix, breaks out to CODE_ERROR_400.
                                if (statusString == "501" || statusString == "508")
                                {
                                    return ErrorCode.CODE_ERROR_501;
                                }
                            }
                            break;
                        // リトライを行ないたいため、再度Exceptionを送出する
                        case HttpStatusCode.Unauthorized:
                        case HttpStatusCode.ProxyAuthenticationRequired:
                            // Rethrowing hands the WebException to the caller, so 401 and 407
                            // replies are not folded into an ErrorCode.
                            throw ex;
                    }
                }
                return ErrorCode.CODE_ERROR_400;
            }
            catch (Exception)
            {
                
            }
            // Reached after a reply with no 100 or 201 line, and after any exception that is not a
            // WebException, which is swallowed.
            return ErrorCode.CODE_ERROR_205;
        }
 
        /// <summary>
        /// ファイル参照、削除コマンドを実行した後に排他制御処理を実行します
        /// </summary>
        /// <param name="sessionID">指定するセッションID</param>
        /// <param name="requestSetting">コマンドリクエストの設定</param>
        /// <returns>true</returns>
        public bool Unlock(string sessionID, RequestSettings requestSetting)
        {
            // Without a session ID no request is sent and the result is still true.
            if (string.IsNullOrEmpty(sessionID))
            {
                return true;
            }

            // データの取得
            CommandData command = new CommandData(
                ResponseReadType.STRING,
                string.Format(URI_WVHTTP_EXMEM_UNLOCK, sessionID),
                requestSetting);

            // Any failure, including a network exception, is swallowed, so Unlock returns true in
            // every case and cannot report whether the lock was released.
            try
            {
                // 応答の確認は行わない
                this.DoConnect(ref command);
            }
            catch (Exception)
            {
            }

            return true;
        }

        /// <summary>
        /// ファイル受信確認をクライアントが製品に返信する
        /// </summary>
        /// <param name="sessionID">指定するセッションID</param>
        /// <param name="requestSetting">コマンドリクエストの設定</param>
        /// <returns>true：正常, false：異常</returns>
        public bool Ack(string sessionID, RequestSettings requestSetting)
        {
            // A null or empty session ID fails at once without sending the acknowledgement.
            if (string.IsNullOrEmpty(sessionID))
            {
                return false;
            }

            // コマンドを作成
            CommandData command = new CommandData(
                ResponseReadType.STRING,
                string.Format(URI_WVHTTP_EXMEM_ACK, sessionID),
                requestSetting);

            // コマンドを送信
            try
            {
                // Exceptions are swallowed here; a failed send leaves ResponseResult null, which
                // the check below turns into false.
                this.DoConnect(ref command);
            }
            catch
            {

            }

            // コマンドの送信失敗チェック
            if (command.ResponseResult == null)
            {
                return false;
            }
            else
            {
                //受信したレスポンスが受理はないが、万が一レスポンスが複数行返ってきちゃった場合に備え、全レスポンスを解釈
                string[] lines = (command.ResponseResult as string).Split('\n');
                // Any line reading result=100 makes the acknowledgement count as accepted; a reply
                // with only other codes, or none, gives false.
                foreach (string line in lines)
                {
                    if (ExmemResponce.GetResponceCode(line) == ExmemResponce.ResponceCode.CODE_NORMAL)
                    {
                        return true;
                    }
                }
                
            }

            return false;
        }

        /// <summary>
        /// 指定した期間のファイル一覧を取る
        ///     ※メイン関数
        /// </summary>
        /// <param name="resultList">ファイル名リスト</param>
        /// <param name="sessionID">指定するセッションID</param>
        /// <param name="requestSetting">リクエストの設定</param>
        /// <param name="startDate">取得開始日</param>
        /// <param name="endDate">取得終了日</param>
        /// <param name="worker">バックグラウンドワーカー</param>
        /// <returns>Exmemのエラーコード</returns>
        public ErrorCode GetFileList(
            out List<string> resultList,
            string sessionID,
            RequestSettings requestSetting,
            DateTime? startDate = null,
            DateTime? endDate = null,
            BackgroundWorker worker = null)
        {
            // Created first so that every normal return, including a cancelled or empty read,
            // hands back a list; the finally block replaces it with null when errorCode ends up
            // non-normal.
            resultList = new List<string>();

            var errorCode = ErrorCode.CODE_NORMAL;

            // データの取得
            try
            {
                // 接続文字列を作る
                string connectionString = string.Empty;
                // The date filter is used only when both bounds are given; with one bound alone
                // the unfiltered enum command is sent.
                if (startDate.HasValue && endDate.HasValue)
                {
                    // Both bounds are formatted as yyyyMMddHHmmss and joined with a colon in the
                    // query.
                    string startStr = UtilFunction.DateTimeToString(startDate.Value, "yyyyMMddHHmmss");
                    string endStr = UtilFunction.DateTimeToString(endDate.Value, "yyyyMMddHHmmss");

                    connectionString = string.Format(URI_WVHTTP_EXMEM_ENUM_DATE, sessionID, startStr, endStr);
                }
                else
                {
                    connectionString = string.Format(URI_WVHTTP_EXMEM_ENUM, sessionID);
                }

                // コマンド発信
                if (this.Connect(
                    connectionString, 
                    requestSetting ?? new RequestSettings()))
                {
                    // A streamed reply arrives as multipart/x-mixed-replace parts, each with its
                    // own headers and Content-Length; otherwise the whole list is one body.
                    var contentType = this.GetResponseHeader("Content-Type");

                    // multipartならば多重的に受信
                    if (contentType.StartsWith("multipart/x-mixed-replace",
                        StringComparison.OrdinalIgnoreCase))
                    {
                        var result = string.Empty;
                        // Removing the header prefix leaves the boundary token that each part's
                        // opening line must repeat after "--".
                        var bondery = contentType.Replace(
                            "multipart/x-mixed-replace;boundary=",
                            string.Empty);

                        while(true)
                        {
                            // 中断処理
                            if (worker != null && worker.CancellationPending)
                            {
                                // Cancelling ends reading with CODE_NORMAL, so the caller receives
                                // the lines gathered so far.
                                break;
                            }

                            // Reset for every part, so the first non-blank line of each part, not
                            // only of the first part, is read as a status line and is never added
                            // to the list.
                            bool readIgnoreResult = false;

                            var responseString = this.ReadLine();
                            // An empty read ends the loop only at end of stream; otherwise blank
                            // lines between parts are skipped and reading continues.
                            if (string.IsNullOrEmpty(responseString) && this.isEndOfStream)
                            {
                                break;
                            }
                            if (!string.IsNullOrEmpty(responseString))
                            {
                                // A line that is not the boundary ends reading and keeps the
                                // current errorCode and list.
                                if (responseString.CompareTo("--" + bondery) != 0)
                                {
                                    break;
                                }

                                var length = -1;
                                // Part headers run to the first empty line; only Content-Length is
                                // taken, the last one winning.
                                while (!string.IsNullOrEmpty(result = this.ReadLine()))
                                {
                                    if (result.StartsWith("Content-Length: "))
                                    {
                                        length = int.Parse(result.Replace("Content-Length: ", string.Empty));
                                    }
                                }

                                // A part without a usable length is treated as the end of the
                                // reply.
                                if (length <= 0)
                                {
                                    break;
                                }

                                int registCount = 0;
                                // The body is split on CR and LF with empty entries dropped, so
                                // each element is one non-blank line.
                                foreach (string line in this.ReadString(length).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                                {
                                    if (!readIgnoreResult)
                                    {
                                        // GetErrorCode gives CODE_NORMAL both for result=100 and
                                        // for a line with no result prefix, so a first line that
                                        // is a file name also passes, but is still not added. Any
                                        // other code returns at once, and the finally block then
                                        // sets resultList to null.
                                        errorCode = this.GetErrorCode(line);
                                        if (errorCode != ErrorCode.CODE_NORMAL)
                                        {
                                            return errorCode;
                                        }

                                        readIgnoreResult = true;
                                    }
                                    else
                                    {
                                        // スキップする
                                        if (resultList.Count > 0 &&
                                            resultList[resultList.Count - 1] == line)
                                        {
                                            // Only consecutive duplicates are removed, including
                                            // across the end of one part and the start of the
                                            // next; a repeated name elsewhere in the list is added
                                            // again.
                                            continue;
                                        }

                                        // 登録
                                        resultList.Add(line);
                                        registCount++;
                                    }
                                }

                                if (worker != null)
                                {
                                    // Progress carries -1 as the percentage and the count of lines
                                    // added from this part as the user state; the worker must have
                                    // WorkerReportsProgress set or ReportProgress throws.
                                    worker.ReportProgress(-1, registCount);
                                }
                            }
                        }
                    }
                    // いっきに送信
                    else
                    {
                        // The single body is read in full, its size taken from the Content-Length
                        // header.
                        var result = this.ReadString(int.Parse(this.GetResponseHeader("Content-Length")));
                        if (!string.IsNullOrEmpty(result))
                        {
                            string[] lines = result.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                            int registCount = 0;

                            // Only the first line is a status line; a first line without a result
                            // prefix also counts as normal and is skipped. Later lines are added
                            // as they are, without the duplicate check used for multipart replies.
                            errorCode = this.GetErrorCode(lines[0]);
                            if (errorCode == ErrorCode.CODE_NORMAL)
                            {
                                for (int i = 1; i < lines.Length; ++i)
                                {
                                    resultList.Add(lines[i]);
                                    registCount++;
                                }

                                if (worker != null)
                                {
                                    worker.ReportProgress
                                        (-1, registCount);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception goes to the caller; the finally block still disconnects.
                throw ex;
            }
            finally
            {
                // エラーが発生した場合はnullにして保護
                if (errorCode != ErrorCode.CODE_NORMAL)
                {
                    // Assigning the out parameter in finally takes effect even after a return
                    // inside the try, so every non-normal result reaches the caller with
                    // resultList null.
                    resultList = null;
                }

                this.Disconnect();
            }

            return errorCode;
        }

        /// <summary>
        /// Exmemコマンドのエラーコードを返します
        /// </summary>
        /// <param name="responseString">Exmemコマンドの返書文字列</param>
        /// <returns>Exmemコマンドのエラーコード</returns>
        private ErrorCode GetErrorCode(string responseString)
        {
            // Device codes 304 and 310 both become CODE_ERROR_301, 201 becomes CODE_ERROR_204, and
            // 100 or a line with no result code becomes CODE_NORMAL.
            switch (ExmemResponce.GetResponceCode(responseString))
            {
                case ExmemResponce.ResponceCode.CODE_NOTINSERT_SDCARD:
                case ExmemResponce.ResponceCode.CODE_NOTMOUNT_SDCARD:
                    return ErrorCode.CODE_ERROR_301;
                case ExmemResponce.ResponceCode.CODE_LOCKED:
                    return ErrorCode.CODE_ERROR_204;
                case ExmemResponce.ResponceCode.CODE_NORMAL:
                case ExmemResponce.ResponceCode.CODE_NONE:
                    return ErrorCode.CODE_NORMAL;
            }
            // Every other code, such as 308, 321, 410 or an unnamed number, becomes
            // CODE_ERROR_400.
            return ErrorCode.CODE_ERROR_400;
        }
        
        /// <summary>
        /// RECのファイルを取得する
        /// </summary>
        /// <param name="imageId">画像ID</param>
        /// <param name="imageData">取得画像</param>
        /// <param name="sessionID">セッションID</param>
        /// <param name="requestSetting">リクエストの設定</param>
        /// <returns>true</returns>
        /// <exception cref="WebException">HTTP通信のエラー</exception>
        public bool GetFile(string imageId, ref byte[] imageData, string sessionID, RequestSettings requestSetting)
        {
            // データの取得
            CommandData command = new CommandData(
                ResponseReadType.BINARY,
                string.Format(URI_WVHTTP_EXMEM_DATA, imageId, sessionID),
                requestSetting);

            try
            {
                // DoConnect returns false either when nothing was received, leaving ResponseResult
                // null, or when the reply was not image/jpeg, leaving the reply text there to be
                // examined.
                if (!this.DoConnect(ref command))
                {
                    if (command.ResponseResult == null)
                    {
                        return false;
                    }

                    string[] lines = (command.ResponseResult as string).Split(new char[] { '\n' });
                    if (lines.Length != 0)
                    {
                        // The first line's result code picks the exception message: 321 or 410
                        // give "Exmem : File Not Found" and anything else "Exmem : Error Other".
                        Exmem.ExmemResponce.ResponceCode errorCode = Exmem.ExmemResponce.GetResponceCode(lines[0]);
                        switch (errorCode)
                        {
                            case ExmemResponce.ResponceCode.CODE_GET_JPEG_ERROR:
                            case ExmemResponce.ResponceCode.CODE_EMPTY_JPEG_IMAGE:
                                throw new WebException("Exmem : File Not Found");
                            default:
                                throw new WebException("Exmem : Error Other");
                        }
                    }
                }

                // 受信データを置き換える
                imageData = command.ResponseResult as byte[];
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // true means imageData now holds the JPEG bytes read from the reply.
            return true;
        }

        /// <summary>
        /// ファイル単位で削除を行います
        /// </summary>
        /// <param name="imageId">画像ID</param>
        /// <param name="sessionID">セッションID</param>
        /// <param name="requestSetting">リクエストの設定</param>
        /// <returns>true:正常, false:異常</returns>
        /// <exception cref="WebException">HTTP通信のエラー</exception>
        public bool DeleteFile(string imageId, string sessionID, RequestSettings requestSetting)
        {
            // データの取得
            CommandData command = new CommandData(
                ResponseReadType.STRING,
                URI_WVHTTP_EXMEM_RPDEL + "iid" + "&iid=" + imageId + "&s=" + sessionID,
                requestSetting);

            // The request reads "-wvhttp-01-/exmem.cgi?command=rpdel&type=iid&iid=" followed by
            // the image ID, then "&s=" and the session ID; false comes back only when nothing was
            // received.
            try
            {
                if (!this.DoConnect(ref command))
                {
                    return false;
                }

                string[] lines = (command.ResponseResult as string).Split(new char[] { '\n' });
                if (lines.Length != 0)
                {
                    // Only result=100 on the first line counts as deleted; any other first line,
                    // including one with no result code, raises a WebException.
                    if (Exmem.ExmemResponce.GetResponceCode(lines[0]) == Exmem.ExmemResponce.ResponceCode.CODE_NORMAL)
                    {
                        return true;
                    }
                    else
                    {
                        throw new WebException("Exmem : Error Other");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return false;
        }

        /// <summary>
        /// 日付単位で削除を行います
        /// </summary>
        /// <param name="startTime">削除開始日</param>
        /// <param name="endTime">削除終了日</param>
        /// <param name="sessionID">セッションID</param>
        /// <param name="requestSetting">リクエストの設定</param>
        /// <returns>true：接続成功，false：それ以外</returns>
        /// <exception cref="WebException">HTTP通信のエラー</exception>
        public bool DeleteFile(DateTime startTime, DateTime endTime, string sessionID, RequestSettings requestSetting)
        {
            // データの取得
            CommandData command = new CommandData(
                ResponseReadType.STRING,
                URI_WVHTTP_EXMEM_RPDEL + "date" + "&date=" + UtilFunction.DateTimeToString(startTime, "yyyyMMddHHmmss")
                + ":" + UtilFunction.DateTimeToString(endTime, "yyyyMMddHHmmss") + "&s=" + sessionID,
                requestSetting);

            // The range is sent as type=date&date=start:end, each side formatted as
            // yyyyMMddHHmmss; the reply is judged the same way as for deletion by ID.
            try
            {
                if (!this.DoConnect(ref command))
                {
                    return false;
                }

                string[] lines = (command.ResponseResult as string).Split(new char[] { '\n' });
                if (lines.Length != 0)
                {
                    if (Exmem.ExmemResponce.GetResponceCode(lines[0]) == Exmem.ExmemResponce.ResponceCode.CODE_NORMAL)
                    {
                        return true;
                    }
                    else
                    {
                        throw new WebException("Exmem : Error Other");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return false;
        }

        /// <summary>
        /// コマンドを発生させ、コマンドの実行が失敗したかを判定を行います
        /// </summary>
        /// <param name="command">コマンド情報</param>
        /// <returns>true：成功時，false：失敗時</returns>
        private bool DoConnect(ref CommandData command)
        {
            // コマンド発信
            try
            {
                // A null RequestSettings is replaced with defaults; when Connect reports false
                // nothing is read, ResponseResult stays null and the method returns false.
                if (this.Connect(
                    command.ConnetionString,
                    command.RequestSettings ?? new RequestSettings()))
                {
                    if (command.Type == ResponseReadType.STRING)
                    {
                        // 文字列として受信
                        command.ResponseResult = this.ReadAllString();
                    }
                    else if (command.Type == ResponseReadType.BINARY)
                    {
                        // JPEGファイルではない場合 ※JPEG Parse Error(エラーコード:321)の場合はこのCaseに入る
                        if (this.httpWebResponse.ContentType != "image/jpeg")
                        {
                            // A non-JPEG reply to a BINARY command is read as text so the caller
                            // can parse its result line, and false is returned even though data
                            // arrived.
                            command.ResponseResult = this.ReadAllString();
                            return false;
                        }
                        else
                        {
                            command.ResponseResult = this.ReadAll();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Disconnecting in finally closes the connection after every outcome, including
                // exceptions and the early return above.
                this.Disconnect();
            }

            // コマンドの送信失敗チェック
            if (command.ResponseResult == null)
            {
                return false; //送信失敗
            }
            return true; //送信成功
        }
    }
}
