using System;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Text;
using System.ComponentModel;
using System.Collections;
using System.Threading;

namespace Selnevel.Common.NetWork
{
    //! @addtogroup CCMT_CCMTCOMMON
    //! @{ 

    //! @class Selnevel::Common::NetWork::HttpProtocol
    //! @brief This class is the communication base class.
    //!
    public class HttpProtocol
    {
        /// <summary>
        /// This delegate specifies the method that handles the CancelCompleted event of a HttpProtocol object.
        /// </summary>
        public delegate void CancelDelegate();
        /// <summary>
        /// This delegate specifies the method that handles the CameraAuthenticMethodChanged and the ProxyAuthenticMethodChanged event of a HttpProtocol object.
        /// </summary>
        /// <param name="authenticMethod">The authentic method type.</param>
        public delegate void AuthenticMethodChangedDelegate(RequestSettings.AuthenticMethodType authenticMethod);
        /// <summary>
        /// This delegate specifies the method that handles the ConnectFailed and the AccessFailed event of a HttpProtocol object.
        /// </summary>
        /// <param name="exception">The exception description.</param>
        public delegate void ExceptionDelegate(Exception exception);
        /// <summary>
        /// This delegate specifies the method that handles the LastModified event of a HttpProtocol object.
        /// </summary>
        /// <param name="lastModified">The date and time when the file was last modified.</param>
        public delegate void LastModifiedDelegate(DateTime lastModified);

        /// <summary>The http response</summary>
        protected HttpWebResponse httpWebResponse;
        /// <summary>The response data.</summary>
        private Stream responseStream;
        /// <summary>Whether the last ReadLine reached the end of the response data.</summary>
        protected bool isEndOfStream;

        /// <summary>The http request data.</summary>
        private HttpWebRequest httpWebRequest;
        /// <summary>The information of connection.</summary>
        private ConnectionData connectionData;

        /// <summary>The cancelled.</summary>
        public CancelDelegate Cancelled;
        /// <summary>Process when camera authentic method changed.</summary>
        public AuthenticMethodChangedDelegate CameraAuthenticMethodChanged;
        /// <summary>Process when proxy authentic method changed.</summary>
        public AuthenticMethodChangedDelegate ProxyAuthenticMethodChanged;
        /// <summary>Process for Exception.</summary>
        public ExceptionDelegate Except;
        /// <summary>Process for LastModified.</summary>
        public LastModifiedDelegate LastModified;

        /// <summary>
        /// you can register an event handler to the EventHandler, which is invoked every time an asynchronous operation completes, is cancelled, or raises an exception.
        /// </summary>
        protected BackgroundWorker backgroundWorker;

        /// <summary>The sync object for thread control.</summary>
        private object syncObject = new object();

        /// <summary>DNS retry Count</summary>
        private int dnsRetryCount = 0;
        /// <summary>DNS Retry Count Limit</summary>
        private const int DNS_RETRY_LIMIT = 3;

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpProtocol" /> class.
        /// </summary>
        /// <param name="connectData">The connect data.</param>
        public HttpProtocol(ConnectionData connectData)
        {
            connectionData = new ConnectionData(connectData);
        }

        /// <summary>
        /// HttpProtocol destructor
        /// </summary>
        /// <returns></returns>
        ~HttpProtocol()
        {
            Disconnect();
        }

