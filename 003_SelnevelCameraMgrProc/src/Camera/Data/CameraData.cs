/*
 * Holds the connection and maintenance state of one camera (addresses, ports, credentials,
 * firmware and backup paths, and profile status) and chooses which of its addresses to talk to.
 * GetValidIPAddress is the main path. It tries candidate addresses through the private Can and Is
 * helpers, which share the chosen address in enableIPAddress and the time of that choice in
 * getValidIPAddressTime. PortNum builds on the address it returns. Several getters fall back to
 * other data: User and Password to AppData.CommonUserList, and IsUseIPv4DHCP and PasswordString to
 * ProfileQStatus. Setting FirmVersion makes an attached parent camera reload, and the copy
 * constructor assigns parentCamera after FirmVersion, so copying never triggers that reload.
 */
using System;
using System.Linq;
using Selnevel.CameraMgrProc.Data;
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.Utilities.NetworkCmd;
using Selnevel.CameraMgrProc.Utilities.CheckData;

namespace Selnevel.CameraMgrProc.Camera.Data
{
    /// <summary>
    /// カメラ情報(対カメラ操作に必要な情報です)
    /// </summary>
    public class CameraData
    {
        /// <summary>IPv6アドレス</summary>
        private string _IPv6Address;

        /// <summary>IPv4 DHCP自動取得フラグ</summary>
        private bool isUseIPv4DHCP;
        
        /// <summary>カメラのUUID</summary>
        public string Uuid { get; set; }
        /// <summary>カメラのMacアドレス</summary>
        public string MacAddress { get; set; }
        /// <summary>カメラ名のキー番号</summary>
        public string CameraName { get; set; }
        /// <summary>ResourceManagerのキー番号</summary>
        public string CameraNameMulti { get; set; }
        /// <summary>有線LAN制御設定(true:有効 false:無効)</summary>
        public bool IsEnableWiredLAN { get; set; }
        /// <summary>IPv4アドレス</summary>
        public string IPv4Address { get; set; }
        /// <summary>マルチカメラ用のIPv4アドレス</summary>
        public string IPv4AddressFirst { get; set; }
        /// <summary>サブネットマスク</summary>
        public string SubnetMask { get; set; }
        /// <summary>ゲートウェイアドレス</summary>
        public string IPv4DefaultGateway { get; set; }
        /// <summary>
        /// IPv6アドレス
        /// (IPアドレス[2001:0db8:0000:0000:0000:ffff:1234:5678]/
        ///            [fe80::0db8:0000:0000:0000:ffff:1234:5678%6])
        /// </summary>
        public string IPv6Address
        {
            get
            {
                return _IPv6Address;
            }
            set
            {
                // A rejected value is stored as an empty string, while null or empty input is
                // stored as given. The checks run on a lower-cased copy, but the value is stored
                // in its original casing.
                string ipv6Address = value;

                // The bracket checks use first occurrences: '[' must be the first character and
                // the first ']' must be the last character, so any ']' before the end rejects the
                // value.
                if (!string.IsNullOrEmpty(value))
                {
                    // [で始められていなかったら、ダメ
                    if (value.IndexOf("[") != 0)
                    {
                        _IPv6Address = "";
                        return;
                    }
                    // ]で終わられてなかったら、ダメ
                    if (value.IndexOf("]") != value.Length - 1)
                    {
                        _IPv6Address = "";
                        return;
                    }

                    // クオーテーションがないときはダメ
                    if (value.IndexOf(":") < 0)
                    {
                        _IPv6Address = "";
                        return;
                    }
                    // 大文字を小文字に変換
                    string lowerIPv6 = value.ToLower();
                    // 16進数と「:」と「[」と「]」と%以外が含まれていたら、ダメ
                    for (int i = 0; i < lowerIPv6.Length; i++)
                    {
                        char target = lowerIPv6[i];
                        // The accepted characters also include '/'. Any other character, such as
                        // 'g' or a space, rejects the whole value.
                        if ((('0' <= target) && (target <= '9'))
                            || (('a' <= target) && (target <= 'f'))
                            || (':' == target) || ('[' == target) || (']' == target)
                            || ('%' == target)
                            || ('/' == target))
                        {
                            continue;
                        }
                        _IPv6Address = "";
                        return;
                    }
                    // The zone index and everything after it are dropped, and the bracket is
                    // closed again, so "[fe80::1%6]" is stored as "[fe80::1]".
                    if (ipv6Address.Contains('%'))
                    {
                        int percent = ipv6Address.IndexOf('%');
                        ipv6Address = ipv6Address.Substring(0, percent) + "]";
                    }
                }
                _IPv6Address = ipv6Address;
            }
        }
        /// <summary>無線LAN経由のIPv4アドレス</summary>
        public bool IsWirelessIPv4Address { get; set; }
        /// <summary>無線LAN経由のIPv6アドレス</summary>
        public bool IsWirelessIPv6Address { get; set; }
        /// <summary>カメラのシリアル番号</summary>
        public string SerialNumber { get; set; }
        /// <summary>カメラのモデル名</summary>
        public string ModelName { get; set; }
        /// <summary>AutoIP</summary>
        public string AutoIP { get; set; }

