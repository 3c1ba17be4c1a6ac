/*
 * Wraps an AdminSet client for one connection and turns its raw text replies into result codes and
 * name/value arrays, which it hands out through public delegate fields. Open, Save, Close, Set,
 * Get and Exist each build an AdminSetParameter and, in manual-authentication mode, attach the
 * stored camera and proxy methods. Each then starts an asynchronous request, or a synchronous one
 * for some overloads. AdminSet reports back through AdminCompleted, which reads the Status,
 * ServerError and reboot fields, works out which request finished from the returned parameter, and
 * calls the matching delegate; exceptions go through AdminException. The isAbort and isOpen flags
 * and the two authentication fields carry state from one request to the next.
 */
using Selnevel.Common.Tools;
using System;
using System.Collections;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;

namespace Selnevel.Common.NetWork.AdminSet
{
    /// <summary>
    /// AdminSetの命令を実行するクラス
    /// </summary>
    public class AdminSetManager
    {
        /// <summary>
        /// Admin Set結果出力名
        /// </summary>
        #region "Class Admin Set item name class"

        protected enum GetCommandResultErrorType
        {
            /// <summary>なし</summary>
            None          =  0,

            /// <summary>ステータスエラー</summary>
            NoStatusError = -1,

            /// <summary>実行中エラー</summary>
            ConflictError = -2,

            /// <summary>サーバーエラー</summary>
            ServerError   =  1,

            /// <summary>設定エラー</summary>
            SettingError  =  2
        }

        /// <summary>
        /// Admin Set 結果コード
        /// </summary>
        public enum Code
        {
            /// <summary>正常終了</summary>
            RetNrml      =  0,
            /// <summary>エラー</summary>
            Error        = -1,
            /// <summary>認証エラー</summary>
            ErrAuth      = -2,
            /// <summary>NotFoundエラー</summary>
            NotFound     = -3,
            /// <summary>データを取得できなかった</summary>
            ErrGetVal    = -4,
            /// <summary>ステータスを取得できなかった</summary>
            ErrGetStatus = -5,
            /// <summary>設定に失敗</summary>
            ErrSetting   = -6,
            /// <summary>サーバーエラー</summary>
            ErrServer    = -7,
            /// <summary>実行中</summary>
            ErrConflict  = -8,
            /// <summary>再接続エラー(テストよう)</summary>
            ErrConnectR  = -9,
            /// <summary>権限が無いため実行できない</summary>
            ErrForbidden = -11,
            /// <summary>検索中に見つけたカメラのアドレスが不正(MACアドレスがUUIDと一致しない)</summary>
            ErrInvalidAddress = -12,
            /// <summary>IPアドレスの再設定が必要(MACアドレスがUUIDと一致しない)</summary>
            ErrNeedIPSetting = -13,
            /// <summary>IPアドレス重複</summary>
            ErrDuplicateIP = -14,
            /// <summary>SSL証明書の検証に失敗</summary>
            ErrCertificate = -15,

            /// <summary>その他エラー </summary>
            ErrOther     = -100,

            /// <summary>再起動 </summary>
            RetReboot    = 1,

            /// <summary> 終了中断</summary>
            RetAbort     = 2,
        }

        /// <summary>
        /// Get Exist 戻り値識別子
        /// </summary>
        public enum ExistCode
        {
            /// <summary>不明な要素</summary>
            UnknownElement = -1,
            /// <summary>定数</summary>
            Constant = 0,
            /// <summary>変数</summary>
            Variable = 1,
            /// <summary>取得リスト Type 不明な要素</summary>
            UnknownGetTyp = 2,
        }

        /// <summary>
        /// Open, Save and Close parameters differ only in Pt. Each access builds a new instance,
        /// and AdminCompleted recognises a finished request by value equality with a freshly built
        /// one. That equality includes Lg, so it matches only while GetCurrentLanguage returns the
        /// same value as when the request was sent.
        /// </summary>
        protected AdminSetParameter OpenParam
        {
            get
            {
                return new AdminSetParameter()
                {
                    Em = 2,
                    Pt = 1,
                    Lg = GetCurrentLanguage()
                };
            }
        }
        
        /// <summary>
        /// Same shape as OpenParam with a different Pt, so Equals tells a save reply apart from
        /// open and close replies.
        /// </summary>
        protected AdminSetParameter SaveParam
        {
            get
            {
                return new AdminSetParameter()
                {
                    Em = 2,
                    Pt = 4,
                    Lg = GetCurrentLanguage()
                };
            }
        }

        /// <summary>
        /// Same shape again with its own Pt, which lets AdminCompleted route close replies to
        /// CloseCompleted.
        /// </summary>
        protected AdminSetParameter CloseParam
        {
            get
            {
                return new AdminSetParameter()
                {
                    Em = 2,
                    Pt = 5,
                    Lg = GetCurrentLanguage()
                };
            }
        }

