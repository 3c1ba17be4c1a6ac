/*
 * Processes a camera's reply to the information request, checks which credentials a camera
 * accepts, and finds its MAC address, all working through the shared CamData record and the
 * HttpProt connection. AdminGetCompleted first verifies that the reported MAC matches the stored
 * UUID. It then copies the reply items into CamData, chooses between wired and wireless addresses,
 * fetches a thumbnail, and reports through InitializeSettingCompleted. Failures go through
 * AdminException, which can also mark the camera offline. ChkAuth tries the user/password
 * candidates built by the common-user helpers, and HttpProtocolForCameraMgr wraps each request so
 * its outcome updates the owning camera's CameraStatus and notifies ModifyCameraToList.
 */
using System;
using Selnevel.Common.NetWork;
using System.Net;
using System.IO;
using System.IO.Compression;
using Selnevel.Common.NetWork.AdminSet;
using Selnevel.CameraMgrProc.Data;
using Selnevel.CameraMgrProc.Utilities.ExceptionHandling;
using Selnevel.CameraMgrProc.Utilities.Log;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.Utilities.NetworkCmd;
using Selnevel.CameraMgrProc.Camera.Data;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using System.Linq;
using System.Windows.Forms;
using System.Web.Security;
using System.Windows.Media.Imaging;
using Microsoft.VisualBasic.Devices;