        /// <summary>カメラのファームウェアバージョン</summary>
        private string _firmVersion { get; set; }
        public string FirmVersion
        {
            get
            {
                return _firmVersion;
            }
            set
            {
                // ファームウェアバージョン更新後に実行する処理
                _firmVersion = value;
                // The reload and ExchangeProc run only when a parent camera is attached. In
                // InitializeData and in the copy constructor, parentCamera is still null when
                // FirmVersion is assigned, so building an object never reaches this branch.
                if (this.parentCamera != null)
                {
                    this.parentCamera.ReloadXml();
                    this.parentCamera.ExchangeProc();
                }
            }
        }
        /// <summary>カメラのビルド番号</summary>
        public string BuildNo { get; set; }
        /// <summary>IPアドレス取得開始時メソッド呼出し時間</summary>
        private DateTime getValidIPAddressTime { get; set; }
        /// <summary>地問い合わせが有効となっているIPアドレス</summary>
        private string enableIPAddress { get; set; }
        /// <summary>コンフィグレーションファイルに設定されているユーザー</summary>
        public AppData.CommonUserID UserID { get; set; }
        /// <summary>ユーザー</summary>
        private string user = string.Empty;
        public string User
        {
            get
            {
                string user = this.user;
                // An explicitly set name wins. Otherwise, when UserID is not None, the first
                // element of the AppData.CommonUserList entry at index (int)UserID is returned.
                if (string.IsNullOrEmpty(this.user) && this.UserID != AppData.CommonUserID.None)
                {
                    user = AppData.CommonUserList[(int)this.UserID][0];
                }
                return user;
            }
            set
            {
                this.user = value;
            }
        }

        /// <summary>
        /// Returns the explicitly set name without the common-user fallback. The copy constructor
        /// reads this, so a copy resolves the fallback from its own UserID instead of fixing the
        /// name that was resolved at copy time.
        /// </summary>
        public string UserOriginal
        {
            get
            {
                return user;
            }
        }

        /// <summary>パスワード</summary>
        private string password = string.Empty;
        public string Password
        {
            get
            {
                string password = this.password;
                // The fallback finds the first AppData.CommonUserList entry whose element 0 equals
                // the resolved User and returns its element 1. With an empty list or no matching
                // entry, the empty stored password is returned.
                if (string.IsNullOrEmpty(this.password) && AppData.CommonUserList.Count > 0 &&
                    AppData.CommonUserList.FirstOrDefault(x => x[0] == this.User) != null)
                {
                    password = AppData.CommonUserList.FirstOrDefault(x => x[0] == this.User)[1];
                }
                return password;
            }
            set
            {
                this.password = value;
            }
        }
        /// <summary>
        /// Returns the raw stored password without the common-user lookup, for the same reason
        /// UserOriginal exists.
        /// </summary>
        public string PasswordOriginal
        {
            get
            {
                return password;
            }
        }
        /// <summary>パスワード文言（入門編モード時に使用）</summary>
        /// <remarks>一般ユーザーと同じパスワードを使用するか、しないか</remarks>
        public string PasswordString
        {
            get
            {
                string passWordString = string.Empty;

                // In FactoryDefault the text is empty. Otherwise an empty own password selects the
                // "Other_Use_GeneralPassword" resource, matching the Password fallback to the
                // common user, and a set password selects "Other_NotUse_GeneralPassword".
                if (ProfileQStatus != ProfileQStatusType.FactoryDefault)
                {
                    passWordString = string.IsNullOrEmpty(this.password) ?
                            Utils.GetResourceString("Other_Use_GeneralPassword")
                          : Utils.GetResourceString("Other_NotUse_GeneralPassword");
                }

                return passWordString;
            }
        }