        /// <summary>
        /// 現在の言語取得
        /// </summary>
        /// <returns>言語列挙型</returns>
        protected virtual string GetCurrentLanguage()
        {
            // Two-letter code of the thread's UI culture, lowercased; for example, a ja-JP culture
            // yields "ja".
            string lang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToLower();
            // Codes that ViewLanguage does not accept fall back to ViewLanguage.EN, so Lg is
            // always either an accepted code or ViewLanguage.EN.
            if (ViewLanguage.IsGlobalModelTwoLetter(lang) == false)
            {
                lang = ViewLanguage.EN;
            }

            return lang;
        }

        /// <summary>
        /// 戻り値コールバック
        /// </summary>
        /// <param name="code">処理結果コード</param>
        public delegate void AdminTransactionCompletedDelegate(Code code);
        /// <summary>
        /// 戻り値コールバック
        /// </summary>
        /// <param name="code">処理結果コード(戻り値と同じ)</param>
        /// <param name="items">取得項目名(要求時は*の場合でも個別の配列になります)</param>
        /// <param name="values">取得値(項目に対応)</param>
        public delegate void AdminGetSetCompletedDelegate(Code code, string[] items, string[] values);

        /// <summary>
        /// Admin終了コールバック
        /// </summary>
        public AdminTransactionCompletedDelegate OpenCompleted;

        /// <summary>
        /// Admin終了コールバック
        /// </summary>
        public AdminTransactionCompletedDelegate SaveCompleted;

        /// <summary>
        /// Admin終了コールバック
        /// </summary>
        public AdminTransactionCompletedDelegate CloseCompleted;

        /// <summary>
        /// Admin終了コールバック
        /// </summary>
        public AdminGetSetCompletedDelegate SetCompleted;

        /// <summary>
        /// Admin終了コールバック
        /// </summary>
        public AdminGetSetCompletedDelegate GetCompleted;

        /// <summary>
        /// Admin終了コールバック
        /// </summary>
        public AdminGetSetCompletedDelegate ExistCompleted;

        /// <summary>
        /// 処理結果コード通知デリゲート
        /// </summary>
        public AdminTransactionCompletedDelegate Except;

        /// <summary>
        /// 処理結果コード通知デリゲート(open専用)
        /// </summary>
        public AdminTransactionCompletedDelegate OpenExcept;

        /// <summary>
        /// カメラ認証方式.
        /// </summary>
        private RequestSettings.AuthenticMethodType cameraAuthenticMethod;

        /// <summary>
        /// プロキシ認証方式.
        /// </summary>
        private RequestSettings.AuthenticMethodType proxyAuthenticMethod;

        #endregion
        /// <summary>
        /// ConnectionDataのcopy
        /// </summary>
        protected ConnectionData connectionData = null;

        /// <summary>
        /// Request client created in the constructor; its completion and exception events are wired
        /// to AdminCompleted and AdminException.
        /// </summary>
        protected AdminSet adminSet = null;

        /// <summary>
        /// Set by Abort and read by AdminCompleted to turn the request that finishes next into
        /// RetAbort; it is cleared only when that conversion happens.
        /// </summary>
        protected bool isAbort = false;

        /// <summary>
        /// True only after an Open reply with RetNrml has been passed to OpenCompleted; while it is
        /// false, AdminException prefers OpenExcept over Except.
        /// </summary>
        protected bool isOpen = false;