namespace Selnevel.CameraMgrProc.Camera.Base
{
    /// <summary>
    /// This class provides the base class of CameraMain class.
    /// </summary>
    /// <remarks></remarks>
    public partial class CameraBase
    {
        #region Event handler (Callback method)
        /// <summary>
        /// Completion notification of initialized setting.
        /// </summary>
        /// <param name="code">Return code</param>
        /// <remarks></remarks>
        private void AdminGetCompleted(AdminSetManager.Code code, string[] items, string[] values)
        {
            // The process-wide confirmation flag is reset whenever the SSL check flag is set,
            // before any result code is looked at.
            if (IsSSLChecked)
            {
                CameraMgrProc.notDiplayConfirm = false;
            }
            // Only RetNrml and ErrForbidden lead on to the parsing below; every other code ends
            // here through AdminException without touching CamData.
            if (code != AdminSetManager.Code.RetNrml && code != AdminSetManager.Code.ErrForbidden)
            {
                AdminException(code);
                return;
            }

            #region Mac duplicate check
            try
            {
                // The MAC reply is turned into two UUID strings and compared with the stored Uuid.
                // A camera without a MAC item, or with an empty stored Uuid, passes this check. A
                // mismatch means the address now answers with a different MAC.
                var macItems = items.ToList();
                int macIndex = macItems.IndexOf(AdminSetManagerForCameraMgr.ADMIN_MAC_PARAM);
                if (macIndex >= 0)
                {
                    string macAddress = values[macIndex];
                    string uuid1 = "";
                    Utils.GetUuidStr(macAddress, ref uuid1);
                    string uuid2 = "";
                    // The second call passes false, so the stored Uuid is accepted in either of
                    // the two forms GetUuidStr produces.
                    Utils.GetUuidStr(macAddress, ref uuid2, false);
                    if (CamData.Uuid != uuid1 && CamData.Uuid != uuid2)
                    {
                        if (!string.IsNullOrEmpty(CamData.Uuid))
                        {
                            // During a camera search the mismatch is flagged and reported as
                            // ErrInvalidAddress. Otherwise it is reported as Error, which
                            // AdminException also turns into an offline status.
                            if (CameraMgrProc.IsCameraSearching)
                            {
                                CameraMgrProc.IsFoundInvalidAddressCamera = true;
                                code = AdminSetManager.Code.ErrInvalidAddress;
                                if (InitializeSettingCompleted != null)
                                {
                                    InitializeSettingCompleted(this, code);
                                    return;
                                }
                            }
                            else
                            {
                                code = AdminSetManager.Code.Error;
                                AdminException(code);
                                return;
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any exception in this check, such as a values array shorter than items, is
                // reported as Error.
                code = AdminSetManager.Code.Error;
                AdminException(code);
                return;
            }
            #endregion
            // isLlEnalbed starts true, so IPv6 items are accepted unless ADMIN_USEIPV6_PARAM has
            // already been seen with a value other than 1.
            bool isLlEnalbed = true;
            // Wireless items only have their positions recorded here. They are resolved after the
            // loop, once the wireless mode item and the wired addresses are known, whatever order
            // the items came in.
            int ipv6WirelessIndex = -1;
            int ipv4WirelessIndex = -1;
            int subnetMaskWirelessIndex = -1;
            int useIpv6WirelessParamIndex = -1;
            int ipv6WirelessLinkLocalIndex = -1;
            int ipv4WirelessDefaultGatewayIndex = -1;
            int ipv4WirelessDhcpIndex = -1;

            // ワイヤレスモード時の設定値
            int useWirelessIndex = -1;

            // Both flags start true and are cleared whenever a wired address of that family is
            // stored.
            CamData.IsWirelessIPv4Address = true;
            CamData.IsWirelessIPv6Address = true;

            try
            {
                // newAddress and portNum are read before any reply value is applied, so they
                // describe the camera as it was known before this reply.
                var newAddress = CamData.GetValidIPAddress();
                int portNum = CamData.PortNum;

                for (int j = 0; j < items.Length; j++)
                {
                    // Reply names are matched exactly, except ADMIN_IPV6_PARAM and
                    // ADMIN_IPV6_WIRELESS_LINK_LOCAL_PARAM, which are matched by prefix. Unknown
                    // names are ignored.
                    if (items[j].Equals(AdminSetManagerForCameraMgr.ADMIN_CAMERANAME_PARAM))
                    {
                        // Camera name
                        CamData.CameraName = values[j];
                    }
                    else if (items[j].Equals(AdminSetManagerForCameraMgr.ADMIN_CAMERANAME_MULTI_PARAM))
                    {
                        // Camera name
                        CamData.CameraNameMulti = values[j];
                    }
                    else if (items[j].Equals(AdminSetManagerForCameraMgr.ADMIN_MODELNAME_PARAM))
                    {
                        // Model name
                        CamData.ModelName = values[j];
                    }
                    else if (items[j].Equals(AdminSetManagerForCameraMgr.ADMIN_MAC_PARAM))
                    {
                        // MAC address
                        CamData.MacAddress =values[j];
                    }
                    else if (items[j].Equals(AdminSetManagerForCameraMgr.ADMIN_SERIAL_PARAM))
                    {
                        // Serial number
                        CamData.SerialNumber = values[j];
                    }
                    else if (items[j].Equals(AdminSetManagerForCameraMgr.ADMIN_BUILD_PARAM))
                    {
                        //  build No.
                        CamData.BuildNo = values[j];
                    }
                    else if (items[j].Equals(AdminSetManagerForCameraMgr.ADMIN_FIRMVERSION_PARAM))
                    {
                        // The version is stored without the FIRMVERSION_PREFIX text and the spaces
                        // around it. Together with the hardware ID it then decides IsFTP.
                        CamData.FirmVersion = values[j].Replace(AdminSetManagerForCameraMgr.FIRMVERSION_PREFIX, string.Empty);
                        CamData.FirmVersion = CamData.FirmVersion.Trim();
                        IsFTP = CameraFactory.DistributeProtocol(CamData.HWID, CamData.FirmVersion);
                    }
                    else if (items[j].Equals(AdminSetManagerForCameraMgr.ADMIN_HTTP_PORT_PARAM))
                    {
                        // Convert.ToInt32 throws on a non-numeric value; that ends the loop, is
                        // caught below, and leaves later items unparsed.
                        CamData.HttpPortNum = Convert.ToInt32(values[j]);
                    }
                    else if (items[j].Equals(AdminSetManagerForCameraMgr.ADMIN_HTTPS_PORT_PARAM))
                    {
                        CamData.HttpsPortNum = Convert.ToInt32(values[j]);
                    }
                    else if (items[j].Equals(AdminSetManagerForCameraMgr.ADMIN_USE_WIRED))
                    {
                        CamData.IsEnableWiredLAN = Convert.ToInt32(values[j]) == 1;
                    }
                    else if (items[j].Equals(AdminSetManagerForCameraMgr.ADMIN_IPV4_USE_DHCP))
                    {
                        CamData.IsUseIPv4DHCP = Convert.ToInt32(values[j]) == 1;
                    }
                    else if (items[j].Equals(AdminSetManagerForCameraMgr.ADMIN_IPV4_PARAM))
                    {
                        // A static wired IPv4 address is kept only when DHCP is off, which needs
                        // ADMIN_IPV4_USE_DHCP to come earlier in items. With DHCP on,
                        // ADMIN_IPV4_DHCP_PARAM supplies the address instead.
                        if (CamData.IsUseIPv4DHCP == false)
                        {
                            CamData.IPv4Address = values[j];
                            CamData.IsWirelessIPv4Address = false;
                        }
                    }
                    else if (items[j].Equals(AdminSetManagerForCameraMgr.ADMIN_SUBNET_MASK))
                    {
                        CamData.SubnetMask = values[j];
                    }
                    else if (items[j].Equals(AdminSetManagerForCameraMgr.ADMIN_USEIPV6_PARAM))
                    {
                        // IPv6と共用
                        if (String.IsNullOrEmpty(CamData.IPv6Address))
                        {
                            // IPv6 items only fill an empty IPv6Address, so the first usable IPv6
                            // item wins. A value other than 1 here leaves the address empty and
                            // makes the later IPv6 items skip it.
                            isLlEnalbed = Convert.ToInt32(values[j]) == 1;
                            if (isLlEnalbed == false)
                            {
                                CamData.IPv6Address = string.Empty;
                                CamData.IsWirelessIPv6Address = false;
                            }
                        }
                    }
                    else if (items[j].StartsWith(AdminSetManagerForCameraMgr.ADMIN_IPV6_PARAM))
                    {
                        // IPv6と共用
                        if (String.IsNullOrEmpty(CamData.IPv6Address))
                        {
                            // Each numbered ADMIN_IPV6_PARAM item is tried in turn. Only a
                            // link-local value starting with fe80:: is taken, and it is wrapped in
                            // brackets so it can serve as a URL host.
                            if (isLlEnalbed == true && values[j] != null && values[j].StartsWith("fe80::"))
                            {
                                CamData.IPv6Address = "[" + values[j] + "]";
                                CamData.IsWirelessIPv6Address = false;
                            }
                        }
                    }
                    else if (items[j].Equals(AdminSetManagerForCameraMgr.ADMIN_AUTO_IP_PARAM))
                    {
                        if (values[j] != null)
                        {
                            CamData.AutoIP = values[j];
                        }
                    }
                    else if (items[j].Equals(AdminSetManagerForCameraMgr.ADMIN_USE_AUTO_IP_PARAM))
                    {
                        if (values[j] != null)
                        {
                            // A value other than 1 clears any auto IP already taken from
                            // ADMIN_AUTO_IP_PARAM, which the request list places before this item.
                            if (Convert.ToInt32(values[j]) != 1)
                            {
                                CamData.AutoIP = string.Empty;
                            }
                        }
                    }
                    else if (items[j].Equals(AdminSetManagerForCameraMgr.ADMIN_IPV6_LINK_LOCAL_PARAM))
                    {
                        // IPv6と共用
                        if (String.IsNullOrEmpty(CamData.IPv6Address))
                        {
                            if (isLlEnalbed == true && values[j] != null)
                            {
                                // This item needs no fe80:: prefix: any non-null value is taken
                                // while IPv6 is enabled and no address has been stored yet.
                                CamData.IPv6Address = "[" + values[j] + "]";
                                CamData.IsWirelessIPv6Address = false;
                            }
                        }
                    }
                    else if (items[j].Equals(AdminSetManagerForCameraMgr.ADMIN_IPV4_DEFAULT_GATEWAY))
                    {
                        CamData.IPv4DefaultGateway = values[j];
                    }
                    else if (items[j].Equals(AdminSetManagerForCameraMgr.ADMIN_IPV4_DHCP_PARAM))
                    {
                        if (CamData.IsUseIPv4DHCP)
                        {
                            if (values[j] != null)
                            {
                                CamData.IPv4Address = values[j];
                                CamData.IsWirelessIPv4Address = false;
                            }
                        }
                    }
                    else if (items[j].Equals(AdminSetManagerForCameraMgr.ADMIN_MULTILANGUAGE_PARAM))
                    {
                        MultiLanguage = values[j];
                    }
                    // ワイヤレスモード取得
                    else if (items[j].Equals(AdminSetManagerForCameraMgr.ADMIN_USE_WIRELESS))
                    {
                        // Only the position is recorded, because whether wireless is in use
                        // decides what the other wireless items mean.
                        useWirelessIndex = j;
                    }
                    else if (items[j].Equals(AdminSetManagerForCameraMgr.ADMIN_IPV4_WIRELESS_USE_DHCP))
                    {
                    }
                    // ワイヤレスモードでのIPv4Address
                    else if (items[j].Equals(AdminSetManagerForCameraMgr.ADMIN_IPV4_WIRELESS_PARAM))
                    {
                        ipv4WirelessIndex = j;
                    }
                    // ワイヤレスモードでのSubnetMask
                    else if (items[j].Equals(AdminSetManagerForCameraMgr.ADMIN_SUBNET_MASK_WIRELESS))
                    {
                        subnetMaskWirelessIndex = j;
                    }
                    // ワイヤレスモードでのIPv6アドレス取得の処理
                    else if (items[j].Equals(AdminSetManagerForCameraMgr.ADMIN_USEIPV6_WIRELESS_PARAM))
                    {
                        useIpv6WirelessParamIndex = j;
                    }
                    else if (items[j].Equals(AdminSetManagerForCameraMgr.ADMIN_IPV6_WIRELESS_PARAM))
                    {
                        ipv6WirelessIndex = j;
                    }
                    else if (items[j].StartsWith(AdminSetManagerForCameraMgr.ADMIN_IPV6_WIRELESS_LINK_LOCAL_PARAM))
                    {  // ワイヤレスモードでの(IPv6)
                        ipv6WirelessLinkLocalIndex = j;
                    }
                    // ワイヤレスモードでのIPv4デフォルトゲートウェイ
                    else if (items[j].Equals(AdminSetManagerForCameraMgr.ADMIN_IPV4_WIRELESS_DEFAULT_GATEWAY))
                    {
                        ipv4WirelessDefaultGatewayIndex = j;
                    }
                    // ワイヤレスモードでIPv4 DHCP設定
                    else if (items[j].Equals(AdminSetManagerForCameraMgr.ADMIN_IPV4_WIRELESS_DHCP_PARAM))
                    {
                        ipv4WirelessDhcpIndex = j;
                    }
                }
                // ワイヤレスモードだったら1,無線IPv4を表示する
                Func<int, string> ipv4Wireless = (index =>
                {
                    string wirelessAddress = "";
                    // The wireless address is returned whenever wireless mode is 1 and the item
                    // has a value. It replaces the wired IPv4 address, gateway and mask only when
                    // no wired address was parsed, or when the wired one fails a ping that the
                    // wireless one answers, each ping given a wait of 120. The gateway and mask
                    // are read at their recorded indexes, so those items must be present whenever
                    // the address is.
                    if (useWirelessIndex != -1 && Convert.ToInt32(values[useWirelessIndex]) == 1)
                    {
                        if (index != -1 && !string.IsNullOrEmpty(values[index]))
                        {
                            wirelessAddress = values[index];
                            int waitTime = 120;
                            // 有線用にIPv4アドレスが取得できていない場合かワイヤレスIPv4アドレスがネットワークにつながらない場合。
                            if (string.IsNullOrEmpty(CamData.IPv4Address) || 
                                (PingCmd.IsSendPing(CamData.IPv4Address, waitTime) == false &&
                            PingCmd.IsSendPing(values[index], waitTime) == true))
                            {
                                CamData.IPv4Address = values[index];
                                CamData.IPv4DefaultGateway = values[ipv4WirelessDefaultGatewayIndex];
                                CamData.SubnetMask = values[subnetMaskWirelessIndex];
                                CamData.IsWirelessIPv4Address = true;
                                return wirelessAddress;
                            }
                        }
                    }
                    return wirelessAddress;
                });
                // The DHCP wireless address is tried before the fixed one; if the first call
                // replaced IPv4Address, the second call compares against that wireless address.
                // Both return values feed the IPv4AddressFirst comparison below.
                var ipv4WirelessDhcp = ipv4Wireless(ipv4WirelessDhcpIndex);
                var ipv4WirelessFixed = ipv4Wireless(ipv4WirelessIndex);

                // ワイヤレスモードだったら1,無線IPv6を表示する
                Func<int, string> ipv6Wireless = (index =>
                {
                    string wirelessAddress = "";
                    // Wireless IPv6 also needs the wireless IPv6 enable item to be 1. Here the
                    // mode item is compared as the string "1" instead of being converted.
                    if (useWirelessIndex != -1 && values[useWirelessIndex] == "1" &&
                        useIpv6WirelessParamIndex != -1 && Convert.ToInt32(values[useIpv6WirelessParamIndex]) == 1)
                    {
                        if (index != -1 && !string.IsNullOrEmpty(values[index]))
                        {
                            wirelessAddress = values[index];
                            int waitTime = 120;
                            // 有線用にIPv6アドレスが取得できていない場合かワイヤレスIPv6アドレスがネットワークにつながらない場合。
                            if (string.IsNullOrEmpty(CamData.IPv6Address) || 
                                (PingCmd.IsSendPing(CamData.IPv6Address, waitTime) == false &&
                            PingCmd.IsSendPing(values[index], waitTime) == true))
                            {
                                CamData.IPv6Address = "[" + values[index] + "]";
                                CamData.IsWirelessIPv6Address = true;
                                return wirelessAddress;
                            }
                        }
                    }
                    return wirelessAddress;
                });
                // The return values are not kept, because only the CamData updates matter for
                // IPv6.
                ipv6Wireless(ipv6WirelessIndex);
                ipv6Wireless(ipv6WirelessLinkLocalIndex);

                // Set IPv4AddressFirst and PortNumFirst
                if (string.IsNullOrEmpty(CamData.IPv4AddressFirst))
                {  // enter this route camera switched by ip category.
                    // On the first pass this is skipped when the camera was reached at its
                    // reported IPv6 address. Otherwise the earlier address and port are remembered
                    // when that address matches none of the four reported IPv4 forms, or when
                    // PortNumForList differs from the earlier port.
                    if (CamData.IPv6Address != newAddress)
                    {
                        if ((CamData.IPv4Address != newAddress && CamData.AutoIP != newAddress &&
                                ipv4WirelessDhcp != newAddress && ipv4WirelessFixed != newAddress) ||
                            CamData.PortNumForList != portNum)
                        {
                            // Camerainfo of oldAdrress was stored to IPv4AddressFirst and PortNumFirst.
                            CamData.IPv4AddressFirst = newAddress;
                            CamData.PortNumFirst = portNum;
                        }
                    }
                }
                else
                {  //执行一度以上  
                    // Once they are remembered, the stored address and port are cleared when the
                    // camera again reports that address in any of the four IPv4 forms and its list
                    // port equals the stored port. For example, stored address X with port 80 is
                    // cleared by a reply that reports X as AutoIP while PortNumForList is 80.
                    if ((CamData.IPv4Address == CamData.IPv4AddressFirst || CamData.AutoIP == CamData.IPv4AddressFirst ||
                            ipv4WirelessDhcp == CamData.IPv4AddressFirst || ipv4WirelessFixed == CamData.IPv4AddressFirst) &&
                        CamData.PortNumForList == CamData.PortNumFirst)
                    {
                        // enter this route camera switchd ip address.
                        // Deleted IPv4AddressFirst and PortNumFirst.
                        CamData.IPv4AddressFirst = string.Empty;
                        CamData.PortNumFirst = 0;
                    }
                }
            }
            catch (System.Exception)
            {
                // A parsing exception stops the loop and leaves CamData partly updated; the
                // thumbnail fetch still runs.
                code = AdminSetManager.Code.ErrGetVal;
            }

            #region ThumbNail
            // thumbLock serialises thumbnail fetches. Connect and the Disconnect in finally
            // bracket the single small JPEG request.
            lock (thumbLock)
            {
                try
                {
                    Connect();
                    RequestSettings reqSettingsData = new RequestSettings();
                    GetSmallImage("/-wvhttp-01-/image.cgi?v=jpg:160x120", reqSettingsData);
                    // An empty or missing body leaves the previous thumbnail in place. Exceptions
                    // are only logged, so completion is still reported.
                    if (reqSettingsData.ContentData != null && reqSettingsData.ContentData.Length > 0)
                    {
                        BitmapImage img = new BitmapImage();
                        if (img != null)
                        {
                            img.BeginInit();
                            // OnLoad makes EndInit read the whole stream at once, and Freeze lets
                            // other threads use the image held in CamData.
                            img.CacheOption = BitmapCacheOption.OnLoad;
                            img.CreateOptions = BitmapCreateOptions.None;
                            img.StreamSource = new MemoryStream(reqSettingsData.ContentData);
                            img.EndInit();
                            img.Freeze();
                        }
                        CamData.Thumbnail = img;
                    }
                }
                catch (System.Exception e)
                {
                    Log.PutLog(Log.LogLevel.INFO, 0, Log.FUNC_COMMON, "", "Get Thumbnail Exception!! " + e.Message);
                }
                finally
                {
                    Disconnect();
                }
            }
            #endregion

            // Notify to the main, if the completion notice is set.
            if (InitializeSettingCompleted != null)
            {
                InitializeSettingCompleted(this, AdminSetManager.Code.RetNrml);
            }
            return;
        }

        /// <summary>
        /// Display the message for the exception.
        /// </summary>
        /// <param name="code">Return code</param>
        /// <remarks></remarks>
        private void AdminException(AdminSetManager.Code code)
        {
            // Nothing happens when no completion handler is set. With a handler, every code is
            // reported, and Error also sets the camera offline and asks the list to refresh it.
            if (InitializeSettingCompleted != null)
            {
                InitializeSettingCompleted(this, code);

                // Change the camera status to offline on connection error.
                if (code == AdminSetManager.Code.Error)
                {
                    CameraStatus = CameraStatusType.Offline;
                    if (ModifyCameraToList != null)
                    {
                        ModifyCameraToList(this);
                    }
                }
            }
        }

        #endregion

        #region GetImage
        /// <summary>
        /// Get smaller image.
        /// </summary>
        /// <param name="command">CIG Command</param>
        /// <param name="reqSettingsData">Request data</param>
        /// <returns>0:success<br/>other:failed</returns>
        /// <remarks>Thumbnail image is got.</remarks>
        public int GetSmallImage(string command, RequestSettings reqSettingsData)
        {
            // Returns 0 on success. A missing HttpProt or a false Connect gives 301, HTTP 404
            // gives 304, HTTP 401 gives 302, and any other WebException gives 301. Other exception
            // types reach the caller.
            int result = 0;

            if (HttpProt != null)
            {
                if (reqSettingsData == null)
                {
                    // A null argument is replaced by a local object, so the body read below cannot
                    // be seen by that caller.
                    reqSettingsData = new RequestSettings();
                }

                try
                {
                    if (!HttpProt.Connect(command, reqSettingsData))
                    {
                        result = 301;
                    }

                    // The body is read even when Connect returned false.
                    reqSettingsData.ContentData = HttpProt.ReadAll();
                }
                catch (WebException e)
                {
                    if (e.Response != null)
                    {
                        if (((HttpWebResponse)e.Response).StatusCode == HttpStatusCode.NotFound)
                        {
                            result = 304;
                        }
                        else if (((HttpWebResponse)e.Response).StatusCode == HttpStatusCode.Unauthorized)
                        {
                            result = 302;
                        }
                        else
                        {
                            result = 301;
                        }
                    }
                    else
                    {
                        result = 301;
                    }
                }
            }
            else
            {
                result = 301;
            }

            return result;
        }
        #endregion
        #region ChkAuth
        public int ChkAuth()
        {
            // Returns the code of the last attempt, or 0 if an exception ends the check before any
            // attempt finishes.
            int ret = 0;
            try
            {
                Disconnect();

                //認証取得
                List<List<string>> listAdminTarget = null;
                if (CamData.UserID == AppData.CommonUserID.None)
                {
                    _ = AppData.CommonUserPriority[0];
                }
                // With no original password the candidates are common users. All three, in
                // priority order, are tried for AuthError or FactoryDefault cameras or when long
                // user names are accepted; otherwise only the root entry is tried. With an
                // original password, only the original user and password are tried.
                if (string.IsNullOrEmpty(CamData.PasswordOriginal)){
                    if (CameraStatus == CameraStatusType.AuthError || CameraStatus == CameraStatusType.FactoryDefault)
                    {
                        listAdminTarget = GetCommonUserPriorTgtID(AppData.CommonUserID.None);
                    }
                    else if (IsAcceptLongUserName == false)
                    {
                        listAdminTarget = new List<List<string>>();
                        listAdminTarget.Add(GetOldCommonUser());
                    }
                    else
                    {
                        listAdminTarget = GetCommonUserPriorTgtID(AppData.CommonUserID.None);
                    }
                }else {
                    listAdminTarget = new List<List<string>>();
                    listAdminTarget.Add(new List<string>() { CamData.UserOriginal, CamData.PasswordOriginal });
                }
                for (int i = 0; i < listAdminTarget.Count; i++)
                {
                    ConnectionData connectionData = null;
                    // The address is read again on every attempt, and TempIPaddr overrides it when
                    // set. A new HttpProt carrying this candidate is built only when none exists.
                    string ipAddress = this.CamData.GetValidIPAddress();
                    if (!string.IsNullOrEmpty(TempIPaddr)) { ipAddress = TempIPaddr; }
                    if (this.HttpProt == null)
                    {
                        connectionData = new ConnectionData
                        {
                            HostName = ipAddress + (this.CamData.PortNum != 0 ? ":" + this.CamData.PortNum : string.Empty),
                            ConnectType = (this.CamData.IsUseSSL ? ConnectionData.ConnectionType.SSL : ConnectionData.ConnectionType.Nomal),
                            UserName = listAdminTarget[i][0],
                            Password = listAdminTarget[i][1],
                            ProxyUserName = "",
                            ProxyPassword = "",
                        };
                        HttpProt = new HttpProtocolForCameraMgr(connectionData, this);
                    }
                    // Sleep(0) only gives up the rest of the thread's time slice before the
                    // request.
                    Thread.Sleep(0);
                    ret = SendURL("/-wvhttp-01-/access.cgi", null);
                    this.Disconnect();
                    // A 302 moves on to the next candidate, and 301 or 0 ends the check. Any other
                    // code also moves on, and its value is returned if no later attempt replaces
                    // it.
                    if (ret != 302)
                    {
                        if (ret == 301)
                        {
                            return ret;
                        }
                        else if (ret == 0)
                        {
                            if (string.IsNullOrEmpty(CamData.PasswordOriginal)){
                                // The accepted user's index in CommonUserList is stored as UserID
                                // only when common users were being tried.
                                CamData.UserID = GetCommonUserPriorityByUserName(listAdminTarget[i][0]);
                            }
                            return ret;
                        }
                    }
                }
            }
            catch
            {
            }
            return ret;
        }

        /// <summary>
        /// Works only with exactly three common users and returns null otherwise. The given user
        /// moves to the front while the others keep their order: with priority A, B, C, passing C
        /// gives C, A, B and passing B gives B, A, C, while None or A leaves A, B, C. Each priority
        /// value is then used as an index into CommonUserList.
        /// </summary>
        public List<List<string>> GetCommonUserPriorTgtID(AppData.CommonUserID userID)
        {
            List<List<string>> target = null;
            List<AppData.CommonUserID> priority = null;
            if (AppData.CommonUserList.Count == 3)
            {
                priority = new List<AppData.CommonUserID> 
                {
                    AppData.CommonUserPriority[0], 
                    AppData.CommonUserPriority[1], 
                    AppData.CommonUserPriority[2] 
                };
            }
            else
            {
                return target;
            }
            if (AppData.CommonUserList.Count == 3)
            {
                target = new List<List<string>> 
                { 
                    AppData.CommonUserList[0], 
                    AppData.CommonUserList[1], 
                    AppData.CommonUserList[2] 
                };
            }
            else
            {
                return target;
            }
            // 認証結果によって、共用認証ユーザーの順番を入れ替えます。
            if (userID != AppData.CommonUserID.None)
            {
                if (userID == priority[1])
                {
                    priority[1] = priority[0];
                    priority[0] = userID;
                }
                else if (userID == priority[2])
                {
                    priority[2] = priority[1];
                    priority[1] = priority[0];
                    priority[0] = userID;
                }
            }

            target = new List<List<string>> 
                {
                    AppData.CommonUserList[(int)priority[0]], 
                    AppData.CommonUserList[(int)priority[1]], 
                    AppData.CommonUserList[(int)priority[2]] 
                };
            return target;
        }

        /// <summary>
        /// Returns a new list copied from the first common user named root, or null when there is
        /// none.
        /// </summary>
        public List<string> GetOldCommonUser()
        {
            List<string> user = null;
            for (int index = 0; index < AppData.CommonUserList.Count; index++)
            {
                if (AppData.CommonUserList[index][0] == "root")
                {
                    user = new List<string>(AppData.CommonUserList[index]);
                    break;
                }
            }
            return user;
        }

        /// <summary>
        /// Uses the same order as GetCommonUserPriorTgtID, with the first root entry removed, so
        /// two candidates remain when root is among the three.
        /// </summary>
        public List<List<string>> GetCommonUserExceptOldPriorTgtID(AppData.CommonUserID userID)
        {
            List<List<string>> target = GetCommonUserPriorTgtID(userID);
            if (target != null)
            {
                for (int index = 0; index < target.Count; index++)
                {
                    if (target[index][0] == "root")
                    {
                        target.RemoveAt(index);
                        break;
                    }
                }
            }
            return target;
        }

        /// <summary>
        /// The position in CommonUserList is cast to CommonUserID, so the list order must match the
        /// enum values. An unknown name gives None.
        /// </summary>
        public AppData.CommonUserID GetCommonUserPriorityByUserName(string userName)
        {
            for (int index = 0; index < AppData.CommonUserList.Count; index++)
            {
                if (AppData.CommonUserList[index][0] == userName)
                {
                    return (AppData.CommonUserID)index;
                }
            }

            return AppData.CommonUserID.None;
        }
        #endregion

        /// <summary>
        /// Changed of the admin authentication
        /// </summary>
        /// <param name="username">User name</param>
        /// <param name="pass">Password</param>
        /// <remarks>Only one admin setup user is permitted under the specification.</remarks>
        public void ModifyAdminUser(string username, string pass)
        {
            // UserID is reset because the given credentials are no longer one of the common users.
            // A camera whose ProfileQ status is NotSupported is moved to Operational.
            this.CamData.UserID = AppData.CommonUserID.None;
            this.CamData.User = username;
            this.CamData.Password = pass;
            if (this.CamData.ProfileQStatus == CameraData.ProfileQStatusType.NotSupported)
            {
                this.CamData.ProfileQStatus = CameraData.ProfileQStatusType.Operational;
            }
        }

        #region Mac Address acquisition
        public void SetMacAddressForErrAuth()
        {
            string mac = string.Empty;

            // IPv6 is tried first because the MAC can be derived from the address itself. ARP is
            // used only when an IPv4 or auto IP is set. An empty result keeps the existing
            // MacAddress.
            if (!string.IsNullOrEmpty(CamData.IPv6Address))
            {
                mac = GenerateMacAddressFromIPv6();
            }
            else if (!string.IsNullOrEmpty(CamData.IPv4Address) || !string.IsNullOrEmpty(CamData.AutoIP))
            {
                mac = GetMacAddressByArp();
            }

            if (!string.IsNullOrEmpty(mac))
            {
                CamData.MacAddress = mac;
            }
        }

        private string GenerateMacAddressFromIPv6()
        {
            string macAddress = string.Empty;
            try
            {
                // Get an address bytes from IPv6 address.
                byte[] addressBytes = IPAddress.Parse(this.CamData.IPv6Address).GetAddressBytes();

                // Generate a mac address from an address bytes.
                byte[] macBytes = new byte[6];
                // Bytes 8–10 and 13–15 of the address form the MAC, skipping bytes 11 and 12,
                // which a modified EUI-64 interface ID inserts in the middle.
                macBytes.SetValue(addressBytes[8], 0);
                macBytes.SetValue(addressBytes[9], 1);
                macBytes.SetValue(addressBytes[10], 2);
                macBytes.SetValue(addressBytes[13], 3);
                macBytes.SetValue(addressBytes[14], 4);
                macBytes.SetValue(addressBytes[15], 5);

                // Identify a U/L bit.
                char[] bitmapBuf = (Enumerable.Repeat('0', 8)).ToArray();
                // The first byte is padded to eight binary digits so that index 6 is its 0x02 bit,
                // the universal/local bit, which is then inverted. For example, 0x02 gives
                // "00000010", index 6 flips to '0', and the byte becomes 0x00.
                char[] macBuf = Convert.ToString(macBytes[0], 2).ToCharArray();
                int macIndex = bitmapBuf.Length - macBuf.Length;
                macBuf.CopyTo(bitmapBuf, macIndex);

                bitmapBuf[6] = (bitmapBuf[6] == '1') ? '0' : '1';

                // Reverse the U/L bit
                string macBufStr = new string(bitmapBuf);
                macBytes.SetValue(Convert.ToByte(macBufStr, 2), 0);

                // The output is uppercase hex pairs joined by colons. Any failure, such as a value
                // that does not parse, gives an empty string.
                macAddress = BitConverter.ToString(macBytes).Replace("-", ":");
            }
            catch (System.Exception)
            {
                macAddress = string.Empty;
            }
            return macAddress;
        }
        private string GetMacAddressByArp()
        {
            string macAddress = string.Empty;
            try
            {
                byte[] macBytes = new byte[6];
                int macLength = macBytes.Length;
                // BitConverter reinterprets the four address bytes in their memory order, so the
                // int carries them as laid out rather than as a numeric address.
                int ipAddress = BitConverter.ToInt32(IPAddress.Parse(this.CamData.GetValidIPAddress(true, false)).GetAddressBytes(), 0);

                // Get the MAC address from cache, which was received by ARP.
                uint ret = ArpCmd.SendARP(ipAddress, 0, macBytes, ref macLength);
                // Only a return of 0 is treated as success. Any other value, or an exception,
                // leaves the MAC empty, and exceptions are also passed to
                // ExceptionHandling.OnException.
                if (ret == 0)
                {
                    macAddress = string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}",
                        macBytes[0], macBytes[1], macBytes[2], macBytes[3], macBytes[4], macBytes[5]);
                }
            }
            catch (System.Exception e)
            {
                ExceptionHandling.OnException(e);
                macAddress = string.Empty;
            }

            return macAddress;
        }
        #endregion

        private static object transferLock = new object();

        public class AdminSetManagerForCameraMgr : AdminSetManager
        {
            public AdminSetManagerForCameraMgr(ConnectionData connectData)
                : base(connectData, true)
            {
            }

            public void GetCameraInfo()
            {
                // The comma list is split into request names. AdminGetCompleted matches replies
                // against the constants below, and ADMIN_IPV6_PARAM by prefix covers the numbered
                // ca22 items.
                base.Get(ADMIN_CAMERAINFORMATION_PARAM.Split(','));
            }

            /// <summary>
            /// Order matters for AdminGetCompleted when replies keep it: ca01 comes before ca02 and
            /// ca31, ca20 before the ca22 items and ca40, and ca30 before ca34.
            /// </summary>
            private static readonly string ADMIN_CAMERAINFORMATION_PARAM = "db01-0,db02-0,ra00,ra02,ra12,ra13,ra01,ia00,ia05,ca00,ca01,ca02,ca03,ca20,ca22-0,ca22-1,ca22-2,ca22-3,ca22-4,ca22-5,ca30,ca34,ca40,cc01,ca31,ch00,ch01,ch02,ch03,ch20,ch22,ch40,cc03,ch31,ra11";
            public static readonly string ADMIN_CAMERANAME_PARAM = "db01-0";
            public static readonly string ADMIN_CAMERANAME_MULTI_PARAM = "db02-0";
            public static readonly string ADMIN_MODELNAME_PARAM = "ra00";
            public static readonly string ADMIN_MAC_PARAM = "ra02";
            public static readonly string ADMIN_SERIAL_PARAM = "ra12";
            public static readonly string ADMIN_BUILD_PARAM = "ra13";
            public static readonly string ADMIN_FIRMVERSION_PARAM = "ra01";
            public static readonly string ADMIN_HTTP_PORT_PARAM = "ia00";
            public static readonly string ADMIN_HTTPS_PORT_PARAM = "ia05";
            public static readonly string ADMIN_USE_WIRED = "ca00";
            public static readonly string ADMIN_IPV4_USE_DHCP = "ca01";
            public static readonly string ADMIN_IPV4_PARAM = "ca02";
            public static readonly string ADMIN_SUBNET_MASK = "ca03";
            public static readonly string ADMIN_USEIPV6_PARAM = "ca20";
            public static readonly string ADMIN_IPV6_PARAM = "ca22";
            public static readonly string ADMIN_AUTO_IP_PARAM = "ca30";
            public static readonly string ADMIN_USE_AUTO_IP_PARAM = "ca34";
            public static readonly string ADMIN_IPV6_LINK_LOCAL_PARAM = "ca40";
            public static readonly string ADMIN_IPV4_DEFAULT_GATEWAY = "cc01";
            public static readonly string ADMIN_IPV4_DHCP_PARAM = "ca31";
            public static readonly string ADMIN_USE_WIRELESS = "ch00";
            public static readonly string ADMIN_IPV4_WIRELESS_USE_DHCP = "ch01";
            public static readonly string ADMIN_IPV4_WIRELESS_PARAM = "ch02";
            public static readonly string ADMIN_SUBNET_MASK_WIRELESS = "ch03";
            public static readonly string ADMIN_USEIPV6_WIRELESS_PARAM = "ch20";
            public static readonly string ADMIN_IPV6_WIRELESS_PARAM = "ch22";
            public static readonly string ADMIN_IPV6_WIRELESS_LINK_LOCAL_PARAM = "ch40";
            public static readonly string ADMIN_IPV4_WIRELESS_DEFAULT_GATEWAY = "cc03";
            public static readonly string ADMIN_IPV4_WIRELESS_DHCP_PARAM = "ch31";
            public static readonly string ADMIN_MULTILANGUAGE_PARAM = "ra11";
            public static readonly string FIRMVERSION_PREFIX = "Ver.";
        }

        public class HttpProtocolForCameraMgr : HttpProtocol
        {
            public HttpProtocolForCameraMgr(ConnectionData connectionData, CameraBase parent = null)
                : base(connectionData)
            {
                holder = parent;
            }

            public bool Connect(string command, RequestSettings reqSettingsData)
            {
                bool result = false;

                try
                {
                    // Specify an authenticate method for camera.
                    if (reqSettingsData != null)
                    {
                        // Both authentication methods are forced to Digest for every request
                        // through this wrapper, replacing any values the caller set.
                        reqSettingsData.AuthenticMethodForCamera = RequestSettings.AuthenticMethodType.Digest;
                        reqSettingsData.AuthenticMethodForProxy = RequestSettings.AuthenticMethodType.Digest;
                    }

                    result = base.Connect(command, reqSettingsData);

                    // This runs whenever base.Connect returns without throwing, even when it
                    // returns false. The camera is promoted to Online only if it is not already
                    // Online, OnlineError or FactoryDefault, and only for commands without wvlog
                    // or wvdata in them. A FactoryDefault held in tempCameraStatus wins over
                    // Online.
                    if (holder != null && (holder.CameraStatus != CameraStatusType.Online &&
                                            holder.CameraStatus != CameraStatusType.OnlineError &&
                                            holder.CameraStatus != CameraStatusType.FactoryDefault))
                    {
                        // When the connection succeed, change the camera status to online.
                        int logCheck = command.IndexOf("wvlog");
                        int DataCheck = command.IndexOf("wvdata");
                        if ((logCheck < 0) && (DataCheck < 0))
                        {
                            holder.CameraStatus = CameraStatusType.Online;
                            if (holder.tempCameraStatus == CameraStatusType.FactoryDefault)
                            {
                                holder.CameraStatus = holder.tempCameraStatus;
                            }
                            if (holder.ModifyCameraToList != null)
                            {
                                holder.ModifyCameraToList(holder);
                            }
                        }
                    }
                }
                catch (WebException e)
                {
                    // A 404 leaves the status unchanged, a 401 sets AuthError, and any other
                    // response or no response sets Offline. The list is told of each change, and
                    // the exception is rethrown so callers such as GetSmallImage can map it to
                    // their result codes.
                    if (e.Response != null)
                    {
                        if (((HttpWebResponse)e.Response).StatusCode == HttpStatusCode.NotFound)
                        {

                        }
                        else if (((HttpWebResponse)e.Response).StatusCode == HttpStatusCode.Unauthorized)
                        {
                            if (holder != null)
                            {
                                holder.CameraStatus = CameraStatusType.AuthError;
                                if (holder.ModifyCameraToList != null)
                                {
                                    holder.ModifyCameraToList(holder);
                                }
                            }
                        }
                        else
                        {
                            if (holder != null)
                            {
                                holder.CameraStatus = CameraStatusType.Offline;
                                if (holder.ModifyCameraToList != null)
                                {
                                    holder.ModifyCameraToList(holder);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (holder != null)
                        {
                            holder.CameraStatus = CameraStatusType.Offline;
                            if (holder.ModifyCameraToList != null)
                            {
                                holder.ModifyCameraToList(holder);
                            }
                        }
                    }
                    throw e;
                }

                return result;
            }

            public void Disconnect()
            {
                base.Disconnect();
            }

            public string ReadAllString()
            {
                return base.ReadAllString();
            }

            public Byte[] ReadAll()
            {
                return base.ReadAll();
            }
            /// <summary>
            /// The camera whose status this connection updates; when it is null, no status changes
            /// are made.
            /// </summary>
            protected CameraBase holder { get; set; }
        }

        public enum CameraCertStatusType
        {
            None = -1,
            CertNormal = 0,
            CertOK = 16,
            CertError = 32,
        }

        #region Camera Information Item

        /// <summary>
        /// An enumeration for items of camera information.
        /// </summary>
        public enum CameraInformation
        {
            Uuid,
            GroupName,
            CameraName,
            CameraStatus,
            SettingStatus,
            IPv4Address,
            AutoIP,
            IPv6Address,
            ModelName,
            FirmVersion,
            SerialNumber,
            MacAddress,
            Password,
            PortNum,
            IsUseSSL,
            Notes,
            BuildNo,
            BkupFilePath,
            Hwid,
            SubnetMask,
            IPv4DefaultGateway,
            FwupFilePath,
            IsFirmReset,
            User,
            IsUseIPv4DHCP,
            IPv4AddressFirst,
            PortNumFirst,
            CameraNameMulti,
        }
        #endregion
    }
}