        /// <summary>カスタム機能写真情報等のHWID</summary>
        public int HWID { get; set; }
        /// <summary>ポート番号</summary>
        public int PortNum
        {
            // Reading PortNum calls GetValidIPAddress, which can ping when its 10-second result
            // has expired. PortNumFirst is returned only when the chosen address is the configured
            // IPv4AddressFirst, for example when that address answers its ping. Otherwise the
            // SSL-dependent list port is used.
            get
            {
                //検索で見つけてきた端末と初期設定の端末が同じであれば初期設定用のポート番号を返す
                if (!string.IsNullOrEmpty(this.IPv4AddressFirst)
                    && this.IPv4AddressFirst == this.GetValidIPAddress())
                {
                    return this.PortNumFirst;
                }
                else
                {
                    return PortNumForList;
                }
            }
        }
        /// <summary>リスト表示用ポート番号</summary>
        public int PortNumForList
        {
            get
            {
                // IsUseSSL selects HttpsPortNum, otherwise HttpPortNum. Both are 0 after
                // InitializeData until they are assigned.
                if (!IsUseSSL) { return HttpPortNum; }
                else { return HttpsPortNum; }
            }
        }

        /// <summary>HTTPポート番号</summary>
        public int HttpPortNum { get; set; }
        /// <summary>HTTPSポート番号</summary>
        public int HttpsPortNum { get; set; }
        /// <summary>SSLを使用するかのフラグ</summary>
        public bool IsUseSSL { get; set; }
        /// <summary>カメラのポート番号(初期設定用)</summary>
        public int PortNumFirst { get; set; }
        /// <summary>IPv4 DHCP自動取得</summary>
        public bool IsUseIPv4DHCP
        {
            get
            {
                // FactoryDefault forces true without touching the stored flag, which is returned
                // again once ProfileQStatus changes.
                if (ProfileQStatus == ProfileQStatusType.FactoryDefault)
                {
                    return true;
                }
                return isUseIPv4DHCP;
            }
            set
            {
                isUseIPv4DHCP = value;
            }
        }
        /// <summary>サムネイル</summary>
        public System.Windows.Media.ImageSource Thumbnail { get; set; }

        /// <summary>プロファイルQ状態フラグ</summary>
        public ProfileQStatusType ProfileQStatus { get; set; }

        /// <summary>親カメラオブジェクト</summary>
        public CameraBase parentCamera { get; set; }

