/*
 * A login panel that collects the host, port, SSL choice, user name and password, plus optional
 * proxy credentials, and publishes them through properties that only OK writes. Open resets the
 * password boxes and hides the connection and proxy sections when audio control is set or the
 * browser source URI has an authority. After an AdminTool login failure, Open instead fills host,
 * port and SSL from ConnectionData and locks them. OK checks the required fields, copies them into
 * the properties, hides the panel and raises Closed(true). Cancel writes the stored values back
 * into the fields and raises Closed(false). Each password has a plain TextBox placeholder that
 * swaps to a PasswordBox on focus, and the panel recenters itself in a ScrollViewer viewport
 * through its Margin.
 */
using Selnevel.Common.NetWork;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// ユーザー認証とプロキシに必要な情報を含めた認証コントロール
    /// </summary>
    public partial class LoginControl : UserControl
    {
        /// <summary>
        /// クローズした時イベント定義
        /// </summary>
        /// <param name="isOK">isOKフラグ</param>
        /// <param name="e">イベント引数</param>
        public delegate void ClosedDelegate(bool isOK, EventArgs e);

        /// <summary>
        /// クローズした時イベント
        /// </summary>
        public event ClosedDelegate Closed;

        /// <summary>
        /// 文字変更が行われたかのフラグ
        /// </summary>
        private bool isChangedPassword = false;

        /// <summary>
        /// プロキシパスワード変更が行われたかのフラグ
        /// </summary>
        private bool isChangedProxyPassword = false;

        /// <summary>
        /// エンコード
        /// </summary>
        private Encoding encoding = Encoding.GetEncoding("UTF-8");

        /// <summary>
        /// プロキシ認証表示可能かどうかの変数
        /// </summary>
        public bool IsProxyAuthVersion { get; private set; }

        /// <summary>
        /// ホスト名
        /// </summary>
        private string hostName = string.Empty;

        /// <summary>
        /// ホスト名を取得する
        /// </summary>
        public string HostName
        {
            get
            {
                // When the connection fields are hidden and the control runs in a browser, the
                // host comes from the browser source URI, not from the value OK stored.
                if (IsProxyAuthVersion == true || BrowserInteropHelper.Source == null)
                {
                    return this.hostName;
                }

                return BrowserInteropHelper.Source.Host;
            }

            private set
            {
                this.hostName = value;
            }
        }

        /// <summary>
        /// SSLを利用するかどうかのチェックボックス
        /// </summary>
        public bool IsUseSSL
        {
            get
            {
                // This reads the checkbox as it is now; no separate copy is saved by OK.
                return this.Control_CheckBox_IsUseSSL.IsChecked.Value;
            }
        }

        /// <summary>
        /// ポート番号の変数
        /// </summary>
        private string portNumber = "80";

        /// <summary>
        /// ポート番号を取得する
        /// </summary>
        public string PortNumber
        {
            get
            {
                // Uri.Port yields the scheme's default port when the URI gives none, so an https
                // source without a port reports "443".
                if (IsProxyAuthVersion == true || BrowserInteropHelper.Source == null)
                {
                    return this.portNumber;
                }

                return BrowserInteropHelper.Source.Port.ToString();
            }

            private set
            {
                this.portNumber = value;
            }
        }

        /// <summary>
        /// ユーザー名を取得する
        /// </summary>
        public string UserName { get; private set; }

        /// <summary>
        /// Password文字列変数
        /// </summary>
        private string passwordText = string.Empty;

        /// <summary>
        /// パスワードを取得する
        /// </summary>
        public string Password { get; private set; }

        /// <summary>
        /// プロキシユーザー名の変数
        /// </summary>
        private string proxyUserName = string.Empty;

        /// <summary>
        /// プロキシユーザー名を取得する
        /// </summary>
        public string ProxyUserName
        {
            get
            {
                // Proxy credentials are reported only in proxy-auth mode; otherwise they read as
                // empty even if the fields were filled.
                if (IsProxyAuthVersion == true)
                {
                    return this.proxyUserName;
                }

                return string.Empty;
            }

            private set
            {
                this.proxyUserName = value;
            }
        }

        /// <summary>
        /// プロキシパスワード変数
        /// </summary>
        private string proxyPassword = string.Empty;

        /// <summary>
        /// プロキシパスワード変数Text
        /// </summary>
        private string proxyPasswordText = string.Empty;

        /// <summary>
        /// プロキシパスワードを取得する
        /// </summary>
        public string ProxyPassword
        {
            get
            {
                if (IsProxyAuthVersion == true)
                {
                    return this.proxyPassword;
                }

                return string.Empty;
            }

            private set
            {
                this.proxyPassword = value;
            }
        }

        /// <summary>
        /// オーディオコントール変数
        /// </summary>
        private bool isAudioControl = false;

        /// <summary>
        /// オーディオコントロールの設定を取得・設定する
        /// </summary>
        public bool IsAudioControl
        {
            get
            {
                return this.isAudioControl;
            }
            set
            {
                this.isAudioControl = value;
            }
        }

        /// <summary>
        /// センタリング設定変数
        /// </summary>
        private bool isWindowCentering = true;

        /// <summary>
        /// センタリングの設定を取得した設定する
        /// </summary>
        public bool IsWindowCentering
        {
            get
            {
                return this.isWindowCentering;
            }
            set
            {
                this.isWindowCentering = value;
            }
        }

        /// <summary>
        /// 画面中央
        /// </summary>
        private Thickness currentViewCenterTick = new Thickness(0, 0, 0, 0);


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LoginControl()
        {
            // The control starts in proxy-auth mode. Open switches it off, and no code here
            // switches it back on.
            InitializeComponent();

            // プロキシ認証対応版に設定
            this.IsProxyAuthVersion = true;
        }

        /// <summary>
        /// 開く
        /// </summary>
        public void Open()
        {
            // Null means the AdminTool authentication result is unknown: nothing is prefilled and
            // the stored passwords are kept.
            Open( null );
        }

        /// <summary>
        /// 開く
        /// </summary>
        /// <param name="isFailedAuthAdminTool">ログインパラメータによるAdminToolの認証失敗ならtrue、認証判別出来ていない時はnull</param>
        public void Open(bool? isFailedAuthAdminTool)
        {
            //アカウント欄のリセット
            this.isChangedPassword = false;
            // Each Open shows the plain placeholder boxes and hides the PasswordBoxes. The
            // PasswordBox contents stay as they were unless the next branch clears them.
            Control_PasswordBox_Password.Visibility = Visibility.Hidden;
            Control_TextBox_Password.Visibility = Visibility.Visible;

            //プロキシアカウント欄のリセット
            this.isChangedProxyPassword = false;
            Control_PasswordBox_ProxyPassword.Visibility = Visibility.Hidden;
            Control_TextBox_ProxyPassword.Visibility = Visibility.Visible;

            // A fresh ConnectionData supplies the destination check, the host string and the
            // connection type used below.
            ConnectionData connectionData = new ConnectionData();

            // 中国向けの場合はSSL設定を非表示にする
            if (connectionData.ModelDestination == ConnectionData.Destination.China)
            {
                // Hidden still differs from Collapsed, so the SSL code further down keeps setting
                // this checkbox's state.
                this.Control_CheckBox_IsUseSSL.Visibility = Visibility.Hidden;
            }

            // ログインパラメータによるAdminToolの認証失敗を判定出来た場合
            if (isFailedAuthAdminTool != null)
            {
                // パスワードのクリア
                this.Control_PasswordBox_Password.Password      = string.Empty;
                // Any known result, true or false, clears both stored passwords.
                this.Control_PasswordBox_ProxyPassword.Password = string.Empty;
            }

            // 音声コントロールかInternet経由でアクセスされた時
            // オーディオコントロールの場合
            if (this.IsAudioControl == true
                || (BrowserInteropHelper.Source != null && string.IsNullOrEmpty(BrowserInteropHelper.Source.GetLeftPart(UriPartial.Authority)) == false))
            {
                // プロキシ認証表示を行わない状態にしておく
                this.IsProxyAuthVersion = false;

                // どれでもあってもなくてもMFPへ接続する
                this.Control_TextBlock_Title.Visibility = Visibility.Visible;
                // In this mode only the title and the user and password part stay visible, and OK
                // skips the host and port checks.
                this.Control_TextBlock_ProxyTitle.Visibility = Visibility.Hidden;
                this.Control_Grid_ConnectionDestination.Visibility = Visibility.Hidden;
                this.Control_StackPanel_ProxyAuth.Visibility = Visibility.Hidden;

                if (this.Control_CheckBox_IsUseSSL.Visibility != Visibility.Collapsed)
                {
                    if (BrowserInteropHelper.Source != null)
                    {
                        // The checkbox mirrors whether the browser source uses https.
                        this.Control_CheckBox_IsUseSSL.IsChecked = (BrowserInteropHelper.Source.Scheme == "https");
                    }
                }
            }
            else if (isFailedAuthAdminTool == true && connectionData != null) // ログインパラメータによるAdminToolの認証失敗時
            {
                // Splitting on ':' separates the host and port parts. For example, "hostA:8080"
                // becomes ["hostA", "8080"], "[1::2]" becomes ["[1", "", "2]"], and "[1::2]:8080"
                // becomes ["[1", "", "2]", "8080"].
                string[] arrHostPort = connectionData.HostName.Split(':');

                if (arrHostPort != null)
                {
                    // A form that is fully bracketed with no port, such as "[1::2]", loses only
                    // its brackets and shows "1::2".
                    if (arrHostPort[0].StartsWith("[") && arrHostPort[arrHostPort.Length - 1].EndsWith("]"))
                    {
                        this.Control_TextBox_HostName.Text = connectionData.HostName.TrimStart('[').TrimEnd(']');
                    }
                    else
                    {
                        // IPv6とポート番号の解析
                        int portIndex = connectionData.HostName.LastIndexOf(':');
                        // Everything from the last ':' on is removed, then any brackets. So
                        // "[1::2]:8080" becomes "1::2", "hostA:8080" becomes "hostA", and a host
                        // with no ':' is shown unchanged.
                        if (portIndex >= 0)
                        {
                            this.Control_TextBox_HostName.Text = connectionData.HostName.Remove(portIndex).TrimStart('[').TrimEnd(']');
                        }
                        else
                        {
                            this.Control_TextBox_HostName.Text = connectionData.HostName;
                        }
                    }


                    // URLからIPアドレスを取得できた場合のみ書き換え可能
                    if ( !string.IsNullOrEmpty( this.Control_TextBox_HostName.Text ))
                    {
                        // In this branch the flag is true, so a non-empty prefilled host is
                        // locked. Cancel later treats a disabled host box as the sign of this
                        // mode.
                        this.Control_TextBox_HostName.IsEnabled = !isFailedAuthAdminTool.Value;
                    }

                    // IPv6を考慮してポート番号が含まれているかを確認
                    string portNumber = this.Control_CommonControl_PortNumber.Text = (connectionData.ConnectType == ConnectionData.ConnectionType.Nomal) ? "80" : "443";
                    // The port box first gets 80 for a normal connection and 443 otherwise. An
                    // explicit port replaces that default when it differs, in two cases: a
                    // bracketed form with 4 to 9 parts whose second-to-last part ends with "]", or
                    // a plain two-part "host:port". For example, "[1::2]:8080" with the default 80
                    // puts "8080" in the box.
                    if ((
                            arrHostPort.Length >= 4 && arrHostPort.Length <= 9 
                            && arrHostPort[0].StartsWith("[") 
                            && arrHostPort[arrHostPort.Length - 2].EndsWith("]")
                            && arrHostPort[arrHostPort.Length - 1].CompareTo(portNumber) != 0
                        ) 
                        || (
                            arrHostPort.Length == 2 
                            && arrHostPort[1].CompareTo(portNumber) != 0
                    ))
                    {
                        this.Control_CommonControl_PortNumber.Text = arrHostPort[arrHostPort.Length - 1];
                    }
                }               
                // The port box is locked whenever the AdminTool failure is known to be true,
                // whether or not a host was parsed.
                this.Control_CommonControl_PortNumber.IsEnabled = !isFailedAuthAdminTool.Value;

                if (this.Control_CheckBox_IsUseSSL.Visibility != Visibility.Collapsed)
                {                 
                    // Changing IsChecked can run Control_CheckBox_IsUseSSL_Checked, which
                    // overwrites the port with 80 or 443. The parsed port is therefore saved first
                    // and written back afterwards, and the checkbox is then locked like the host
                    // and port.
                    string parsedPortNumber = this.Control_CommonControl_PortNumber.Text;
                    this.Control_CheckBox_IsUseSSL.IsChecked = (connectionData.ConnectType == ConnectionData.ConnectionType.SSL);
                    this.Control_CommonControl_PortNumber.Text = parsedPortNumber;
                    Control_CheckBox_IsUseSSL.IsEnabled      = !isFailedAuthAdminTool.Value;
                }
            }

            // Making the panel visible lets the IsVisibleChanged handler recompute the centered
            // margin.
            this.Visibility = Visibility.Visible;

            // フォーカスを当てておく
            if (this.IsProxyAuthVersion == true && this.Control_TextBox_HostName.IsEnabled)
            {
                // Focus starts at the host when the connection fields are in use and the host is
                // editable; otherwise it starts at the user name.
                this.Control_TextBox_HostName.Focus();
                this.Control_TextBox_HostName.SelectAll();
            }
            else
            {
                this.Control_TextBox_UserName.Focus();
                this.Control_TextBox_UserName.SelectAll();
            }
        }

        /// <summary>
        /// 閉じる
        /// </summary>
        public void Close()
        {
            // Only the panel is hidden; field values and stored properties remain for the next
            // Open.
            this.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// ホスト名の入力値がエンター入力されていた時
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント引数</param>
        private void Control_TextBox_HostName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // エンターキーの場合
            if (e.Key == Key.Return)
            {
                // オーディオコントロールではない場合
                if (this.Control_CommonControl_PortNumber.IsEnabled == true)
                {
                    // 次はポート設定へ
                    this.Control_CommonControl_PortNumber.Focus();
                    // A locked port box is skipped, and Enter goes straight on to the user name.
                    this.Control_CommonControl_PortNumber.SelectAll();
                }
                else
                {
                    // オーディオコントロールだったら次は名前設定へ
                    this.Control_TextBox_UserName.Focus();
                    this.Control_TextBox_UserName.SelectAll();
                }

                // Marking the key handled stops Enter from being processed further after focus has
                // moved.
                e.Handled = true;
            }
        }

        /// <summary>
        /// SSLを利用する・しないチェックボックスが変更された時
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント引数</param>
        private void Control_CheckBox_IsUseSSL_Checked(object sender, RoutedEventArgs e)
        {
            // SSLを利用する時ポート番号を｢443｣にそれ以外「80｣にする
            this.Control_CommonControl_PortNumber.Text = this.Control_CheckBox_IsUseSSL.IsChecked == true ? "443" : "80";
        }

        /// <summary>
        /// ポート番号の入力値がエンター入力されていた時
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント引数</param>
        private void Control_CommonControl_PortNumber_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // エンターキーの場合
            if (e.Key == Key.Return)
            {
                // 次は名前設定へ
                this.Control_TextBox_UserName.Focus();
                this.Control_TextBox_UserName.SelectAll();
                e.Handled = true;
            }
        }

        /// <summary>
        /// 名前テキストボックスの入力値がエンター入力されていた時
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント引数</param>
        private void Control_TextBox_UserName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // エンターキーの場合
            if (e.Key == Key.Return)
            {
                // パスワードのパスワード入力が有効だったら
                if (this.Control_TextBox_Password.Visibility == Visibility.Visible)
                {
                    // 次はパスワードテキスト入力へ
                    this.Control_TextBox_Password.Focus();
                }
                else
                {
                    // 次はパスワードのパスワード入力へ
                    this.Control_PasswordBox_Password.Focus();
                    // Focusing the visible placeholder TextBox triggers its GotFocus swap, which
                    // moves focus on to the PasswordBox.
                    this.Control_PasswordBox_Password.SelectAll();
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// パスワードの入力値がエンター入力されていた時
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント引数</param>
        private void Control_PasswordBox_Password_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // エンターキーの場合
            if (e.Key == Key.Return)
            {
                // プロキシ認証対応版の場合
                if (this.IsProxyAuthVersion == true && this.Control_ToggleButton_ProxyAuth.IsChecked == true)
                {
                    // プロキシの名前テキスト入力へ
                    this.Control_TextBox_ProxyUserName.Focus();
                    // The proxy fields come next only in proxy-auth mode with the proxy toggle on.
                    // Otherwise Enter submits as if OK were clicked; the OK handler does not use
                    // its sender or arguments.
                    this.Control_TextBox_ProxyUserName.SelectAll();
                }
                else      // プロキシ認証対応してない場合
                {
                    // OKボタンと同じ状態にする
                    Control_Button_OK_Click(null, null);
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// プロキシ名の入力値がエンター入力されていた時
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント引数</param>
        private void Control_TextBox_ProxyUserName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // エンターキーの場合
            if (e.Key == Key.Return)
            {
                // プロキシのパスワードのチェックボックスが有効だったら
                if (this.Control_TextBox_ProxyPassword.Visibility == Visibility.Visible)
                {
                    // プロキシのパスワードのテキスト入力へ
                    this.Control_TextBox_ProxyPassword.Focus();
                }
                else
                {
                    // プロキシは無効なのでパスワードのパスワード入力へ
                    this.Control_PasswordBox_ProxyPassword.Focus();
                    this.Control_PasswordBox_ProxyPassword.SelectAll();
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// プロキシパスワードの入力値がエンター入力されていた時
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント引数</param>
        private void Control_PasswordBox_ProxyPassword_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // エンターキーの場合
            if (e.Key == Key.Return)
            {
                // OKボタンと同じ状態にする
                Control_Button_OK_Click(null, null);

                // Enter in the last field submits through the same path as the OK button.
                e.Handled = true;
            }
        }

        /// <summary>
        /// OKボタンが押された時
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント引数</param>
        private void Control_Button_OK_Click(object sender, RoutedEventArgs e)
        {
            // ホスト名が入力されていて、ポート番号が入力されているか、オーディオコントロールだったら
            if (this.IsProxyAuthVersion == false || (this.IsProxyAuthVersion == true
                && string.IsNullOrEmpty(this.Control_TextBox_HostName.Text) == false
                && string.IsNullOrEmpty(this.Control_CommonControl_PortNumber.Text) == false))
            {
                // ユーザー名が入力されていて
                if (string.IsNullOrEmpty(this.Control_TextBox_UserName.Text) == false)
                {
                    // パスワードがテキストボックスに表示されているか、パスワードのパスワード入力に入力されていた場合
                    if (this.Control_TextBox_Password.Visibility == Visibility.Visible
                        || (this.Control_TextBox_Password.Visibility != Visibility.Visible
                        && string.IsNullOrEmpty(this.Control_PasswordBox_Password.Password) == false))
                    {
                        // This point is reached only if the connection fields are hidden or the
                        // host and port are non-empty, and the user name is non-empty. The
                        // password check passes whenever the placeholder box is visible, whatever
                        // the PasswordBox holds.
                        string hostName = Control_TextBox_HostName.Text;
                        if (hostName.IndexOf(":") != -1 )
                        {
                            // A host containing ':' is stored in brackets, for example "1::2"
                            // becomes "[1::2]". Open and Cancel strip the brackets again for
                            // display.
                            hostName = "[" + hostName + "]";
                        }

                        // These assignments fill the values the properties return. In non-proxy
                        // mode the HostName and PortNumber getters may still answer from the
                        // browser source instead.
                        this.HostName = hostName;

                        this.PortNumber    = this.Control_CommonControl_PortNumber.Text;
                        this.UserName      = this.Control_TextBox_UserName.Text;
                        this.Password      = this.Control_PasswordBox_Password.Password;
                        this.ProxyUserName = this.Control_TextBox_ProxyUserName.Text;
                        this.ProxyPassword = this.Control_PasswordBox_ProxyPassword.Password;

                        // The panel is hidden before Closed is raised, so listeners see it already
                        // closed.
                        Close();

                        if (this.Closed != null)
                        {
                            // True tells listeners that the entered values were accepted and
                            // stored.
                            this.Closed(true, new EventArgs());
                        }

                        return;
                    }
                }
            }

            // ホスト名が入力されていなかった場合
            if (string.IsNullOrEmpty(this.Control_TextBox_HostName.Text) == true)
            {
                // プロキシ認証対応版の場合
                if (this.IsProxyAuthVersion == true)
                {
                    // 次はホスト名設定へ
                    this.Control_TextBox_HostName.Focus();
                    // On failure, focus moves to the first missing field in the order host, port,
                    // user name, password. The host and port steps act only in proxy-auth mode.
                    this.Control_TextBox_HostName.SelectAll();
                }
            }
            else if (string.IsNullOrEmpty(this.Control_CommonControl_PortNumber.Text) == true)  // ポート番号が入力されていなかった場合
            {
                // プロキシ認証対応版の場合
                if (this.IsProxyAuthVersion == true)
                {
                    // 次はポート番号設定へ
                    this.Control_CommonControl_PortNumber.Focus();
                    this.Control_CommonControl_PortNumber.SelectAll();
                }
            }
            else if (string.IsNullOrEmpty(this.Control_TextBox_UserName.Text) == true)  // 名前が入力されていなかった場合
            {
                // 次は名前設定へ
                this.Control_TextBox_UserName.Focus();
                this.Control_TextBox_UserName.SelectAll();
            }
            else if (string.IsNullOrEmpty(this.Control_PasswordBox_Password.Password) == true)     // パスワードが入力されてなかった場合
            {
                // 次はパスワード設定へ
                this.Control_PasswordBox_Password.Focus();
                this.Control_PasswordBox_Password.SelectAll();
            }
        }

        /// <summary>
        /// Cancel（キャンセル）ボタンが押された時
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント引数</param>
        private void Control_Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // AdminTool認証エラーからのログイン画面である場合
            if (Control_TextBox_HostName.IsEnabled == false)
            {
                // A disabled host box marks the AdminTool-failure form. Its locked host, bracketed
                // if it contains ':', goes straight into the backing field so the restore below
                // keeps it.
                string hostName = Control_TextBox_HostName.Text;
                if (hostName.IndexOf(":") != -1)
                {
                    hostName = "[" + hostName + "]";
                }

                this.hostName = hostName;
            }
            // A locked port is kept the same way, so the restore below does not replace it with an
            // older value.
            if (Control_CommonControl_PortNumber.IsEnabled == false)
            {
                this.portNumber = Control_CommonControl_PortNumber.Text;
            }

            // 保持しているHostName値に戻す。
            this.Control_TextBox_HostName.Text = this.HostName.TrimStart('[').TrimEnd(']');

            // 保持しているSSL利用の有無に戻す
            if (this.Control_CheckBox_IsUseSSL.Visibility != Visibility.Collapsed)
            {
                // IsUseSSL reads this same checkbox, so the SSL state stays as the user left it.
                this.Control_CheckBox_IsUseSSL.IsChecked = this.IsUseSSL;
            }

            // 保持しているポート番号値を入れておく
            this.Control_CommonControl_PortNumber.Text = this.PortNumber;

            // 保持しているユーザー名値を入れておく
            this.Control_TextBox_UserName.Text = this.UserName;

            // 保持しているパスワード値を入れておく
            this.Control_PasswordBox_Password.Password = this.Password;

            // 保持しているプロキシユーザー名値を入れておく
            this.Control_TextBox_ProxyUserName.Text = this.ProxyUserName;

            // 保持しているプロキシパスワードを使用
            this.Control_PasswordBox_ProxyPassword.Password = this.ProxyPassword;

            // After the stored values are put back into the fields, the panel hides.
            Close();

            // クローズしたのでクローズしたイベントを呼ぶ
            if (this.Closed != null)
            {
                // False tells listeners the dialog was cancelled and the stored values are
                // unchanged.
                this.Closed(false, new EventArgs());
            }
        }

        #region 画面リサイズ処理

        /// <summary>
        /// サイズが変更された時
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント引数</param>
        private void Control_UserControl_LoginControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // 画面センタリング状態の時
            if (IsWindowCentering == true && this.Visibility == Visibility.Visible)
            {
                // 中央位置
                double x = Math.Max(currentViewCenterTick.Left - this.ActualWidth / 2, 0);
                // Each margin side is the viewport center minus half the control size, clamped at
                // 0. With a center of (500, 300) and a 400 by 200 control, the margin becomes
                // (300, 200).
                double y = Math.Max(currentViewCenterTick.Top - this.ActualHeight / 2, 0);

                // 画面サイズが変更されても、常に画面の中央に表示されるようにする。
                this.Margin = new Thickness(x, y, 0, 0);
            }
        }

        /// <summary>
        /// デフォルト表示状態が変更された時
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント引数</param>
        private void Control_UserControl_LoginControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // 画面センタリング状態の時
            if (IsWindowCentering == true && this.Visibility == Visibility.Visible)
            {
                // 中央位置
                double x = Math.Max(currentViewCenterTick.Left - this.ActualWidth / 2, 0);
                // This uses the center recorded by the last ScrollChanged. Before any
                // ScrollChanged the center is (0, 0), so the margin clamps to (0, 0).
                double y = Math.Max(currentViewCenterTick.Top - this.ActualHeight / 2, 0);

                // 画面サイズが変更されても、常に画面の中央に表示されるようにする。
                this.Margin = new Thickness(x, y, 0, 0);
            }
        }

        /// <summary>
        /// ScrollViewerのスクロール位置が変わった時
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント引数</param>
        public void ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The host has to attach this public handler to a ScrollViewer's ScrollChanged; any
            // other sender is ignored.
            if (sender == null || sender is ScrollViewer == false)
            {
                return;
            }

            // The viewport center is the scroll offset plus half the viewport size. For example,
            // offset 100 with width 800 gives a left of 500.
            ScrollViewer myScrollViewer = (ScrollViewer)sender;

            // 現在の表示領域を基準にしてセンタリングのデフォルト位置を計算しておく
            this.currentViewCenterTick = new Thickness(myScrollViewer.HorizontalOffset + myScrollViewer.ViewportWidth / 2, myScrollViewer.VerticalOffset + myScrollViewer.ViewportHeight / 2, 0, 0);

            // 画面センタリング状態の場合のみ処理する
            if (this.IsWindowCentering == true && this.Visibility == Visibility.Visible)
            {
                // 中央位置
                double x = Math.Max(currentViewCenterTick.Left - this.ActualWidth / 2, 0);
                // The center is recorded even when centering is off or the panel is hidden, so a
                // later show or resize uses the current viewport.
                double y = Math.Max(currentViewCenterTick.Top - this.ActualHeight / 2, 0);

                // 画面サイズが変更されても、常に画面の中央に表示されるようにする。
                this.Margin = new Thickness(x, y, 0, 0);
            }
        }

        #endregion

        #region プロキシ認証表示支援用

        /// <summary>
        /// ProxyAuth部分のチェックが入れられた、またはチェックが外された時
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント引数</param>
        private void Control_ToggleButton_ProxyAuth_Checked(object sender, RoutedEventArgs e)
        {
            // チェックが入れられた場合
            if (this.Control_ToggleButton_ProxyAuth.IsChecked == true)
            {
                // プロキシの細かいところを表示
                this.Control_StackPanel_ProxyAuthContents.Visibility = Visibility.Visible;
            }
            else
            {
                // プロキシの細かいところを非表示
                this.Control_StackPanel_ProxyAuthContents.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// パスワードのテキスト入力にフォーカスが当たった
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント引数</param>
        private void Control_TextBox_Password_GotFocus(object sender, RoutedEventArgs e)
        {
            // 文字列に入力されている経過を見ておく
            this.passwordText = this.Control_PasswordBox_Password.Password;

            // パスワードのパスワード入力に入力されている値を空にして（表示として見えなくして）
            this.Control_PasswordBox_Password.Password = string.Empty;

            // パスワードのパスワード入力を表示して
            this.Control_PasswordBox_Password.Visibility = Visibility.Visible;
            // The current password is stashed and the PasswordBox emptied, so typing starts fresh.
            // The PasswordChanged handler attached below is removed again in LostFocus. That
            // method keeps the PasswordBox shown only if it was changed to something non-empty;
            // otherwise it swaps back to the placeholder and restores the stashed password if no
            // change was seen.
            this.Control_PasswordBox_Password.Focus();

            // パスワードのテキスト入力を見えなくして
            this.Control_TextBox_Password.Visibility = Visibility.Hidden;

            // プロパティ変更のイベントで変更したかのフラグを見る
            this.Control_PasswordBox_Password.PasswordChanged += Control_PasswordBox_Password_PasswordChanged;
        }

        /// <summary>
        /// パスワードの入力値にフォーカスが当たっていない状態になった
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント引数</param>
        private void Control_PasswordBox_Password_LostFocus(object sender, RoutedEventArgs e)
        {
            // プロパティ変更のイベントを見るのをやめる
            this.Control_PasswordBox_Password.PasswordChanged -= Control_PasswordBox_Password_PasswordChanged;

            // パスワードが変更されていないか、パスワードのパスワード入力の入力がない場合
            if (this.isChangedPassword == false || string.IsNullOrEmpty(this.Control_PasswordBox_Password.Password) == true)
            {
                // パスワードのパスワード入力を隠して
                this.Control_PasswordBox_Password.Visibility = Visibility.Hidden;

                // パスワードのテキスト入力を見えるようにする
                this.Control_TextBox_Password.Visibility = Visibility.Visible;
            }

            // 文字列が変更されていない場合
            if (this.isChangedPassword == false)
            {
                // その間に入力された文字列を入れておく
                this.Control_PasswordBox_Password.Password = this.passwordText;
            }

            // 文字列の中は空にしておく
            this.passwordText = string.Empty;
        }

        /// <summary>
        /// パスワードの入力値が変更された時
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント引数</param>
        private void Control_PasswordBox_Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // 変更されたので変更したかの設定を変えておく
            this.isChangedPassword = true;
        }

        /// <summary>
        /// プロキシパスワードのテキスト入力にフォーカスが当たった
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント引数</param>
        private void Control_TextBox_ProxyPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            // 文字列に入力されている経過を見ておく
            this.proxyPasswordText = this.Control_PasswordBox_ProxyPassword.Password;

            // プロキシパスワードのパスワード入力に入力されている値を空にして（表示として見えなくして）
            this.Control_PasswordBox_ProxyPassword.Password = string.Empty;

            // プロキシパスワードのパスワード入力を表示して
            this.Control_PasswordBox_ProxyPassword.Visibility = Visibility.Visible;
            // This swap works the same way as the main password swap, using proxyPasswordText and
            // isChangedProxyPassword. Open resets that flag on each open.
            this.Control_PasswordBox_ProxyPassword.Focus();

            // プロキシパスワードのテキスト入力を見えなくして
            this.Control_TextBox_ProxyPassword.Visibility = Visibility.Hidden;

            // プロパティ変更のイベントで変更したかのフラグを見る
            this.Control_PasswordBox_ProxyPassword.PasswordChanged += Control_PasswordBox_ProxyPassword_PasswordChanged;
        }

        /// <summary>
        /// プロキシパスワードの入力値にフォーカスが当たっていない状態になった
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント引数</param>
        private void Control_PasswordBox_ProxyPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            // プロパティ変更のイベントを見るのをやめる
            this.Control_PasswordBox_ProxyPassword.PasswordChanged -= Control_PasswordBox_ProxyPassword_PasswordChanged;

            // プロキシパスワードが変更されていないか、プロキシパスワードのパスワード入力の入力がない場合
            if (this.isChangedProxyPassword == false || string.IsNullOrEmpty(this.Control_PasswordBox_ProxyPassword.Password) == true)
            {
                // プロキシパスワードのパスワード入力を隠して
                this.Control_PasswordBox_ProxyPassword.Visibility = Visibility.Hidden;

                // プロキシパスワードのテキスト入力を見えるようにする
                this.Control_TextBox_ProxyPassword.Visibility = Visibility.Visible;
            }

            // 文字列が変更されていない場合
            if (this.isChangedProxyPassword == false)
            {
                // その間に入力された文字列を入れておく
                this.Control_PasswordBox_ProxyPassword.Password = this.proxyPasswordText;
            }

            // 文字列の中は空にしておく
            this.proxyPasswordText = string.Empty;
        }

        /// <summary>
        /// プロキシパスワードの入力値が変更された時
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント引数</param>
        private void Control_PasswordBox_ProxyPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // 変更されたので変更したかの設定を変えておく
            this.isChangedProxyPassword = true;
        }

        #endregion
    }
}
