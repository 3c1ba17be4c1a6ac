/*
 * Applies one set of admin settings to a single camera or to a dictionary of cameras.
 * StartAutoIPSetting picks one of two paths. If the IPv4 address in the data is flagged for
 * setting and passes the address checks, it starts background free-address search workers through
 * GetFreeAdress. DiscoverAndSettingIP then gives each camera the next acceptable address from the
 * shared SearchFreeNetworkAddressBgw.AddressList, one camera at a time. Otherwise the IPv4 value
 * is cleared and the same data is sent to every camera in parallel, and the method waits for all
 * of them. setStartTime is stamped at the start of each run and later used by TransformAdminData
 * to move the current-time value forward; IsEditCancel is checked between cameras, and every run
 * ends by raising CloseEvent.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.Camera.Network;
using Selnevel.CameraMgrProc.Camera.TaskManagement;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.Utilities.CheckData;
using Selnevel.CameraMgrProc.Utilities.ExceptionHandling;

namespace Selnevel.CameraMgrProc.CameraConfiguration.Tools
{
    /// <summary>
    /// 基本設定を管理するクラス
    /// </summary>
    public class BasicSetting
    {
        /// <summary>
        /// 対象のパラメータをHexで返却
        /// </summary>
        public const string HWID_TOSTRING = "X2";
        /// <summary>
        /// SBに渡す閾値キャンセルフラグ
        /// </summary>
        public bool IsEditCancel = false;
        /// <summary>
        /// SBに渡す閾値渡していいかどうかの判読フラグ
        /// </summary>
        public bool IsEditAlive = false;

        /// <summary>
        /// 登録基本設定処理中のThreadオブジェクトリスト
        /// </summary>
        static private IAsyncResult[] resultAsync;

        /// <summary>
        /// 登録基本設定処理が終了したかの判断のため保有する
        /// </summary>
        private static System.Threading.WaitHandle[] waitHandle;

        /// <summary>
        /// 設定開始日時
        /// </summary>
        public static DateTime setStartTime;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BasicSetting()
        {
            // Delegates to InitBasicSetting so a new instance starts with cancel cleared and
            // IsEditAlive set.
            this.InitBasicSetting();
        }

        /// <summary>
        /// 基本設定初期化
        /// </summary>
        public void InitBasicSetting()
        {
            // Can be called again to reuse an instance after a cancelled run. IsEditCancel must be
            // false before a run, because both camera loops stop at the first check that finds it
            // true.
            try
            {
                IsEditCancel = false;
                // StartAutoIPSetting also sets this to true on entry and always sets it back to
                // false in its finally block.
                IsEditAlive = true;
            }
            catch (Exception ex)
            {
                // Exceptions are passed to the shared handler and not rethrown, so the constructor
                // never fails because of this call.
                ExceptionHandling.OnException(ex);
            }
        }

        /// <summary>
        /// 設定データ送信します。
        /// </summary>
        /// <param name="key">Adminキー</param>
        /// <param name="data">通知データ</param>
        /// <returns>変換後の設定値</returns>
        public static string TransformAdminData(string key, AdminDataSet data)
        {
            // Rewrites data.Value in place for a few keys and returns it, so the caller's
            // AdminDataSet is changed as well as the return value. In the gb cases data.Value is
            // reassigned only after the loop, so an exception inside the loop leaves the original
            // value for the catch to return.
            try
            {
                switch (key)
                {
                    // Value is a comma-separated list of entries. An entry with exactly one '='
                    // keeps its name, and the part after the '=' goes through Utils.CharEncode.
                    // Entries with no '=' or with two or more '=' are left unchanged. Example:
                    // "a=x,b" becomes "a=" + CharEncode("x") + ",b".
                    case "gb00":
                        {
                            var splitData = data.Value.Split(',');
                            for (int index = 0; index < splitData.Count(); index++)
                            {
                                var userPass = splitData[index].Split('=');
                                // A split that gives one part means the entry has no '=' at all.
                                if (userPass.Count() == 1)
                                {
                                    continue;
                                }
                                // Only a two-part split is rewritten; three or more parts fall
                                // through untouched.
                                if (userPass.Count() == 2)
                                {
                                    splitData[index] = userPass[0] + "=" + Utils.CharEncode(userPass[1]);
                                }
                            }

                            // Rejoining with ',' keeps the original order and number of entries.
                            data.Value = string.Join(",", splitData);
                        }

                        return data.Value;
                    // Same entry handling as gb00, but the part after '=' goes through
                    // Utils.EncryptStringByRandomNum instead of CharEncode.
                    case "gb10":
                        {
                            var splitData = data.Value.Split(',');
                            // Read once before the loop, so every entry is processed with the same
                            // size.
                            var passSize = data.GetUserListPasswordSize();
                            for (int index = 0; index < splitData.Count(); index++)
                            {
                                var userPass = splitData[index].Split('=');
                                if (userPass.Count() == 1)
                                {
                                    continue;
                                }
                                if (userPass.Count() == 2)
                                {
                                    splitData[index] = userPass[0] + "=" + Utils.EncryptStringByRandomNum(userPass[1], passSize);
                                }
                            }

                            data.Value = string.Join(",", splitData);
                        }

                        return data.Value;
                    // The time value must match "yyyyMMdd:HHmmss" under Utils.CultureInfoUS;
                    // otherwise ParseExact throws and the catch returns the value unchanged.
                    case AdminDataName.AdminID.DAYTIME: // 現時刻
                        {
                            // Time since setStartTime was stamped. This depends on
                            // StartAutoIPSetting (through SetStartTime) having run first in this
                            // process.
                            TimeSpan spanTime = (DateTime.Now - setStartTime);
                            // Moves the requested time forward by the time already spent in the
                            // run. Example: if setStartTime was 90 seconds ago, the sent time is 1
                            // min 30 s later than the value given.
                            DateTime daytime = DateTime.ParseExact(data.Value, "yyyyMMdd:HHmmss", Utils.CultureInfoUS) + spanTime;
                            data.Value = daytime.ToString("yyyyMMdd:HHmmss", Utils.CultureInfoUS);
                        }

                        return data.Value;
                    // All other keys pass through unchanged.
                    default:
                        return data.Value;
                }
            }
            catch (Exception ex)
            {
                // Logs the error and returns whatever data.Value holds at that point.
                ExceptionHandling.OnException(ex);
                return data.Value;
            }
        }

        /// <summary>
        /// AutoIP設定を行う
        /// </summary>
        /// <param name="sendData">設定するデータセット</param>
        /// <param name="setCameraDictionary">設定対象のカメラ辞書</param>
        /// <param name="camera">単体で設定するカメラ</param>
        public void StartAutoIPSetting(Dictionary<string, AdminDataSet> sendData,ref Dictionary<string, CameraBase> setCameraDictionary,CameraBase camera = null)
        {
            // 引数
            Dictionary<string, AdminDataSet> aSendData = sendData;
            // Every exit, including the early returns below, goes through the finally block, which
            // clears IsEditAlive and raises CloseEvent.
            try
            {
                this.IsEditAlive = true;
                // 全体設定開始時間設定
                SetStartTime();
                // The targets are either the single camera keyed by its MAC address or a copy of
                // the given dictionary. dictionaryKeys fixes the order that DiscoverAndSettingIP
                // uses to index cameras.
                List<string> dictionaryKeys;
                Dictionary<string, CameraBase> aCameraDictionary;

                // A single camera takes priority, and the dictionary argument is then ignored.
                if (camera != null)
                {
                    aCameraDictionary = new Dictionary<string, CameraBase>();
                    aCameraDictionary.Add(camera.CamData.MacAddress,camera);
                    dictionaryKeys = new List<string>();
                    dictionaryKeys.Add(camera.CamData.MacAddress);
                }
                else if (setCameraDictionary != null)
                {
                    // Only the dictionary is copied, so adding or removing entries here does not
                    // change the caller's dictionary.
                    aCameraDictionary = new Dictionary<string, CameraBase>(setCameraDictionary);
                    dictionaryKeys = aCameraDictionary.Keys.ToList();
                }
                else
                {
                    // With no target at all, nothing is sent, but CloseEvent is still raised by
                    // the finally block.
                    return;
                }
                // Stays empty when the data holds no IPv4 address; the address checks then decide
                // which path is taken.
                string aScanStartIPAddress = string.Empty;
                if (aSendData.ContainsKey(AdminDataName.AdminID.IPV4_ADDRESS))
                {
                    aScanStartIPAddress = aSendData[AdminDataName.AdminID.IPV4_ADDRESS].Value;
                }
                string aScanEndIPAddress = "0.0.0.1";
                string aScanLastIPAddress = "255.255.255.254";
                int addressType = 0;
                // Sets addressType by ref. The code treats 1 and 2 as usable and 0 as not usable
                // for the search path; only 2 enables the gateway-derived range.
                CheckData.CheckAdressType(aScanStartIPAddress, ref addressType);
                // For type 1, if CheckRepeatSettingIP returns false for any one camera,
                // addressType drops to 0, and the plain send-to-all path below is taken instead.
                if (addressType == 1)
                {
                    foreach (KeyValuePair<string, CameraBase> aValues in aCameraDictionary)
                    {
                        // Cameras for which the check passes leave addressType unchanged; only a
                        // failing camera changes it.
                        if (CheckData.CheckRepeatSettingIP(aScanStartIPAddress, aValues.Value))
                        {
                            continue;
                        }
                        else
                        {
                            addressType = 0;
                        }
                    }
                }
                // 最初の設定が未設定の場合リターンする
                if (aSendData.ContainsKey(AdminDataName.AdminID.IPV4_ADDRESS) && aSendData[AdminDataName.AdminID.IPV4_ADDRESS].SetFlag && addressType >= 1)
                {
                    // May rewrite the start, end and last addresses and the type through its ref
                    // arguments; returning false ends the run without sending anything.
                    if (CheckData.CheckRestrictionAddressSetting(ref aScanStartIPAddress, ref aScanEndIPAddress, ref aScanLastIPAddress, ref addressType) == false)
                    {
                        return;
                    }
                    // 最初にネットワークアドレスの内容をListクリアする
                    SearchFreeNetworkAddressBgw.InitializeStaticData();
                    // サブネットマスクが付属していて有効な値なら格納する
                    bool isValidSubNetMask = false;
                    // The mask is kept in the static SubNetMask for the search workers, or set to
                    // empty when it is missing or fails CheckSubNetMask.
                    if (aSendData.Keys.Contains(AdminDataName.AdminID.SUBNETMASK) && CheckData.CheckSubNetMask(aSendData[AdminDataName.AdminID.SUBNETMASK].Value))
                    {
                        SearchFreeNetworkAddressBgw.SubNetMask = aSendData[AdminDataName.AdminID.SUBNETMASK].Value;
                        isValidSubNetMask = true;
                    }
                    else
                    {
                        SearchFreeNetworkAddressBgw.SubNetMask = string.Empty;
                    }
                    // ゲートウェイも付属していた場合使用する
                    bool isValidGateway = false;
                    // The gateway is used only when present, flagged for setting and passing
                    // CheckAdressType. It is then added to the shared CameraListIPList, and
                    // isValidGateway turns on the gateway checks in isAdressWithinRange.
                    if (aSendData.Keys.Contains(AdminDataName.AdminID.DEFAULT_GATEWAY) && aSendData[AdminDataName.AdminID.DEFAULT_GATEWAY].SetFlag && CheckData.CheckAdressType(aSendData[AdminDataName.AdminID.DEFAULT_GATEWAY].Value))
                    {
                        SearchFreeNetworkAddressBgw.CameraListIPList.Add(aSendData[AdminDataName.AdminID.DEFAULT_GATEWAY].Value);
                        isValidGateway = true;
                    }
                    // PingSendSocketの個数決定を行う
                    int aThreadCount = aCameraDictionary.Count / 3 + 1;
                    // サブネットマスクとゲートウェイが有効かつ、AdressTypeが有効ならゲートウェイの保持している場所を求め、そこまで行く
                    if (isValidSubNetMask && isValidGateway && addressType == 2)
                    {
                        // When mask and gateway are both valid and the type is 2, the scan range
                        // is replaced by the range that CheckData derives from start address, mask
                        // and gateway. An invalid range ends the run.
                        IPRange checkIpRange = CheckData.GetIPRangeAddressCombination(aScanStartIPAddress, SearchFreeNetworkAddressBgw.SubNetMask, aSendData[AdminDataName.AdminID.DEFAULT_GATEWAY].Value);
                        if(checkIpRange == IPRange.InvalidIPRange)
                        {
                            return;
                        }
                        else
                        {
                            // The range's start and end become the lower and upper bounds passed
                            // to the iterator and the workers.
                            aScanEndIPAddress = checkIpRange.StartIP.ToString();
                            aScanLastIPAddress = checkIpRange.EndIP.ToString();
                        }
                    }
                    // Clientの外部だけでなく、SubNetMask等でフィルタをかけて、扱うIPを決定する
                    SearchFreeNetworkAddressBgw.InitializeStaticIPRangeIterator(aScanEndIPAddress, aScanLastIPAddress, SearchFreeNetworkAddressBgw.SubNetMask);
                    // ネットワークアドレスを返却する
                    GetFreeAdress(aScanEndIPAddress, aScanLastIPAddress, aCameraDictionary.Count * 2, aThreadCount);
                    // カメラのStaticIPをサーチし、そのStaticIPを空いているネットワークアドレスから与えるようにする
                    DiscoverAndSettingIP(aCameraDictionary, dictionaryKeys, aThreadCount, aSendData,isValidGateway);
                    // Clears the shared IsSearchContinuing flag once DiscoverAndSettingIP has
                    // returned, whether all cameras were handled or the run was cancelled.
                    lock ((object)SearchFreeNetworkAddressBgw.IsSearchContinuing)
                    {
                        SearchFreeNetworkAddressBgw.IsSearchContinuing = false;
                    }
                    return;
                }
                else
                {
                    // Cameraドライバに対して設定値転送
                    if (aSendData.ContainsKey(AdminDataName.AdminID.IPV4_ADDRESS))
                    {
                        // On this path no per-camera address is assigned, so the IPv4 value is
                        // emptied first. aSendData is the same dictionary as sendData, so the
                        // caller and the delegates below see this change.
                        aSendData[AdminDataName.AdminID.IPV4_ADDRESS].Value = "";
                    }
                    // ThreadPool処理に必要な配列の解放
                    var iDataCount = aCameraDictionary.Count();
                    // Both arrays are sized to the camera count and replaced on every run. Because
                    // they are static, all instances share them.
                    resultAsync = new IAsyncResult[iDataCount];
                    waitHandle = new System.Threading.WaitHandle[iDataCount];

                    // スマートカメラ一括設定　カメラ毎に設定イベントを割り当てる
                    foreach (var val in aCameraDictionary.Select((v, i) => new { Index = i, Value = v }))
                    {
                        // Cancelling stops new sends from starting. Sends already started are
                        // still waited for, and slots that were never filled stay null.
                        if (IsEditCancel)
                        {
                            break;
                        }
                        // The connection is created only when the camera has none yet, and the new
                        // CamConfig is stored on the camera for reuse.
                        if (val.Value.Value.CamConfig == null)
                        {
                            var camerabase = val.Value.Value;
                            AdminSetManagerForCameraConfiguration.SetCameraConnection(ref camerabase, null, true);
                            val.Value.Value.CamConfig = camerabase.CamConfig;
                        }
                        // Each foreach iteration has its own val, so each delegate sends the
                        // shared data to its own camera.
                        Action actionDelegate = () => val.Value.Value.CamConfig.SendCameraParameter(val.Value.Value, sendData);
                        // BeginInvoke runs the send on the thread pool; its wait handle is kept at
                        // the same index so the loop below can wait on it.
                        resultAsync[val.Index] = actionDelegate.BeginInvoke(null, null);
                        waitHandle[val.Index] = resultAsync[val.Index].AsyncWaitHandle;
                        // カメラはダイアル接続のためアクセス時は間隔をあける
                        System.Threading.Thread.Sleep(100);
                    }

                    // ThreadPool処理が終わるまで、待ち判定する
                    foreach (var handle in waitHandle)
                    {
                        if (handle != null)
                        {
                            // Blocks until every started send has completed. There is no timeout,
                            // so a send that never returns keeps the run open.
                            handle.WaitOne();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the run early; the finally block still restores the flags and
                // closes the window.
                ExceptionHandling.OnException(ex);
                return;
            }
            finally
            {
                this.IsEditAlive = false;
                // Raises CloseEvent, which OnClose then clears.
                this.WindowClose();
            }
        }

        /// <summary>
        /// 多カメラ自動設定で、カメラが順次こちらの送ったStaticIPに変更し設定完了されたら、どこまで設定を終えたか通知する。
        /// </summary>
        /// <param name="setCameraDictionary">辞書配列</param>
        /// <param name="dictionaryKeys">辞書キー配列</param>
        /// <param name="bgwCount">何スレッド立てたか</param>
        /// <param name="sendData">設定するデータセット</param>
        private void DiscoverAndSettingIP(Dictionary<string, CameraBase> setCameraDictionary, List<string> dictionaryKeys,
            int bgwCount, Dictionary<string, AdminDataSet> sendData, bool isValidGateway)
        {
            // Works through the cameras by index i, which advances only when a camera has been
            // handled or skipped. A rejected candidate address raises invalidIPAddress instead, so
            // AddressList[i + invalidIPAddress] is always the next candidate not yet looked at.
            // When the list runs out before the workers finish, the loop repeats without advancing
            // until more addresses arrive or all workers finish.
            try
            {
                // 排他制御無効ネットワークアドレスカウンタ
                int invalidIPAddress = 0;
                // サブネットマスクが有効でない場合、排他的にスキャンに入るネットワークアドレスを格納する空配列
                List<string> aExclusiveCameraNetworkAddressed = new List<string>();
                // カメラ台数分処理
                for (int i = 0; i < setCameraDictionary.Count; )
                {
                    // 同社カメラ一括設定をキャンセルした場合は動作中を止める
                    if (IsEditCancel)
                    {
                        // Remaining cameras keep their current tasks untouched.
                        break;
                    }
                    // サブネットマスクを設定していればそのまま，いなければカメラから取り出すで
                    string subnetMask = string.Empty;
                    // The subnet mask is chosen per camera: the mask in the data if it is valid,
                    // else the camera's stored mask. If that is also invalid, the mask is read
                    // from the camera with a ca03 (SUBNETMASK) query.
                    if (sendData.Keys.Contains(AdminDataName.AdminID.SUBNETMASK))
                    {
                        subnetMask = sendData[AdminDataName.AdminID.SUBNETMASK].Value;
                    }
                    if (CheckData.CheckSubNetMask(subnetMask) == false)
                    {
                        if(CheckData.CheckSubNetMask(setCameraDictionary[dictionaryKeys[i]].CamData.SubnetMask) == false)
                        {
                            var camerabase = setCameraDictionary[dictionaryKeys[i]];
                            if (setCameraDictionary[dictionaryKeys[i]].CamConfig == null)
                            {
                                AdminSetManagerForCameraConfiguration.SetCameraConnection(ref camerabase, null, false);
                                // カメラデータを保持するためのプロパティに代入
                                setCameraDictionary[dictionaryKeys[i]].CamConfig = camerabase.CamConfig;
                            }
                            // The query fills camerabase.CamData.SubnetMask on success; on failure
                            // the camera cannot be checked against any mask and is skipped.
                            if (!camerabase.CamConfig.GetCameraDataSpecifiedCommand(ref camerabase, "admin/-set-?em=2&el=ca03", null))
                            {
                                // 失敗した場合は自動解析できなくなっていまい一切自動設定できないため、次のカメラに進む
                                i++;
                                // Advancing i here skips the camera without marking its task as
                                // failed.
                                continue;
                            }
                            else
                            {
                                // 値の保持が正常終了した場合は、SubnetMaskを格納する
                                setCameraDictionary[dictionaryKeys[i]].CamData.SubnetMask = camerabase.CamData.SubnetMask;
                            }
                        }
                        // From here subnetMask holds either the mask from the data or this
                        // camera's own mask.
                        subnetMask = setCameraDictionary[dictionaryKeys[i]].CamData.SubnetMask;
                    }
                    // 決めたサブネットマスクが有効でないまま使ったら、多カメラ一括設定全体に影響を及ぼすので、無効を使わないようにする。
                    string gateway = string.Empty;
                    // Stays empty when no gateway is in the data; isAdressWithinRange uses it only
                    // when isValidGateway is true.
                    if (sendData.Keys.Contains(AdminDataName.AdminID.DEFAULT_GATEWAY))
                    {
                        gateway = sendData[AdminDataName.AdminID.DEFAULT_GATEWAY].Value;
                    }
                    // Sleep(0) gives up the rest of the time slice, so the search workers get a
                    // chance to add addresses before the list is locked.
                    System.Threading.Thread.Sleep(0);
                    // AddressList is shared with the search workers, so reading it and its count
                    // happens under the same lock.
                    lock (SearchFreeNetworkAddressBgw.AddressList)
                    {
                        // True while at least one found address has not yet been looked at.
                        if ((i + invalidIPAddress) < SearchFreeNetworkAddressBgw.AddressList.Count)
                        {
                            // 残りのネットワークアドレスが3より多ければ，スキャンスレッドを止める
                            if (SearchFreeNetworkAddressBgw.AddressList.Count - (i + invalidIPAddress) > 3)
                            {
                                // The shared stop flag is set while more than 3 candidates remain
                                // and cleared otherwise. Example: Count 10, i 4, invalidIPAddress
                                // 2 gives 4 remaining, so the flag is set.
                                SearchFreeNetworkAddressBgw.IsStopBackGroundWorker = true;
                            }
                            else
                            {
                                SearchFreeNetworkAddressBgw.IsStopBackGroundWorker = false;
                            }
                            string aSearchFreeStaticIP = SearchFreeNetworkAddressBgw.AddressList[(i + invalidIPAddress)];
                            // A candidate is rejected if any of the three checks fails. It is kept
                            // in aExclusiveCameraNetworkAddressed for the final pass, and continue
                            // tries the next candidate for the same camera.
                            if ((CheckData.CheckFourthOctet0or255(aSearchFreeStaticIP) == false)
                                || (CheckData.CheckNetWorkAddress(aSearchFreeStaticIP, subnetMask) == false)
                                || (isAdressWithinRange(aSearchFreeStaticIP, subnetMask, gateway, isValidGateway) == false))
                            {
                                invalidIPAddress++;
                                aExclusiveCameraNetworkAddressed.Add(aSearchFreeStaticIP);
                                continue;
                            }

                            // StartAutoIPSetting takes this path only when the IPv4 key exists, so
                            // the indexer finds it. The chosen address overwrites the value in the
                            // caller's dictionary before every send.
                            sendData[AdminDataName.AdminID.IPV4_ADDRESS].Value = aSearchFreeStaticIP;
                            // Cameraドライバに対して設定値転送
                            if (setCameraDictionary[dictionaryKeys[i]].CamConfig == null)
                            {
                                var campara = setCameraDictionary[dictionaryKeys[i]];
                                AdminSetManagerForCameraConfiguration.SetCameraConnection(ref campara, null, true);
                                setCameraDictionary[dictionaryKeys[i]].CamConfig = campara.CamConfig;
                            }
                            setCameraDictionary[dictionaryKeys[i]].CamConfig.SendCameraParameter(setCameraDictionary[dictionaryKeys[i]], sendData);
                            // A send that did not succeed is marked Failed with
                            // ClientSidenetworkError only when the camera is Online or
                            // OnlineError; other statuses leave the task as the send left it.
                            if (setCameraDictionary[dictionaryKeys[i]].CurrentTask.TaskStatus != TaskData.EnumTaskStatus.Succeeded)
                            {
                                if (setCameraDictionary[dictionaryKeys[i]].CameraStatus == CameraBase.CameraStatusType.Online
                                    || setCameraDictionary[dictionaryKeys[i]].CameraStatus == CameraBase.CameraStatusType.OnlineError)
                                {
                                    setCameraDictionary[dictionaryKeys[i]].CurrentTask.ProcResultCode = (int)TaskData.EnumTaskProcResultCode.ClientSidenetworkError;
                                    setCameraDictionary[dictionaryKeys[i]].CurrentTask.TaskStatus = TaskData.EnumTaskStatus.Failed;
                                }
                            }
                            // The camera counts as handled whether or not the send succeeded.
                            i++;
                        }
                        else if (SearchFreeNetworkAddressBgw.FinishBackGroundWorker >= bgwCount)
                        {
                            // Backgroundで探査完了していて，探査結果リストに残りのIPがない場合は
                            // スマートカメラが残るのでIPアドレスをStaticにして対応させる
                            // これでもstaticIPアドレスを与えれない場合はスマートカメラがその先もスマートカメ残ることになる
                            // もしくはstaticIPアドレスが0.0.0.1以下，255.255.255.254以上の値がオーバーフローしてスマートカメラが残っている
                            // どっちみち多カメラ自動設定では不可能なので多カメラ設定で頑張ってもらう
                            // カメラListのキー配列[(i)]に対して，競合しないStaticIPを見つけるとこから始める

                            // Final処理
                            // 残りは競合を避けた一番最初の値
                            string aSearchFreeStaticIP = string.Empty;
                            // 競合したネットワークアドレスに対して 排他的に検索するも処理
                            foreach (string temp in aExclusiveCameraNetworkAddressed)
                            {
                                // IPアドレスが 0.0.0.1 - 255.255.255.254 に収まる数値のみに絞り込む
                                // ネットワークアドレス
                                // 競合優先度 高 1.局所的な競合(速度めちゃ早い） 2.広域的な競合（速度遅い）
                                if ((CheckData.CheckFourthOctet0or255(temp) == true)
                                    && (CheckData.CheckNetWorkAddress(temp, subnetMask) == true)
                                    && (isAdressWithinRange(temp, subnetMask, gateway, isValidGateway) == true))
                                {
                                    // Final pass, reached once all workers have finished and no
                                    // unseen candidates remain. The first rejected address that
                                    // now passes the same three checks is taken. Because the mask
                                    // and the checks are redone for this camera, an address
                                    // rejected for an earlier camera can be accepted here.
                                    aSearchFreeStaticIP = temp;
                                    break;
                                }
                            }
                            // Removes the taken address so no later camera gets it. When nothing
                            // was found, this tries to remove the empty string.
                            aExclusiveCameraNetworkAddressed.Remove(aSearchFreeStaticIP);
                            // Cameraドライバに対して設定値転送
                            if (setCameraDictionary[dictionaryKeys[i]].CamConfig == null)
                            {
                                // The connection is created before the empty check, so a camera
                                // that ends up with no address still gets a CamConfig.
                                CameraBase campara = setCameraDictionary[dictionaryKeys[i]];
                                AdminSetManagerForCameraConfiguration.SetCameraConnection(ref campara, null, true);
                                setCameraDictionary[dictionaryKeys[i]].CamConfig = campara.CamConfig;
                            }
                            // なかった場合は NG と返却する
                            if (String.Compare(aSearchFreeStaticIP, string.Empty) == 0)
                            {
                                // With no usable address left, the camera is marked Failed and the
                                // loop moves on.
                                setCameraDictionary[dictionaryKeys[i]].CurrentTask.ProcResultCode = (int)TaskData.EnumTaskProcResultCode.ClientSidenetworkError;
                                setCameraDictionary[dictionaryKeys[i]].CurrentTask.TaskStatus = TaskData.EnumTaskStatus.Failed;
                                i++;
                                continue;
                            }
                            else
                            {
                                // The leftover address is written into the shared data and sent,
                                // in the same way as the main path.
                                sendData[AdminDataName.AdminID.IPV4_ADDRESS].Value = aSearchFreeStaticIP;
                                setCameraDictionary[dictionaryKeys[i]].CamConfig.SendCameraParameter(setCameraDictionary[dictionaryKeys[i]], sendData);
                                if (setCameraDictionary[dictionaryKeys[i]].CurrentTask.TaskStatus != TaskData.EnumTaskStatus.Succeeded)
                                {
                                    // NGならNGのままでいい
                                    setCameraDictionary[dictionaryKeys[i]].CurrentTask.ProcResultCode = (int)TaskData.EnumTaskProcResultCode.ClientSidenetworkError;
                                    // Unlike the main path, a failed send here is marked Failed
                                    // whatever the camera's status.
                                    setCameraDictionary[dictionaryKeys[i]].CurrentTask.TaskStatus = TaskData.EnumTaskStatus.Failed;
                                    // OKならカメラListのIPアドレスを更新してもらえばいい
                                }
                                // Advancing i after the final-pass send means each leftover
                                // address is tried for one camera only.
                                i++;
                                continue;
                            }
                        }
                        else
                        {
                            // The list ran out while workers are still searching: the stop flag is
                            // cleared and the loop repeats without advancing i, so it waits for
                            // more addresses.
                            SearchFreeNetworkAddressBgw.IsStopBackGroundWorker = false;
                        }
                    }
                    // Checked again after leaving the lock, so a cancel also ends the wait in the
                    // branch above.
                    if (IsEditCancel)
                    {
                        // スレッドを止める
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the whole loop, and cameras not yet reached keep their current
                // task state.
                ExceptionHandling.OnException(ex);
                return;
            }
        }

        /// <summary>
        /// このアドレスが、カメラアドレスとゲートウェイが適切にネットワークアドレスを保有している場合はtrueを返す
        /// </summary>
        /// <param name="address">カメラのアドレス</param>
        /// <param name="subnetMask">サブネットマスク</param>
        /// <param name="gateway">ゲートウェイ</param>
        /// <returns></returns>
        private bool isAdressWithinRange(string address,string subnetMask,string gateway,bool isValidGateway)
        {
            // The address is accepted unless a check rejects it. With a valid gateway,
            // CheckAddressCombination must pass. Without one, it is rejected only when
            // CheckNetWorkAddress fails and the address type is 1.
            bool returnBool = true;
            // アドレスがちゃんと収まるように調整する
            // ゲートウェイとサブネットマスクが有効を示しているならば
            if (isValidGateway)
            {
                // 各アドレスがネットワークアドレスを保有していなかったら、ダメ
                if (CheckData.CheckAddressCombination(address, subnetMask, gateway) == false)
                {
                    returnBool = false;
                }
            }
            else
            {
                // カメラアドレスやネットワークアドレスをNGで返却された場合はネットワークアドレスの値が外部出ないかをチェックする
                int adressType = 0;
                // Any other type, including 0 or 2, never causes a rejection in this branch.
                CheckData.CheckAdressType(address, ref adressType);
                if (CheckData.CheckNetWorkAddress(address,subnetMask) == false && adressType == 1)
                {
                    returnBool = false;
                }
            }
            return returnBool;
        }

        /// <summary>
        /// 最小値から最大値の間に使われていないIPアドレスの探索を開始する
        /// </summary>
        /// <param name="minAddress">最小値</param>
        /// <param name="maxAddress">最大値</param>
        private static void GetFreeAdress(string minAddress, string maxAddress, int addressCount, int threadCount)
        {
            // Starts the free-address search and returns at once without waiting. Results build up
            // in the shared AddressList, which DiscoverAndSettingIP reads. FinishAddressCount is
            // set to twice the camera count, for example 10 for 5 cameras.
            try
            {
                // とりあえず未使用ネットワークアドレスの数を返却する
                SearchFreeNetworkAddressBgw.FinishAddressCount = addressCount;
                // スレッドの個数分BackGroundWorkerを作成し走らせる
                SearchFreeNetworkAddressBgw[] aBgws = new SearchFreeNetworkAddressBgw[threadCount];
                // threadCount comes from cameras / 3 + 1, for example 3 workers for 7 cameras.
                // DiscoverAndSettingIP receives the same number and starts its final pass only
                // when FinishBackGroundWorker reaches it.
                for (int i = 0; i < threadCount; i++)
                {
                    aBgws[i] = new SearchFreeNetworkAddressBgw();
                    // Every worker is given the same minimum and maximum bounds.
                    aBgws[i].BackgroundWorkerSendArpOn(minAddress, maxAddress);
                }
                return;
            }
            catch (Exception ex)
            {
                ExceptionHandling.OnException(ex);
            }
        }

        /// <summary>
        /// スマートカメラ一括設定開始日時を取得する
        /// </summary>
        private static void SetStartTime()
        {
            // setStartTime is static, so the most recent run's stamp is what TransformAdminData
            // uses for the DAYTIME value.
            setStartTime = DateTime.Now;
        }

        /// <summary>
        /// 画面クローズ時に送られるイベント。
        /// </summary>
        public event Close CloseEvent;

        /// <summary>
        /// 画面クローズデリゲート
        /// </summary>
        public delegate void Close();

        /// <summary>
        /// 画面クローズイベントを実行するメソッド。
        /// </summary>
        public void OnClose()
        {
            // Handlers run once, and the event is then cleared, so later calls do nothing until
            // handlers are subscribed again.
            if (CloseEvent != null)
            {
                this.CloseEvent();
            }
            this.CloseEvent = null;
        }

        /// <summary>
        /// 画面を閉じる処理
        /// </summary>
        public void WindowClose()
        {
            // Called from the finally block of StartAutoIPSetting, so CloseEvent is raised after
            // every run.
            this.OnClose();
        }

        /// <summary>
        /// ToolModeの接続情報を最近使用するツールのリストに展開する
        /// </summary>
        /// <param name="camera">CameraBase</param>
        public static void SetRecentlyTool(ref CameraBase camera)
        {
            // For five task names, a Succeeded or Failed status records a result under the
            // matching resource string; any other status records nothing. ChangeCameraParam is
            // called in every case that does not throw.
            try
            {
                var methodBase = System.Reflection.MethodBase.GetCurrentMethod();
                // The search-window setting and the two Other_EditCameraSettings pairs differ only
                // in task name and resource key; the result flag follows the task status.
                if ((camera.CurrentTask.TaskStatus == TaskData.EnumTaskStatus.Succeeded) && (camera.CurrentTask.TaskName == TaskData.EnumTaskName.SettingAtSearchWindow))
                {
                    camera.SetExecAppResult(Utils.GetResourceString("Control_Window_SearchSettings"), true);
                }
                else if ((camera.CurrentTask.TaskStatus == TaskData.EnumTaskStatus.Failed) && (camera.CurrentTask.TaskName == TaskData.EnumTaskName.SettingAtSearchWindow))
                {
                    camera.SetExecAppResult(Utils.GetResourceString("Control_Window_SearchSettings"), false);
                }

                if ((camera.CurrentTask.TaskStatus == TaskData.EnumTaskStatus.Succeeded) && (camera.CurrentTask.TaskName == TaskData.EnumTaskName.BasicSettingWindow))
                {
                    camera.SetExecAppResult(Utils.GetResourceString("Other_EditCameraSettings_fromUI"), true);
                }
                else if ((camera.CurrentTask.TaskStatus == TaskData.EnumTaskStatus.Failed) && (camera.CurrentTask.TaskName == TaskData.EnumTaskName.BasicSettingWindow))
                {
                    camera.SetExecAppResult(Utils.GetResourceString("Other_EditCameraSettings_fromUI"), false);
                }

                if ((camera.CurrentTask.TaskStatus == TaskData.EnumTaskStatus.Succeeded) && (camera.CurrentTask.TaskName == TaskData.EnumTaskName.DetailSettingTreeViewWindow))
                {
                    camera.SetExecAppResult(Utils.GetResourceString("Other_EditCameraSettings_fromFILE"), true);
                }
                else if ((camera.CurrentTask.TaskStatus == TaskData.EnumTaskStatus.Failed) && (camera.CurrentTask.TaskName == TaskData.EnumTaskName.DetailSettingTreeViewWindow))
                {
                    camera.SetExecAppResult(Utils.GetResourceString("Other_EditCameraSettings_fromFILE"), false);
                }

                // Each task name is tested separately, so the order of these pairs does not change
                // the result.
                if ((camera.CurrentTask.TaskStatus == TaskData.EnumTaskStatus.Succeeded) && (camera.CurrentTask.TaskName == TaskData.EnumTaskName.SettingFromFileWindow))
                {
                    camera.SetExecAppResult(Utils.GetResourceString("Other_SettingsFromFile"), true);
                }
                else if ((camera.CurrentTask.TaskStatus == TaskData.EnumTaskStatus.Failed) && (camera.CurrentTask.TaskName == TaskData.EnumTaskName.SettingFromFileWindow))
                {
                    camera.SetExecAppResult(Utils.GetResourceString("Other_SettingsFromFile"), false);
                }

                // Succeeded passes true and Failed passes false; unfinished tasks fall through
                // unrecorded.
                if ((camera.CurrentTask.TaskStatus == TaskData.EnumTaskStatus.Succeeded) && (camera.CurrentTask.TaskName == TaskData.EnumTaskName.SetAdminUserWindow))
                {
                    camera.SetExecAppResult(Utils.GetResourceString("Control_Window_SetAdminUser"), true);
                }
                else if ((camera.CurrentTask.TaskStatus == TaskData.EnumTaskStatus.Failed) && (camera.CurrentTask.TaskName == TaskData.EnumTaskName.SetAdminUserWindow))
                {
                    camera.SetExecAppResult(Utils.GetResourceString("Control_Window_SetAdminUser"), false);
                }

                // 最新の設定状態をスタティック変数に反映する
                CameraMgrProc.ChangeCameraParam(camera);
            }
            catch (Exception ex)
            {
                // Errors are reported together with the camera, and ChangeCameraParam is skipped
                // when an exception occurs before it.
                ExceptionHandling.OnExceptionCamera(ex, camera);
            }
        }
    }
}
