/*
 * Pushes admin parameter changes to a camera over HTTP and keeps the local camera model in step
 * with what the camera reports. SendCameraParameter is the entry point. It refreshes the camera's
 * values and value types through GetCameraData. For a factory-default camera it first sends the
 * aa00/aa01/aa02 trio, waits for the camera to answer again and re-reads it, and only then has
 * SendCommandToCamera send the remaining entries. MakeSendCommand turns the requested entries into
 * a query string, renaming or encrypting some keys and running dependency checks that can mark the
 * current task Failed before anything goes out. After a successful send, SetCameraDataRenew copies
 * ports, credentials and addresses into the camera data and rebuilds the connection objects
 * through SetCameraConnection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Threading;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.AdminSet;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.Utilities.ExceptionHandling;
using Selnevel.CameraMgrProc.Utilities.CheckData;
using Selnevel.CameraMgrProc.Utilities.Log;
using Selnevel.CameraMgrProc.Data;
using Selnevel.CameraMgrProc.Extensions;
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.Camera.TaskManagement;
using Selnevel.CameraMgrProc.CameraConfiguration.Tools;

namespace Selnevel.CameraMgrProc.Camera.Network
{
    /// <summary>
    /// カメラの設定用管理クラス
    /// </summary>
    public class AdminSetManagerForCameraConfiguration : AdminSetManager
    {
        /// <summary>
        /// Static, so one list is shared by every instance and by the static MakeSendCommand. It
        /// stays null until GetCameraAdminType first runs, and each later type read clears and
        /// refills it, so readers see the result of the most recent camera read.
        /// </summary>
        private static List<string> NotApplyAdminList = null;
        /// <summary>
        /// Each SetCameraConnection call creates a new instance of this manager from the connection
        /// data it has just built.
        /// </summary>
        public AdminSetManagerForCameraConfiguration(ConnectionData connectData)
            : base(connectData, true)
        { }

        /// <summary>
        /// カメラパラメータの送信
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="sendData"></param>
        public void SendCameraParameter(CameraBase camera, Dictionary<string, AdminDataSet> sendData)
        {
            try
            {
                // One request-settings object is shared by the trio send and the final send below.
                RequestSettings req = new RequestSettings();
                string sendCommand = String.Empty;

                // カメラの情報を取得する
                bool getCamInfoFlg = GetCameraData(ref camera, null);

                // Both operands of the single & are evaluated. A FactoryDefault camera whose read
                // failed falls to the else-if and is marked Failed. A readable camera in any other
                // state skips straight to the final send.
                if (camera.CameraStatus == CameraBase.CameraStatusType.FactoryDefault & getCamInfoFlg)   // 出荷時状態でカメラ取得情報を取得できれば
                {
                    // A factory-default camera needs aa00, aa01 and aa02 all present with
                    // non-empty values. If any one is absent or empty, the task fails and nothing
                    // is sent.
                    if (sendData.ContainsKey("aa00") && sendData.ContainsKey("aa01") && sendData.ContainsKey("aa02")
                        && !string.IsNullOrEmpty(sendData["aa00"].Value)
                        && !string.IsNullOrEmpty(sendData["aa01"].Value)
                        && !string.IsNullOrEmpty(sendData["aa02"].Value))
                    {
                        // The flags are forced on so MakeSendCommand treats the three values as
                        // changes to send, whatever flags the caller set.
                        sendData["aa00"].SetFlag = true;
                        sendData["aa01"].SetFlag = true;
                        sendData["aa02"].SetFlag = true;

                        // The trio is cloned into its own dictionary so this first send carries
                        // only these three keys and works on copies rather than on the caller's
                        // entries.
                        Dictionary<string, AdminDataSet> sendDataForReconnect = new Dictionary<string, AdminDataSet>();
                        sendDataForReconnect["aa00"] = sendData["aa00"].Clone();
                        sendDataForReconnect["aa01"] = sendData["aa01"].Clone();
                        sendDataForReconnect["aa02"] = sendData["aa02"].Clone();

                        SendCommandToCamera(ref camera, sendDataForReconnect, req);

                        // Turning the flags off afterwards keeps the later MakeSendCommand from
                        // sending the three keys a second time.
                        sendData["aa00"].SetFlag = false;
                        sendData["aa01"].SetFlag = false;
                        sendData["aa02"].SetFlag = false;
                    }
                    else
                    {
                        camera.CurrentTask.TaskStatus = TaskData.EnumTaskStatus.Failed;
                        return;
                    }

                    // リブートが発生しない場合には再接続は行わない
                    if (camera.CurrentTask.TaskName == TaskData.EnumTaskName.SetAdminUserWindow ||
                        camera.CurrentTask.TaskName == TaskData.EnumTaskName.SettingAtSearchWindow)
                    {
                        return;
                    }

                    // The trio flags were cleared above, so only the caller's other flags count
                    // toward deciding whether a second send is needed.
                    bool isDataSend = false;
                    foreach (var data in sendData)
                    {
                        if (data.Value.SetFlag)
                        {
                            isDataSend = true;
                        }
                    }

                    // 設定を行わない場合には、以下の処理（特に5秒待つ処理）は行わない
                    if (!isDataSend)
                    {
                        return;
                    }

                    // Polls for up to 50 rounds of 6 seconds, 300 seconds in all. A cancel from
                    // the edit screen stops the task in any round.
                    for (int i = 0; i < 50; i++)
                    {
                        Thread.Sleep(6000);
                        if (SettingFromFile.IsEditCancel)
                        {
                            camera.CurrentTask.TaskStatus = TaskData.EnumTaskStatus.Stop;
                            return;
                        }

                        int statusCode = 0;
                        // The modulo limits the image-service request to rounds 0, 5, 10 … 45,
                        // which come after 6, 36, 66 … 276 seconds. Once the service answers, a
                        // further 2 seconds pass before the loop ends. If it never answers, the
                        // loop runs out and processing continues with the re-read below.
                        if (i % 5 == 0 && camera.IsStartImageService(ref statusCode))
                        {
                            Thread.Sleep(2000);
                            break;
                        }
                    }

                    // カメラが起動した時点の情報に更新する。
                    // 初回の処理ではIPアドレスが変更されている可能性があるため。
                    GetCameraData(ref camera, null);

                    // Built here only to test whether anything is left to send.
                    // SendCommandToCamera builds the string again itself, so MakeDayNightData and
                    // the send log run a second time there.
                    sendCommand = MakeSendCommand(camera, sendData);
                    // The remaining entries are sent only if the re-read found the camera Online
                    // and the command is non-empty. Otherwise the method ends without a further
                    // send.
                    if (camera.CameraStatus == CameraBase.CameraStatusType.Online &&
                        !string.IsNullOrEmpty(sendCommand))
                    {
                        // ステータスがオンラインの場合には
                        // 新しく取得したカメラ情報で接続する
                    }
                    else
                    {
                        return;
                    }
                }
                else if (!getCamInfoFlg)   // カメラ情報の取得に失敗した場合
                {
                    // The null test guards the status write. The read failure has already been
                    // logged inside GetCameraData.
                    if (camera.CurrentTask != null)
                    {
                        camera.CurrentTask.TaskStatus = TaskData.EnumTaskStatus.Failed;
                    }
                    return;
                }
                // Reached by a readable camera that is not factory-default, or by a
                // factory-default camera that came back Online with more to send.
                SendCommandToCamera(ref camera, sendData, req);
            }
            catch (Exception ex)
            {
                //エラー処理
                ExceptionHandling.OnExceptionCamera(ex, camera);
            }
            finally
            {
                // Runs on every exit path, including the early returns inside the try.
                BasicSetting.SetRecentlyTool(ref camera);
            }
        }

        /// <summary>
        /// カメラにコマンドを送信する
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="sendData"></param>
        /// <param name="req"></param>
        private void SendCommandToCamera(ref CameraBase camera, Dictionary<string, AdminDataSet> sendData, RequestSettings req = null)
        {
            // rebootFlag decides in the finally block whether the closing pt=5 request is sent. It
            // stays false on every path except a reply containing reboot=1.
            bool rebootFlag = false;
            string expected = string.Empty;
            string erroMessage = "Error";
            string rebootMessage = "reboot=1";
            string sendName = string.Empty;
            try
            {
                // MakeSendCommand returns null when it throws, so null and empty both mean nothing
                // to send.
                sendName = MakeSendCommand(camera, sendData);

                if (string.IsNullOrEmpty(sendName))
                {
                    // With nothing to send, the task is replaced by a NONE task. The finally block
                    // still sends pt=5 and disconnects.
                    camera.CurrentTask = new TaskData(TaskData.EnumTaskName.NONE);
                    return;
                }

                // The dependency checks in MakeSendCommand mark the task Failed but still return a
                // command, so this test stops the send after they have recorded their messages.
                if (camera.CurrentTask.TaskStatus == TaskData.EnumTaskStatus.Failed)
                {
                    return;
                }

                // 言語切替設定を送信クエリに使用する
                string lang = camera.GetLanguage();

                if (req == null)
                {
                    req = new RequestSettings();
                }

                // A connection is built only when none exists. When it is built here, the
                // aa00/aa05 check request runs first.
                if (null == camera.HttpProt)
                {
                    SetCameraConnection(ref camera, req, true);
                }
                // The requests follow a fixed order on the shared settings. pt=1 goes first and
                // its reply is read and dropped. After a 200 ms pause, pt=4 carries the language
                // and every field. The finally block sends pt=5 unless the camera reported a
                // reboot.
                camera.SendURL("admin/-set-?em=2&pt=1", req);
                expected = camera.HttpProt.ReadAllString();
                Thread.Sleep(200);
                camera.SendURL("admin/-set-?em=2&pt=4&lg=" + lang + sendName, req);

                // The reply is URL-decoded before it is logged and then scanned line by line for
                // "Error".
                expected = HttpUtility.UrlDecode(camera.HttpProt.ReadAllString());
                Log.SendAdminErrorForLog(camera, expected);

                string allErrMsg = string.Empty;
                // Each line containing "Error" adds one message. The generic text comes from
                // GetErrorMessageString, and SetErrMsg replaces it with specific text when the
                // line matches one of its patterns. The result is appended to allErrMsg and
                // written back, so after two failing lines StrErrMsg holds both messages in order.
                foreach (string result in expected.Split('\n').ToList())
                {
                    // The inner catch keeps one line that throws from stopping the scan of the
                    // others, but it marks the task Failed.
                    try
                    {
                        if (result.Contains(erroMessage))
                        {
                            camera.CurrentTask.StrErrMsg = "\n" + CheckData.GetErrorMessageString(result, camera);
                            SetErrMsg(ref camera, result, sendName);
                            allErrMsg += camera.CurrentTask.StrErrMsg;
                            camera.CurrentTask.StrErrMsg = allErrMsg;
                            Log.SendAdminErrorForLog(camera, result);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        ExceptionHandling.OnExceptionCamera(ex, camera);
                        camera.CurrentTask.TaskStatus = TaskData.EnumTaskStatus.Failed;
                    }
                }

                // Success needs the whole reply to be free of "Error". A reply with any error line
                // leaves the status to SetErrMsg and skips the local update.
                if (!expected.Contains(erroMessage))
                {
                    // A reboot reply marks the camera Offline and records Rebooted. rebootFlag
                    // then keeps the finally block from sending pt=5 to a camera that is
                    // restarting.
                    if (expected.Contains(rebootMessage))
                    {
                        rebootFlag = true;
                        if (null != camera.CurrentTask)
                        {
                            camera.CurrentTask.TaskStatus = TaskData.EnumTaskStatus.Succeeded;
                            camera.CurrentTask.Rebooted = rebootFlag;
                        }
                        camera.CameraStatus = CameraBase.CameraStatusType.Offline;
                    }
                    else
                    {
                        if (null != camera.CurrentTask)
                        {
                            camera.CurrentTask.TaskStatus = TaskData.EnumTaskStatus.Succeeded;
                            camera.CurrentTask.Rebooted = rebootFlag;
                        }
                    }
                    // Local camera data is updated only on success, using the same sendName and
                    // sendData that produced the request.
                    SetCameraDataRenew(ref camera, sendName, sendData);
                }
                Thread.Sleep(200);
            }
            catch (Exception ex)
            {
                // Any exception fails the task. The exception text is searched for "401" to
                // separate an authentication failure (log 401, result 302) from any other failure
                // (log 404, result 301).
                camera.CurrentTask.TaskStatus = TaskData.EnumTaskStatus.Failed;
                if (ex.ToString().Contains("401"))
                {
                    Log.SetCameraLog(camera, 401);
                    camera.CurrentTask.ProcResultCode = 302;
                }
                else
                {
                    Log.SetCameraLog(camera, 404);
                    camera.CurrentTask.ProcResultCode = 301;
                }
                BasicSetting.SetRecentlyTool(ref camera);
                ExceptionHandling.OnExceptionCamera(ex, camera);
            }
            finally
            {
                try
                {
                    // The nested finally runs Disconnect and SetRecentlyTool even if the pt=5
                    // request throws. That exception is not caught here.
                    if (false == rebootFlag)
                    {
                        camera.SendURL("admin/-set-?em=2&pt=5", req);
                        expected = camera.HttpProt.ReadAllString();
                    }
                }
                finally
                {
                    camera.Disconnect();
                    BasicSetting.SetRecentlyTool(ref camera);
                }
            }
        }

        /// <summary>
        /// 機器情報取得コマンド送信。
        /// </summary>
        public bool GetCameraData(ref CameraBase camera, RequestSettings req = null)
        {
            // Delegates with update set to true, so a plain read also calls
            // CameraMgrProc.ChangeCameraParam.
            return GetCameraData(ref camera, true, req);
        }

        public bool GetCameraData(ref CameraBase camera, bool update, RequestSettings req = null)
        {
            try
            {
                // Without caller settings, a fresh connection is built with the aa00/aa05 check.
                // With caller settings, the existing HttpProt is reused.
                if (req == null)
                {
                    req = new RequestSettings();
                    SetCameraConnection(ref camera, req, true);
                }

                // The ra11 read goes through GetCameraDataSpecifiedCommand with the same settings,
                // and its reply sets MultiLanguage through GetCameraAdminData before the language
                // is taken below.
                if (string.IsNullOrEmpty(camera.MultiLanguage))
                {
                    GetCameraDataSpecifiedCommand(ref camera, "admin/-set-?em=2&el=ra11", req);
                }

                string lang = camera.GetLanguage();   // アドミン情報再取得＋パラメータ更新処理をするため再度言語切替設定を取得

                // アドミン情報取得。
                camera.HttpProt.Connect("admin/-set-?em=2&el=*&lg=" + lang, req);
                // レスポンス解析。
                string expected = camera.HttpProt.ReadAllString();
                // Admin情報を格納する。
                GetCameraAdminData(ref camera, expected);

                // アドミン情報タイプを取得する
                camera.HttpProt.Connect("admin/-set-?em=2&tl=*&lg=" + lang, req);
                // レスポンス解析。
                string adminTypeExpected = camera.HttpProt.ReadAllString();
                // Admin情報のタイプを格納する。
                GetCameraAdminType(ref camera, adminTypeExpected);

                // With update false, the values and types are read and stored without calling
                // ChangeCameraParam.
                if (update)
                {
                    CameraMgrProc.ChangeCameraParam(camera);
                }

                // 切断処理
                camera.HttpProt.Disconnect();
            }
            catch (System.Exception ex)
            {
                // 切断処理
                if (camera.HttpProt != null)
                {
                    camera.HttpProt.Disconnect();
                }
                // Without a task, only the log entry is written. With a task, it is also failed
                // and given result 302 when the exception text contains "401", and 301 otherwise.
                if (camera.CurrentTask == null)
                {
                    if (ex.ToString().Contains("401"))
                    {
                        Log.SetCameraLog(camera, 401);
                    }
                    else
                    {
                        Log.SetCameraLog(camera, 404);
                    }
                }
                else
                {
                    camera.CurrentTask.TaskStatus = TaskData.EnumTaskStatus.Failed;

                    if (ex.ToString().Contains("401"))
                    {
                        Log.SetCameraLog(camera, 401);
                        camera.CurrentTask.ProcResultCode = 302;
                    }
                    else
                    {
                        Log.SetCameraLog(camera, 404);
                        camera.CurrentTask.ProcResultCode = 301;
                    }
                }
                // Failure returns whatever OnExceptionCamera returns, and success returns true.
                return ExceptionHandling.OnExceptionCamera(ex, camera);
            }
            return true;
        }

        /// <summary>
        /// 指定したカメラの機器情報を取得する。
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="req"></param>
        /// <returns></returns>
        public bool GetCameraDataSpecifiedCommand(ref CameraBase camera, string ADMIN_COMMAND, RequestSettings req = null)
        {
            try
            {
                if (req == null)
                {
                    req = new RequestSettings();
                    SetCameraConnection(ref camera, req, true);
                }

                // 機器情報取得。
                camera.HttpProt.Connect(ADMIN_COMMAND, req);
                // レスポンス解析。
                string expected = camera.HttpProt.ReadAllString();
                // Admin情報を格納する。
                GetCameraAdminData(ref camera, expected);

                // カメラ情報を更新する
                SetCameraDataRenew(ref camera, null, null);
                // 切断処理
                camera.HttpProt.Disconnect();
            }
            catch (System.Exception ex)
            {
                // 切断処理
                if (camera.HttpProt != null)
                {
                    camera.HttpProt.Disconnect();
                }
                //エラーメッセージを設定
                camera.CurrentTask.TaskStatus = TaskData.EnumTaskStatus.Failed;
                if (ex.ToString().Contains("401"))
                {
                    Log.SetCameraLog(camera, 401);
                    camera.CurrentTask.ProcResultCode = 302;
                }
                else
                {
                    Log.SetCameraLog(camera, 404);
                    camera.CurrentTask.ProcResultCode = 301;
                }
                return ExceptionHandling.OnExceptionCamera(ex, camera);
            }
            return true;
        }

        /// <summary>
        /// カメラの各種情報を取得する
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="strHttpRes"></param>
        private void GetCameraAdminData(ref CameraBase cam, string strHttpRes)
        {
            try
            {
                // An empty reply returns before any value is touched, so the stored values are
                // kept.
                if (string.IsNullOrEmpty(strHttpRes))
                    return;

                // 値条件をKey/Valueの辞書に保存する。
                Dictionary<string, string> diction = new Dictionary<string, string>();

                // HttpResを改行文字列で配列に分ける。
                string[] textArray = strHttpRes.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                // Only lines beginning with Val are read. "Valaa00=x%20y" yields key "aa00" and
                // value "x y", "Valaa00=" yields an empty value, and a line with no '=' is
                // ignored. A key seen twice makes Add throw, and the catch then leaves every
                // stored value unchanged.
                foreach (string textLine in textArray)
                {
                    // Val文字があるか。
                    if (textLine.StartsWithByCi("Val"))
                    {
                        // Valを削除する。
                        string tmpLine = textLine.Substring("Val".Length);
                        // デリミタの「=」が始まる時の "Index"を取得する。
                        int index = tmpLine.IndexOf("=");
                        // 「=」がある場合。
                        if (index >= 0)
                        {
                            // 左の部分「=」をKeyとする**
                            string key = tmpLine.Remove(index);
                            // 右の部分「=」をValueとする**
                            string value = tmpLine.Substring(index + 1);

                            if (!String.IsNullOrEmpty(key))
                            {
                                // Keyがあるともし、Valueがあるなら入力し、ないなら空白を入力する。
                                if (!String.IsNullOrEmpty(value))
                                {
                                    string buff = HttpUtility.UrlDecode(value);
                                    diction.Add(key, buff);
                                }
                                else
                                {
                                    diction.Add(key, "");
                                }
                            }
                        }
                    }
                }
                //カメラに設定できるアドミン項目を設定する
                foreach (KeyValuePair<string, AdminDataSet> keys in cam.CamAdminData.DataDictionary)
                {
                    if (diction.ContainsKey(keys.Key))
                    {
                        cam.CamAdminData.DataDictionary[keys.Key].Value = diction[keys.Key];
                    }
                    else
                    {
                        cam.CamAdminData.DataDictionary[keys.Key].Value = "";
                    }
                }
                // SetFlag on cc01 is set from CheckAdressType applied to the value just stored.
                if (cam.CamAdminData.DataDictionary.ContainsKey("cc01"))
                {
                    if (CheckData.CheckAdressType(cam.CamAdminData.DataDictionary["cc01"].Value))
                    {
                        cam.CamAdminData.DataDictionary["cc01"].SetFlag = true;
                    }
                    else
                    {
                        cam.CamAdminData.DataDictionary["cc01"].SetFlag = false;
                    }
                }

                // MultiLanguage is set only while it is empty. A later ra11 value does not replace
                // a non-empty one.
                if (diction.ContainsKey("ra11"))
                {
                    cam.MultiLanguage = (string.IsNullOrEmpty(cam.MultiLanguage) ? diction["ra11"] : cam.MultiLanguage);
                }

                //TCP/IPのIPアドレスを設定方法で設定した場合、カメラ情報を更新する
                if (diction.ContainsKey("ca01"))
                {
                    // Only the exact string "1" turns DHCP on. Any other value, including empty,
                    // turns it off.
                    cam.CamData.IsUseIPv4DHCP = (diction["ca01"] == "1" ? true : false);
                }
                //サブネットマスクが変更された場合、カメラ情報を更新する
                if (diction.ContainsKey("ca03"))
                {
                    // An invalid subnet mask leaves the previous mask in place.
                    if (CheckData.CheckSubNetMask(diction["ca03"]))
                    {
                        cam.CamData.SubnetMask = diction["ca03"];
                    }
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandling.OnException(ex);
            }
        }

        /// <summary>
        /// Cameraのアドミン情報タイプを設定する
        /// </summary>
        /// <param name="cam"></param>
        /// <param name="strHttpRes"></param>
        private void GetCameraAdminType(ref CameraBase cam, string strHttpRes)
        {
            try
            {
                if (string.IsNullOrEmpty(strHttpRes))
                    return;

                // 値条件をKey/Valueの辞書に保存する。
                Dictionary<string, string> diction = new Dictionary<string, string>();

                // HttpResを改行文字列で配列に分ける。
                string[] textArray = strHttpRes.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                // Same line format as GetCameraAdminData but with the prefix Typ. The values are
                // the data types the camera reports for each key.
                foreach (string textLine in textArray)
                {
                    // 頭文字「Typ」があるか。
                    if (textLine.StartsWithByCi("Typ"))
                    {
                        // Typを削除する。
                        string tmpLine = textLine.Substring(textLine.IndexOf("Typ") + "Typ".Length);
                        // デリミタの「=」が始まる時の "Index"を取得する。
                        int index = tmpLine.IndexOf("=");
                        // 「=」がある場合。
                        if (index >= 0)
                        {
                            // 左の部分「=」をKeyとする**
                            string key = tmpLine.Remove(index);
                            // 右の部分「=」をValueとする**
                            string value = tmpLine.Substring(index + 1);
                            if (!String.IsNullOrEmpty(key))
                            {
                                // Keyがあるともし、Valueがあるなら入力し、ないなら空白を入力する。
                                if (!String.IsNullOrEmpty(value))
                                {
                                    string buff = HttpUtility.UrlDecode(value);
                                    diction.Add(key, buff);
                                }
                                else
                                {
                                    diction.Add(key, "");
                                }
                            }
                        }
                    }
                }

                // The shared list is reused and cleared, so its contents describe the latest type
                // reply parsed. An exception during parsing above leaves the previous contents in
                // place.
                if (NotApplyAdminList == null)
                {
                    NotApplyAdminList = new List<string>();
                }
                else
                {
                    NotApplyAdminList.Clear();
                }

                //ファームから返却されたアドミンの種類と比較し、ファームに存在しないアドミンを適用外とする
                foreach (KeyValuePair<string, AdminDataSet> keys in cam.CamAdminData.DataDictionary)
                {
                    // ファームから返却されたアドミンIDがdiction内に存在しなければ適用外リストに追加する。
                    if (diction.ContainsKey(keys.Key))
                    {
                        // A known key whose reported type differs from the model's DataType is
                        // skipped without being listed. A key absent from the reply is listed as
                        // not applicable. Only keys with a matching type reach the kb check below.
                        if (cam.CamAdminData.DataDictionary[keys.Key].DataType != diction[keys.Key])
                        {
                            continue;
                        }
                    }
                    else
                    {
                        NotApplyAdminList.Add(keys.Key);
                        continue;
                    }

                    //カーブ補正4,5はすべてのファームで返却されないことがあるため個別に確認
                    if (keys.Key.StartsWithByCi("kb02") || keys.Key.StartsWithByCi("kb03"))
                    {
                        // For kb02 and kb03 keys with a matching type, any reply key starting with
                        // kb04 or kb05 sets the entry's Attribute to "R----" and adds the key to
                        // the list. One match is enough, hence the break.
                        if (!NotApplyAdminList.Contains(keys.Key))
                        {
                            foreach (string item in diction.Keys)
                            {
                                if (item.StartsWithByCi("kb04") || item.StartsWithByCi("kb05"))
                                {
                                    cam.CamAdminData.DataDictionary[keys.Key].Attribute = "R----";
                                    NotApplyAdminList.Add(keys.Key);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandling.OnException(ex);
            }
        }


        /// <summary>
        /// HTTPコマンドを送信するためのカメラ接続用情報を設定する。
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="req"></param>
        public static void SetCameraConnection(ref CameraBase camera, RequestSettings req = null, bool isCheckConnection = true)
        {
            // When req is null, the settings object created here is the one used for the check
            // request below.
            ConnectionData conData = new ConnectionData();
            try
            {
                if (req == null)
                {
                    req = new RequestSettings();
                }

                conData = new ConnectionData();

                // With no user and no password on the camera, the common user ID advances once
                // before connecting. A None result from GetNextCommonUserID leaves the current ID
                // unchanged.
                if (String.IsNullOrEmpty(camera.CamData.User) && String.IsNullOrEmpty(camera.CamData.Password))
                {
                    AppData.CommonUserID cuid = AppData.GetNextCommonUserID(camera.CamData.UserID);
                    if (cuid != AppData.CommonUserID.None)
                    {
                        camera.CamData.UserID = cuid;
                    }
                }

                // HostName is the address from GetValidIPAddress plus ":" and PortNum when PortNum
                // is non-zero. A PortNum of 0 leaves the bare address. SSL follows IsUseSSL, and
                // the proxy fields are blank.
                conData = new ConnectionData
                {
                    HostName = camera.CamData.GetValidIPAddress(false, false) + (camera.CamData.PortNum != 0 ? ":" + camera.CamData.PortNum.ToString() : string.Empty),
                    ConnectType = camera.CamData.IsUseSSL ? ConnectionData.ConnectionType.SSL : ConnectionData.ConnectionType.Nomal,
                    UserName = camera.CamData.User,
                    Password = camera.CamData.Password,
                    ProxyUserName = "",
                    ProxyPassword = ""
                };

                // Each call replaces both the camera's protocol object and its configuration
                // manager.
                camera.HttpProt = new CameraBase.HttpProtocolForCameraMgr(conData, camera);
                camera.CamConfig = new AdminSetManagerForCameraConfiguration(conData);

                // 接続確認を行う場合のみ「aa00」「aa05」を取得する
                if (isCheckConnection)
                {
                    // ユーザーチェックを行うためにパスワード変更時にBAPIコマンドを使用しないアドミン項目「Change_Password_Flag(aa05)」を取得する。
                    camera.HttpProt.Connect("admin/-set-?em=2&el=aa00&&el=aa05", req);
                    // The reply is parsed with the Val prefix as in GetCameraAdminData, but values
                    // are not URL-decoded, and empty values are stored as they are.
                    string expected = camera.HttpProt.ReadAllString();

                    Dictionary<string, string> diction = new Dictionary<string, string>();

                    // HttpResを改行文字列で配列に分ける。
                    string[] textArray = expected.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string textLine in textArray)
                    {
                        // 頭文字「Val」が含まれているか。
                        if (textLine.StartsWithByCi("Val"))
                        {
                            // Valを削除する。
                            string tmpLine = textLine.Substring("Val".Length);
                            // デリミタの「=」が始まる時の "Index"を取得する。
                            int index = tmpLine.IndexOf("=");
                            // 「=」がある場合。
                            if (index >= 0)
                            {
                                // 左の部分「=」をKeyとする**
                                string key = tmpLine.Remove(index);
                                // 右の部分「=」をValueとする**
                                string value = tmpLine.Substring(index + 1);
                                if (!String.IsNullOrEmpty(key))
                                {
                                    diction.Add(key, value);
                                }
                            }
                        }
                    }

                    // Change_Password_Flagの情報を入力。
                    if (diction.ContainsKey("aa05") && diction["aa05"] == "0")
                    {
                        // Only an aa05 of exactly "0" sets FactoryDefault. Any other value leaves
                        // CameraStatus as it was, so this method never clears that status.
                        camera.CameraStatus = CameraBase.CameraStatusType.FactoryDefault;
                    }

                    // "aa00"を入力
                    if (diction.ContainsKey("aa00"))
                    {
                        // aa00 is stored in the model exactly as returned, without URL decoding.
                        camera.CamAdminData.DataDictionary["aa00"].Value = diction["aa00"];
                    }
                }

            }
            catch (System.Exception ex)
            {
                //エラーメッセージを設定
                ExceptionHandling.OnExceptionCamera(ex, camera);

                //Unauthorizedエラーが発生かつ単カメラのコモンユーザを使用している場合
                if (ex.ToString().Contains("401")
                    && String.IsNullOrEmpty(camera.CamData.UserOriginal)
                    && String.IsNullOrEmpty(camera.CamData.PasswordOriginal))
                {
                    // Applies only to an exception whose text contains "401" when no original user
                    // and password are set. The next common user ID is chosen and the connection
                    // objects are rebuilt without a check request, so the next call tries that ID.
                    // A None result rebuilds nothing.
                    AppData.CommonUserID cuid = AppData.GetNextCommonUserID(camera.CamData.UserID);
                    if (cuid != AppData.CommonUserID.None)
                    {
                        camera.CamData.UserID = cuid;

                        conData = new ConnectionData
                        {
                            HostName = camera.CamData.GetValidIPAddress(false, false) + (camera.CamData.PortNum != 0 ? ":" + camera.CamData.PortNum.ToString() : string.Empty),
                            ConnectType = camera.CamData.IsUseSSL ? ConnectionData.ConnectionType.SSL : ConnectionData.ConnectionType.Nomal,
                            UserName = camera.CamData.User,
                            Password = camera.CamData.Password,
                            ProxyUserName = "",
                            ProxyPassword = ""
                        };

                        camera.HttpProt = new CameraBase.HttpProtocolForCameraMgr(conData, camera);
                        camera.CamConfig = new AdminSetManagerForCameraConfiguration(conData);
                    }
                }
            }
        }

        /// <summary>
        /// カメラへ送信するための文字列を作成する
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="sendData"></param>
        /// <returns></returns>
        private static string MakeSendCommand(CameraBase camera, Dictionary<string, AdminDataSet> sendData)
        {
            // The three command strings hold entries whose attribute has neither B nor b, entries
            // with b, and entries with B. sendDisplayCommand collects the subset that may appear
            // in the log.
            string sendCommand = "";
            string sendCommand2 = "";
            string sendCommand3 = "";
            string sendDisplayCommand = "";
            try
            {
                // 昼夜情報の同期で使用するカメラ情報を設定する。
                MakeDayNightData(camera, ref sendData);

                // AdminSetManager.SetAdminSet導出処理まで行う。
                foreach (var item in sendData.Select((v, i) => new { index = i, value = v }))
                {
                    string key = "";
                    var value = new AdminDataSet();
                    // Keys the camera model does not know are dropped silently.
                    if (camera.CamAdminData.DataDictionary.ContainsKey(item.value.Key))
                    {
                        // 出荷時状態でID:aa00を設定する場合は、現在値を空にする
                        if (camera.CameraStatus == CameraBase.CameraStatusType.FactoryDefault)
                        {
                            // For a factory-default camera the stored aa00 is blanked first, so
                            // any non-empty aa00 in sendData counts as changed. This writes to the
                            // camera model, not only to the command.
                            if (item.value.Key == "aa00")
                            {
                                camera.CamAdminData.DataDictionary[item.value.Key].Value = string.Empty;
                            }
                        }

                        key = item.value.Key;
                        // The model entry is cloned so its attributes and conversion settings come
                        // along, while Value and SetFlag come from the request. The model entry
                        // itself keeps its value.
                        value = camera.CamAdminData.DataDictionary[key].Clone();
                        value.Value = item.value.Value.Value;
                        value.SetFlag = item.value.Value.SetFlag;

                        // 値がSetFlagが有効(True)かつValueが変更されているなら設定する。
                        if (value.SetFlag && value.Value != camera.CamAdminData.DataDictionary[key].Value && camera.CamAdminData.DataDictionary[key].IsWritable())
                        {
                            // 値が空白ではない、もしくはValueの属性に「空白可」が含まれている場合
                            if (!string.IsNullOrEmpty(value.Value) || camera.CamAdminData.DataDictionary[key].Attribute.Contains("O"))
                            {
                                // An entry reaches this point only if its flag is set, its value
                                // differs from the stored one, the stored entry is writable, and
                                // the value is non-empty or the attribute contains "O".
                                // CheckData.IsValidValue must also accept it.
                                if (CheckData.IsValidValue(value))
                                {
                                    //復号化方式がAESかつ現在時刻連動の場合、GetAdminDataでVal,ktが返ってくる事による暗号化の可不可、先頭の空白の有無をチェックする。
                                    if (!string.IsNullOrEmpty(camera.CamAdminData.DataDictionary[key].ConversionTo))
                                    {
                                        //暗号化設定アドミンが書き込み可能かつ認証局暗号化アドミンが書き込み可能の場合と出荷状態場合のとき暗号化する
                                        //出荷状態であっても項目酢不適合だと送信できないのでデータの除去のみ実施
                                        if (camera.CamAdminData.DataDictionary.ContainsKey(camera.CamAdminData.DataDictionary[key].ConversionTo)
                                                && camera.CamAdminData.DataDictionary[camera.CamAdminData.DataDictionary[key].ConversionTo].IsWritable()
                                                && ((camera.CameraStatus == CameraBase.CameraStatusType.FactoryDefault)
                                                    || ((NotApplyAdminList != null) && (!NotApplyAdminList.Contains(camera.CamAdminData.DataDictionary["aa01"].ConversionTo))))
                                                )
                                        {
                                            // dataSize is taken from the original key before key
                                            // switches to its ConversionTo target, so
                                            // EncryptStringByRandomNum sizes the result for the
                                            // original entry's type. gb10 goes through
                                            // TransformAdminData instead.
                                            int dataSize = camera.CamAdminData.DataDictionary[key].GetDataTypeSizeInt();
                                            key = camera.CamAdminData.DataDictionary[key].ConversionTo;
                                            // アドミンIDが認証局暗号化アドミンのとき暗号化方式を判断する
                                            if (key == "gb10")
                                            {
                                                value.Value = BasicSetting.TransformAdminData(key, value);
                                            }
                                            else
                                            {
                                                value.Value = Utils.EncryptStringByRandomNum(value.Value, dataSize);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // ValueのConversionTypeが1 「連携アドミンに該当(暗号化アドミンを導出する必要があるもの)」のもが入っている、
                                        // または、アドミンIDが「aa02」で暗号化アドミンが書き込み可能の場合
                                        // 送信しない。
                                        if (camera.CamAdminData.DataDictionary[key].ConversionType == "1" ||
                                                (key == "aa02" && camera.CamAdminData.DataDictionary.ContainsKey(camera.CamAdminData.DataDictionary["aa01"].ConversionTo) &&
                                                 camera.CamAdminData.DataDictionary[camera.CamAdminData.DataDictionary["aa01"].ConversionTo].IsWritable() &&
                                                 (camera.CameraStatus == CameraBase.CameraStatusType.FactoryDefault
                                                  || ((NotApplyAdminList != null) && (!NotApplyAdminList.Contains(camera.CamAdminData.DataDictionary["aa01"].ConversionTo))))))
                                        {
                                            // continue drops this entry from every command string,
                                            // including the log string.
                                            continue;
                                        }
                                    }
                                    // gb00 and bc20 values pass through TransformAdminData before
                                    // URL encoding.
                                    if (key == "gb00" || key == "bc20")
                                    {
                                        value.Value = BasicSetting.TransformAdminData(key, value);
                                    }

                                    // sendDisplayCommand：復号化アドミンがないアドミン
                                    if (string.IsNullOrEmpty(camera.CamAdminData.DataDictionary[key].ConversionType) &&
                                        !key.Contains("pass") &&
                                        !key.Contains("uaccent"))
                                    {
                                        // sendDisplayCommand is used only for the log line.
                                        // Entries with a ConversionType and keys containing "pass"
                                        // or "uaccent" are kept out of it.
                                        sendDisplayCommand += "&" + key + "=" + HttpUtility.UrlEncode(value.Value);
                                    }

                                    // "B" 属性により送信順を制御
                                    if (camera.CamAdminData.DataDictionary[key].Attribute.Contains("B"))
                                    {
                                        // B is tested before b, so an attribute containing both
                                        // lands in the last group.
                                        sendCommand3 += "&" + key + "=" + HttpUtility.UrlEncode(value.Value);
                                    }
                                    else if (camera.CamAdminData.DataDictionary[key].Attribute.Contains("b"))
                                    {
                                        sendCommand2 += "&" + key + "=" + HttpUtility.UrlEncode(value.Value);
                                    }
                                    else
                                    {
                                        sendCommand += "&" + key + "=" + HttpUtility.UrlEncode(value.Value);
                                    }
                                }
                            }
                        }
                    }
                }

                // 属性B: 暗号化アドミン -> 下段,下段の認証局暗号化アドミン -> 中段,一般 -> 上段
                sendCommand += sendCommand2 + sendCommand3;

                // The joined order is plain, then b, then B. Entries p (no flag), q ("b") and r
                // ("B") give "&p=..&q=..&r=.." whatever their order in sendData.
                bool flg = true;
                // Both checks run, so each can add its messages to the task. If either returns
                // false, the command is returned without the dependency additions or the send log,
                // and the caller sees the Failed status.
                flg = !CheckUploadH264H265Dependency(camera, sendData, ref sendCommand) ? false : flg;
                flg = !CheckDayNightDependency(camera, sendData, ref sendCommand) ? false : flg;

                if (!flg)
                {
                    return sendCommand;
                }

                // The same dependency additions are applied to the log string so the log shows the
                // extra fields too.
                DependencyAdminCheck(camera.CamAdminData.DataDictionary, sendData, ref sendCommand);
                DependencyAdminCheck(camera.CamAdminData.DataDictionary, sendData, ref sendDisplayCommand);

                if (!String.IsNullOrEmpty(sendDisplayCommand))
                {
                    Log.SetCameraLog(camera, 1, "Send:" + sendDisplayCommand);
                }
                else if (!String.IsNullOrEmpty(sendCommand))
                {
                    Log.SetCameraLog(camera, 1, "Send:Only in the security item");
                }
                return sendCommand;
            }
            catch (Exception ex)
            {
                ExceptionHandling.OnExceptionCamera(ex, camera);
                // Returns null on exception, and SendCommandToCamera treats that like an empty
                // command.
                return null;
            }
        }

        public List<string> GetNotApplyAdminList()
        {
            // Returns the shared static list itself, so a later GetCameraAdminType call clears and
            // refills what the caller holds. The result is null before the first type read.
            return NotApplyAdminList;
        }

        private static void DependencyAdminCheck(Dictionary<string, AdminDataSet> cameraData, Dictionary<string, AdminDataSet> sendData, ref string sendCommand)
        {
            try
            {
                // The tests below match substrings of the query, so a key counts as present when
                // it occurs anywhere in the string.
                if (string.IsNullOrEmpty(sendCommand))
                {
                    return;
                }

                // 映像フレームレート固定モード(DP00)と映像サイズ(DH03-0やDH03-1)とH.264(DR01)とH.265(DR03)の依存チェック
                if (sendCommand.Contains("dp00"))
                {
                    // When dp00 is being sent, each of these four keys that is not already in the
                    // command is realigned to the new dp00 group.
                    CheckVideoSizeSetDependency(cameraData, sendData, ref sendCommand, "dh03-0");
                    CheckVideoSizeSetDependency(cameraData, sendData, ref sendCommand, "dh03-1");
                    CheckVideoSizeSetDependency(cameraData, sendData, ref sendCommand, "dr01");
                    CheckVideoSizeSetDependency(cameraData, sendData, ref sendCommand, "dr03");
                }

                // Bonjour設定依存。
                if (sendCommand.Contains("ca02")
                    && !sendCommand.Contains("cc01")
                    && !string.IsNullOrEmpty(cameraData["cc01"].Value))
                {
                    // With ca02 being sent and cc01 not, the new ca02 is checked against ca03 and
                    // the stored cc01. The new ca03 is used when it is being sent, otherwise the
                    // stored one. A failing combination appends an empty cc01.
                    if (sendCommand.Contains("ca03"))
                    {
                        if (!CheckData.CheckAddressCombination(sendData["ca02"].Value, sendData["ca03"].Value, cameraData["cc01"].Value))
                        {
                            sendCommand += "&cc01=" + HttpUtility.UrlEncode("");
                        }
                    }
                    else
                    {
                        if (!CheckData.CheckAddressCombination(sendData["ca02"].Value, cameraData["ca03"].Value, cameraData["cc01"].Value))
                        {
                            sendCommand += "&cc01=" + HttpUtility.UrlEncode("");
                        }
                    }
                }
                else if (!sendCommand.Contains("ca02") && sendCommand.Contains("cc01"))
                {
                    CheckData.CheckAdressType(sendData["cc01"].Value);
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandling.OnException(ex);
            }
        }

        // 映像フレームレート固定モード(DP00)と映像サイズ(DH03-0やDH03-1)の依存チェック
        private static void CheckVideoSizeSetDependency(Dictionary<string, AdminDataSet> cameraData, Dictionary<string, AdminDataSet> sendData, ref string sendCommand, string adminName)
        {
            try
            {
                // Runs only for keys the camera model has and the command does not already set.
                // Both values must parse as integers, or the catch skips the adjustment.
                if (cameraData.ContainsKey(adminName) && !sendCommand.Contains(adminName))
                {
                    int cameraValue = Int32.Parse(cameraData[adminName].Value);
                    int sendValue = Int32.Parse(sendData["dp00"].Value);
                    int combinationValue = 0;

                    // The formulas place dp00 0 in 1–3, 2 in 4–6 and 1 in 7–9, keeping the stored
                    // value's position within its group of three. For a stored 5 with dp00 1: (5 -
                    // 1) % 3 + 7 = 8, so "&dh03-0=8" is appended.
                    switch (sendValue)
                    {
                        case 0:
                            combinationValue = (cameraValue - 1) % 3 + 1;
                            break;
                        case 1:
                            combinationValue = (cameraValue - 1) % 3 + 7;
                            break;
                        case 2:
                            combinationValue = (cameraValue - 1) % 3 + 4;
                            break;
                    }

                    if (cameraValue != combinationValue)
                    {
                        sendCommand += "&" + adminName + "=" + HttpUtility.UrlEncode(combinationValue.ToString());
                    }
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandling.OnException(ex);
            }
        }

        private static bool CheckUploadH264H265Dependency(CameraBase camera, Dictionary<string, AdminDataSet> sendData, ref string sendCommand)
        {
            try
            {
                // Each key starts at -1, so a key neither stored nor sent fails every "== 0", "==
                // 1", ">= 3" and "> N" test below.
                Dictionary<string, int> cameraData = new Dictionary<string, int>()
                    {
                        {"ja03", -1}
                        , {"sd00", -1}
                        , {"ja01", -1}
                        , {"sd01", -1}
                        , {"dh02-0", -1}
                        , {"dh02-1", -1}
                        , {"dh05", -1}
                        , {"dh05-0", -1}
                        , {"dh05-1", -1}
                        , {"ja30", -1}
                        , {"sd30", -1}
                        , {"dc08-0", -1}
                        , {"dc08-1", -1}
                        , {"dc09-0", -1}
                        , {"dc09-1", -1}
                        , {"dc07-0", -1}
                        , {"dc07-1", -1},
                    };
                List<string> keys = cameraData.Keys.ToList();

                // Stored numeric values are loaded first, and values being sent then override
                // them, so the rules judge the state the camera will have after this send.
                foreach (string key in keys)
                {
                    int numericValue = 0;
                    if (camera.CamAdminData.DataDictionary.ContainsKey(key) && Int32.TryParse(camera.CamAdminData.DataDictionary[key].Value, out numericValue))
                    {
                        cameraData[key] = numericValue;
                    }
                }

                foreach (string key in keys)
                {
                    int numericValue = 0;
                    // A sent value counts only if the key occurs in the command and sendData holds
                    // it. An entry dropped by MakeSendCommand keeps the stored value.
                    if (sendCommand.Contains(key) && sendData.ContainsKey(key) && Int32.TryParse(sendData[key].Value, out numericValue))
                    {
                        cameraData[key] = numericValue;
                    }
                }

                // If neither ja03 nor sd00 is above 0, the rules do not apply.
                if (cameraData["ja03"] <= 0 && cameraData["sd00"] <= 0)
                {
                    return true;
                }

                // ja01 or sd01 equal to 1 sets isH264, and equal to 2 sets isH264_NE. ja30 or sd30
                // equal to 0 sets isH265, and equal to 1 sets isH265_NE. With none of the four
                // set, the rules do not apply.
                bool isH264 = (cameraData["ja01"] == 1 || cameraData["sd01"] == 1);
                bool isH264_NE = (cameraData["ja01"] == 2 || cameraData["sd01"] == 2);
                bool isH265 = (cameraData["ja30"] == 0 || cameraData["sd30"] == 0);
                bool isH265_NE = (cameraData["ja30"] == 1 || cameraData["sd30"] == 1);

                if (!isH264 && !isH264_NE && !isH265 && !isH265_NE)
                {
                    return true;
                }

                // Each rule that fires fails the task with result 505 and appends its own message,
                // so one call can report several. For example, dh02-0 of 11 with ja01 = 1 trips
                // the second rule.
                if ((cameraData["dc08-0"] == 1 && isH265) || ((cameraData["dc08-1"] == 1 && isH265_NE)))
                {
                    camera.CurrentTask.TaskStatus = TaskData.EnumTaskStatus.Failed;
                    camera.CurrentTask.ProcResultCode = 505;
                    camera.CurrentTask.StrErrMsg += "\n" + Utils.GetResourceString("Control_Label_Video_Setting_Explain_BitRateControl_After_NE");
                }

                if ((cameraData["dh02-0"] >= 11 && isH264) || (cameraData["dh02-1"] >= 11 && isH264_NE))
                {
                    camera.CurrentTask.TaskStatus = TaskData.EnumTaskStatus.Failed;
                    camera.CurrentTask.ProcResultCode = 505;
                    camera.CurrentTask.StrErrMsg += "\n" + Utils.GetResourceString("Control_Label_Video_Setting_Explain_BitRate");
                }

                // A dc09 value above 8192, or a dc07 value above 15, fails when the matching H.265
                // flag is set.
                if ((cameraData["dc09-0"] > 8192 && isH265) || (cameraData["dc09-1"] > 8192 && isH265_NE))
                {
                    camera.CurrentTask.TaskStatus = TaskData.EnumTaskStatus.Failed;
                    camera.CurrentTask.ProcResultCode = 505;
                    camera.CurrentTask.StrErrMsg += "\n" + Utils.GetResourceString("Control_Label_Video_Setting_Explain_BitRate_After_NE");
                }

                // && binds tighter than ||. The test reads as (dh05 or dh05-0 at 3 or more, with
                // isH264) or (dh05-1 at 3 or more, with isH264_NE).
                if ((cameraData["dh05"] >= 3 || cameraData["dh05-0"] >= 3) && isH264
                    || (cameraData["dh05-1"] >= 3 && isH264_NE))
                {
                    camera.CurrentTask.TaskStatus = TaskData.EnumTaskStatus.Failed;
                    camera.CurrentTask.ProcResultCode = 505;
                    camera.CurrentTask.StrErrMsg += "\n" + Utils.GetResourceString("Control_Label_Video_Setting_Explain_Iframe");
                }

                if ((cameraData["dc07-0"] > 15 && isH265) || (cameraData["dc07-1"] > 15 && isH265_NE))
                {
                    camera.CurrentTask.TaskStatus = TaskData.EnumTaskStatus.Failed;
                    camera.CurrentTask.ProcResultCode = 505;
                    camera.CurrentTask.StrErrMsg += "\n" + Utils.GetResourceString("Control_Label_Video_Setting_Explain_Iframe_After_NE");
                }

                // This status test also returns false when the task was already Failed before this
                // check ran.
                if (camera.CurrentTask.TaskStatus == TaskData.EnumTaskStatus.Failed)
                {
                    return false;
                }

                return true;
            }
            catch (System.Exception ex)
            {
                ExceptionHandling.OnException(ex);
                // On exception, false is returned without touching the task status.
                return false;
            }
        }

        private static bool CheckDayNightDependency(CameraBase camera, Dictionary<string, AdminDataSet> sendData, ref string sendCommand)
        {
            try
            {
                // db36-0 starts at -1 and the others at 0, so an unknown db36-0 never triggers the
                // rule and an unknown partner value counts as zero.
                string key_db36_0 = "db36-0";
                string key_sp96_0 = "sp96-0";
                string key_sp96_1 = "sp96-1";
                string key_sp97_0 = "sp97-0";
                string key_sp97_1 = "sp97-1";
                string key_sn96_0 = "sn96-0";
                string key_sn96_1 = "sn96-1";
                string key_sn96_2 = "sn96-2";
                string key_sn96_3 = "sn96-3";
                string key_sn97_0 = "sn97-0";
                string key_sn97_1 = "sn97-1";
                string key_sn97_2 = "sn97-2";
                string key_sn97_3 = "sn97-3";

                Dictionary<string, Int32> cameraData = new Dictionary<string, Int32>()
                    {
                        {key_db36_0, -1}
                        , {key_sp96_0, 0}
                        , {key_sp96_1, 0}
                        , {key_sp97_0, 0}
                        , {key_sp97_1, 0}
                        , {key_sn96_0, 0}
                        , {key_sn96_1, 0}
                        , {key_sn96_2, 0}
                        , {key_sn96_3, 0}
                        , {key_sn97_0, 0}
                        , {key_sn97_1, 0}
                        , {key_sn97_2, 0}
                        , {key_sn97_3, 0},
                    };
                List<string> keys = cameraData.Keys.ToList();

                foreach (string key in keys)
                {
                    Int32 numericValue = 0;
                    if (camera.CamAdminData.DataDictionary.ContainsKey(key) && Int32.TryParse(camera.CamAdminData.DataDictionary[key].Value, out numericValue))
                    {
                        cameraData[key] = numericValue;
                    }
                }

                // As in the codec check, values being sent override stored ones. sp97 and sn97
                // entries added by MakeDayNightData count here when they reached the command.
                foreach (string key in keys)
                {
                    Int32 numericValue = 0;
                    if (sendCommand.Contains(key) && sendData.ContainsKey(key) && Int32.TryParse(sendData[key].Value, out numericValue))
                    {
                        cameraData[key] = numericValue;
                    }
                }

                // With db36-0 equal to 1, any non-zero value among the twelve keys fails the task
                // with 505 and two messages. For example, db36-0 = 1 with sp96-0 = 1 fails, while
                // db36-0 = 0 passes whatever the others hold.
                if (cameraData[key_db36_0] == 1
                    && (cameraData[key_sp96_0] != 0
                    || cameraData[key_sp96_1] != 0
                    || cameraData[key_sp97_0] != 0
                    || cameraData[key_sp97_1] != 0
                    || cameraData[key_sn96_0] != 0
                    || cameraData[key_sn96_1] != 0
                    || cameraData[key_sn96_2] != 0
                    || cameraData[key_sn96_3] != 0
                    || cameraData[key_sn97_0] != 0
                    || cameraData[key_sn97_1] != 0
                    || cameraData[key_sn97_2] != 0
                    || cameraData[key_sn97_3] != 0))
                {
                    camera.CurrentTask.TaskStatus = TaskData.EnumTaskStatus.Failed;
                    camera.CurrentTask.ProcResultCode = 505;
                    camera.CurrentTask.StrErrMsg += "\n" + Utils.GetResourceString("Error_EditCamera_Setting_Fail_db36sp96sp97");
                    camera.CurrentTask.StrErrMsg += "\n" + Utils.GetResourceString("Error_EditCamera_Setting_Fail_sp96sp97db36");
                }

                if (camera.CurrentTask.TaskStatus == TaskData.EnumTaskStatus.Failed)
                {
                    return false;
                }

                return true;
            }
            catch (System.Exception ex)
            {
                ExceptionHandling.OnException(ex);
                return false;
            }
        }

        /// <summary>
        /// エラーコードによりエラーメッセージの設定を行う
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="errCode"></param>
        /// <param name="sendCommand"></param>
        private static void SetErrMsg(ref CameraBase camera, string errCode, string sendCommand)
        {
            try
            {
                // Both inputs must be non-empty. Past this test the task is failed even if no
                // pattern matches.
                if (string.IsNullOrEmpty(errCode) || string.IsNullOrEmpty(sendCommand))
                {
                    return;
                }

                string strErrMsg = string.Empty;
                camera.CurrentTask.TaskStatus = TaskData.EnumTaskStatus.Failed;

                //MJPEG画像サイズ(DH03-0)と H.264 画像サイズ(DH04-0)の組合せエラー (組合せ必要)
                //MJPEG画像サイズ(DH03-1)と H.264 画像サイズ(DH04-1)の組合せエラー (組合せ必要)
                if (errCode.Contains("dh04-0,dh03-0") || errCode.Contains("dh04-0,dh03-1")
                    || errCode.Contains("dh04-1,dh03-0") || errCode.Contains("dh04-1,dh03-1")
                    || errCode.Contains("dh03-0,dh04-0") || errCode.Contains("dh03-0,dh04-1")
                    || errCode.Contains("dh03-1,dh04-0") || errCode.Contains("dh03-1,dh04-1"))
                {
                    strErrMsg += "\n" + Utils.GetResourceString("Error_EditCamera_Setting_Fail_H001");
                }
                //MJPEG品質(DH04-0)とH.264 Iフレーム間隔(DH05-0)の組合せエラー (組合せ必要)
                //MJPEG品質(DH04-1)とH.264 Iフレーム間隔(DH05-1)の組合せエラー (組合せ必要)
                if (errCode.Contains("C005:illegal combination"))
                {
                    // Each C005 block adds a message when its keys appear anywhere in the line, so
                    // one line can collect several messages.
                    if ((errCode.Contains("dh04-0") && errCode.Contains("dh05-0")) ||
                        (errCode.Contains("dh04-1") && errCode.Contains("dh05-1")))
                    {
                        strErrMsg += "\n" + Utils.GetResourceString("Error_EditCamera_Setting_Fail_dh04dh05");
                    }
                }
                //MJPEG32枚モード配信枚数(DH00)とH.264 32枚モード配信枚数(DH20)の組み合わせエラー(組み合わせ必要)
                //H.264 (1)32枚モード配信枚数(DH10)とH.264 (2)32枚モード配信枚数(DH20)の組み合わせエラー(組み合わせ必要)
                if (errCode.Contains("C005:illegal combination"))
                {
                    if ((errCode.Contains("dh00") && errCode.Contains("dh20")) ||
                        (errCode.Contains("dh10") && errCode.Contains("dh20")))
                    {
                        strErrMsg += "\n" + Utils.GetResourceString("Error_EditCamera_Setting_Fail_dh00dh10dh20");
                    }
                }
                //IPアドレス設定ｺｰﾄﾞ(CA01)またはIPv6アドレス(CA20)またはIPv6ﾘﾝｸﾛｰｶﾙｾﾞﾛｺﾝﾌ(CA46)とAPｍｏｄｅ IPアドレス(BC11)の組み合わせエラー(組み合わせ必要)
                if (errCode.Contains("C005:illegal combination"))
                {
                    // These tests need the exact "a,b" pair text, so "ca01,bc11" and "bc11,ca01"
                    // fall to different blocks.
                    if (errCode.Contains("ca01,bc11") ||
                        errCode.Contains("ca20,bc11") ||
                        errCode.Contains("ca46,bc11"))
                    {
                        strErrMsg += "\n" + Utils.GetResourceString("Error_EditCamera_Setting_Fail_ca01bc11");
                    }
                }
                //APｍｏｄｅ IPアドレス(BC11)またはAPｍｏｄｅ IPアドレス設定方法(BC01)とIPアドレス設定ｺｰﾄﾞ(CA01)またはIPv6アドレス(CA20)またはIPv6ﾘﾝｸﾛｰｶﾙｾﾞﾛｺﾝﾌ(CA46)の組み合わせエラー(組み合わせ必要)
                if (errCode.Contains("C005:illegal combination"))
                {
                    if (errCode.Contains("bc11,ca01") ||
                        errCode.Contains("bc11,ca20") ||
                        errCode.Contains("bc11,ca46") ||
                        errCode.Contains("bc01,ca01") ||
                        errCode.Contains("bc01,ca20") ||
                        errCode.Contains("bc01,ca46"))
                    {
                        strErrMsg += "\n" + Utils.GetResourceString("Error_EditCamera_Setting_Fail_bc11ca01");
                    }
                }
                // 入力した文字数値がファームで採用しているパスワード文字数値の範囲内であるか確認
                if (errCode.Contains("C025:password strength is too weak"))
                {
                    strErrMsg += "\n" + Utils.GetResourceString("Error_Admin_Setting_C025");
                }
                // 本体Web管理者ID(aa00)、Admin PW(aa01)が重複してるかチェック。
                if (errCode.Contains("C006:duplicate value") && errCode.Contains("aa01,aa00"))
                {
                    strErrMsg += "\n" + Utils.GetResourceString("Error_Admin_Setting_C006_aa01aa00");
                }

                // Only a recognised pattern replaces StrErrMsg. Otherwise the caller's generic
                // message stays. With several matches, all of them are kept in one string.
                if (!String.IsNullOrEmpty(strErrMsg))
                {
                    camera.CurrentTask.StrErrMsg = strErrMsg;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.OnException(ex);
            }
        }

        /// <summary>
        /// カメラ情報の更新を行う
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="sendCommand"></param>
        /// <param name="sendData"></param>
        private static void SetCameraDataRenew(ref CameraBase camera, string sendCommand, Dictionary<string, AdminDataSet> sendData)
        {
            try
            {
                // 静的IPが有効な場合は保持しておいた静的IPを適用
                if (!camera.CamData.IsUseIPv4DHCP && !String.IsNullOrEmpty(camera.CamAdminData.DataDictionary["ca02"].Value))
                {
                    // Runs before the empty-command test, so even a call without command data
                    // re-applies ca02 as the address when DHCP is off and ca02 is set. The ca02
                    // entry must exist in the model, or the catch ends the method.
                    camera.CamData.IPv4Address = camera.CamAdminData.DataDictionary["ca02"].Value;
                }

                if (sendCommand == String.Empty || sendCommand == null)
                {
                    return;
                }
                if (null != camera.CurrentTask && camera.CurrentTask.TaskStatus == TaskData.EnumTaskStatus.Failed)
                {
                    // A failed task stops here, before any credential, port or address change is
                    // copied.
                    return;
                }

                bool isReconnect = false;

                // Admin PWを設定した場合
                if (sendCommand.Contains("aa01=") || sendCommand.Contains("aa11="))
                {
                    camera.ModifyAdminUser(camera.CamData.User, sendData["aa01"].Value);
                    // Credential and port changes only set isReconnect. The connection is rebuilt
                    // once, after all of them are applied.
                    isReconnect = true;
                }
                // HTTPポートを設定した場合
                if (sendCommand.Contains("ia00="))
                {
                    int HttpPortNum = 0;
                    // A port that does not parse is ignored and does not by itself trigger a
                    // reconnect.
                    if (Int32.TryParse(sendData["ia00"].Value, out HttpPortNum))
                    {
                        camera.CamData.HttpPortNum = HttpPortNum;
                        isReconnect = true;
                    }
                }
                // HTTPSポートを設定した場合
                if (sendCommand.Contains("ia05="))
                {
                    int HttpsPortNum = 0;
                    if (Int32.TryParse(sendData["ia05"].Value, out HttpsPortNum))
                    {
                        camera.CamData.HttpsPortNum = HttpsPortNum;
                        isReconnect = true;
                    }
                }
                // ID:aa00を設定した場合
                if (sendCommand.Contains("aa00="))
                {
                    camera.ModifyAdminUser(sendData["aa00"].Value, camera.CamData.Password);
                    isReconnect = true;
                }

                // ポート番号、IDが変更された場合、次のコマンド送信に備え接続情報を更新
                if (isReconnect)
                {
                    // Rebuilt without the check request, so nothing is sent to the camera at this
                    // step.
                    SetCameraConnection(ref camera, null, false);
                }

                //静的IPを設定した場合で、DHCPが有効な場合はDHCPを無効にする。
                if ((sendCommand.Contains("ca02") && !camera.CamData.IsUseIPv4DHCP)
                    || (sendCommand.Contains("ca01") && camera.CamData.IsUseIPv4DHCP
                        && !String.IsNullOrEmpty(sendData["ca02"].Value)))
                {
                    // Two cases copy the sent ca02 into IPv4Address: ca02 sent while DHCP is off,
                    // or ca01 sent with DHCP on and a non-empty ca02 in sendData. In the remaining
                    // case of ca01 sent with DHCP on, the stored ca02 is used and local DHCP is
                    // turned off.
                    camera.CamData.IPv4Address = sendData["ca02"].Value;
                }
                else if (sendCommand.Contains("ca01") && camera.CamData.IsUseIPv4DHCP
                    && !String.IsNullOrEmpty(camera.CamAdminData.DataDictionary["ca02"].Value))
                {
                    camera.CamData.IPv4Address = camera.CamAdminData.DataDictionary["ca02"].Value;
                    camera.CamData.IsUseIPv4DHCP = false;
                }

                //Auto-IPを設定した場合で、無効が設定されている場合は初期化する。
                if (sendCommand.Contains("ca34") && sendData["ca34"].Value == "0")
                {
                    // Only a sent value of exactly "0" clears AutoIP.
                    camera.CamData.AutoIP = string.Empty;
                }

                // 同一ネットワーク内からのアクセスのみ行うアドミンの更新
                if (sendCommand.Contains("db01-0") && sendData.Keys.Contains("db01-0"))
                {
                    // Each of these copies needs its key both in the command text and in sendData.
                    camera.CamData.CameraName = sendData["db01-0"].Value;
                }
                if (sendCommand.Contains("db02-0") && sendData.Keys.Contains("db02-0"))
                {
                    camera.CamData.CameraNameMulti = sendData["db02-0"].Value;
                }
                if (sendCommand.Contains("cc01") && sendData.Keys.Contains("cc01"))
                {
                    camera.CamData.IPv4DefaultGateway = sendData["cc01"].Value;
                }
                if (sendCommand.Contains("ca03") && sendData.Keys.Contains("ca03"))
                {
                    camera.CamData.SubnetMask = sendData["ca03"].Value;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.OnException(ex);
            }
        }

        /// <summary>
        /// カメラ時刻により各アドミンの送信設定を追加する
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="sendData"></param>
        private static void MakeDayNightData(CameraBase camera, ref Dictionary<string, AdminDataSet> sendData)
        {
            // Each sp96 or sn96 key is paired with the sp97 or sn97 key that is added when the
            // first one is sent.
            var cameraData = new Dictionary<string, string>()
            {
                { "sp96-0", "sp97-0" },        // 夜(L)時色補正1 基準画像輝度情報
				{ "sp96-1", "sp97-1" },        // 夜(L)時色補正2 基準画像輝度情報
				{ "sn96-0", "sn97-0" },        // 夜(S)時色補正1 基準画像輝度情報
				{ "sn96-1", "sn97-1" },        // 夜(S)時色補正2 基準画像輝度情報
				{ "sn96-2", "sn97-2" },        // 夜(S)時色補正3 基準画像輝度情報
				{ "sn96-3", "sn97-3" },        // 夜(S)時色補正4 基準画像輝度情報
			};


            // Maps the sent value to its partner's value: "0" stays "0", "1" becomes "2" and "2"
            // becomes "1".
            var cameraTime = new Dictionary<string, string>()
            {
                { "0", "0" },        // 夜
                { "1", "2" },        // 昼（連動）
                { "2", "1" },        // 昼（固定）
			};

            foreach (var setting in cameraData.Keys.ToList())
            {
                // A pair is added only when the first key is in sendData and both keys are in the
                // camera model.
                if (sendData.ContainsKey(setting)
                    && camera.CamAdminData.DataDictionary.ContainsKey(setting)
                    && camera.CamAdminData.DataDictionary.ContainsKey(cameraData[setting]))
                {
                    // The partner is cloned from the model entry, so its SetFlag and attributes
                    // come from there, and only Value is replaced. A sent value other than "0",
                    // "1" or "2" makes the lookup throw, which MakeSendCommand's catch turns into
                    // a null command.
                    var newItem = camera.CamAdminData.DataDictionary[cameraData[setting]].Clone();
                    newItem.Value = cameraTime[sendData[setting].Value];
                    // sendData is the caller's dictionary object, so the added or overwritten
                    // partner entries remain in it after MakeSendCommand returns and are seen by
                    // later calls with the same dictionary.
                    sendData[cameraData[setting]] = newItem;
                }
            }
        }
    }
}
