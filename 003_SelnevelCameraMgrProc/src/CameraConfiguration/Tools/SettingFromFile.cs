using Selnevel.CameraMgrProc.Camera;
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.Camera.Data;
using Selnevel.CameraMgrProc.Camera.Network;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.Utilities.CheckData;
using Selnevel.CameraMgrProc.Utilities.ExceptionHandling;
using Selnevel.CameraMgrProc.Utilities.Msg;
using Microsoft.VisualBasic.FileIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Selnevel.CameraMgrProc.CameraConfiguration.Tools
{
    /// <summary>
    /// Class for set file content in csv file from AutoSettingIPListOpenProblem.
    /// </summary>
    public class SettingFromFile
    {
        /// <summary>
        /// Basic setting window
        /// </summary>
        public BasicSetting basicSetting;

        /// <summary>
        /// Camera admin Data.
        /// </summary>
        public AdminDataDictionary adminDataDictionary;

        /// <summary>
        /// Flag Edit Cancel
        /// </summary>
        public static bool IsEditCancel = false;

        /// <summary>
        /// Flag Edit Complete
        /// </summary>
        private bool IsEditFinish = false;

        /// <summary>
        /// flag check Network.
        /// </summary>
        public bool IsCheckNetWork = false;

        #region 命令デリゲート

        /// <summary>
        /// ロック解除のデリゲート
        /// </summary>
        public Action CloseEvent;

        #endregion 命令デリゲート

        #region method

        /// <summary>
        /// Generate a constructor of SettingFromFile class.
        /// </summary>
        public SettingFromFile()
        {
            IsCheckNetWork = false;
            this.IsEditFinish = false;
            SettingFromFile.IsEditCancel = false;
            basicSetting = new BasicSetting();
        }

        /// <summary>
        /// Handling like close button in Cancel Close.
        /// </summary>
        public void CancelSetting()
        {
            SettingFromFile.IsEditCancel = true;
            basicSetting.IsEditCancel = true;
        }

        /// <summary>
        /// Get Complete Setting File
        /// </summary>
        /// <returns></returns>
        public bool GetCompleteSettingFromFile()
        {
            return IsEditFinish;
        }

        /// <summary>
        /// SetAutoSettingIPv4List.
        /// </summary>
        /// <param name="camDicObj">Configurating camera list.</param>
        /// <param name="macIPDictionary">The dictionary for the settings values.
        /// </param>
        public void SetAutoSettingFromIPList(
            Dictionary<string, CameraBase> camDicObj,
            Dictionary<string, Dictionary<string, AdminDataSet>> macIPDictionary)
        {
            try
            {
                int num = camDicObj.Keys.Count();
                var ar = new IAsyncResult[num];
                var handle = new WaitHandle[num];
                var acts = new Action[num];
                foreach (var val in camDicObj.Select((v, i) => new { Value = v, Index = i }))
                {
                    if (IsEditCancel)
                    {
                        break;
                    }
                    camDicObj[val.Value.Key].CurrentTask = new Camera.TaskManagement.TaskData(
                        Camera.TaskManagement.TaskData.EnumTaskName.SettingFromFileWindow);
                    AdminDataDictionary data = new AdminDataDictionary(
                        AdminDataDictionary.AdminDataInitCode.AutoSetting);
                    SetAutoSettingFromData(
                        macIPDictionary[val.Value.Value.CamData.MacAddress],
                        ref data);
                    if (IsCheckNetWork)
                    {
                        Dictionary<string, CameraBase> errorCam = new Dictionary<string, CameraBase>();
                        basicSetting.StartAutoIPSetting(data.DataDictionary, ref errorCam, camDicObj[val.Value.Key]);
                    }
                    else
                    {
                        if (val.Value.Value.CamConfig == null)
                        {
                            CameraBase setedCam = val.Value.Value;
                            AdminSetManagerForCameraConfiguration.SetCameraConnection(ref setedCam);
                            val.Value.Value.CamConfig = setedCam.CamConfig;
                        }
                        Action act = () =>
                        {
                            val.Value.Value.CamConfig.SendCameraParameter(val.Value.Value, data.DataDictionary);
                        };
                        acts[val.Index] = act;
                        ar[val.Index] = act.BeginInvoke(null, null);
                        handle[val.Index] = ar[val.Index].AsyncWaitHandle;
                        // NWメモ　ネットワーク負荷軽減のためWaitを入れる　#845 2016/4/25　障害発行のための修正
                        Thread.Sleep(100);
                    }
                }
                if (!IsCheckNetWork)
                {
                    for (int i = 0; i < num; i++)
                    {
                        if (ar[i] == null)
                        {
                            continue;
                        }
                        try
                        {
                            acts[i].EndInvoke(ar[i]);
                        }
                        catch (Exception ex)
                        {
                            ExceptionHandling.OnException(ex);
                        }
                        finally
                        {
                            handle[i].Close();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ExceptionHandling.OnException(ex);
            }
            finally
            {
                IsEditFinish = true;
                //　配信モードのClose
                WindowClose();
            }
        }

        /// <summary>
        /// Check the validity of setting values.
        /// </summary>
        /// <param name="macIPDictionary">IPまでの設定
        /// List in a key MAC Address.</param>
        /// <returns>True : There is an invalid value.
        /// False : No invalid value.</returns>
        public static bool CheckFileValue(Dictionary<string, Dictionary<string, AdminDataSet>> macIPDictionary)
        {
            string mac = string.Empty;
            bool flgNG = false;
            int num = 0;

            foreach (var item in macIPDictionary)
            {
                string str = item.Key;
                string str2 = string.Empty;
                foreach (var dic in item.Value)
                {
                    if (!dic.Value.SetFlag)
                    {
                        str2 += "<" + dic.Value.Value;
                        flgNG = true;
                        num++;
                    }
                    if (num >= 12)
                    {
                        break;
                    }
                }
                if (!string.IsNullOrEmpty(str2))
                {
                    mac += "\n" + str + " " + str2;
                }
                if (num >= 12)
                {
                    mac += "\n" + "...";
                    break;
                }
            }
            if (!string.IsNullOrEmpty(mac))
            {
                CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_InvalidSettingValues, mac, false);
            }
            return flgNG;
        }

        /// <summary>
        /// Set all data for Auto IP setting from IPList dictionary
        /// </summary>
        /// <param name="setData">The dictionary data set from IPList."/></param>
        /// <param name="DialogData">All camera setting data which
        /// to be configurated.</param>
        public static void SetAutoSettingFromData(
            Dictionary<string, AdminDataSet> setData, ref AdminDataDictionary DialogData)
        {
            try
            {
                AdminDataDictionary data = new AdminDataDictionary(AdminDataDictionary.AdminDataInitCode.AutoSetting);
                foreach (var items in data.DataDictionary.Keys)
                {
                        SetAutoSettingFromID(
                            setData,
                            items,
                            ref DialogData);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.OnException(ex);
            }
        }

        /// <summary>
        /// Set Camera admin data from File with id.
        /// </summary>
        /// <param name="setData">The dictionary data set from IPList.</param>
        /// <param name="id">camera Admin data id.</param>
        /// <param name="data">All camera setting data
        /// which to be configurated.</param>
        private static void SetAutoSettingFromID(
            Dictionary<string, AdminDataSet> setData, string id, ref AdminDataDictionary data)
        {
            try
            {
                if (setData.ContainsKey(id) && data.DataDictionary.ContainsKey(id))
                {
                    //　IPList.csv内にデータがあった場合
                    data.DataDictionary[id].Value = setData[id].Value;
                    data.DataDictionary[id].SetFlag = setData[id].SetFlag;
                }
                else if (data.DataDictionary.ContainsKey(id))
                {
                    //　IPList.csv内にデータがなかった場合
                    data.DataDictionary[id].Value = string.Empty;
                    data.DataDictionary[id].SetFlag = false;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.OnException(ex);
            }
        }

        /// <summary>
        /// Get all data for Auto IP setting from File
        /// </summary>
        /// <param name="csvFile">The Full path for the setting file.</param>
        /// <param name="macIPDictionary">IPまでの設定
        /// List of setting data in key TCP/IP.</param>
        /// <param name="ipList">IP以降の設定
        /// List of setting data in key TCP/IP.</param>
        /// <param name="cameraDictionary">Configurating camera list.</param>
        /// <returns>Read the setting file ? True : False.</returns>
        public static bool ReadAutoSettingIPList(
            string csvFile,
            ref Dictionary<string, Dictionary<string, AdminDataSet>> macIPDictionary,
            ref Dictionary<string, Dictionary<string, AdminDataSet>> ipList,
            Dictionary<string, CameraBase> cameraDictionary)
        {
            StreamReader sr = null;
            TextFieldParser csvParser = null;
            try
            {
                csvParser = new TextFieldParser(csvFile, System.Text.Encoding.UTF8);
                //文字列が項目ごとに区切られているかを示す FieldType の値を設定します
                csvParser.TextFieldType = FieldType.Delimited;
                //項目の区切り文字を設定する
                csvParser.Delimiters = new string[] { ",", };
                csvParser.HasFieldsEnclosedInQuotes = true;
                //空白文字をトリミングするかどうか
                csvParser.TrimWhiteSpace = true;

                //見出し行から項目を読み取るまで繰り返す
                int numMac = -1;
                int numIPv4 = -1;
                int numDGW = -1;
                int numSub = -1;
                int numName = -1;
                int numMultiName = -1;
                int numPort = -1;
                int numSSL = -1;
                int numUser = -1;
                int numWord = -1;
                int numDHCP = -1;
                string mac = "MACAddress";
                string ipv4 = "IPv4Address";
                string dgw = "DefaultGateway";
                string sub = "SubnetMask";
                string name = "CameraName";
                string multiName = "CameraNameMulti";
                string port = "Port";
                string ssl = "SSL";
                string user = "User";
                string word = "Word";
                string dhcp = "DHCP";
                int intContainsPass = 0;
                int line = 0;
                while (!csvParser.EndOfData)
                {
                    List<string> lineItem = csvParser.ReadFields().ToList();
                    line++;
                    if (line == 1)
                    {
                        if (0 <= lineItem.IndexOf("ContainsPass=2"))
                        {
                            intContainsPass = 2;
                        }
                    }
                    numMac = lineItem.IndexOf(mac);
                    numIPv4 = lineItem.IndexOf(ipv4);
                    numDGW = lineItem.IndexOf(dgw);
                    numSub = lineItem.IndexOf(sub);
                    numName = lineItem.IndexOf(name);
                    numMultiName = lineItem.IndexOf(multiName);
                    numPort = lineItem.IndexOf(port);
                    numSSL = lineItem.IndexOf(ssl);
                    numUser = lineItem.IndexOf(user);
                    numWord = lineItem.IndexOf(word);
                    numDHCP = lineItem.IndexOf(dhcp);
                    if (0 <= numMac)
                    {
                        //項目から抜ける
                        break;
                    }
                }
                // MACアドレスの項目が見つからない場合はキャンセル
                if (numMac < 0)
                {
                    return false;
                }
                while (!csvParser.EndOfData)
                {
                    //項目を読み込んで表示し、リストなどに追加していく
                    List<string> lineItem = csvParser.ReadFields().ToList();
                    if (!cameraDictionary.ContainsKey(lineItem[numMac]))
                    {
                        continue;
                    }
                    CameraBase camera = cameraDictionary[lineItem[numMac]];
                    Dictionary<string, AdminDataSet> setData = new Dictionary<string,AdminDataSet>();
                    GetMACValueFromFile(lineItem, numMac, camera, ref macIPDictionary, ref setData);
                    GetIPValueFromFile(lineItem, numIPv4, camera, ref setData);
                    GetDefaultGatewayValueFromFile(lineItem, numDGW, numSub, numIPv4, camera, ref setData);
                    GetSubNetMaskWordValueFromFile(lineItem, numSub, camera, ref setData);
                    GetPortValueFromFile(lineItem, numPort, numSSL, camera, ref setData);
                    GetValueFromFile(lineItem, numName, camera, "db01-0", ref setData);
                    GetValueFromFile(lineItem, numMultiName, camera, "db02-0", ref setData);
                    GetValueFromFile(lineItem, numUser, camera, "aa00", ref setData);
                    GetPassWordValueFromFile(lineItem, numWord, intContainsPass, camera, ref setData);
                    GetValueFromFile(lineItem, numDHCP, camera, "ca01", ref setData);
                }
                return true;
            }
            catch (Exception ex)
            {
                return ExceptionHandling.OnException(ex);
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                }
                if (csvParser != null)
                {
                    csvParser.Close();
                }
            }
        }

        /// <summary>
        /// Get all data for Auto IP setting MAC address from File.
        /// </summary>
        /// <param name="values">The file values.</param>
        /// <param name="numMac">The number of MACAddress in values.</param>
        /// <param name="camera"></param>
        /// <param name="macIPDictionary">IPまでの設定
        /// List of setting data in key TCP/IP.</param>
        /// <param name="setData"></param>
        private static void GetMACValueFromFile(
            List<string> values, int numMac,
            CameraBase camera,
            ref Dictionary<string, Dictionary<string, AdminDataSet>> macIPDictionary,
            ref Dictionary<string, AdminDataSet> setData)
        {
            if (!String.IsNullOrEmpty(values[numMac]))
            {
                macIPDictionary.Add(values[numMac], setData);
            }
            else
            {
                macIPDictionary.Add(values[numMac], setData);
            }
        }

        /// <summary>
        /// Get all data for Auto IP setting except for MACAddress from File
        /// </summary>
        /// <param name="values">The file values.</param>
        /// <param name="num">The number of address in values.</param>
        /// <param name="camera"></param>
        /// <param name="id">data id.</param>
        /// <param name="setData"></param>
        private static void GetValueFromFile(
            List<string> values, int num, CameraBase camera, string id,
            ref Dictionary<string, AdminDataSet> setData)
        {
            if (0 <= num)
            {
                AdminDataSet data;
                if (camera.CamAdminData.DataDictionary.ContainsKey(id))
                {
                    data = camera.CamAdminData.DataDictionary[id].Clone();
                    data.Value = values[num];
                }
                else
                {
                    return;
                }
                if (!data.IsWritable() || CheckData.IsValidValue(data) || string.IsNullOrEmpty(values[num]))
                {
                    data.SetFlag = true;
                    setData.Add(id, data);
                }
                else
                {
                    data.SetFlag = false;
                    setData.Add(id, data);
                }
            }
        }

        /// <summary>
        /// Get all data for Auto IP setting Password from File.
        /// </summary>
        /// <param name="values">The file values.</param>
        /// <param name="numWord">The number of Password in values.</param>
        /// <param name="intContainsPass">流用フラグ</param>
        /// <param name="camera"></param>
        /// <param name="setData"></param>
        private static void GetPassWordValueFromFile(
            List<string> values, int numWord, int intContainsPass, CameraBase camera, ref Dictionary<string, AdminDataSet> setData)
        {
            if (0 <= numWord)
            {
                AdminDataSet data = new AdminDataSet();
                if (camera.CamAdminData.DataDictionary.ContainsKey("aa01"))
                {
                    data = camera.CamAdminData.DataDictionary["aa01"].Clone();
                    data.Value = values[numWord];
                    data.SetFlag = true;
                }
                else
                {
                    return;
                }
                if (intContainsPass == 2 && !String.IsNullOrEmpty(data.Value))
                {
                    // 複合化
                    try
                    {
                        string cipherText = data.Value;
                        cipherText = Utils.DecryptString(Convert.FromBase64String(cipherText));
                        if (string.IsNullOrEmpty(cipherText))
                        {
                            data.SetFlag = false;
                            setData.Add("aa01", data);
                            return;
                        }
                        else
                        {
                            data.Value = cipherText;
                        }
                    }
                    catch
                    {
                        data.SetFlag = false;
                        setData.Add("aa01", data);
                        return;
                    }
                }
                if (!CheckData.IsValidValue(data) && !String.IsNullOrEmpty(data.Value))
                {
                    data.SetFlag = false;
                    setData.Add("aa01", data);
                }
                else
                {
                    setData.Add("aa01", data);
                    setData.Add("aa02", data);
                }
            }
        }

        /// <summary>
        /// Get all data for Auto IP setting IPv4Address from File.
        /// </summary>
        /// <param name="values">The file values.</param>
        /// <param name="numIPv4">The number of IP address in values.</param>
        /// <param name="camera"></param>
        /// <param name="setData"></param>
        private static void GetIPValueFromFile(
            List<string> values, int numIPv4, CameraBase camera,
            ref Dictionary<string, AdminDataSet> setData)
        {
            if (0 <= numIPv4)
            {
                AdminDataSet data = new AdminDataSet { Value = values[numIPv4], SetFlag = true };
                if (!CheckData.CheckAdressType(values[numIPv4])
                    && !String.IsNullOrEmpty(values[numIPv4]))
                {
                    data.SetFlag = false;
                }
                setData.Add("ca02", data);
            }
        }

        /// <summary>
        /// Get all data for Auto IP setting SubNetMask from File.
        /// </summary>
        /// <param name="values">The file values.</param>
        /// <param name="numSub">The number of SubNetMask address in values.</param>
        /// <param name="camera"></param>
        /// <param name="setData"></param>
        private static void GetSubNetMaskWordValueFromFile(
            List<string> values, int numSub, CameraBase camera,
            ref Dictionary<string, AdminDataSet> setData)
        {
            if (0 <= numSub)
            {
                AdminDataSet data = new AdminDataSet { Value = values[numSub], SetFlag = true };
                if (!CheckData.CheckSubNetMask(values[numSub])
                    && !String.IsNullOrEmpty(values[numSub]))
                {
                    data.SetFlag = false;
                }
                setData.Add("ca03", data);
            }
        }

        /// <summary>
        /// Get all data for Auto IP setting DefaultGateway from File.
        /// </summary>
        /// <param name="values">The file values.</param>
        /// <param name="numDGW">The number of DefaultGateway address in values.</param>
        /// <param name="numSub">The number of SubNetMask address in values.</param>
        /// <param name="numIPv4">The number of IP address in values.</param>
        /// <param name="camera"></param>
        /// <param name="setData"></param>
        private static void GetDefaultGatewayValueFromFile(
            List<string> values, int numDGW, int numSub, int numIPv4,
            CameraBase camera,
            ref Dictionary<string, AdminDataSet> setData)
        {
            if (0 <= numDGW)
            {
                AdminDataSet data = new AdminDataSet { Value = values[numDGW], SetFlag = true };
                if (!CheckData.CheckAdressType(values[numDGW])
                    && !String.IsNullOrEmpty(values[numDGW]))
                {
                    data.SetFlag = false;
                }
                setData.Add("cc01", data);
            }
        }

        /// <summary>
        /// Get all data for Auto IP setting Port from File.
        /// </summary>
        /// <param name="values">The file values.</param>
        /// <param name="numPort">The number of Port address in values.</param>
        /// <param name="numSSL">The number of SSL address in values.</param>
        /// <param name="camera"></param>
        /// <param name="setData"></param>
        private static void GetPortValueFromFile(
            List<string> values, int numPort, int numSSL,
            CameraBase camera,
            ref Dictionary<string, AdminDataSet> setData)
        {
            if (0 <= numPort)
            {
                AdminDataSet data = new AdminDataSet { Name = "ia00", Value = values[numPort], DataType = "hport", SetFlag = true };
                if (0 <= numSSL && values[numSSL] == "1")
                {
                    data.Name = "ia05";
                    data.DataType = "hsport";
                }
                if (!CheckData.IsValidValue(data)
                    && !String.IsNullOrEmpty(values[numPort]))
                {
                    data.SetFlag = false;
                }
                setData.Add(data.Name, data);
            }
        }

        /// <summary>
        /// Handling for delegate "Close"
        /// </summary>
        public void OnClose()
        {
            if (CloseEvent != null)
            {
                CloseEvent();
            }

            //後始末
            CloseEvent = null;
        }

        /// <summary>
        /// Close the window.
        /// </summary>
        public void WindowClose()
        {
            OnClose();
        }

        #endregion method
    }
}
