/*
 * Builds a -wvdata-/ExFileList request from an ExFileParameter, sends it over the inherited HTTP
 * connection and collects the reply as a list of non-blank text lines. GetCommandString turns the
 * parameter into a query string. GetList connects, then reads either a multipart/x-mixed-replace
 * stream part by part or a single body sized by Content-Length, reporting each batch to an
 * optional BackgroundWorker. The connection is closed in a finally block whether reading ends
 * normally, is cancelled or throws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Selnevel.Common.NetWork;
using Selnevel.RecordedVideoUtility.Tool;

namespace Selnevel.RecordedVideoUtility.Network.WVData
{
    /// <summary>
    /// WVData/ExFileListのクラスです
    /// </summary>
    public class ExFileList : Common.NetWork.HttpProtocol
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="connectData">接続情報</param>
        public ExFileList(Common.NetWork.ConnectionData connectData)
            : base(connectData)
        {
        }

        /// <summary>
        /// ExFileListを取得します
        /// </summary>
        /// <param name="parameter">WVData/ExFileListのパラメータ</param>
        /// <param name="requestSetting">リクエストの設定</param>
        /// <param name="worker">バックグラウンドワーカー</param>
        /// <returns>ExFileList</returns>
        public List<string> GetList(ExFileParameter parameter, RequestSettings requestSetting, BackgroundWorker worker = null)
        {
            // パラメータの取得
            string command = this.GetCommandString(parameter);

            // GetCommandString yields an empty string when the parameter is null or its type is
            // Other; the caller then gets null instead of an empty list.
            if (string.IsNullOrEmpty(command))
            {
                // コマンド生成で失敗
                return null;
            }

            // コマンドを送信
            var resultData = new List<string>();
            try
            {
                // A null requestSetting is replaced by default settings; when Connect reports
                // false nothing is read and an empty list is returned.
                if (this.Connect(command, requestSetting ?? new RequestSettings()))
                {
                    var contentType = this.GetResponseHeader("Content-Type");
                    if (contentType.StartsWith("multipart/x-mixed-replace",
                        StringComparison.OrdinalIgnoreCase))
                    {
                        // Removing the header prefix leaves the boundary token: for
                        // "multipart/x-mixed-replace;boundary=abc" this gives "abc", and each part
                        // must then open with the line "--abc".
                        var boundery = contentType.Replace("multipart/x-mixed-replace;boundary=", string.Empty);
                        var result = string.Empty;
                        while (true)
                        {
                            // Cancellation is checked only between parts, so lines already added
                            // stay in the returned list.
                            if (worker != null && worker.CancellationPending)
                            {
                                break;
                            }

                            // An empty line that is not end of stream is passed over, so blank
                            // separators between parts do not stop the loop.
                            if (!string.IsNullOrEmpty(result = this.ReadLine()))
                            {
                                // Any opening line other than the boundary ends reading and keeps
                                // what has been collected.
                                if (result.CompareTo("--" + boundery) != 0)
                                {
                                    break;
                                }

                                var length = -1;
                                // Part headers run to the first empty line; only Content-Length is
                                // used, and if it appears more than once the last one wins.
                                while (!string.IsNullOrEmpty(result = this.ReadLine()))
                                {
                                    if (result.StartsWith("Content-Length: "))
                                    {
                                        length = int.Parse(result.Replace("Content-Length: ", string.Empty));
                                    }
                                }

                                // A part with no Content-Length header, or a length of zero, is
                                // treated as the end of the stream.
                                if (length <= 0)
                                {
                                    break;
                                }

                                // Splitting on both CR and LF with empty entries removed drops
                                // CRLF pairs and blank lines, so only lines with text are kept.
                                string[] lines = this.ReadString(length).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                                resultData.AddRange(lines);

                                if (worker != null)
                                {
                                    // Progress carries -1 as the percentage and the number of
                                    // lines in this part as the user state; ReportProgress throws
                                    // unless the worker has WorkerReportsProgress enabled.
                                    worker.ReportProgress(-1, lines.Length);
                                }
                            }
                            else if (this.isEndOfStream)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Without multipart the whole body is read at once, its size taken from
                        // the Content-Length header.
                        string[] lines = this.ReadString(int.Parse(this.GetResponseHeader("Content-Length"))).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                        resultData.AddRange(lines);
                        if (worker != null)
                        {
                            worker.ReportProgress(-1, lines.Length);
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
                this.Disconnect();
            }

            return resultData;
        }

        private string GetCommandString(ExFileParameter parameter)
        {
            string command = string.Empty;
            // Dates are added only when at least one bound is set; an unset side is left empty, so
            // a query with only a start bound ends in "&date=yyyyMMddHHmmss:" with nothing after
            // the colon.
            if (parameter != null && parameter.type != ExFileParameter.ExFileType.Other)
            {
                // The enum member name is sent as the type value, for example type=E for
                // ExFileType.E.
                command = string.Format("-wvdata-/ExFileList?type={0}", parameter.type.ToString());

                if (parameter.fromDate != ExFileParameter.NULL_DATETIME || parameter.toDate != ExFileParameter.NULL_DATETIME)
                {
                    command += string.Format("&date={0}:{1}",
                                             (parameter.fromDate != ExFileParameter.NULL_DATETIME) ? UtilFunction.DateTimeToString(parameter.fromDate, "yyyyMMddHHmmss") : string.Empty,
                                             (parameter.toDate != ExFileParameter.NULL_DATETIME) ? UtilFunction.DateTimeToString(parameter.toDate, "yyyyMMddHHmmss") : string.Empty);
                }
            }

            return command;
        }
    }

    /// <summary>
    /// WVData/ExFileListのパラメータのクラスです
    /// </summary>
    public class ExFileParameter
    {
        /// <summary>
        /// 未指定を表す日時
        /// </summary>
        public static readonly DateTime NULL_DATETIME = new DateTime(0);

        /// <summary>
        /// ファイルのタイプ
        /// </summary>
        public enum ExFileType
        {
            /// <summary>
            /// 未指定
            /// </summary>
            Other = 0,

            U,

            E,

            M,
            
            T,
            
            O,
            
            R,
        }

        /// <summary>
        /// id
        /// </summary>
        public List<string> idList
        {
            get;
            set;
        }

        /// <summary>
        /// 取得タイプ
        /// </summary>
        public ExFileType type
        {
            get;
            set;
        }

        /// <summary>
        /// 取得開始日時
        /// </summary>
        public DateTime fromDate
        {
            get;
            set;
        }

        /// <summary>
        /// 取得終了日時
        /// </summary>
        public DateTime toDate
        {
            get;
            set;
        }

        /// <summary>
        /// 取得データ先頭ファイル名
        /// </summary>
        public string firstFileID
        {
            get;
            set;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ExFileParameter()
        {
            // With type left at Other, GetCommandString builds no command until a type is
            // assigned, and both dates at NULL_DATETIME leave out the date filter.
            this.idList = null;
            this.type = ExFileType.Other;
            this.fromDate = NULL_DATETIME;
            this.toDate = NULL_DATETIME;
            this.firstFileID = string.Empty;
        }
    }
}
