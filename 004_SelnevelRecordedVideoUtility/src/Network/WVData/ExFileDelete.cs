/*
 * Deletes recorded files on the camera with the WVDATA ExFileDelete command, chosen either by a
 * colon-joined ID list or by record type and date range. Both public overloads build an
 * ExFileParameter and pass it to one private method. That method builds the command, sends it,
 * reads and discards the response, and always disconnects. No result is returned, so callers learn
 * of a failure only through an exception.
 */
using System;
using System.Collections.Generic;

using Selnevel.Common.NetWork;
using Selnevel.RecordedVideoUtility.Tool;

using static Selnevel.RecordedVideoUtility.Network.WVData.ExFileParameter;

namespace Selnevel.RecordedVideoUtility.Network.WVData
{
    public class ExFileDelete : HttpProtocol
    {
        /// <summary>
        /// ExFileDeleteのコンストラクタ
        /// </summary>
        /// <param name="connectData">ConnectionData</param>
        public ExFileDelete(ConnectionData connectData)
            : base(connectData)
        {
        }

        /// <summary>
        /// 記録用のファイル（MOV／JPG／MP4）を削除する
        /// </summary>
        /// <param name="idList">ファイル名リスト</param>
        /// <param name="requestSetting">RequestSettings</param>
        public void DeleteFile(List<string> idList, RequestSettings requestSetting)
        {
            // With an ID list set, the command builder ignores type and dates.
            ExFileParameter parameter = new ExFileParameter() { idList = idList };

            DeleteFile(parameter, requestSetting);
        }

        /// <summary>
        /// 記録用のファイル（MOV／JPG／MP4）を削除する
        /// </summary>
        /// <param name="type">指定ファイルタイプ</param>
        /// <param name="fromDate">FromDate</param>
        /// <param name="toDate">ToDate</param>
        /// <param name="requestSetting">RequestSettings</param>
        public void DeleteFile(ExFileType type, System.DateTime fromDate, System.DateTime toDate, RequestSettings requestSetting)
        {
            // Type Other produces no command, so nothing is sent and the call simply returns.
            ExFileParameter parameter = new ExFileParameter() { type = type, fromDate = fromDate, toDate = toDate };

            DeleteFile(parameter, requestSetting);
        }

        /// <summary>
        /// 記録用のファイル（MOV／JPG／MP4）を削除する
        /// </summary>
        /// <param name="parameter">ExFileParameter</param>
        /// <param name="requestSetting">RequestSettings</param>
        private void DeleteFile(ExFileParameter parameter, RequestSettings requestSetting)
        {
            // 指定した記録用のファイルを削除するHTTPコマンドを文字列を取得
            string cmdString = GetCommandString(parameter);
            // An empty command returns without contacting the camera and without any sign to the
            // caller.
            if (String.IsNullOrEmpty(cmdString))
            {
                return;
            }

            // A Connect that returns false is silent; only exceptions reach the caller, and
            // Disconnect runs in every case.
            try
            {
                // 削除コマンドを送信する
                if (Connect(cmdString, requestSetting != null ? requestSetting : new RequestSettings()))
                {
                    // レスポンスを読み込む
                    ReadAllString();
                }
                return;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                Disconnect();
            }
        }

        #region コマンド生成

        /// <summary>
        /// コマンド文字列の生成
        /// 
        /// 【コマンドフォーマット】
        /// IDで指定する場合 http://<Camera_ipaddress>/-wvdata-/ExFileDelete?ID=<ファイル名>
        /// 日時で指定する場合 http://<Camera_ipaddress>/-wvdata-/ExFileDelete?type=<type>&date=<FromDate>:<ToDate>
        /// </summary>
        /// <param name="parameter">ExFileParameter</param>
        private string GetCommandString(ExFileParameter parameter)
        {
            string result = string.Empty;

            if (parameter != null)
            {
                // Same rules as the ExFileData builder, only the command name differs: IDs take
                // priority, type Other without IDs gives an empty string, and an unset bound
                // leaves its side of the date range empty.
                if (parameter.idList != null)
                {
                    result = string.Format("-wvdata-/ExFileDelete?ID={0}",
                        String.Join(":", parameter.idList.ToArray()));
                }
                else if (parameter.type != ExFileParameter.ExFileType.Other)
                {
                    result = string.Format("-wvdata-/ExFileDelete?type={0}", parameter.type.ToString());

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
    }
}
