using System;
using System.Net.Cache;
using System.Net;

namespace Selnevel.Common.NetWork
{
    //! @addtogroup CCMT_CCMTCOMMON
    //! @{ 

    //! @class Selnevel::Common::NetWork::RequestSettings
    //! @brief This class provides the settings during connection.
    //!
    public class RequestSettings
    {
        /// <summary>
        /// The connect timeout
        /// </summary>
        public const int DEFAULT_CONNECT_TIMEOUT = 30 * 1000;   //30秒
        /// <summary>
        /// The read timeout
        /// </summary>
        public const int DEFAULT_READ_TIMEOUT = 20 * 1000;      //20秒
        /// <summary>
        /// The write timeout
        /// </summary>
        public const int DEFAULT_WRITE_TIMEOUT = 20 * 1000;     //20秒
        /// <summary>
        /// The user agent
        /// </summary>
        public const string DEFAULT_USERAGENT = @"VB Administrator Tools";  //ユーザーエージェント(デフォルト）
        /// <summary>
        /// This enumeration is an authentication method.
        /// </summary>
        public enum AuthenticMethodType
        {
            NotUse,
            Unknown,
            Basic,
            Digest,
        }
        /// <summary>
        /// Access method(GET/POST/PUT)
        /// </summary>
        public enum MethodType
        {
            GET,
            POST,
            PUT,
        }
        /// <summary>
        /// アクセスメソッド
        /// </summary>
        public MethodType Method { get; set; }
        /// <summary>
        /// Cache policy level
        /// </summary>
        public RequestCacheLevel CacheLevel { get; set; }
        /// <summary>
        /// Connect timeout (ms)
        /// </summary>
        public int ConnectTimeout { get; set; }
        /// <summary>
        /// Read timeout (ms)
        /// </summary>
        public int ReadTimeout { get; set; }
        /// <summary>
        /// Write timeout (ms)
        /// </summary>
        public int WriteTimeout { get; set; }
        /// <summary>
        /// keep-alive
        /// </summary>
        public bool KeepAlive { get; set; }
        /// <summary>
        /// UserAgent
        /// </summary>
        public string UserAgent { get; set; }
        /// <summary>
        /// POST ContentType
        /// </summary>
        public string ContentType { get; set; }
        /// <summary>
        /// POST ContentData
        /// </summary>
        public byte[] ContentData { get; set; }
        /// <summary>
        /// Use of preliminary certification
        /// </summary>
        public bool PreAuthenticate { get; set; }
        /// <summary>
        /// If-Modified-Since
        /// </summary>
        public DateTime IfModifiedSince { get; set; }
        /// <summary>
        /// custom header
        /// </summary>
        public WebHeaderCollection Headers { get; set; }
        /// <summary>
        /// Camera authentication:Basic or Digest
        /// </summary>
        public AuthenticMethodType AuthenticMethodForCamera { get; set; }
        /// <summary>
        /// Proxy authentication:Basic or Digest
        /// </summary>
        public AuthenticMethodType AuthenticMethodForProxy { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="RequestSettings" /> class.
        /// </summary>
        public RequestSettings()
        {
            Method = MethodType.GET;
            CacheLevel = RequestCacheLevel.Default;
            ConnectTimeout = DEFAULT_CONNECT_TIMEOUT;
            ReadTimeout = DEFAULT_READ_TIMEOUT;
            WriteTimeout = DEFAULT_WRITE_TIMEOUT;
            KeepAlive = true;
            UserAgent = DEFAULT_USERAGENT;
            ContentType = "text/plain";
            ContentData = null;
            PreAuthenticate = true;
            IfModifiedSince = System.DateTime.MinValue;
            Headers = null;
            AuthenticMethodForCamera = AuthenticMethodType.NotUse;
            AuthenticMethodForProxy = AuthenticMethodType.NotUse;
        }
    }
}