        /// <summary>
        /// 手動認証であるかどうかを取得する
        /// </summary>
        private bool isManualAuthenticate
        {
            get
            {
                // Manual mode is on once either stored method differs from the enum default. The
                // one-argument constructor never wires the change handlers, so an instance built
                // that way never attaches stored methods to its requests.
                return this.cameraAuthenticMethod != default(RequestSettings.AuthenticMethodType) ||
                    this.proxyAuthenticMethod != default(RequestSettings.AuthenticMethodType);
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AdminSetManager(ConnectionData data)
        {
            // AdminSet is handed a new ConnectionData built from the argument rather than the
            // caller's object.
            this.connectionData = new ConnectionData(data);
            this.adminSet = new AdminSet(this.connectionData);
            // Subscribed before any request method can run, so the reply to the very first request
            // already reaches AdminCompleted and AdminException.
            this.adminSet.AdminSetCompleted += new AdminSet.AdminSetCompletedDelegate(AdminCompleted);
            this.adminSet.Except += new HttpProtocol.ExceptionDelegate(AdminException);
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="connectData">コネクションデータ</param>
        /// <param name="isManualAuthenticate">手動認証するかどうか</param>
        public AdminSetManager(ConnectionData connectData, bool isManualAuthenticate)
            : this(connectData)
        {
            // Both methods start at Unknown, and the two handlers below let AdminSet report method
            // changes; each later request then copies the stored values into its RequestSettings.
            if (isManualAuthenticate)
            {                
                this.cameraAuthenticMethod = RequestSettings.AuthenticMethodType.Unknown;
                this.proxyAuthenticMethod = RequestSettings.AuthenticMethodType.Unknown;

                this.adminSet.CameraAuthenticMethodChanged = new HttpProtocol.AuthenticMethodChangedDelegate(this.CameraAuthenticMethodChanged);
                this.adminSet.ProxyAuthenticMethodChanged = new HttpProtocol.AuthenticMethodChangedDelegate(this.ProxyAuthenticMethodChanged);
            }
        }

        /// <summary>
        /// カメラの認証方式が変更された際に呼び出されます。
        /// </summary>
        /// <param name="authorizationType">認証方式.</param>
        private void CameraAuthenticMethodChanged(RequestSettings.AuthenticMethodType authorizationType)
        {
            // Stored so the next Open, Save, Close, Set, Get or Exist passes this method on to
            // AdminSet.
            this.cameraAuthenticMethod = authorizationType;
        }

        /// <summary>
        /// プロキシの認証方式が変更された際に呼び出されます。
        /// </summary>
        /// <param name="authorizationType">認証方式.</param>
        private void ProxyAuthenticMethodChanged(RequestSettings.AuthenticMethodType authorizationType)
        {
            // Proxy counterpart of CameraAuthenticMethodChanged, read by the same request methods.
            this.proxyAuthenticMethod = authorizationType;
        }

        /// <summary>
        /// キャンセル
        /// </summary>
        public void Abort()
        {
            // The flag is set only after Cancel. AdminCompleted then reports the request that
            // finishes next as RetAbort, unless it is a Save ending in RetNrml.
            if (this.adminSet != null)
            {
                this.adminSet.Cancel();
                this.isAbort = true;
            }
        }
        /// <summary>
        /// 通信開始
        /// </summary>
        /// <returns>処理結果</returns>
        public bool Open()
        {
            return this.Open(null);
        }

        /// <summary>
        /// 通信開始
        /// </summary>
        /// <param name="requestSetting">リクエスト設定</param>
        /// <returns>処理結果</returns>
        public bool Open(RequestSettings requestSetting)
        {
            // In manual mode a missing RequestSettings is created so the stored camera and proxy
            // methods can be attached; otherwise the caller's settings pass through unchanged,
            // possibly null. Every request method below repeats this step.
            if (this.isManualAuthenticate)
            {
                if (requestSetting == null)
                {
                    requestSetting = new RequestSettings();
                }

                requestSetting.AuthenticMethodForCamera = this.cameraAuthenticMethod;
                requestSetting.AuthenticMethodForProxy = this.proxyAuthenticMethod;
            }

            // Returns whether the asynchronous start succeeded; the Open result itself arrives
            // later through AdminCompleted and OpenCompleted.
            return this.adminSet.StartAdminSet(this.OpenParam, requestSetting);
        }

        /// <summary>
        /// 通信終了
        /// </summary>
        /// <returns>処理結果</returns>
        public bool Close()
        {
            return this.Close(null);
        }

        /// <summary>
        /// 通信終了
        /// </summary>
        /// <param name="requestSetting">リクエスト設定</param>
        /// <returns>処理結果</returns>
        public bool Close(RequestSettings requestSetting)
        {
            if (this.isManualAuthenticate)
            {
                if (requestSetting == null)
                {
                    requestSetting = new RequestSettings();
                }

                requestSetting.AuthenticMethodForCamera = this.cameraAuthenticMethod;
                requestSetting.AuthenticMethodForProxy = this.proxyAuthenticMethod;
            }

            // The close outcome is reported later through CloseCompleted; only the start result is
            // returned here.
            return this.adminSet.StartAdminSet(this.CloseParam, requestSetting);
        }

        /// <summary>
        /// 通信終了
        /// </summary>
        /// <param name="isSync">同期実行</param>
        /// <returns>戻り値</returns>
        public bool Close(bool isSync)
        {
            return this.Close(isSync, null);
        }

        /// <summary>
        /// 通信終了
        /// </summary>
        /// <param name="isSync">同期実行</param>
        /// <param name="requestSetting">リクエスト設定</param>
        /// <returns>戻り値</returns>
        public bool Close(bool isSync, RequestSettings requestSetting)
        {
            // Only the synchronous branch applies the authentication settings itself; the
            // asynchronous branch delegates to Close(RequestSettings), which does the same there.
            if (isSync)
            {
                if (this.isManualAuthenticate)
                {
                    if (requestSetting == null)
                    {
                        requestSetting = new RequestSettings();
                    }

                    requestSetting.AuthenticMethodForCamera = this.cameraAuthenticMethod;
                    requestSetting.AuthenticMethodForProxy = this.proxyAuthenticMethod;
                }

                // Returns DoAdminSetSync's boolean as is.
                return this.adminSet.DoAdminSetSync(this.CloseParam, requestSetting);
            }
            else
            {
                return this.Close(requestSetting);
            }
        }

        /// <summary>
        /// 保存要求
        /// </summary>
        /// <returns>戻り値</returns>
        public bool Save()
        {
            return this.Save(null);
        }

        /// <summary>
        /// 保存要求
        /// </summary>
        /// <param name="requestSetting">リクエスト設定</param>
        /// <returns>戻り値</returns>
        public bool Save(RequestSettings requestSetting)
        {
            if (this.isManualAuthenticate)
            {
                if (requestSetting == null)
                {
                    requestSetting = new RequestSettings();
                }

                requestSetting.AuthenticMethodForCamera = this.cameraAuthenticMethod;
                requestSetting.AuthenticMethodForProxy = this.proxyAuthenticMethod;
            }
            
            // A completed save is reported as RetReboot instead of RetNrml when the reply carries
            // reboot=1.
            return this.adminSet.StartAdminSet(this.SaveParam, requestSetting);
        }

        /// <summary>
        /// 保存要求
        /// </summary>
        /// <param name="isSync">同期実行</param>
        /// <returns>戻り値</returns>
        public bool Save(bool isSync)
        {
            return this.Save(isSync, null);
        }

        /// <summary>
        /// 保存要求
        /// </summary>
        /// <param name="isSync">同期実行</param>
        /// <param name="requestSetting">リクエスト設定</param>
        /// <returns>戻り値</returns>
        public bool Save(bool isSync, RequestSettings requestSetting)
        {
            // Same split as Close(bool, RequestSettings): SaveParam goes either to DoAdminSetSync
            // or through Save(RequestSettings).
            if (isSync)
            {
                if (this.isManualAuthenticate)
                {
                    if (requestSetting == null)
                    {
                        requestSetting = new RequestSettings();
                    }

                    requestSetting.AuthenticMethodForCamera = this.cameraAuthenticMethod;
                    requestSetting.AuthenticMethodForProxy = this.proxyAuthenticMethod;
                }

                return this.adminSet.DoAdminSetSync(this.SaveParam, requestSetting);
            }
            else
            {
                return this.Save(requestSetting);
            }
        }

        /// <summary>
        /// 設定書き込み要求
        /// </summary>
        /// <param name="items">設定項目(NAME1,NAME2,NAME3,...)</param>
        /// <param name="values">設定値(VALUE1,VALUE2,VALUE3...)</param>
        /// <returns>処理結果</returns>
        public bool Set(string[] items, string[] values)
        {
            return this.Set(items, values, null);
        }

        /// <summary>
        /// 設定書き込み要求
        /// </summary>
        /// <param name="items">設定項目(NAME1,NAME2,NAME3,...)</param>
        /// <param name="values">設定値(VALUE1,VALUE2,VALUE3...)</param>
        /// <param name="requestSetting">リクエスト設定</param>
        /// <returns>処理結果</returns>
        public bool Set(string[] items, string[] values, RequestSettings requestSetting)
        {
            // Overloads without isSync take the asynchronous path.
            return this.Set(false, items, values, requestSetting);
        }

        /// <summary>
        /// 設定書き込み要求
        /// </summary>
        /// <param name="isSync">同期実行</param>
        /// <param name="items">設定項目(NAME1,NAME2,NAME3,...)</param>
        /// <param name="values">設定値(VALUE1,VALUE2,VALUE3...)</param>
        /// <returns>戻り値</returns>
        public bool Set(bool isSync, string[] items, string[] values)
        {
            return this.Set(isSync, items, values, null);
        }

        /// <summary>
        /// 設定書き込み要求
        /// </summary>
        /// <param name="isSync">同期実行</param>
        /// <param name="items">設定項目(NAME1,NAME2,NAME3,...)</param>
        /// <param name="values">設定値(VALUE1,VALUE2,VALUE3...)</param>
        /// <param name="requestSetting">リクエスト設定</param>
        /// <returns>戻り値</returns>
        public bool Set(bool isSync, string[] items, string[] values, RequestSettings requestSetting)
        {
            // Items and values are paired by index, so null arrays or a length mismatch throw
            // ApplicationException before anything is sent.
            if (items == null || values == null || items.Length != values.Length)
            {
                throw new ApplicationException();
            }

            if (this.isManualAuthenticate)
            {
                if (requestSetting == null)
                {
                    requestSetting = new RequestSettings();
                }

                requestSetting.AuthenticMethodForCamera = this.cameraAuthenticMethod;
                requestSetting.AuthenticMethodForProxy = this.proxyAuthenticMethod;
            }

            // Pt stays at the constructor's -1 and Settings gets filled, so the reply is matched
            // by IsSetParam rather than by equality with the open, save or close parameters.
            AdminSetParameter param = new AdminSetParameter();
            param.Em = 2;
            param.Lg = this.GetCurrentLanguage();

            // With zero items Settings stays empty, so IsSetParam is false and AdminCompleted
            // calls none of the delegates for this reply.
            param.Settings = new string[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                // Values are URL-encoded but names are not. AdminCompleted splits each entry at
                // its first '=', so names must not contain '='. For example, items {"A"} with
                // values {"x y"} give "A=x+y".
                param.Settings[i] = items[i] + "=" + System.Web.HttpUtility.UrlEncode(values[i]);
            }

            // Synchronous requests return DoAdminSetSync's result; asynchronous ones return
            // whether the request was started.
            if (isSync)
            {
                return this.adminSet.DoAdminSetSync(param, requestSetting);
            }
            else
            {
                if (this.adminSet.StartAdminSet(param, requestSetting))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 取得要求
        /// </summary>
        /// <param name="items">要求項目(ITEM1,ITEM2,ITEM3,...)</param>
        /// <returns>戻り値</returns>
        public bool Get(string[] items)
        {
            return this.Get(items, null);
        }

        /// <summary>
        /// 取得要求
        /// </summary>
        /// <param name="items">要求項目(ITEM1,ITEM2,ITEM3,...)</param>
        /// <param name="requestSetting">リクエスト設定</param>
        /// <returns>戻り値</returns>
        public bool Get(string[] items, RequestSettings requestSetting)
        {
            if (this.isManualAuthenticate)
            {
                if (requestSetting == null)
                {
                    requestSetting = new RequestSettings();
                }

                requestSetting.AuthenticMethodForCamera = this.cameraAuthenticMethod;
                requestSetting.AuthenticMethodForProxy = this.proxyAuthenticMethod;
            }

            // Tl stays empty, which makes IsGetParam true when El is non-empty. An item "*" asks
            // for every value and is answered through GetStringValueALL.
            AdminSetParameter param = new AdminSetParameter();
            param.Em = 2;

            // Items are joined with commas and split again on ',' in AdminCompleted, so a name
            // containing a comma comes back as separate items; a null array makes string.Join
            // throw.
            param.El = string.Join(",", items);
            param.Lg = this.GetCurrentLanguage();

            if (this.adminSet.StartAdminSet(param, requestSetting))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 存在取得要求
        /// </summary>
        /// <param name="items">要求項目(ITEM1,ITEM2,ITEM3,...)</param>
        /// <returns>戻り値</returns>
        public bool Exist(string[] items)
        {
            return this.Exist(items, null);
        }

        /// <summary>
        /// 存在取得要求
        /// </summary>
        /// <param name="items">要求項目(ITEM1,ITEM2,ITEM3,...)</param>
        /// <param name="requestSetting">リクエスト設定</param>
        /// <returns>戻り値</returns>
        public bool Exist(string[] items, RequestSettings requestSetting)
        {
            if (this.isManualAuthenticate)
            {
                if (requestSetting == null)
                {
                    requestSetting = new RequestSettings();
                }

                requestSetting.AuthenticMethodForCamera = this.cameraAuthenticMethod;
                requestSetting.AuthenticMethodForProxy = this.proxyAuthenticMethod;
            }

            AdminSetParameter param = new AdminSetParameter();
            param.Em = 2;
            // Both El and Tl carry the item list; the non-empty Tl is what marks this as an Exist
            // request in AdminCompleted.
            param.El = string.Join(",", items);
            param.Tl = string.Join(",", items);
            param.Lg = this.GetCurrentLanguage();

            if (this.adminSet.StartAdminSet(param, requestSetting))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Admin処理完了コールバック
        /// </summary>
        protected virtual void AdminCompleted(AdminSetParameter param, string output)
        {
            // GetCommandResult classifies the reply and passes back the raw Status: int.MinValue
            // for an empty reply, or -1 when Status is absent or unparsable.
            var commandResult = this.GetCommandResult(output, out var outputStatusCode);
            Code code = Code.Error;
            switch (commandResult)
            {
                case GetCommandResultErrorType.None:
                    // Status 0 becomes RetNrml, or RetReboot for a Save reply with reboot=1.
                    // Status 1 becomes ErrServer and 2 becomes ErrSetting. For example,
                    // "Status=1\nServerError=5" has already become ConflictError, while
                    // "Status=1\nServerError=3" lands here and gives ErrServer.
                    if (outputStatusCode == 0)
                    {
                        if (param.Equals(this.SaveParam) && this.GetRebootStatus(output) == 1)
                        {
                            code = Code.RetReboot;
                        }
                        else
                        {
                            code = Code.RetNrml;
                        }
                    }
                    else if (outputStatusCode == 1)
                    {
                        code = Code.ErrServer;
                    }
                    else if (outputStatusCode == 2)
                    {
                        code = Code.ErrSetting;
                    }
                    break;
                case GetCommandResultErrorType.NoStatusError:
                    code = Code.ErrGetStatus;
                    break;
                case GetCommandResultErrorType.ConflictError:
                    code = Code.ErrConflict;
                    break;
                default:
                    code = Code.Error;
                    break;
            }

            // After Abort, any result other than a successful Save is reported as RetAbort and the
            // flag is cleared. A Save ending in RetNrml keeps its result and leaves the flag set
            // for the next reply. A Save ending in RetReboot is still turned into RetAbort.
            if (this.isAbort)
            {
                if (param.Equals(this.SaveParam) == false || code != Code.RetNrml)
                {
                    code = Code.RetAbort;
                    this.isAbort = false;
                }
            }

            // The first matching branch wins, and a branch is skipped when its delegate is unset.
            // isOpen is updated only here, so without OpenCompleted it never becomes true.
            if (param.Equals(this.OpenParam) && this.OpenCompleted != null)
            {
                this.isOpen = code == Code.RetNrml;
                this.OpenCompleted(code);
            }
            else if (param.Equals(this.SaveParam) && this.SaveCompleted != null)
            {
                this.SaveCompleted(code);
            }
            else if (param.Equals(this.CloseParam) && this.CloseCompleted != null)
            {
                this.CloseCompleted(code);
            }
            else if (param.IsSetParam && this.SetCompleted != null)
            {
                // Rebuilds names and values from the sent Settings, splitting at the first '=' and
                // URL-decoding the value. SetCompleted therefore receives the values given to Set,
                // not values read from the reply.
                string[] nameValues = param.Settings;
                string[] nameArray = new string[nameValues.Length];
                string[] valueArray = new string[nameValues.Length];
                for (int i = 0; i < nameValues.Length; i++)
                {
                    int eqIndex = nameValues[i].IndexOf('=');
                    nameArray[i] = nameValues[i].Remove(eqIndex);
                    valueArray[i] = HttpUtility.UrlDecode(nameValues[i].Remove(0, eqIndex + 1));
                }

                this.SetCompleted(code, nameArray, valueArray);
            }
            else if (param.IsGetParam && this.GetCompleted != null)
            {
                string[] itemArray = param.El.Split(',');
                string[] values = new string[itemArray.Length];

                bool isHit = false;
                foreach (string item in itemArray)
                {
                    // If any requested item is "*", values is replaced by GetStringValueALL's
                    // "name=value" strings. Their count need not match itemArray, and the array is
                    // null when the reply has no Val lines. Otherwise each slot holds the decoded
                    // value for that item, or null if the item is absent.
                    if (item == "*")
                    {
                        isHit = true;
                        break;
                    }
                }

                if (isHit)
                {
                    GetStringValueALL(output, out values);
                }
                else
                {
                    for (int i = 0; i < itemArray.Length; i++)
                    {
                        GetStringValue(output, itemArray[i], out values[i]);
                    }
                }

                this.GetCompleted(code, itemArray, values);
            }
            else if (param.IsExistParam && this.ExistCompleted != null)
            {
                string[] itemArray = param.El.Split(',');
                string[] values = new string[itemArray.Length];

                // Each item's ExistCode member name, such as "Constant" or "UnknownElement", is
                // delivered as a string in values.
                for (int i = 0; i < itemArray.Length; i++)
                {
                    ExistCode existCode;
                    GetExistCode(output, itemArray[i], out existCode);
                    values[i] = existCode.ToString();
                }

                // A server-status reply is passed on as RetNrml, so the per-item codes arrive as a
                // normal result.
                if (code == Code.ErrServer)
                {
                    code = Code.RetNrml;
                }

                this.ExistCompleted(code, itemArray, values);
            }
        }

        /// <summary>
        /// HTTP処理エラー通知
        /// </summary>
        public void AdminException(Exception exception)
        {
            // Without Except the exception is dropped, even when OpenExcept is set.
            if (this.Except == null)
            {
                return;
            }

            // Only HTTP responses with 401, 407, 403 or 404 get specific codes. Other statuses,
            // non-web exceptions and WebExceptions without a response are reported as Error.
            Code code = Code.Error;
            WebException webEx = exception as WebException;
            if (webEx != null)
            {
                HttpWebResponse res = webEx.Response as HttpWebResponse;
                if (res != null)
                {
                    switch (res.StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                        case HttpStatusCode.ProxyAuthenticationRequired:
                            code = Code.ErrAuth;
                            break;
                        case HttpStatusCode.Forbidden:
                            code = Code.ErrForbidden;
                            break;
                        case HttpStatusCode.NotFound:
                            code = Code.NotFound;
                            break;
                    }
                }
            }

            // Until a successful Open has been reported, OpenExcept takes precedence when set.
            if (this.isOpen == false)
            {
                (this.OpenExcept ?? this.Except)(code);
            }
            else
            {
                this.Except(code);
            }
        }

        /// <summary>
        /// コマンド結果を取得する
        /// </summary>
        /// <param name="output">処理結果</param>
        /// <param name="statusCode">ステータスコード</param>
        /// <returns>コマンド結果</returns>
        protected GetCommandResultErrorType GetCommandResult(string output, out int statusCode)
        {
            // An empty reply returns NoStatusError with statusCode left at int.MinValue.
            statusCode = int.MinValue;

            if (string.IsNullOrEmpty(output))
            {
                return GetCommandResultErrorType.NoStatusError;
            }

            GetCommandResultErrorType retval = GetCommandResultErrorType.None;

            // エラーチェック
            switch (statusCode = this.GetStatus(output))
            {
                // サーバエラー
                case 1:
                    // 処理中エラー
                    if (this.GetServerError(output) == 5)
                    {
                        // Status 1 counts as a conflict only when ServerError is 5; otherwise it
                        // stays None and AdminCompleted maps status 1 to ErrServer.
                        retval = GetCommandResultErrorType.ConflictError;
                    }
                    break;
                // 正常
                case 0: break;
                // 設定エラー
                case 2: break;
                // Any other status, including the -1 returned when Status is missing, is a
                // NoStatusError.
                default:
                    // ステータス正常値以外
                    retval = GetCommandResultErrorType.NoStatusError;
                    break;
            }

            return retval;
        }

        /// <summary>
        /// 出力から数値項目を取得
        /// </summary>
        /// <param name="output">出力値</param>
        /// <param name="name">取得項目名</param>
        /// <param name="value">int型の結果値</param>
        /// <returns>bool　成否</returns>
        protected bool GetIntValue(string output, string name, out int value)
        {
            // value stays -1 when the key is missing or the text after it does not parse; any
            // exception is swallowed.
            value = -1;

            try
            {
                // The whole reply is URL-decoded first, unlike in GetStringValue. The key is found
                // by a plain substring search, so the first occurrence counts, even inside a
                // longer key. The value ends at the first '\n' or ':'; for example,
                // "Status=0\nreboot=1" gives 0 for "Status".
                output = HttpUtility.UrlDecode(output);
                int index = output.IndexOf(name + "=");

                if (index >= 0)
                {
                    string temp = output.Substring(index + (name + "=").Length);
                    temp = temp.Split(new string[] { "\n", ":" }, StringSplitOptions.RemoveEmptyEntries)[0];
                    value = int.Parse(temp);
                    return true;
                }
            }
            catch
            {
                // error  ignore
            }

            return false;
        }

        /// <summary>
        /// 出力から文字列項目を取得
        /// </summary>
        /// <param name="output">出力値</param>
        /// <param name="name">取得項目名</param>
        /// <param name="value">string型の結果値</param>
        /// <returns>bool　成否</returns>
        protected bool GetStringValue(string output, string name, out string value)
        {
            value = null;

            try
            {
                // Finds "Val" + name + "=" and returns the rest of that line, URL-decoded; a '\r'
                // before the '\n' stays in the value. A missing key, or a null output whose
                // exception is swallowed, returns false with value null. For example,
                // "ValName=a%20b\n" gives "a b" for "Name".
                int index = output.IndexOf("Val" + name + "=");

                if (index >= 0)
                {
                    string temp = output.Substring(index + ("Val" + name + "=").Length);
                    int br = temp.IndexOf("\n");
                    temp = br < 0 ? temp : temp.Remove(br);
                    value = HttpUtility.UrlDecode(string.Copy(temp));
                    return true;
                }
            }
            catch
            {
                // error  ignore
            }

            return false;
        }

        /// <summary>
        /// 出力から文字列項目全てを取得
        /// </summary>
        /// <param name="output">出力値</param>
        /// <param name="values">取得値項目配列</param>
        private void GetStringValueALL(string output, out string[] values)
        {
            ArrayList al = new ArrayList();
            // Splits on both '\r' and '\n'. Each line starting with "Val" yields
            // "name=decodedValue" with the prefix removed, and an empty value gives "name=". Lines
            // with no '=' or an empty name are skipped. For example, "ValA=1\r\nValB=\r\n" gives
            // {"A=1", "B="}.
            foreach (string line in output.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (line.StartsWith("Val"))
                {
                    string valueline = line.Substring(line.IndexOf("Val") + "Val".Length);
                    int ind = valueline.IndexOf("=");
                    if (ind >= 0)
                    {
                        string name = valueline.Remove(ind);
                        string value = valueline.Substring(ind + 1);
                        if (!string.IsNullOrEmpty(name))
                        {
                            valueline = name + "=";
                            if (!string.IsNullOrEmpty(value))
                            {
                                valueline += System.Web.HttpUtility.UrlDecode(value);
                            }

                            al.Add(valueline);
                        }
                    }
                }
            }

            // Returns null rather than an empty array when no line matched.
            values = al.Count > 0 ? (string[])al.ToArray(typeof(string)) : null;
        }

        /// <summary>
        /// <para>"=" 区切りの文字列配列から、名称配列と値に分割する。</para>
        /// <para>フォーマット不正の場合、要素を空にする。</para>
        /// </summary>
        /// <param name="nameValues">区切る前の文字列配列</param>
        /// <param name="names">名称配列</param>
        /// <param name="values">値配列</param>
        public static void DevideNameValue(string[] nameValues, out string[] names, out string[] values)
        {
            // A null input gives null arrays, and null or empty entries leave both slots null. An
            // entry without '=' gives its whole text as the name and an empty value. Only the
            // first '=' splits, so "a=b=c" gives "a" and "b=c".
            names = null;
            values = null;

            if (nameValues != null)
            {
                names = new string[nameValues.Length];
                values = new string[nameValues.Length];
                for (int i = 0; i < nameValues.Length; i++)
                {
                    string nameValue = nameValues[i];
                    if (!string.IsNullOrEmpty(nameValue))
                    {
                        string[] Values = nameValue.Split(new char[] { '=' }, 2);
                        names[i] = string.Empty;
                        values[i] = string.Empty;
                        if (Values.Length > 0)
                        {
                            names[i] = Values[0];
                            if (Values.Length > 1)
                            {
                                values[i] = Values[1];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 出力から文字列項目の型を取得
        /// </summary>
        /// <param name="output">出力値</param>
        /// <param name="name">取得項目名</param>
        /// <param name="type">type型の結果値</param>
        /// <returns>bool　成否</returns>
        protected bool GetStringType(string output, string name, out string type)
        {
            type = null;

            try
            {
                // Same search as GetStringValue with the "Typ" prefix, but the type text is not
                // URL-decoded.
                int index = output.IndexOf("Typ" + name + "=");

                if (index >= 0)
                {
                    string temp = output.Substring(index + ("Typ" + name + "=").Length);
                    int br = temp.IndexOf("\n");
                    temp = br < 0 ? temp : temp.Remove(br);
                    type = string.Copy(temp);
                    return true;
                }
            }
            catch
            {
                // error  ignore
            }

            return false;
        }

        /// <summary>
        /// 出力：カメラステータスを取得
        /// </summary>
        /// <param name="output">出力値</param>
        /// <returns>int　ステータス値</returns>
        protected int GetStatus(string output)
        {
            // -1 when Status is absent or unparsable, which GetCommandResult treats as
            // NoStatusError.
            int status = -1;
            this.GetIntValue(output, "Status", out status);
            return status;
        }

        /// <summary>
        /// 出力：サーバエラーを取得
        /// </summary>
        /// <param name="output">出力値</param>
        /// <returns>int　サーバエラー値</returns>
        protected int GetServerError(string output)
        {
            // -1 when ServerError is absent; only the value 5 is treated specially, as a conflict.
            int err = -1;
            this.GetIntValue(output, "ServerError", out err);
            return err;
        }

        /// <summary>
        /// 出力：再起動フラグ取得
        /// </summary>
        /// <param name="output">出力値</param>
        /// <returns>int　再起動フラグ</returns>
        protected int GetRebootStatus(string output)
        {
            // The key is lowercase "reboot"; only the value 1 turns a successful Save into
            // RetReboot.
            int status = -1;
            this.GetIntValue(output, "reboot", out status);
            return status;
        }

        /// <summary>
        /// 出力値に対して、対象の存在フラグや取得リストの種類を調べる。
        /// </summary>
        /// <param name="output">当該出力値</param>
        /// <param name="name">対象要素名</param>
        /// <param name="existCode">戻り値コード</param>
        /// <returns>bool　戻り値ステータス(true:正常)</returns>
        protected bool GetExistCode(string output, string name, out ExistCode existCode)
        {
            // The code narrows step by step. It is UnknownElement if neither name nor name + "-0"
            // has a Val entry, and UnknownGetTyp if neither has a Typ entry. Otherwise it is
            // Constant for the type "const" and Variable for any other type. The Val and Typ
            // lookups may match different forms.
            existCode = ExistCode.UnknownElement;

            string tempStr = null;
            if (!this.GetStringValue(output, name, out tempStr) && !this.GetStringValue(output, name + "-0", out tempStr))
                return false;

            existCode = ExistCode.UnknownGetTyp;

            string tempType = null;
            if (!this.GetStringType(output, name, out tempType) && !this.GetStringType(output, name + "-0", out tempType))
                return false;

            existCode = tempType == "const" ? ExistCode.Constant : ExistCode.Variable;

            return true;
        }
    }
}