        /// <summary>
        /// Connects the specified request.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="reqSettingsData">The request settings data.</param>
        /// <returns>If the status is successful, true is returned. If the status is unsuccessful, false is returned.</returns>
        protected bool Connect(string command, RequestSettings reqSettingsData)
        {
            try
            {
                if (connectionData != null && reqSettingsData != null)
                {
                    string url = 
                        ((connectionData.ConnectType==ConnectionData.ConnectionType.SSL) ? "https://" : "http://")  //プロトコル
                        + connectionData.HostName                                                                   //ホスト
                        + (command.StartsWith("/") ? "" : "/")                                                      //パス間接続部'/'（スキャンしたコマンドの先頭が'/'の場合は無し）
                        + command;                                                                                  //パス

                    httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                    httpWebRequest.Method = reqSettingsData.Method.ToString();                                      //メソッド
                    httpWebRequest.Timeout = reqSettingsData.ConnectTimeout;                                        //タイムアウト
                    httpWebRequest.CachePolicy = new RequestCachePolicy(reqSettingsData.CacheLevel);                //キャッシュポリシー
                    httpWebRequest.KeepAlive = reqSettingsData.KeepAlive;                                           //keep-alive接続
                    if (null != reqSettingsData.Headers)                                                            //カスタムヘッダー
                    {
                        httpWebRequest.Headers = reqSettingsData.Headers;
                    }
                    httpWebRequest.UserAgent = reqSettingsData.UserAgent;                                           //ユーザーエージェント
                    httpWebRequest.PreAuthenticate = reqSettingsData.PreAuthenticate;                               //カメラ向け事前認証
                    if (DateTime.MinValue != reqSettingsData.IfModifiedSince)                                       //If-Modified-Since
                    {
                        httpWebRequest.IfModifiedSince = reqSettingsData.IfModifiedSince;
                    }

                    //カメラ認証
                    if ((!string.IsNullOrEmpty(connectionData.UserName)) && (RequestSettings.AuthenticMethodType.Unknown != reqSettingsData.AuthenticMethodForCamera))
                    {
                        if (RequestSettings.AuthenticMethodType.NotUse == reqSettingsData.AuthenticMethodForCamera)     //認証不使用
                        {
                            httpWebRequest.Credentials = new NetworkCredential(connectionData.UserName, connectionData.Password);
                        }
                        else                                                                                            //Basic/Digest認証
                        {
                            CredentialCache credentialCache = new CredentialCache();
                            credentialCache.Add(new Uri(url), reqSettingsData.AuthenticMethodForCamera.ToString(), new NetworkCredential(connectionData.UserName, connectionData.Password));
                            httpWebRequest.Credentials = credentialCache;
                        }
                    }

                    //プロキシ認証
                    if ((!string.IsNullOrEmpty(connectionData.ProxyUserName)) && (RequestSettings.AuthenticMethodType.Unknown != reqSettingsData.AuthenticMethodForProxy))
                    {
                        if (RequestSettings.AuthenticMethodType.NotUse == reqSettingsData.AuthenticMethodForProxy)     //認証不使用
                        {
                            httpWebRequest.Proxy.Credentials = new NetworkCredential(connectionData.ProxyUserName, connectionData.ProxyPassword);
                        }
                        else                                                                                            //Basic/Digest認証
                        {
                            CredentialCache credentialCache = new CredentialCache();
                            Uri baseUri = WebRequest.GetSystemWebProxy().GetProxy(new Uri(url));
                            credentialCache.Add(baseUri, reqSettingsData.AuthenticMethodForProxy.ToString(), new NetworkCredential(connectionData.ProxyUserName, connectionData.ProxyPassword));
                            httpWebRequest.Proxy = new WebProxy(){Address=baseUri, Credentials=credentialCache};
                        }
                    }

                    //POST/PUT固有処理
                    if (RequestSettings.MethodType.POST == reqSettingsData.Method || RequestSettings.MethodType.PUT == reqSettingsData.Method)
                    {
                        //HTTPリクエスト送信
                        httpWebRequest.ContentType = reqSettingsData.ContentType;
                        httpWebRequest.ContentLength = (null != reqSettingsData.ContentData) ? reqSettingsData.ContentData.Length : 0;
                        httpWebRequest.ServicePoint.Expect100Continue = false;
                        if (null != reqSettingsData.ContentData)
                        {
                            //DATA設定
                            Stream postDataStream = null;
                            try
                            {
                                postDataStream = httpWebRequest.GetRequestStream();
                                postDataStream.Write(reqSettingsData.ContentData, 0, reqSettingsData.ContentData.Length);
                            }
                            catch
                            {
                                throw;
                            }
                            finally
                            {
                                if (postDataStream != null)
                                {
                                    postDataStream.Close();
                                }
                            }
                        }
                    }

                    httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                    //カメラシステムエラーチェック
                    if (HttpStatusCode.OK == httpWebResponse.StatusCode)
                    {
                        string livescopeStatus = httpWebResponse.GetResponseHeader("Livescope-Status");
                        if (livescopeStatus != null && !livescopeStatus.Equals(string.Empty) && !livescopeStatus.Equals("0"))
                        {
                            throw new WebException("Livescope-Status:" + livescopeStatus, null, WebExceptionStatus.Success, httpWebResponse);
                        }
                    }

                    //Last-Modified
                    if (null != LastModified)
                    {
                        LastModified(httpWebResponse.LastModified);
                    }

                    responseStream = httpWebResponse.GetResponseStream();
                    responseStream.ReadTimeout = reqSettingsData.ReadTimeout;
                    responseStream.WriteTimeout = reqSettingsData.WriteTimeout;
                    dnsRetryCount = 0;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                if ((e is WebException) && ((WebException)e).Status == WebExceptionStatus.ProtocolError && ((WebException)e).Response != null)
                {
                    httpWebResponse = (HttpWebResponse)((WebException)e).Response;
                    if (HttpStatusCode.Unauthorized == httpWebResponse.StatusCode && RequestSettings.AuthenticMethodType.Unknown == reqSettingsData.AuthenticMethodForCamera)
                    {
                        RequestSettings.AuthenticMethodType authenticMethod = RequestSettings.AuthenticMethodType.Unknown;
                        if (true == GetAuthenticMethod(true, ref authenticMethod))     //認証タイプの取得と解析をうまく行えた場合
                        {
                            reqSettingsData.AuthenticMethodForCamera = authenticMethod; //認証タイプを記憶して再度接続を試みる
                            Disconnect();
                            //イベント発行
                            if (CameraAuthenticMethodChanged != null)
                            {
                                CameraAuthenticMethodChanged(reqSettingsData.AuthenticMethodForCamera);
                            }
                            Connect(command, reqSettingsData);
                            return true;
                        }
                    }
                    else if (HttpStatusCode.ProxyAuthenticationRequired == httpWebResponse.StatusCode && RequestSettings.AuthenticMethodType.Unknown == reqSettingsData.AuthenticMethodForProxy)
                    {
                        RequestSettings.AuthenticMethodType authenticMethod = RequestSettings.AuthenticMethodType.Unknown;
                        if (true == GetAuthenticMethod(false, ref authenticMethod))     //認証タイプの取得と解析をうまく行えた場合
                        {
                            reqSettingsData.AuthenticMethodForProxy = authenticMethod;  //認証タイプを記憶して再度接続を試みる
                            Disconnect();
                            //イベント発行
                            if (ProxyAuthenticMethodChanged != null)
                            {
                                ProxyAuthenticMethodChanged(reqSettingsData.AuthenticMethodForProxy);
                            }
                            Connect(command, reqSettingsData);
                            return true;
                        }
                    }
                }
                else if ((e is WebException) && ((WebException)e).Status == WebExceptionStatus.NameResolutionFailure && dnsRetryCount < DNS_RETRY_LIMIT)
                {
                    dnsRetryCount++;
                    Disconnect();
                    Connect(command, reqSettingsData);
                    return true;
                }

                dnsRetryCount = 0;
                Disconnect();
                throw e;
            }
            return true;
        }

        /// <summary>
        /// Disconnects this instance.
        /// </summary>
        protected void Disconnect()
        {
            lock (syncObject)
            {
                if (null != responseStream)
                {
                    responseStream.Close();
                    responseStream.Dispose();
                    responseStream = null;
                }

                if (null != httpWebResponse)
                {
                    httpWebResponse.Close();
                    httpWebResponse = null;
                }

                if (null != httpWebRequest)
                {
                    httpWebRequest.Abort();
                    httpWebRequest = null;
                }
            }
        }

        /// <summary>
        /// Cancels this instance.
        /// </summary>
        public void Cancel()
        {
            if (null != backgroundWorker && backgroundWorker.IsBusy)
            {
                backgroundWorker.CancelAsync();     //非同期通知の開始 (BackgroundWorker不使用時はダミー）
                //カレントのコネクションを切断
                lock (syncObject)
                {
                    if (null != httpWebRequest)
                    {
                        httpWebRequest.Abort();
                        httpWebRequest = null;
                    }
                    if (null != httpWebResponse)
                    {
                        httpWebResponse.Close();
                        httpWebResponse = null;
                    }
                    if (null != responseStream)
                    {
                        responseStream.Close();
                        responseStream = null;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the type of the authentic method.
        /// </summary>
        /// <param name="isCameraAuthentication">if set to <c>true</c> [is camera authentication].</param>
        /// <param name="authenticMethod">The authentic method type.</param>
        /// <returns>If the authentication method is analyzed successfully, true is returned. </returns>
        private bool GetAuthenticMethod(bool isCameraAuthentication, ref RequestSettings.AuthenticMethodType authenticMethod)
        {
            string authenticateHeader = GetResponseHeader(isCameraAuthentication ? "WWW-Authenticate" : "Proxy-Authenticate");
            if (!string.IsNullOrEmpty(authenticateHeader))
            {
                string[] authenticateType = authenticateHeader.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                //Digestが最優先
                foreach (string authType in authenticateType)
                {
                    if (authType.StartsWith(RequestSettings.AuthenticMethodType.Digest.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        authenticMethod = RequestSettings.AuthenticMethodType.Digest;
                        return true;
                    }
                }

                //Basic次点
                foreach (string authType in authenticateType)
                {
                    if (authType.StartsWith(RequestSettings.AuthenticMethodType.Basic.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        authenticMethod = RequestSettings.AuthenticMethodType.Basic;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the response header.
        /// </summary>
        /// <param name="headerName">The name of the response header.</param>
        /// <returns>If Http response is null, null is returned. If Http response is not null, the response header is returned.</returns>
        protected string GetResponseHeader(string headerName)
        {
            if (null != httpWebResponse)
            {
                return httpWebResponse.GetResponseHeader(headerName);
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads one line from the stream specified in the response.
        /// A '\r' is considered a '\n'.
        /// </summary>
        /// <returns>The new line character '\n' until it reaches it, and remove the new line character at the end of the return, returns a row of string without a line feed.</returns>
        protected string ReadLine()
        {
            isEndOfStream = true;
            if (null != responseStream)
            {
                ArrayList lineArray = new ArrayList();
                byte[] temp = new byte[1];
                Encoding encode = Encoding.GetEncoding("utf-8");
                int readSize;

                // 一行取得
                while (0 != (readSize = responseStream.Read(temp, 0, 1)) && '\n' != temp[0])
                {
                    // 改行時は除外する
                    if (13 != temp[0])
                        lineArray.Add(temp[0]);
                }
                isEndOfStream = (0 == readSize);

                // 改行追加
                if ('\n' != temp[0])
                    lineArray.Add((byte)'\n');

                if (0 < lineArray.Count && '\n' != (byte)lineArray[0])
                {
                    return encode.GetString((byte[])lineArray.ToArray(typeof(byte)));
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads the specified size from the stream.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <returns>The specified size data is returned.</returns>
        protected string ReadString(int size)
        {
            if (0 < size)
            {
                byte[] temp = ReadByte(size);
                Encoding encode = Encoding.GetEncoding("utf-8");

                if (null != temp)
                {
                    if ('\n' != temp[temp.Length - 1])
                    {
                        Array.Resize<byte>(ref temp, temp.Length + 1);
                        temp[temp.Length - 1] = (byte)'\n';
                    }

                    return encode.GetString(temp);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads all data from the stream.
        /// </summary>
        /// <returns>All data is returned from the stream.</returns>
        protected string ReadAllString()
        {
            byte[] temp = ReadAll();
            Encoding encode = Encoding.GetEncoding("utf-8");

            if (null != temp)
            {
                if ('\n' != temp[temp.Length - 1])
                {
                    Array.Resize<byte>(ref temp, temp.Length + 1);
                    temp[temp.Length - 1] = (byte)'\n';
                }

                return encode.GetString(temp);
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads the specified size from the stream.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <returns>The specified size data is returned.</returns>
        protected byte[] ReadByte(int size)
        {
            if (null != responseStream && 0 < size)
            {
                byte[] totalBuf = new byte[size];
                byte[] tempBuf = new byte[size];

                // 配列を初期化
                Array.Clear(totalBuf, 0, size);

                int index = 0;
                int len = 0;

                do
                {
                    Array.Clear(tempBuf, 0, size - index);
                    len = responseStream.Read(tempBuf, 0, size - index);

                    // 計算された分データをコピー
                    tempBuf.CopyTo(totalBuf, index);
                    index += len;

                    // 次の Buffer を確保
                    tempBuf = new byte[size - index];
                }
                while (0 < len && index < size);

                //呼び出し先変数に出力
                Array.Resize<byte>(ref totalBuf, index);

                if (0 < index)
                {
                    return totalBuf;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads all data from the stream.
        /// </summary>
        /// <returns>All data is returned from the stream.</returns>
        protected byte[] ReadAll()
        {
            byte[] totalBuf = null;
            byte[] tempBuf = null;

            int index = 0;

            while (null != (tempBuf = ReadByte(1024)))
            {
                Array.Resize<byte>(ref totalBuf, ((null == totalBuf) ? 0 : totalBuf.Length) + tempBuf.Length);
                tempBuf.CopyTo(totalBuf, index);
                index += tempBuf.Length;
            }

            return totalBuf;
        }
    }
}
