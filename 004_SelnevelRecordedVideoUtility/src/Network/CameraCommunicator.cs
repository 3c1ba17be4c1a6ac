/*
 * Wraps one camera connection behind a single object. The constructor builds one client per
 * protocol from the same ConnectionData. Each public method takes the lock for the protocol it
 * uses, so calls over one protocol run one at a time while calls over different protocols may
 * overlap. Stream recordings on cameras that fail the WVDATA support check go through the WVHttp
 * client; every other recording goes through the WVData clients. LockExMem checks the hardware ID
 * and opens the camera server before locking external memory, UnlockExMem undoes both in reverse
 * order, and CheckSession reads and updates the connection flags kept on the running App.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Net;
using System.Windows;

using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.CardCtrl;
using Selnevel.RecordedVideoUtility.Data;
using Selnevel.RecordedVideoUtility.Network.AdminSet;
using Selnevel.RecordedVideoUtility.Network.WVData;
using Selnevel.RecordedVideoUtility.Network.WVHttp;
using static Selnevel.RecordedVideoUtility.Network.WVHttp.Exmem;
using Selnevel.RecordedVideoUtility.Tool;

namespace Selnevel.RecordedVideoUtility.Network
{
    /// <summary>
    /// Lock objects are instance fields, so two instances built on the same ConnectionData do not
    /// serialize against each other.
    /// </summary>
    public class CameraCommunicator
    {
        /// <summary>
        /// スレッドロックを行うオブジェクト一覧。
        /// プロトコルと対応
        /// </summary>
        private readonly object[] lockObjects;

        //各プロトコル処理を管理するアプリケーション
        private AdminSetManagerForRecordedVideoUtility adminSetManager;
        /// <summary>
        /// These clients are created once in the constructor and reused for every call. Each is
        /// called under its protocol's lock, except GetHWID, which calls the WVHttp client without
        /// taking a lock.
        /// </summary>
        private WVHttpManagerForRecordedVideoUtility wvHttpManager;
        private ExFileData exFileData;
        private ExFileDelete exFileDelete;
        private ExFileList exFileList;

        /// <summary>
        /// Used under the SDCtrl lock; unlike the other clients it is called with null instead of a
        /// RequestSettings object.
        /// </summary>
        private ControlSDCard controlSDCard;

        /// <summary>
        /// 操作禁止状態(CameraAction)の場合のSD情報取得を行うリトライ回数。
        /// </summary>
        private const int CONTROL_SDCARD_MAX_COUNT = 5;

        /// <summary>
        /// 接続タイムアウト時間（ミリ秒）
        /// </summary>
        public const int CONNECT_TIMEOUT = 900000;

        /// <summary>
        /// リクエストの設定
        /// </summary>
        private RequestSettings requestSettings
        {
            // A new settings object is built on every read, so no caller can change another
            // caller's timeouts; all three are CONNECT_TIMEOUT, 900000 ms, which is 15 minutes.
            get { return new RequestSettings() { ConnectTimeout = CONNECT_TIMEOUT, ReadTimeout = CONNECT_TIMEOUT, WriteTimeout = CONNECT_TIMEOUT }; }
        }

        /// <summary>
        /// データ種別変換テーブル（WVDATA）
        /// </summary>
        internal Dictionary<BaseMovieData.RecType, ExFileParameter.ExFileType> typeMapping =
            new Dictionary<BaseMovieData.RecType, ExFileParameter.ExFileType>
            {
                { BaseMovieData.RecType.OTHR, ExFileParameter.ExFileType.Other },//その他
                { BaseMovieData.RecType.EVNT, ExFileParameter.ExFileType.E },//イベント記録
                { BaseMovieData.RecType.MANL, ExFileParameter.ExFileType.M },//手動記録
                { BaseMovieData.RecType.TIMR, ExFileParameter.ExFileType.T },//タイマー記録
                { BaseMovieData.RecType.UPLD, ExFileParameter.ExFileType.U },//アップロード用
                { BaseMovieData.RecType.ONVF, ExFileParameter.ExFileType.O },//ONVIF経由での記録
                { BaseMovieData.RecType.STRM, ExFileParameter.ExFileType.R }//RTSPストリーミング経由での記録
            };

        /// <summary>
        /// CameraCommunicatorのコンストラクタ
        /// </summary>
        public CameraCommunicator(ConnectionData connectionData)
        {
            // One lock per ProtocolList member, indexed by the member's integer value. This works
            // only while the members are numbered from 0 with no gaps, as AdminSet=0 to SDCtrl=3
            // are.
            lockObjects = new object[Enum.GetNames(typeof(ProtocolList)).Length];
            for (int lockIndex = 0; lockIndex < lockObjects.Length; lockIndex++)
            {
                //ロックオブジェクトを生成する
                lockObjects[lockIndex] = new object();
            }

            //アプリケーションの生成
            adminSetManager = new AdminSetManagerForRecordedVideoUtility(connectionData);
            // Every client gets the same ConnectionData, so they all address the same camera.
            wvHttpManager = new WVHttpManagerForRecordedVideoUtility(connectionData);
            exFileData = new ExFileData(connectionData);
            exFileDelete = new ExFileDelete(connectionData);
            exFileList = new ExFileList(connectionData);
            controlSDCard = new ControlSDCard(connectionData);
        }

        #region WVHTTP

        /// <summary>
        /// 外部記録媒体のロックコマンドの実行
        /// </summary>
        /// <returns>
        /// ロック結果のエラーコード。
        /// </returns>
        public ErrorCode LockExMem()
        {
            // The lock is held across all three steps, so no other WVHttp call can run between the
            // hardware check, opening the server and the lock command.
            lock (lockObjects[(int)ProtocolList.WVHttp])
            {
                // Unsupported hardware is rejected before anything is opened on the camera.
                if (!UtilFunction.IsSupportCamera(wvHttpManager.GetHWID(requestSettings)))
                {
                    return ErrorCode.CODE_ERROR_HWID;
                }
                // If the server cannot be opened, CODE_ERROR_501 is returned and the lock command
                // is never sent.
                if (!wvHttpManager.OpenCameraServer(requestSettings))
                {
                    return ErrorCode.CODE_ERROR_501;
                }
                return wvHttpManager.LockExMem(requestSettings);
            }
        }

        /// <summary>
        /// READ終了、外部記録媒体のロック解除（WVHTTPリセットコマンドの実行）
        /// </summary>
        public void UnlockExMem()
        {
            // The unlock command is sent before the server is closed, reversing the order
            // LockExMem used.
            lock (lockObjects[(int)ProtocolList.WVHttp])
            {
                wvHttpManager.UnlockExMem(requestSettings);
                wvHttpManager.CloseCameraServer(requestSettings);
            }
        }

        /// <summary>
        /// HWIDを取得
        /// </summary>
        /// <returns>HWID</returns>
        public string GetHWID()
        {
            // Takes no lock, so this request can overlap another WVHttp call; the stream branches
            // below call it before they take their own lock.
            return wvHttpManager.GetHWID(requestSettings);
        }

        /// <summary>
        /// 外部記録媒体のファイル一覧を取得（WVHTTP ObjectList）
        /// </summary>
        /// <param name="fileList">ファイル名リスト（out引数）</param>
        /// <returns>取得結果のエラーコード</returns>
        public ErrorCode GetFileListExMem(out List<string> fileList, DateTime? startDate = null, DateTime? endDate = null, BackgroundWorker worker = null)
        {
            lock (lockObjects[(int)ProtocolList.WVHttp])
            {
                // The manager assigns fileList; the optional date range and worker are passed
                // through unchanged.
                return wvHttpManager.GetFileListExMem(out fileList, requestSettings, startDate, endDate, worker);
            }
        }


        #endregion

        #region ExFileList

        /// <summary>
        /// 再生可能なファイルの一覧を取得（WVDATA ExFileList）
        /// </summary>
        /// <param name="parameter">指定ファイルタイプ</param>
        /// <returns>ファイルリスト</returns>
        public List<string> GetExFileList(ExFileParameter parameter, BackgroundWorker worker = null)
        {
            lock (lockObjects[(int)ProtocolList.WVData])
            {
                // Returns the ExFileList client's result as is; the worker is passed through.
                return exFileList.GetList(parameter, requestSettings, worker);
            }
        }

        #endregion

        #region 録画データ取得

        /// <summary>
        /// FileTypeChange is returned only by the date-range overload of GetRecordFileData, and
        /// only when the requested type is STRM.
        /// </summary>
        public enum GetRecordFileDataResult
        {
            Success = 0,            //録画データ取得成功。
            ConnectingFailed = 1,   //録画データ取得失敗。（接続中止など）
            FileTypeChange = 2      //指定されたデータタイプがストリームの場合
        }

        /// <summary>
        /// 録画データを取得（1ファイル取得 WVDATA/ExFileData）
        /// ストリームファイルを指定した場合は、WvHttp経由で取得する（StreamID= を指定）
        /// </summary>
        /// <param name="type">カメラに書き込みデータのタイプ</param>
        /// <param name="codecType">codecタイプ</param>
        /// <param name="id">録画データのID</param>
        /// <param name="recordFileData">録画データ</param>
        /// <returns>取得結果</returns>
        public GetRecordFileDataResult GetRecordFileData(BaseMovieData.RecType type, BaseMovieData.CodecType codecType, string id, ref byte[] recordFileData)
        {
            // Stays false unless the chosen client reports success, and is checked again at the
            // end.
            bool success = false;

            // STRM uses the WVHttp route only when the camera fails the WVDATA support check; STRM
            // on a supporting camera, and every other type, uses ExFileData.
            if (type == BaseMovieData.RecType.STRM && !UtilFunction.IsSuppotWvdataCamera(GetHWID()))
            {
                lock (lockObjects[(int)ProtocolList.WVHttp])
                {
                    //指定したIDの録画データを取得する
                    success = wvHttpManager.GetFileExMem(id, ref recordFileData, requestSettings);
                }

                // A null or zero-length result counts as a failure even if the manager reported
                // success.
                if (recordFileData == null || recordFileData.Length == 0)
                {
                    //失敗した場合（接続中断など含む）
                    return GetRecordFileDataResult.ConnectingFailed;
                }
            }
            else
            {
                lock (lockObjects[(int)ProtocolList.WVData])
                {
                    //指定したIDの録画データを取得する
                    List<byte[]> recordFileDataList = new List<byte[]>();
                    // ExFileData takes only an ID list, so the single ID is wrapped; with one ID
                    // the command becomes ExFileData?ID=<id>.
                    List<string> idList = new List<string>();
                    idList.Add(id);

                    // The assignment inside the condition stores the result in success for the
                    // final check. No callback is passed, so downloaded files land in
                    // recordFileDataList.
                    if (success = exFileData.GetFile(codecType, idList, ref recordFileDataList, null, requestSettings))
                    {
                        if (recordFileDataList != null && recordFileDataList.Count > 0)
                        {
                            // Only the first element is returned; any further parts are dropped.
                            recordFileData = recordFileDataList[0];
                        }
                        else
                        {
                            return GetRecordFileDataResult.ConnectingFailed;
                        }
                    }
                    else
                    {
                        return GetRecordFileDataResult.ConnectingFailed;
                    }
                }
            }

            // On the WVData path this is always reached with success true, so it only catches the
            // WVHttp case where data arrived but the manager reported failure.
            if (!success)
            {
                //失敗した場合（接続中断など含む）
                return GetRecordFileDataResult.ConnectingFailed;
            }

            return GetRecordFileDataResult.Success;
        }


        /// <summary>
        /// 録画データを取得（複数ファイル取得 WVDATA ExFileData）
        /// </summary>
        /// <param name="type">カメラに書き込みデータのタイプ</param>
        /// <param name="codecType">codecタイプ</param>
        /// <param name="fromDate">開始日時</param>
        /// <param name="toDate">終了日時</param>
        /// <param name="firstFileID">先頭ファイルのID</param>
        /// <param name="recordFileDataList">録画データリスト</param>
        /// <param name="getRecordedFileData">録画データ取得時イベント、nullの場合は指定なし</param>
        /// <param name="recordedFileDataCount">取得録画データ数</param>
        /// <param name="worker">ワーカー。キャンセルされた場合はSuccessを返却する</param>
        /// <returns>録画データ取得結果</returns>
        public GetRecordFileDataResult GetRecordFileData(BaseMovieData.RecType type, BaseMovieData.CodecType codecType, DateTime fromDate, DateTime toDate, string firstFileID, ref List<byte[]> recordFileDataList, ExFileData.GetRecordedFileDataDelegate getRecordedFileData, ref int recordedFileDataCount, BackgroundWorker worker = null)
        {
            // ストリームタイプは取得できないため、FileTypeChangeを返却する
            if (type == BaseMovieData.RecType.STRM)
            {
                // Returned before any lock or network call, so no data is fetched for STRM.
                return GetRecordFileDataResult.FileTypeChange;
            }

            bool isSucceed = false;
            // Nothing below sets another failure value, so every failure exit reports
            // ConnectingFailed.
            GetRecordFileDataResult result = GetRecordFileDataResult.ConnectingFailed;

            lock (lockObjects[(int)ProtocolList.WVData])
            {
                // Types with no case here (OTHR) stay Other. GetCommandString builds no command
                // for Other without IDs, so ExFileData returns false with an empty list.
                ExFileParameter.ExFileType exFileType = ExFileParameter.ExFileType.Other;
                switch (type)
                {
                    case BaseMovieData.RecType.UPLD:
                        exFileType = ExFileParameter.ExFileType.U;
                        break;
                    case BaseMovieData.RecType.EVNT:
                        exFileType = ExFileParameter.ExFileType.E;
                        break;
                    case BaseMovieData.RecType.MANL:
                        exFileType = ExFileParameter.ExFileType.M;
                        break;
                    case BaseMovieData.RecType.TIMR:
                        exFileType = ExFileParameter.ExFileType.T;
                        break;
                    case BaseMovieData.RecType.ONVF:
                        exFileType = ExFileParameter.ExFileType.O;
                        break;
                }

                // ExFileData resets the list and the count, then fills them as parts arrive. When
                // a callback is given, each file goes to the callback instead of the list, but the
                // count still rises.
                if (!(isSucceed = exFileData.GetFile(codecType, exFileType, fromDate, toDate, firstFileID, ref recordFileDataList, getRecordedFileData, ref recordedFileDataCount, requestSettings, worker)))
                {
                    result = GetRecordFileDataResult.ConnectingFailed;
                }
                // A cancelled worker is reported as Success whatever isSucceed says, so the parts
                // delivered so far are handed back without an error.
                if (worker != null && worker.CancellationPending)
                {
                    return GetRecordFileDataResult.Success;
                }
            }

            // Without a callback the list must hold the data, so an empty list or any empty entry
            // means failure. With a callback the list stays empty, so only isSucceed decides.
            if (getRecordedFileData == null)
            {
                if (recordFileDataList == null || recordFileDataList.Count == 0)
                {
                    //失敗した場合（接続中断など含む）
                    return result;
                }
                foreach (byte[] recordedFileData in recordFileDataList)
                {
                    if (recordedFileData == null || recordedFileData.Length == 0)
                    {
                        //失敗した場合（接続中断など含む）
                        return result;
                    }
                }
            }
            // Catches a false from ExFileData when the list checks passed or were skipped.
            if (!isSucceed)
            {
                //失敗した場合（接続中断など含む）
                return result;
            }

            return GetRecordFileDataResult.Success;
        }

        #endregion

        #region 録画データ削除

        /// <summary>
        /// 録画データを削除（1ファイル削除）
        /// ストリームファイルを指定した場合は、WvHttp経由で削除する（DELETE /Exmem?StreamID= を指定）
        /// </summary>
        /// <param name="type">カメラに書き込みデータのタイプ</param>
        /// <param name="id">録画データのID</param>
        /// <returns>削除結果</returns>
        public bool DeleteFile(BaseMovieData.RecType type, string id)
        {
            bool result = false;
            // Same routing rule as GetRecordFileData: WVHttp only for STRM on cameras that fail
            // the WVDATA check.
            if (type == BaseMovieData.RecType.STRM && !UtilFunction.IsSuppotWvdataCamera(GetHWID()))
            {
                lock (lockObjects[(int)ProtocolList.WVHttp])
                {
                    //指定したIDのストリームファイルを削除する
                    result = wvHttpManager.DeleteFileExMem(id, requestSettings);
                }
            }
            else
            {
                lock (lockObjects[(int)ProtocolList.WVData])
                {
                    //指定したIDの録画データを削除する
                    List<string> idList = new List<string>();
                    idList.Add(id);
                    // ExFileDelete reports no result, so this branch returns true once the call
                    // finishes without throwing; exceptions reach the caller.
                    exFileDelete.DeleteFile(idList, requestSettings);
                }
                result = true;
            }

            return result;
        }

        /// <summary>
        /// 録画データを削除（複数ファイル削除）
        /// </summary>
        /// <param name="type">カメラに書き込みデータのタイプ</param>
        /// <param name="startDate">開始日時</param>
        /// <param name="endDate">終了日時</param>
        /// <returns>削除結果</returns>
        public bool DeleteFile(BaseMovieData.RecType type, DateTime startDate, DateTime endDate)
        {
            bool result = false;
            if (type == BaseMovieData.RecType.STRM && !UtilFunction.IsSuppotWvdataCamera(GetHWID()))
            {
                lock (lockObjects[(int)ProtocolList.WVHttp])
                {
                    //ストリームファイルを削除する
                    result = wvHttpManager.DeleteFileExMem(startDate, endDate, requestSettings);
                }
            }
            else
            {
                lock (lockObjects[(int)ProtocolList.WVData])
                {
                    //指定した期間の録画データを削除する
                    exFileDelete.DeleteFile(typeMapping[type], startDate, endDate, requestSettings);
                }
                result = true;
            }
            return result;
        }

        #endregion

        #region アクセス終了通知

        public bool SendAck()
        {
            lock (lockObjects[(int)ProtocolList.WVHttp])
            {
                // Sent under the WVHttp lock like the other external-memory commands; the
                // manager's result is returned unchanged.
                return wvHttpManager.SendAckExMem(requestSettings);
            }
        }

        #endregion

        #region CheckSession

        /// <summary>
        /// CheckSessionを実行する。
        /// 実行結果によってsessionIdの有無、接続状態の判定を行う。
        /// </summary>
        /// <returns>実行結果</returns>
        public bool CheckSession()
        {
            // When no connection is recorded, the camera is not contacted and false is returned.
            if (!((App)Application.Current).hasConnection)
            {
                return false;
            }

            try
            {
                lock (lockObjects[(int)ProtocolList.WVHttp])
                {
                    ((App)Application.Current).canUseOldSessionID = wvHttpManager.CheckSession(requestSettings);
                    ((App)Application.Current).hasConnection = ((App)Application.Current).canUseOldSessionID;

                    // One session-check result sets both App flags, so a failed check also marks
                    // the connection as lost.
                    return ((App)Application.Current).hasConnection;
                }
            }
            catch (Exception ex)
            {
                // A 401 or 407 reply marks on the App that a reconnect has been tried. Any
                // exception clears hasConnection, and the bare throw rethrows it with its stack
                // trace intact.
                if (ex is WebException && ((WebException)ex).Response is HttpWebResponse)
                {
                    if (((HttpWebResponse)((WebException)ex).Response).StatusCode == HttpStatusCode.ProxyAuthenticationRequired ||
                        ((HttpWebResponse)((WebException)ex).Response).StatusCode == HttpStatusCode.Unauthorized)
                    {
                        ((App)Application.Current).hadTriedReconnecting = true;
                    }
                }

                ((App)Application.Current).hasConnection = false;
                throw;
            }
        }

        #endregion

        /// <summary>
        /// タイムゾーンのオフセットを取得する。
        /// </summary>
        /// <returns>double型のタイムゾーンのオフセット</returns>
        public double GetGMTOffset()
        {
            lock (lockObjects[(int)ProtocolList.AdminSet])
            {
                // The invariant culture makes a value such as "9.5" parse the same whatever the
                // PC's regional settings; a non-numeric string throws FormatException.
                return double.Parse(adminSetManager.GetGMTOffset(), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// SD情報を取得する。
        /// </summary>
        /// <returns>SD情報</returns>
        public SDCardInformation GetSDCardInformation()
        {
            lock (lockObjects[(int)ProtocolList.SDCtrl])
            {
                SDCardInformation sdCardInformation;
                sdCardInformation = controlSDCard.GetSDCardInformation(null);

                // SD情報が取得できない、または操作禁止状態の場合は、0.2秒後に取得し直す。最大回数まで繰り返す。
                for (int i = 1; (sdCardInformation == null || sdCardInformation.Status == SDCardInformation.StatusList.CameraAction) && i < CONTROL_SDCARD_MAX_COUNT; i++)
                {
                    System.Threading.Thread.Sleep(200);
                    sdCardInformation = controlSDCard.GetSDCardInformation(null);
                }
                return sdCardInformation;
            }
        }

        /// <summary>
        /// SDのリードプロテクト状態を取得する
        /// </summary>
        /// <returns>リードプロテクトが解除されていれば true、設定されていれば false</returns>
        public bool GetSDCardInformation2()
        {
            lock (lockObjects[(int)ProtocolList.WVHttp])
            {
                // False only when the mount status equals 2; every other value, error values
                // included, gives true.
                return ((wvHttpManager.GetSDCardMountStatus(requestSettings) == 2) ? false : true);
            }
        }

        /// <summary>
        /// 記録媒体の警告状態をチェックする。
        /// </summary>
        /// <param name="isCheckWriteProtection">プロテクト状態をチェックする場合 true</param>
        /// <returns>警告のメッセージコード。警告がない場合は None</returns>
        public RecordedVideoUtilityMessageBox.MessageCode CheckSDCardStatus(bool isCheckWriteProtection = false)
        {
            RecordedVideoUtilityMessageBox.MessageCode messageCode = RecordedVideoUtilityMessageBox.MessageCode.None;
            // 経由するメソッドで失敗のエラーの返却をしてしまうと、本処理を継続してしまう可能性があるため、
            // 個々で失敗のエラーリターンを行う。

            if (isCheckWriteProtection && !GetSDCardInformation2())
            {
                return RecordedVideoUtilityMessageBox.MessageCode.Warning_WriteProtectionOnSD;
            }
            
            // A null result after all retries falls through to None.
            SDCardInformation sdCardInformation = GetSDCardInformation();
            if (sdCardInformation != null)
            {
                //未挿入チェック
                if (sdCardInformation.Status != SDCardInformation.StatusList.Mount)
                {
                    return RecordedVideoUtilityMessageBox.MessageCode.Warning_NoSD;
                }

                //操作禁止状態
                if (sdCardInformation.OperatingState == SDCardInformation.OperatingStateList.CameraAction)
                {
                    return RecordedVideoUtilityMessageBox.MessageCode.Warning_CameraAction;
                }

                // One non-Normal entry is enough for a warning; an empty collection passes.
                foreach (SDCardInformation.ImageManagementInfoStateList state in sdCardInformation.ImageManagementInfoStates)
                {
                    // 情報に異常あり
                    if (state != SDCardInformation.ImageManagementInfoStateList.Normal)
                    {
                        return RecordedVideoUtilityMessageBox.MessageCode.Warning_SDManagedInfoUnusual;
                    }
                }
            }
            return messageCode;
        }

        /// <summary>
        /// プロトコル一覧
        /// </summary>
        public enum ProtocolList
        {
            /// <summary>
            /// These values index lockObjects, so they must stay contiguous from 0.
            /// </summary>
            AdminSet = 0,
            WVHttp = 1,
            WVData = 2,
            SDCtrl = 3
        }
    }
}
