/*
 * Holds one camera connection (host, credentials, HTTP or HTTPS, camera capability flags,
 * installation region and proxy credentials) and stores it in the registry as a multi-string
 * through RegistryControlForVBAdminTools. There are two layouts. When BrowserInteropHelper.Source
 * is set and is not a file, the key is that source's scheme and authority, and the host and scheme
 * come from the URI itself. Otherwise a fixed key holds the host and an SSL flag as well. The
 * parameterless constructor sets defaults and then overlays whatever the registry holds, while the
 * copy constructor never reads the registry. SetConnectionData, ClearConnectionData and
 * IsConnectionData choose the key with the same source test, so the read and write layouts must
 * stay in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Windows.Interop;
using Selnevel.Common.Tools;

namespace Selnevel.Common.NetWork
{
    //! @addtogroup CCMT_CCMTCOMMON
    //! @{ 

    //! @class Selnevel::Common::NetWork::ConnectionData
    //! @brief This class provides the information of connection.
    //!
    public class ConnectionData
    {
        /// <summary>
        /// HTTP or HTTPS
        /// </summary>
        public enum ConnectionType
        {
            Nomal,
            SSL,
        }

        /// <summary>
        /// Network camera type.
        /// </summary>
        [FlagsAttribute]
        public enum CameraType
        {
            /// <summary>
            /// Values combine bitwise and are written to the registry as the integer text of the
            /// combined value, e.g. PTZ plus Dome is stored as "5".
            /// </summary>
            None            = 0,    //設定不明 or カメラ以外
            SupportPTZ      = 1,    //カメラ（パン・チルト・ズームあり）
            SupportFocus    = 2,    //カメラ（フォーカスあり）
            SupportDome     = 4,    //カメラ（ドーム型）
        }
        /// <summary>
        /// Installation location.
        /// </summary>
        public enum Destination
        {
            /// <summary>
            /// Stored as its integer text, so reordering these members changes what existing
            /// registry entries parse to.
            /// </summary>
            Global,
            China,
        }
        /// <summary>
        /// The host name.
        /// </summary>
        public string HostName { get; set; }
        /// <summary>
        /// The user name.
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// The password.
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// Http or Https.
        /// </summary>
        public ConnectionData.ConnectionType ConnectType { get; set; }
        /// <summary>
        /// A Network camera type.
        /// </summary>
        public ConnectionData.CameraType CamType { get; set; }
        /// <summary>
        /// The installation location.
        /// </summary>
        public ConnectionData.Destination ModelDestination { get; set; }
        /// <summary>
        /// Gets a host name for window title.
        /// </summary>
        /// <value>
        /// Host name without port number and brackets in upper case and lower case.
        /// </value>
        /// <remarks>
        /// The following specification.
        ///   IPv4 gets nothing except port number.
        ///   IPv6 gets nothing except port number and brackets.
        ///   host name gets on except port number.
        /// </remarks>
        public string HostNameForWindowTitle
        {
            get
            {
                // The number of pieces after splitting on ':' separates a plain "host:port" (2
                // pieces) from a bracketed IPv6 literal with a port (4 to 9 pieces); the port to
                // strip is ":80" for Nomal and ":443" for SSL.
                int transitionCount = HostName.Split(new char[] { ':' }).Length;
                string portSign = ((ConnectionType.Nomal == ConnectType) ? ":80" : ":443");

                // Only the default port of the current scheme is removed: "cam:80" under Nomal
                // gives "cam", while "cam:8080", or "cam:443" under Nomal, comes back unchanged.
                // For a bracketed host ending in "]:443" under SSL only ":443" is cut, so the
                // brackets remain.
                if (((4 <= transitionCount && 9 >= transitionCount) && (HostName.StartsWith("[") && HostName.EndsWith("]" + portSign))) ||
                    (2 == transitionCount && HostName.EndsWith(portSign)))
                {
                    return HostName.Remove(HostName.Length - portSign.Length);
                }

                return HostName;
            }
        }
        /// <summary>
        /// The proxy user name.
        /// </summary>
        public string ProxyUserName { get; set; }
        /// <summary>
        /// The proxy password.
        /// </summary>
        public string ProxyPassword { get; set; }
        /// <summary>
        /// encoding
        /// </summary>
        private Encoding encoding = Encoding.GetEncoding("UTF-8");
        //value of the registry key of Local
        private const string REGISTRY_KEY_LOCAL_CONNECTION_DATA = @"ConnectionData";

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionData" /> class.
        /// </summary>
        public ConnectionData()
        {
            // Defaults are set first, so any field the stored array is too short to supply keeps
            // these values after GetConnectionData runs.
            HostName = string.Empty;
            UserName = string.Empty;
            Password = string.Empty;
            ConnectType = ConnectionData.ConnectionType.Nomal;
            CamType = ConnectionData.CameraType.None;
            ModelDestination = ConnectionData.Destination.Global;
            ProxyUserName = string.Empty;
            ProxyPassword = string.Empty;

            GetConnectionData();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionData" /> class.
        /// </summary>
        /// <param name="connectionData">The connection data.</param>
        public ConnectionData(ConnectionData connectionData)
        {
            // A null argument gives the same defaults as the parameterless constructor, but
            // without the registry read.
            if (null == connectionData)
            {
                HostName = string.Empty;
                UserName = string.Empty;
                Password = string.Empty;
                ConnectType = ConnectionData.ConnectionType.Nomal;
                CamType = ConnectionData.CameraType.None;
                ModelDestination = ConnectionData.Destination.Global;
                ProxyUserName = string.Empty;
                ProxyPassword = string.Empty;
            }
            else
            {
                HostName = connectionData.HostName;
                UserName = connectionData.UserName;
                Password = connectionData.Password;
                ConnectType = connectionData.ConnectType;
                CamType = connectionData.CamType;
                ModelDestination = connectionData.ModelDestination;
                ProxyUserName = connectionData.ProxyUserName;
                ProxyPassword = connectionData.ProxyPassword;
            }
        }

        /// <summary>
        /// Gets the connection data.
        /// </summary>
        private void GetConnectionData()
        {
            //XbapならBrowserHostから、そうでなければ専用のレジストリから
            if (null != BrowserInteropHelper.Source && !BrowserInteropHelper.Source.IsFile)
            {
                object value = RegistryControlForVBAdminTools.ReadRegistryValue(BrowserInteropHelper.Source.GetLeftPart(UriPartial.Authority));
                // A missing value, or a value that is not a string array, leaves every field at
                // its default.
                if (null != value && value is string[])
                {
                    // Host and scheme come from the source URI, not from the registry, so they
                    // follow the page that was loaded.
                    HostName = BrowserInteropHelper.Source.Authority;
                    ConnectType = (("https://" == BrowserInteropHelper.Source.GetLeftPart(UriPartial.Scheme)) ? ConnectionType.SSL : ConnectionType.Nomal);
                    string[] regValue = (string[])value;
                    // With fewer than three entries, nothing beyond host and scheme is read,
                    // because the later length checks also fail.
                    if (3 <= regValue.Length) //ユーザ名～カメラ種類には値が登録されている
                    {
                        UserName = regValue[0];//ユーザー名
                        try
                        {
                            // Text that is not valid Base64 yields an empty password instead of
                            // failing the constructor.
                            Password = encoding.GetString(System.Convert.FromBase64String(regValue[1]));  //パスワード
                        }
                        catch (System.FormatException)
                        {
                            Password = string.Empty;
                        }
                        try
                        {
                            CamType = CameraType.None;
                            // Only bits 1, 2 and 4 are kept: "7" gives PTZ, Focus and Dome, "8"
                            // gives None, and a negative number leaves None.
                            int temp = int.Parse(regValue[2]);
                            if (0 <= temp)
                            {
                                int temp2 = temp;
                                if (1 == (temp & 1))
                                {
                                    CamType |= CameraType.SupportPTZ;
                                }
                                if (2 == (temp2 & 2))
                                {
                                    CamType |= CameraType.SupportFocus;
                                }
                                if (4 == (temp2 & 4))
                                {
                                    CamType |= CameraType.SupportDome;
                                }
                            }
                        }
                        catch (System.FormatException)
                        {
                            // Non-numeric text resets the camera type to None.
                            CamType = CameraType.None;
                        }
                    }
                    if (4 <= regValue.Length)	//設置場所まで値が登録されている
                    {
                        try
                        {
                            // Enum.Parse accepts the number text that SetConnectionData writes
                            // ("0" or "1") as well as member names; any failure falls back to
                            // Global.
                            ModelDestination = (Destination)Enum.Parse(typeof(Destination), regValue[3]);
                        }
                        catch
                        {
                            ModelDestination = ConnectionData.Destination.Global;
                        }
                    }
                    // The proxy fields are read only as a pair, and SetConnectionData writes that
                    // pair only when ProxyUserName is non-empty.
                    if (6 <= regValue.Length)	//プロキシ情報まで値が登録されている
                    {
                        ProxyUserName = regValue[4];
                        try
                        {
                            ProxyPassword = encoding.GetString(System.Convert.FromBase64String(regValue[5]));  //パスワード(デコード)
                        }
                        catch (System.FormatException)
                        {
                            ProxyPassword = string.Empty;
                        }
                    }
                }
            }
            else
            {
                // The local layout holds the host, user, Base64 password, "1" for SSL, camera
                // flags and region, then an optional proxy user and Base64 proxy password.
                object value = RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_KEY_LOCAL_CONNECTION_DATA);
                if (null != value && value is string[])
                {
                    string[] regValue = (string[])value;
                    // All five leading entries must be present; a shorter array leaves the host,
                    // credentials, scheme and camera type at their defaults.
                    if (5 <= regValue.Length) //ユーザ名～HTTP/HTTPSには値が登録されている
                    {
                        HostName = regValue[0];
                        UserName = regValue[1];//ユーザー名
                        try
                        {
                            Password = encoding.GetString(System.Convert.FromBase64String(regValue[2]));  //パスワード
                        }
                        catch (System.FormatException)
                        {
                            Password = string.Empty;
                        }
                        // Any value other than "1", including "0", means Nomal.
                        ConnectType = (regValue[3] == "1") ? ConnectionData.ConnectionType.SSL : ConnectionData.ConnectionType.Nomal;
                        try
                        {
                            CamType = CameraType.None;
                            int temp = int.Parse(regValue[4]);
                            if (0 <= temp)
                            {
                                int temp2 = temp;
                                if (1 == (temp & 1))
                                {
                                    CamType |= CameraType.SupportPTZ;
                                }
                                if (2 == (temp2 & 2))
                                {
                                    CamType |= CameraType.SupportFocus;
                                }
                                if (4 == (temp2 & 4))
                                {
                                    CamType |= CameraType.SupportDome;
                                }
                            }
                        }
                        catch (System.FormatException)
                        {
                            CamType = CameraType.None;
                        }
                    }
                    if (6 <= regValue.Length)	//設置場所まで値が登録されている
                    {
                        try
                        {
                            ModelDestination = (Destination)Enum.Parse(typeof(Destination), regValue[5]);
                        }
                        catch
                        {
                            ModelDestination = ConnectionData.Destination.Global;
                        }
                    }
                    if (8 <= regValue.Length) //プロキシ情報まで値が登録されている
                    {
                        ProxyUserName = regValue[6];
                        try
                        {
                            ProxyPassword = encoding.GetString(System.Convert.FromBase64String(regValue[7]));  //プロキシパスワード
                        }
                        catch (System.FormatException)
                        {
                            ProxyPassword = string.Empty;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the connection data.
        /// </summary>
        public void SetConnectionData()
        {
            // Entries are appended in the same positional order that GetConnectionData reads, so
            // the index positions are the stored format.
            ArrayList registryValue = new ArrayList();
            string registryKey = string.Empty;
            //XbapならBrowserHostに、そうでなければ専用のレジストリに
            if (null != BrowserInteropHelper.Source && !BrowserInteropHelper.Source.IsFile)
            {
                // In browser mode the host and scheme are not stored, because the key itself
                // carries them.
                registryKey = BrowserInteropHelper.Source.GetLeftPart(UriPartial.Authority);
                registryValue.Add(UserName);
                registryValue.Add(System.Convert.ToBase64String(encoding.GetBytes(Password)));  //パスワード(encode)
            }
            else
            {
                registryKey = REGISTRY_KEY_LOCAL_CONNECTION_DATA;
                registryValue.Add(HostName);
                registryValue.Add(UserName);
                registryValue.Add(System.Convert.ToBase64String(encoding.GetBytes(Password)));  //パスワード(encode)
                registryValue.Add((ConnectType == ConnectionData.ConnectionType.SSL) ? "1" : "0");
            }
            //カメラ種類
            registryValue.Add(((int)(CamType)).ToString());
            //設置場所
            registryValue.Add(((int)(ModelDestination)).ToString());
            //プロキシ認証
            if (!string.IsNullOrEmpty(ProxyUserName))
            {
                // The proxy pair is appended only with a non-empty proxy user; reading back such
                // an array then leaves both proxy fields empty.
                registryValue.Add(ProxyUserName);
                registryValue.Add(System.Convert.ToBase64String(encoding.GetBytes(ProxyPassword)));  //パスワード(encode)
            }

            if (0 < registryValue.Count)
            {
                // The ArrayList is converted to a string array so it can be written as
                // RegistryValueKind.MultiString.
                RegistryControlForVBAdminTools.WriteRegistryValue(registryKey, (string[])registryValue.ToArray(typeof(string)), RegistryValueKind.MultiString);
            }
        }

        /// <summary>
        /// Clears the connection data.
        /// </summary>
        public void ClearConnectionData()
        {
            string registryKey = string.Empty;
            //XbapならBrowserHostから、そうでなければ専用のレジストリから
            if (null != BrowserInteropHelper.Source && !BrowserInteropHelper.Source.IsFile)
            {
                // In browser mode the key for this source is deleted without checking what it
                // contains.
                registryKey = BrowserInteropHelper.Source.GetLeftPart(UriPartial.Authority);
            }
            else
            {
                registryKey = REGISTRY_KEY_LOCAL_CONNECTION_DATA;
                // In local mode, when at least four entries exist, the value is deleted only if
                // the stored host and SSL flag equal this instance's. A missing value or a shorter
                // array still reaches the delete.
                object value = RegistryControlForVBAdminTools.ReadRegistryValue(registryKey);
                if (null != value && value is string[])
                {
                    string[] regValue = (string[])value;
                    if (4 <= regValue.Length) // HostName, ConnectTypeが一致しない場合は、何もしない
                    {
                        ConnectionData.ConnectionType conType = (regValue[3] == "1") ? ConnectionData.ConnectionType.SSL : ConnectionData.ConnectionType.Nomal;
                        if (!(this.HostName == regValue[0] && this.ConnectType == conType))
                            return;
                    }
                }
            }
            RegistryControlForVBAdminTools.DeleteRegistryValue(registryKey);
        }

        /// <summary>
        /// Determines whether there is connection data.
        /// </summary>
        /// <returns>
        /// If Xbap returns true when session information is stored.
        /// The return value also true when the connection information is stored if it is not a Xbap.
        /// The return value is false when the relevant connection information does not exist.
        /// </returns>
        public bool IsConnectionData()
        {
            //XbapならBrowserHostから、そうでなければ専用のレジストリから
            if (null != BrowserInteropHelper.Source && !BrowserInteropHelper.Source.IsFile)
            {
                // In browser mode any string array under the source's key counts, whatever its
                // length.
                object value = RegistryControlForVBAdminTools.ReadRegistryValue(BrowserInteropHelper.Source.GetLeftPart(UriPartial.Authority));
                if (null != value && value is string[])
                {
                    return true;
                }
            }
            else
            {
                object value = RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_KEY_LOCAL_CONNECTION_DATA);
                if (null != value && value is string[])
                {
                    string[] regValue = (string[])value;
                    // Locally an entry counts only with at least four entries and a matching host
                    // and SSL flag; e.g. stored "cam" with "1" against this instance at "cam" over
                    // Nomal returns false.
                    if (4 <= regValue.Length) // HostName, ConnectTypeが一致しない場合は、何もしない
                    {
                        ConnectionData.ConnectionType conType = (regValue[3] == "1") ? ConnectionData.ConnectionType.SSL : ConnectionData.ConnectionType.Nomal;
                        if (this.HostName == regValue[0] && this.ConnectType == conType)
                            return true;
                    }
                }
            }

            return false;
        }
    }
}