        /// <summary>ファームウェアアップデートファイルパス</summary>
        public string FirmPath { get; set; }
        /// <summary>ファームウェアアップデートファイルの保存先パス</summary>
        public string FirmSavePath { get; set; }
        /// <summary>ファームウェアアップデート用データ</summary>
        public byte[] FirmData { get; set; }
        /// <summary>バックアップファイルパス</summary>
        public string BackupPath { get; set; }
        /// <summary>バックアップしたカメラのバックアップファイルパス</summary>
        public string BeforePath { get; set; }
        /// <summary>規定のバックアップファイルパス</summary>
        public string DefaultBackupPath { get; set; }
        /// <summary>リストアファイルパス</summary>
        public string RestorePath { get; set; }
        /// <summary>ファームウェアアップデートリセットフラグ</summary>
        public bool IsFirmReset { get; set; }
        /// <summary>ファームウェアアップデートファイルパス(mobile)</summary>
        public string MobilePath { get; set; }
        /// <summary>ファームウェアアップデートファイルパス前(mobile)</summary>
        public string BeforeMobilePath { get; set; }


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CameraData()
        {
            this.InitializeData();
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        private void InitializeData()
        {
            // Every assignment goes through the property setters. IPv6Address therefore takes the
            // empty-input path, and User and Password set their raw fields. parentCamera is still
            // null, so the FirmVersion setter does nothing more.
            this.Uuid = string.Empty;
            this.MacAddress = string.Empty;
            this.CameraName = string.Empty;
            this.CameraNameMulti = string.Empty;
            this.IPv4Address = string.Empty;
            this.IPv4AddressFirst = string.Empty;
            this.IPv6Address = string.Empty;
            this.AutoIP = string.Empty;
            this.SerialNumber = string.Empty;
            this.ModelName = string.Empty;
            this.Password = string.Empty;
            this.HWID = 0;
            this.HttpPortNum = 0;
            this.HttpsPortNum = 0;
            this.PortNumFirst = 0;
            this.IsUseSSL = false;
            this.FirmVersion = string.Empty;
            this.BuildNo = string.Empty;
            this.IsEnableWiredLAN = true;
            this.IsUseIPv4DHCP = false;

            this.FirmPath = string.Empty;
            this.BackupPath = string.Empty;
            this.BeforePath = string.Empty;
            this.DefaultBackupPath = string.Empty;
            this.RestorePath = string.Empty;
            this.FirmData = null;
            this.IsFirmReset = false;
            // With enableIPAddress empty, the check at the top of GetValidIPAddress fails, so the
            // first call always probes whatever this timestamp is.
            this.getValidIPAddressTime = DateTime.Now;
            this.enableIPAddress = string.Empty;

            this.User = string.Empty;

            // NotSupported means IsUseIPv4DHCP returns the stored false and PasswordString
            // produces text until the status becomes FactoryDefault.
            this.ProfileQStatus = ProfileQStatusType.NotSupported;
            this.UserID = AppData.CommonUserID.None;

            this.Thumbnail = null;

            this.MobilePath = string.Empty;
            this.BeforeMobilePath = string.Empty;
            this.parentCamera = null;
        }

        /// <summary>
        /// コピーコンストラクタ
        /// </summary>
        public CameraData(CameraData data)
        {
            // The defaults are set first, then the values below overwrite them. FirmSavePath is
            // not copied, and FirmData is reset to null instead of being shared.
            this.InitializeData();  // 初期化
            this.Uuid = data.Uuid;
            this.MacAddress = data.MacAddress;
            this.CameraName = data.CameraName;
            this.CameraNameMulti = data.CameraNameMulti;
            this.IPv4Address = data.IPv4Address;
            this.IPv4AddressFirst = data.IPv4AddressFirst;
            this.IPv6Address = data.IPv6Address;
            this.AutoIP = data.AutoIP;
            this.SerialNumber = data.SerialNumber;
            this.ModelName = data.ModelName;
            // The raw Original values are copied, not the resolved ones, so the common-user
            // fallback still works in the copy.
            this.Password = data.PasswordOriginal;
            this.HWID = data.HWID;
            this.HttpPortNum = data.HttpPortNum;
            this.HttpsPortNum = data.HttpsPortNum;
            this.PortNumFirst = data.PortNumFirst;
            this.IsUseSSL = data.IsUseSSL;
            this.FirmVersion = data.FirmVersion;
            this.BuildNo = data.BuildNo;
            this.IsEnableWiredLAN = data.IsEnableWiredLAN;
            this.IsUseIPv4DHCP = data.IsUseIPv4DHCP;

            this.FirmPath = data.FirmPath;
            this.MobilePath = data.MobilePath;
            this.BeforeMobilePath = data.BeforeMobilePath;
            this.BackupPath = data.BackupPath;
            this.DefaultBackupPath = data.DefaultBackupPath;
            this.BeforePath = data.BeforePath;
            this.RestorePath = data.RestorePath;
            this.FirmData = null;
            this.IsFirmReset = data.IsFirmReset;
            // The chosen address and its timestamp are copied too, so a copy made within 10
            // seconds of a probe reuses that result without pinging.
            this.getValidIPAddressTime = data.getValidIPAddressTime;
            this.enableIPAddress = data.enableIPAddress;
            this.User = data.UserOriginal;
            this.ProfileQStatus = data.ProfileQStatus;
            this.UserID = data.UserID;
            // Clone followed by Freeze gives the copy its own frozen WPF image, which can be read
            // from other threads. A null thumbnail stays null.
            if (data.Thumbnail != null)
            {
                this.Thumbnail = data.Thumbnail.Clone();
                this.Thumbnail.Freeze();
            }
            // The parent camera is shared by reference, not cloned.
            this.parentCamera = data.parentCamera;
        }

        /// <summary>
        /// 有効なIPアドレスを取得します
        /// </summary>
        /// <returns></returns>
        public string GetValidIPAddress(bool isOnlyIPv4 = false, bool isNeedValidCheck = false)
        {
            // A non-empty enableIPAddress younger than 10 seconds is returned without probing
            // unless isNeedValidCheck is set. For example, a call 4 s after a probe that chose an
            // IPv6 address returns that address directly. The same call with isOnlyIPv4 true
            // probes again, because the stored address fails CheckData.CheckAdressType, the test
            // this class uses for IPv4.
            TimeSpan timeSpan = DateTime.Now - this.getValidIPAddressTime;
            // 前回のIP取得から10秒経過しておらず、強制チェックがfalse
            if ((enableIPAddress != string.Empty)
                && ((timeSpan.TotalSeconds < 10.0) && (!isNeedValidCheck)))
            {
                if (!isOnlyIPv4)
                {
                    //IPv4、v6どちらでもいい
                    return this.enableIPAddress;
                }

                if (isOnlyIPv4 && CheckData.CheckAdressType(this.enableIPAddress))
                {
                    //IPv4で通信路が見つかっているならそれを返す
                   return this.enableIPAddress;
                }                
            }

            // The timer and the stored address are reset before probing. The 10-second window
            // therefore counts from the start of this probe, and the helpers fill enableIPAddress
            // from scratch.
            this.getValidIPAddressTime = DateTime.Now;
            this.enableIPAddress = string.Empty;
            // cfgからカメラのIPv4アドレスを取得できているなら、
            if (!string.IsNullOrEmpty(this.IPv4AddressFirst) 
                && (PingCmd.IsSendPing(this.IPv4AddressFirst, 120)))
            {
                // そのアドレスを返す
                this.enableIPAddress = IPv4AddressFirst;
                return this.enableIPAddress;
            }

            // 有効なIPv6アドレスを取得できていたら、
            if (this.CanGetValidWiredIPv6Address(isOnlyIPv4)) 
            {
                return this.enableIPAddress;
            }
            // 有効なIPv4アドレスを取得できていたら、
            if (this.CanGetValidWiredIPv4Address()) 
            {
                // そのアドレスを返す
                return this.enableIPAddress;
            }
            // Here no candidate was confirmed as wired. The helpers may still have recorded the
            // first address that answered a ping but counted as wireless, and that address is
            // returned as the next best choice.
            if (this.enableIPAddress != string.Empty)
            {
                // 便宜上もっともらしいアドレスを返しておく
                return this.enableIPAddress;
            }

            // Without isNeedValidCheck, stored addresses are accepted without any ping, in this
            // order: IPv4AddressFirst, then IPv6Address (unless isOnlyIPv4), then AutoIP, then
            // IPv4Address.
            if (!isNeedValidCheck)
            {
                if (!string.IsNullOrEmpty(this.IPv4AddressFirst))
                {
                    this.enableIPAddress = this.IPv4AddressFirst;
                    return this.enableIPAddress;
                }
                // 取得していたIPv6アドレスを返す
                if (this.CanGetWiredIPv6Address(isOnlyIPv4)) 
                {
                    return this.enableIPAddress;
                }
                // 取得していたIPv4アドレスを返す
                if (this.CanGetWiredIPv4Address()) 
                {
                    return this.enableIPAddress;
                }
                // A wireless address recorded as a fallback by CanGetWiredIPv6Address or
                // IsWiredIPv4Address is returned here.
                if (this.enableIPAddress != string.Empty)
                {
                    // 便宜上もっともらしいアドレスを返しておく
                    return this.enableIPAddress;
                }
            }
            // Loopback is returned when nothing qualified. enableIPAddress stays empty, so the
            // next call probes again even within 10 seconds.
            return "127.0.0.1";
        }

        /// <summary>
        /// 通信可能なネットワーク内の有効な有線IPv4アドレスを所有しているかを返します。
        /// </summary>
        /// <returns></returns>
        private bool CanGetValidWiredIPv4Address()
        {
            // Nothing is probed when Utils.PCAddressList is null. Each ping goes through
            // IsValidWiredIPAddress, which may leave a fallback in enableIPAddress even when this
            // method returns false.
            if (Utils.PCAddressList != null)
            {
                if (!string.IsNullOrEmpty(this.AutoIP))
                {
                    #region AutoIPからIPアドレスを取得

                    if (Utils.IsValidAutoIPCurrent())
                    {
                        foreach (var client in Utils.PCAddressList)
                        {
                            if (!CheckData.CheckConnectPCAndCamera(client.Address, "255.255.0.0", this.AutoIP, "255.255.0.0"))
                            {
                                continue;
                            }

                            // IsValidWiredIPAddress counts an IPv4 address as wired only when it
                            // equals IPv4Address. An AutoIP that answers but differs from
                            // IPv4Address is therefore kept only as a fallback, and the loop pings
                            // it again for the next PC address.
                            if (!IsValidWiredIPAddress(this.AutoIP, 120))
                            {
                                continue;
                            }
                            return true;
                        }
                    }
                    #endregion
                }

                #region cfgから取得したIPアドレスを含めた接続

                foreach (var client in Utils.PCAddressList)
                {
                    // This test does not depend on the client, so an IPv4Address that fails it
                    // skips every PC address and the method returns false.
                    if (CheckData.CheckAdressType(this.IPv4Address))
                    {

                        // When the camera's mask or gateway is not configured, the values of the
                        // current PC address are used for that iteration only.
                        string _subnetMask = this.SubnetMask;   // サブネットマスク
                        if (string.IsNullOrEmpty(_subnetMask))
                        {
                            _subnetMask = client.SubNetMask;    // 無ければクライアントのサブネットマスクを代入
                        }

                        string _defaultGateway = this.IPv4DefaultGateway;   // デフォルトゲートウェイ
                        if (string.IsNullOrEmpty(_defaultGateway))
                        {
                            _defaultGateway = client.DefaultGateway;    // 無ければクライアントのデフォルトゲートウェイを代入
                        }

                        //IPの自動取得が設定されていなくて、その結果IPv4アドレスが取得できていない場合
                        //DHCPは設定できない
                        if (CheckData.CheckConnectPCAndCamera(client.Address, client.SubNetMask,
                                                 this.IPv4Address, _subnetMask))
                        {
                            // In the same-subnet case the camera is pinged directly. If the ping
                            // fails, the next PC address is tried.
                            if (!IsValidWiredIPAddress(this.IPv4Address, 120))
                            {
                                continue;
                            }
                            return true;
                        }
                        else if (CheckData.CheckAdressType(_defaultGateway))
                        {
                            //DHCP拒否の時でIPv4アドレスが取得エラーの場合
                            if (CheckData.CheckAdressType(client.DefaultGateway))
                            {
                                // In the routed case the PC has a usable gateway, so the camera is
                                // pinged even though it is not on the PC's subnet.
                                if (!IsValidWiredIPAddress(this.IPv4Address, 120))
                                {
                                    continue;
                                }
                                return true;
                            }
                            //IPv4アドレスが取得できてない場合＆DHCP受諾の場合
                            else if (CheckData.CheckConnectPCAndCamera(client.Address, client.SubNetMask,
                                                      this.IPv4DefaultGateway, client.SubNetMask))
                            {
                                // This branch is reached only when the camera's own gateway is
                                // configured and valid but the PC's is not, because an empty
                                // camera gateway would have taken the PC's invalid value. The
                                // camera's gateway has just been found inside the PC's subnet, so
                                // the camera is pinged with the default count.
                                if (this.IsValidWiredIPAddress(this.IPv4Address))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }

                #endregion
            }

            return false;
        }

        /// <summary>
        /// 通信可能なネットワーク内の有効な有線IPv6アドレスを所有しているかを返します。
        /// </summary>
        /// <returns></returns>
        private bool CanGetValidWiredIPv6Address(bool isXbap)
        {
            // The parameter receives isOnlyIPv4 from GetValidIPAddress, so IPv6 is skipped when
            // only IPv4 is wanted. Utils.IsValidIPv6Current() must also hold before the stored
            // IPv6Address is pinged.
            if (!String.IsNullOrEmpty(this.IPv6Address)
                && Utils.IsValidIPv6Current()
                && (!isXbap))
            {
                if (IsValidWiredIPAddress(this.IPv6Address))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 取得していた有効な有線IPv4アドレスを返します。
        /// </summary>
        /// <returns></returns>
        private bool CanGetWiredIPv4Address()
        {
            // No ping is sent. AutoIP wins whenever it passes CheckData.CheckAdressType and
            // Utils.IsValidAutoIPCurrent() holds. Otherwise IsWiredIPv4Address accepts IPv4Address
            // if it is not flagged as wireless.
            if (CheckData.CheckAdressType(this.AutoIP) && Utils.IsValidAutoIPCurrent())
            {
                enableIPAddress = this.AutoIP;
                return true;
            }
            else if (IsWiredIPv4Address(this.IPv4Address))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 取得していた有効な有線IPv6アドレスを返します。
        /// </summary>
        /// <returns></returns>
        private bool CanGetWiredIPv6Address(bool isXbap)
        {
            // No ping is sent. A wired IPv6Address is accepted. A wireless one is only stored as a
            // fallback when nothing is recorded yet, and the method returns false so the IPv4
            // candidates are still tried.
            if (!String.IsNullOrEmpty(this.IPv6Address) && (!isXbap))
            {
                if (!IsWirelessIPv6Address)
                {
                    enableIPAddress = this.IPv6Address;
                    return true;
                }
                else if (string.IsNullOrEmpty(enableIPAddress))
                {
                    enableIPAddress = this.IPv6Address;
                }
            }
            return false;
        }

        /// <summary>
        /// 対象が有線IPアドレスか、その値を取得します。
        /// </summary>
        /// <param name="ip">対象のIPアドレス</param>
        /// <param name="pingTime">Ping送信を行う回数</param>
        /// <returns></returns>
        private bool IsValidWiredIPAddress(string ip, int pingTime = 120)
        {
            // pingTime is passed to PingCmd.IsSendPing unchanged. After a successful ping, an
            // address that passes CheckData.CheckAdressType counts as wired only if
            // IsWirelessIPv4Address is false and the address equals IPv4Address. Any other address
            // counts as wired when IsWirelessIPv6Address is false.
            if (PingCmd.IsSendPing(ip, pingTime))
            { 
                if ((CheckData.CheckAdressType(ip) && (!IsWirelessIPv4Address) && ip.Equals(this.IPv4Address))
                    || (!CheckData.CheckAdressType(ip) && (!IsWirelessIPv6Address)))
                {

                    this.enableIPAddress = ip;
                    return true;
                }
                else if (string.IsNullOrEmpty(enableIPAddress))
                {
                    //アドレスを採用
                    this.enableIPAddress = ip;
                }
            }

            // The method returns false both when the ping fails, leaving the field untouched, and
            // when the address answered but was not counted as wired. In that second case the
            // address was stored only if enableIPAddress was empty, so the first such address in
            // probe order stays the fallback.
            return false;
        }

        /// <summary>
        /// 対象のIPアドレスは有線でありかつIPv4アドレスか、その値を取得します。
        /// </summary>
        /// <param name="ip">対象のIPアドレス</param>
        /// <returns></returns>
        private bool IsWiredIPv4Address(string ip)
        {
            // Applies the same wired test as the IPv4 case of IsValidWiredIPAddress, but without
            // pinging. Addresses that fail CheckData.CheckAdressType are ignored entirely.
            bool flag = CheckData.CheckAdressType(ip);
            if (flag)
            {
                if ((!IsWirelessIPv4Address) && ip.Equals(this.IPv4Address))
                {
                    enableIPAddress = ip;
                    return true;
                }
                else if (string.IsNullOrEmpty(enableIPAddress))
                {
                    //アドレスを採用
                    enableIPAddress = ip;
                }
            }
            return false;
        }

        /// <summary>
        /// プロファイルQ状態列挙値
        /// </summary>
        public enum ProfileQStatusType
        {
            /// <summary>対応していない</summary>
            NotSupported = -1,
            /// <summary>出荷時</summary>
            FactoryDefault = 0,
            /// <summary>運用時</summary>
            Operational = 1,
        }
    }
}
