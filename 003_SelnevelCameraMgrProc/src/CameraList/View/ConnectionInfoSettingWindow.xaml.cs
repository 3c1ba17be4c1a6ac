/*
 * Edits the connection settings shared by a set of selected cameras: user name, password and an
 * HTTP or HTTPS port chosen through a three-state SSL checkbox. The password box tracks
 * passwordOriginal, passwordNew and isPassChanged, and the typed text is echoed as masked
 * characters in a separate text block; ChangedPassword holds the value that OK settles on. On OK
 * the user name, password and port are validated. With SSL on, if any camera in CameraKeyList is
 * not yet SSL-checked, the form is disabled and one hardware-ID request over SSL is started per
 * camera. IsValidSSLCertificateCompleted removes each answered key from cameraKeyListForCheck;
 * when the last answer arrives it asks the user to confirm the cameras whose certificate check
 * failed and then closes. While isSSLChecking is true, Window_Closing refuses to let the window
 * close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.Common.NetWork.AdminSet;
using Selnevel.CameraMgrProc.Utilities.Msg;
using System.Windows.Threading;
using Selnevel.CameraMgrProc.Utilities.WindowBase;
using Selnevel.Common.NetWork;
using Selnevel.CameraMgrProc.Camera.Network;
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.Camera.Data;

namespace Selnevel.CameraMgrProc.CameraList.View
{
    /// -----------------------------------------------------------------------
    /// <summary>
    ///     接続情報設定ウィンドウのイベントハンドラクラスです。</summary>
    /// <remarks>
    ///     使用履歴：
    ///     2008/06/17  v1.0.0   初期作成
    /// </remarks>
    /// -----------------------------------------------------------------------
    public partial class ConnectionInfoSettingWindow : Window
    {
        #region プロパティ定義

        /// <summary>
        /// コモンユーザーID
        /// </summary>
        public Data.AppData.CommonUserID UserID { get; set; }

        /// <summary>
        /// ポート番号（編集開始時のHTTP）
        /// </summary>
        public string PortOriginal { get; set; }

        /// <summary>
        /// ポート番号（編集開始時のHTTPS）
        /// </summary>
        public string PortSSLOriginal { get; set; }

        #endregion

        #region メンバ変数

        /// <summary>選択カメラリスト</summary>
        public List<string> CameraKeyList;

        /// <summary>チェック用の選択カメラリスト</summary>
        private List<string> cameraKeyListForCheck = null;

        /// <summary>非対応・自己署名入りカメラリスト</summary>
        private List<CameraBase> sslNoCheckList = null;

        /// <summary>証明書チェック中</summary>
        private bool isSSLChecking = false;

        /// <summary>オリジナルのパスワード</summary>
        private string passwordOriginal;

        /// <summary>変更後のパスワード</summary>
        private string passwordNew;

        /// <summary>パスワードが変更された場合True</summary>
        private bool isPassChanged;

        /// <summary>
        /// Result read by the caller after OK and used for the SSL test connection: the edited
        /// password if the box was typed or pasted into, otherwise the preset one.
        /// </summary>
        public string ChangedPassword;

        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ConnectionInfoSettingWindow()
        {
            // Must come first so that the named controls exist before the defaults below are
            // written to them.
            this.InitializeComponent();

            this.ShowInTaskbar = false;

            // 初期値
            this.Control_TextBox_ConnectionInfoSettingUserName.Text = string.Empty;
            this.isSSLChecking = false;
            // passwordOriginal gets its real value later, in the password box's Loaded handler,
            // which reads whatever password the caller preset.
            this.passwordOriginal = string.Empty;
            this.passwordNew = string.Empty;
            this.isPassChanged = false;
            this.ChangedPassword = string.Empty;
            // Empty originals make the SSL checkbox handler fall back to the defaults 443 and 80
            // instead of restoring a previous port.
            this.PortOriginal = string.Empty;
            this.PortSSLOriginal = string.Empty;
        }

        /// <summary>
        /// ウィンドウロード時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 共通ユーザオフ
            this.Control_CheckBox_UseCommonUsers.IsChecked = false;

            // SSLの値よりポートの初期値を取得する
            if (Control_CheckBox_ConnectionInfoSettingUseSSL.IsChecked == null)
            {
                //SSLが未設定
                Control_TextBox_ConnectionInfoSettingPortNumber.IsEnabled = false;
                // The third checkbox state means no port applies, so the box is emptied and
                // disabled and no range hint is shown.
                Control_TextBox_ConnectionInfoSettingPortNumber.Text = string.Empty;
                Control_Label_PortNumberRange.Content = string.Empty;
            }
            else
            {
                //SSLが設定
                Control_TextBox_ConnectionInfoSettingPortNumber.IsEnabled = true;

                // チェックボックスの値が、true：SSLを使用する場合
                if ((bool)Control_CheckBox_ConnectionInfoSettingUseSSL.IsChecked)
                {
                    // Unlike the Click handler, loading only sets the range hint and keeps the
                    // port text supplied by the caller.
                    Control_Label_PortNumberRange.Content = Utils.GetResourceString("Other_HttpsPortRange");
                }
                // チェックボックスの値が、false：SSLを使用しない場合
                else
                {
                    Control_Label_PortNumberRange.Content = Utils.GetResourceString("Other_HttpPortRange");
                }
            }

            // 貼り付け時の処理を指定する
            DataObject.AddPastingHandler(Control_PasswordBox_Password, new DataObjectPastingEventHandler(Control_PasswordBox_Password_OnPaste));

        }

        /// <summary>
        /// チェックボックス押下時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_CheckBox_ConnectionInfoSettingUseSSL_Click(object sender, RoutedEventArgs e)
        {
            // SSLの値によりポートの初期値を取得する
            if (Control_CheckBox_ConnectionInfoSettingUseSSL.IsChecked == null)
            {
                // 第三状態：利用しない
                Control_TextBox_ConnectionInfoSettingPortNumber.IsEnabled = false;
                Control_TextBox_ConnectionInfoSettingPortNumber.Text = string.Empty;
                Control_Label_PortNumberRange.Content = string.Empty;
            }
            else
            {
                // チェック状態：SSLを使用する
                Control_TextBox_ConnectionInfoSettingPortNumber.IsEnabled = true;

                // チェックボックスの値が、true：SSLを使用する場合
                if ((bool)Control_CheckBox_ConnectionInfoSettingUseSSL.IsChecked)
                {
                    // Switching modes prefers the HTTPS port the dialog opened with, and otherwise
                    // uses 443.
                    if (!string.IsNullOrEmpty(this.PortSSLOriginal))
                    {
                        Control_TextBox_ConnectionInfoSettingPortNumber.Text = this.PortSSLOriginal;
                    }
                    else
                    {
                        Control_TextBox_ConnectionInfoSettingPortNumber.Text = 443.ToString();
                    }
                    Control_Label_PortNumberRange.Content = Utils.GetResourceString("Other_HttpsPortRange");
                    
                }
                // チェックボックスの値が、false：SSLを使用しない場合
                else
                {
                    // Same rule for plain HTTP: the original port if one was given, otherwise 80.
                    if (!string.IsNullOrEmpty(this.PortOriginal))
                    {
                        Control_TextBox_ConnectionInfoSettingPortNumber.Text = this.PortOriginal;
                    }
                    else
                    {
                        Control_TextBox_ConnectionInfoSettingPortNumber.Text = 80.ToString();
                    }
                Control_Label_PortNumberRange.Content = Utils.GetResourceString("Other_HttpPortRange");
            }
        }
        }

        /// <summary>
        /// OKボタン押下時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_ConnectionInfoSettingOK_Click(object sender, RoutedEventArgs e)
        {
            // 選択されたカメラをコピーしておく
            Dictionary<string, CameraBase> listCopy;

            // 入力情報を取得する
            string userName = Control_TextBox_ConnectionInfoSettingUserName.Text;
            // An untouched box keeps the preset password, so opening the dialog and pressing OK
            // does not blank it.
            this.ChangedPassword = (this.isPassChanged) ? this.passwordNew : this.passwordOriginal;

            // 入力チェック
            //   ユーザー：rootの時はパスワードをチェック、rootユーザー以外ならユーザー名とパスワードともチェック
            if (Control_CheckBox_UseCommonUsers.IsChecked == false)
            {
                //rootでログイン可否 :平成25年モデル以降
                if (userName == "root")
                {
                    // These checks run only with the common-user box unchecked. The root user
                    // skips the name-length check and needs a password of 1 to 32 characters.
                    if (ChangedPassword.Length == 0 || ChangedPassword.Length > 32)
                    {
                        CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_InvalidPassword_From8to31, false);
                        return;
                    }
                }
                else
                {
                    // ユーザー名以外　
                    if ((userName.Length < 4) || (userName.Length > 15))
                    {
                        // Reached for names shorter than 4 or longer than 15 characters; for
                        // example, "abc" has 3 characters and stops here.
                        CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_InvalidUser, false);
                        return;
                    }

                    // Other users need the same password length as root, 1 to 32 characters.
                    if ((ChangedPassword.Length < 1) || (ChangedPassword.Length > 32))
                    {
                        CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_InvalidPassword_From8to31, false);
                        return;
                    }
                }
            }
            // ポート番号の値を取得する
            string portNumber = Control_TextBox_ConnectionInfoSettingPortNumber.Text;

            // 先頭の文字が0の場合はエラー
            // 既定ポート以外で1024～65535の範囲外ならエラー
            int checkboxValue;
            bool useSSL;
            bool isValidInputValue;

            // 先頭の文字が0かどうか判定します
            if (Control_CheckBox_ConnectionInfoSettingUseSSL.IsChecked != null && portNumber.StartsWith("0"))
            {
                // A leading zero such as "0080" is refused in both modes, and the message gets the
                // default port of the chosen mode as its argument.
                string check = (bool)Control_CheckBox_ConnectionInfoSettingUseSSL.IsChecked ? 443.ToString() : 80.ToString();
                CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_InvalidPort, check, false);
                return;
            }

            // A checkbox in its third (null) state counts as no SSL from here on.
            useSSL = (Control_CheckBox_ConnectionInfoSettingUseSSL.IsChecked == true);

            // 範囲外なら入力チェック
            isValidInputValue = (
                    (int.TryParse(portNumber, out checkboxValue)) &&
                    !(
                // SSL未使用
                     (useSSL == false && checkboxValue != 80 && (checkboxValue < 1024 || checkboxValue > 65535)) ||
                // HTTPSの時だけ
                     (useSSL == true && checkboxValue != 443 && (checkboxValue < 1024 || checkboxValue > 65535))
                    )
                        );

            // The port is valid if it parses and is either the mode's default port or within 1024
            // to 65535. With SSL off, 80 and 8080 pass while 443 and 1023 fail; with SSL on, 443
            // passes and 80 fails.
            if (isValidInputValue == false)
            {
                // In the third checkbox state an invalid port, such as the empty text set while
                // the box is disabled, does not stop OK.
                if (Control_CheckBox_ConnectionInfoSettingUseSSL.IsChecked != null)
                {

                    string check = (bool)Control_CheckBox_ConnectionInfoSettingUseSSL.IsChecked ? 443.ToString() : 80.ToString();
                    CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_InvalidPort, check, false);
                    return;
                }
            }

            // SSLを使用する場合、対象カメラの証明書チェックを行う
            if (useSSL)
            {
                // Without a selection list, OK with SSL returns without setting DialogResult, so
                // the dialog stays open.
                if (this.CameraKeyList == null) { return; }

                // Snapshot of the cameras that the selected keys are looked up in; every key in
                // CameraKeyList has to be present in it.
                listCopy = CameraMgrProc.GetCameraListCopy();
                // If every selected camera is already SSL-checked, no request is sent and the
                // dialog closes with OK below.
                if (!this.CameraKeyList.All(x => listCopy[x].IsSSLChecked))
                {
                    // 全対象カメラのSSLチェック済みでない場合、チェック中とし以下の処理を行う

                    this.isSSLChecking = true;

                    // 設定画面を非活性にする
                    this.Control_StackPanel_ConnectionInfoSetting.IsEnabled = false;

                    var CtrlWindow = new CloseCtrl();
                    if (CtrlWindow != null)
                    {
                        // Paired with CtrlWindow(this, true), which the completion handler calls
                        // once the last camera has answered.
                        CtrlWindow.CtrlWindow(this, false);
                    }
                    this.Cursor = Cursors.Wait;
                    // The wait cursor is set on the window and globally; the completion handler
                    // and Cancel clear both.
                    Mouse.OverrideCursor = Cursors.Wait;

                    // チェック用選択カメラリスト生成
                    if (this.cameraKeyListForCheck != null)
                    {
                        this.cameraKeyListForCheck.Clear(); ;
                        this.cameraKeyListForCheck = null;
                    }
                    // The completion handler removes keys from this separate copy, so
                    // CameraKeyList itself stays intact.
                    this.cameraKeyListForCheck = new List<string>(this.CameraKeyList);

                    // SSL設定して無い（SN取得失敗）カメラリストの生成
                    if (this.sslNoCheckList != null)
                    {
                        this.sslNoCheckList.Clear();
                        this.sslNoCheckList = null;
                    }
                    // Collects cameras whose certificate check failed, so the user can be asked
                    // about them together at the end.
                    this.sslNoCheckList = new List<CameraBase>();

                    //平成25年モデル以降のチェック処理
                    //コールバック登録を作成してから、通信処理を行う
                    this.CameraKeyList.ForEach(x => IsValidSSLCertificate(listCopy[x]));

                    // Returns without a DialogResult; the dialog closes from
                    // IsValidSSLCertificateCompleted after every camera has answered.
                    return;
                }
            }
            else
            {
                if (this.CameraKeyList != null)
                {
                    listCopy = CameraMgrProc.GetCameraListCopy();
                }
            }

            // OKで終了
            DialogResult = true;
        }

        /// <summary>
        /// SSL証明書確認
        /// </summary>
        /// <param name="targetCamera"></param>
        private void IsValidSSLCertificate(CameraBase targetCamera)
        {
            // ポート番号
            int portNumber = int.Parse(this.Control_TextBox_ConnectionInfoSettingPortNumber.Text);

            // The typed credentials are used unless the name is empty or the common-user box is
            // checked.
            string username = this.Control_TextBox_ConnectionInfoSettingUserName.Text;
            string password = this.ChangedPassword;
            if (string.IsNullOrEmpty(username) || this.Control_CheckBox_UseCommonUsers.IsChecked == true)
            {
                // 共通ユーザーから
                var min = (int)Data.AppData.CommonUserPriority.First();
                // The first entry of CommonUserPriority, cast to int, selects the common user; its
                // list holds the user name at index 0 and the password at index 1.
                List<string> common = Data.AppData.CommonUserList[min];

                username = common[0];
                password = common[1];
            }

            //ユーザコネクト情報作成
            var testUser = new ConnectionData() //ユーザー情報 借り
            {
                HostName = targetCamera.CamData.GetValidIPAddress(true, false) + ":" + portNumber,
                ConnectType = ConnectionData.ConnectionType.SSL,
                UserName = username,
                Password = password,
                ProxyUserName = "",
                ProxyPassword = "",
            };

            // Marks the camera as under certificate checking and clears any earlier callback flag;
            // the completion handler reads that flag to decide whether the camera goes into
            // sslNoCheckList.
            targetCamera.IsChkCertificate = true;
            targetCamera.IsCertificateValidationCallback = false;

            //置き換え
            HttpConnect hc = new HttpConnect(testUser);
            // The handler is attached before the request starts, and each camera gets its own
            // HttpConnect instance.
            hc.GetHWIDCompleted += IsValidSSLCertificateCompleted;
            // Results come back through GetHWIDCompleted; this method does not wait for them.
            hc.StartGetHWID(targetCamera, targetCamera.CamData);
        }

        /// <summary>
        /// SSL証明書確認完了時
        /// </summary>
        /// <param name="targetCamera"></param>
        /// <param name="targetCameraData"></param>
        /// <param name="hwid"></param>
        /// <param name="MACaddr"></param>
        /// <param name="isFactoryDefault"></param>
        /// <param name="code"></param>
        private void IsValidSSLCertificateCompleted(CameraBase targetCamera, CameraData targetCameraData, string hwid, string MACaddr, bool isFactoryDefault, AdminSetManager.Code code = AdminSetManager.Code.RetNrml)
        {
            // The checking flag for this camera ends here whatever the outcome, before any key
            // bookkeeping.
            targetCamera.IsChkCertificate = false;

            // SSL的にNG操作だったら、ここでリストアップしておく
            if (!targetCamera.IsSSLChecked && targetCamera.IsCertificateValidationCallback)
            {
                // A camera not yet SSL-checked whose validation callback fired is queued for the
                // user's confirmation.
                this.sslNoCheckList.Add(targetCamera);
            }
            // Cleared so the next check of this camera starts from false.
            targetCamera.IsCertificateValidationCallback = false;

            // ユニークキー取得
            if (this.cameraKeyListForCheck != null)
            {
                // The key is the UUID, or the MAC address when the UUID is empty; a reply whose
                // key is not pending is ignored.
                string cameraKey = (string.IsNullOrEmpty(targetCameraData.Uuid)) ? targetCameraData.MacAddress : targetCameraData.Uuid;
                if (this.cameraKeyListForCheck.Contains(cameraKey))
                {

                    // 該当カメラは処理終了なので消す
                    this.cameraKeyListForCheck.Remove(cameraKey);

                    // Only the reply for the last pending camera finishes the check; with three
                    // cameras, the first two replies only shrink the list.
                    if (this.cameraKeyListForCheck.Count == 0)
                    {
                        // 最後の処理が終わった時でウィンドウ完了.
                        this.Cursor = null;
                        // Undoes both wait cursors set by the OK handler.
                        Mouse.OverrideCursor = null;

                        // 証明書チェック終了
                        this.isSSLChecking = false;

                        var CtrlWindow = new CloseCtrl();
                        if (CtrlWindow != null)
                        {
                            // Restores the window state changed by CtrlWindow(this, false) in the
                            // OK handler.
                            CtrlWindow.CtrlWindow(this, true);
                        }

                        //SSLが非対応・自己署名入りの時は継続確認をする
                        if (this.sslNoCheckList.Count > 0)
                        {
                            string ipString = "";
                            for (int i = 0; i < this.sslNoCheckList.Count; i++)
                            {
                                // Builds one line per failed camera's IPv4 address, each preceded
                                // by a newline, for the confirmation message.
                                ipString = ipString + "\n" + this.sslNoCheckList[i].CamData.IPv4Address;
                            }

                            // Any answer other than Yes re-enables the form and leaves the dialog
                            // open, so the user can change the settings and press OK again.
                            if (
                                CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Information_ContinueConnectionSSL
                                                                                            , ipString, false)
                                != MessageBoxResult.Yes
                                )
                            {
                                // 設定画面を活性化する
                                this.Control_StackPanel_ConnectionInfoSetting.IsEnabled = true;

                                // SSL非対応 または 証明書エラーを元の状態に戻す
                                for (int i = 0; i < this.sslNoCheckList.Count; i++)
                                {
                                    // Declining puts the certificate status of the queued cameras
                                    // back to CertNormal.
                                    this.sslNoCheckList[i].CameraCertStatus = CameraBase.CameraCertStatusType.CertNormal;
                                }

                                // Leaves without a DialogResult; isSSLChecking is already false,
                                // so the dialog can now be cancelled normally.
                                return;
                            }
                        }

                        // OKにチェックを入れてウィンドウを閉じる
                        for (int i = 0; i < this.sslNoCheckList.Count; i++)
                        {
                            // Accepted cameras are marked SSL-checked, so they pass the All test
                            // on a later OK without another request.
                            this.sslNoCheckList[i].IsSSLChecked = true;
                        }

                        // OKで終了
                        DialogResult = true;
                        // Both lines run only after the last reply, once any failed cameras have
                        // been confirmed or none failed.
                        Close();
                    }
                }
            }
        }

        /// <summary>
        /// Cancelボタン押下時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_ConnectionInfoSettingCancel_Click(object sender, RoutedEventArgs e)
        {
            // Clears any wait cursor left over from a certificate check before leaving.
            this.Cursor = null;
            Mouse.OverrideCursor = null;

            // Setting DialogResult starts closing; while isSSLChecking is true, Window_Closing
            // cancels that close and the dialog stays open.
            DialogResult = false;
        }

        /// <summary>
        /// このウィンドウが開いた時のイベント
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            //タイトルバーのアイコンを表示しない
            IconHelper.RemoveIcon(this, true);
        }

        /// <summary>
        /// Blocks every attempt to close, including Cancel and the title bar button, until the last
        /// certificate reply has arrived.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // 証明書確認中は閉じさせない
            if (this.isSSLChecking)
            {
                e.Cancel = true;
                return;
            }
        }

        #region パスワード文字列コントロールのイベント

        /// <summary>
        /// 文字列入力コントロール ロード時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_PasswordBox_Password_Loaded(object sender, RoutedEventArgs e)
        {
            // Captures the password preset by the caller as the original; a non-empty one shows a
            // resource hint in place of masked characters.
            PasswordBox pw = e.OriginalSource as PasswordBox;
            this.passwordOriginal = pw.Password;
            if (!string.IsNullOrEmpty(this.passwordOriginal ))
            {
                Control_TextBlock_Password.Text = Utils.GetResourceString("Other_NotUse_GeneralPassword");
            }
        }

        /// <summary>
        /// 文字列入力コントロール フォーカス取得時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_PasswordBox_Password_GotFocus(object sender, RoutedEventArgs e)
        {
            // 非表示
            Control_TextBlock_Password.Text = string.Empty;

            // パスワードコントロール
            PasswordBox pwTarget = e.OriginalSource as PasswordBox;

            // 変更後のパスワードが未入力の場合、入力内容をクリアする
            if( string.IsNullOrEmpty( this.passwordNew ))
            {
                 // Until something new has been typed, focusing empties the box so editing starts
                 // fresh; passwordOriginal still holds the preset.
                 pwTarget.Password = string.Empty;
            }
        }

        /// <summary>
        /// 文字列入力コントロール フォーカス喪失時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_PasswordBox_Password_LostFocus(object sender, RoutedEventArgs e)
        {
            // Uses the box's own content at the moment focus leaves.
            string password = (e.OriginalSource as PasswordBox).Password;
            // With no edit and a preset original, leaving the box brings the hint back and does
            // not record the box content as passwordNew.
            if( !this.isPassChanged && !string.IsNullOrEmpty( passwordOriginal ))
            {
                //共通ユーザーは使わない 表示
                Control_TextBlock_Password.Text = Utils.GetResourceString("Other_NotUse_GeneralPassword");
                return;
            }

            // 変更後のパスワードの覚えておく
            this.passwordNew = password;

            //入力した文字数分の'●'を表示する
            string showCharPassword = string.Empty;
            // The hex text is parsed as a code point and turned into one mask character, repeated
            // once per password character; a 5-character password shows 5 marks.
            char alt = Convert.ToChar(Convert.ToInt32("25CF", 16));
            string INPUT_STRING = alt.ToString();
            for (int i = 0; i < password.Length; i++)
            {
                showCharPassword += INPUT_STRING;
            }
            Control_TextBlock_Password.Text = showCharPassword;

        }

        /// <summary>
        /// 文字列入力コントロール キー入力完了時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_PasswordBox_Password_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            PasswordBox pw = e.OriginalSource as PasswordBox;
            if (pw == null)
            {
                return;
            }
            // A change is marked only when the text really differs, so keys like arrows or Tab
            // leave isPassChanged unchanged.
            if (this.passwordNew != pw.Password)
            {
                // パスワードが変更されると、チェックを入れる
                this.isPassChanged = true;

                // Stored at each key-up, so passwordNew always holds the latest text for OK to
                // pick up through ChangedPassword.
                this.passwordNew = pw.Password;

                //入力した文字数分の'●'を表示する
                string showCharPassword = string.Empty;
                char alt = Convert.ToChar(Convert.ToInt32("25CF", 16));
                string INPUT_STRING = alt.ToString();
                for (int i = 0; i < this.passwordNew.Length; i++)
                {
                    showCharPassword += INPUT_STRING;
                }
                Control_TextBlock_Password.Text = showCharPassword;

            }
        }

        /// <summary>
        /// 貼り付け実行時のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_PasswordBox_Password_OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            try
            {
                if (sender is PasswordBox == false)
                {
                    return;
                }

                // A paste of non-empty Unicode text only sets isPassChanged; passwordNew is
                // updated by the next key-up or loss of focus.
                if (e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
                {
                    var str = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;
                    if (!string.IsNullOrEmpty(str))
                    {
                        this.isPassChanged = true;
                    }
                }
            }
            catch
            {
            }
        }
        #endregion

        /// <summary>
        /// 共通ユーザチェック押下時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_CheckBox_UseCommonUsers_Click(object sender, RoutedEventArgs e)
        {
            // Checking the box disables both the name and password inputs, since the credentials
            // then come from the common user list.
            var check = (this.Control_CheckBox_UseCommonUsers.IsChecked == true);
            // ユーザ名
            this.Control_TextBox_ConnectionInfoSettingUserName.IsEnabled = this.Control_PasswordBox_Password.IsEnabled = !check;
            try
            {
                // Brushes are looked up as resources; a missing key throws and the empty catch
                // swallows it, leaving the earlier colours.
                this.Control_TextBlock_Password.Foreground = check ? (SolidColorBrush)this.FindResource("DisabledForegroundBrush") : (SolidColorBrush)this.FindResource("ForegroundWhite");
                this.Control_TextBlock_Password.Background = check ? (SolidColorBrush)this.FindResource("LabelFore_TextBoxBack_Disabled") : (SolidColorBrush)this.FindResource("LabelFore_TextBoxBack"); ;
                // The password box is hidden rather than collapsed, so the layout does not shift
                // while the text block shows the greyed state.
                this.Control_PasswordBox_Password.Visibility = check ? Visibility.Hidden : Visibility.Visible;
            }
            catch
            { }
        }
    }

    #region パスワード文字列コントロールのコンバークラス
    /// -----------------------------------------------------------------------
    /// <summary>
    ///     [共通ユーザー使わない|文字列コントロール]の前景色と [共通ユーザー使わないチェック]の値
    ///     
    ///     使用履歴：
    ///     2011/12/13  1.0 v3.0.0   初版
    /// </summary>
    /// -----------------------------------------------------------------------
    public class PasswordBoxForegroundConverter : System.Windows.Data.IMultiValueConverter
    {
        /// <summary>
        /// ViewModel から View への変換。
        /// </summary>
        /// <param name="value">ソースの値です。</param>
        /// <param name="type">ターゲットの型。</param>
        /// <param name="parameter">使用するコンバーター パラメーター。</param>
        /// <param name="culture">コンバーターで使用するカルチャ。</param>
        /// <returns>変換した値。 このメソッドが null を返す場合は、有効な null 値が使用されます。</returns>
        public Object Convert(Object[] value, Type type, Object parameter, System.Globalization.CultureInfo culture)
        {
            // Expects at least two bound values; a null or non-bool value counts as false, and
            // either value being true yields BBrush.
            bool? isFrom = value[0] as bool?;
            bool? isTo = value[1] as bool?;
            if ((isFrom == true) || (isTo == true))
            {
                return Utils.BBrush;
            }

            return Utils.NoBrush;
        }

        /// <summary>
        /// View から ViewModel への変換。
        /// </summary>
        /// <param name="value">有効な null 値。</param>
        /// <param name="type">使用するコンバーター パラメーター。</param>
        /// <param name="parameter">使用するコンバーター パラメーター。</param>
        /// <param name="culture">コンバーターで使用するカルチャ。</param>
        /// <returns>変換した値。 このメソッドが null を返す場合は、有効な null 値が使用されます。</returns>
        public Object[] ConvertBack(Object value, Type[] type, Object parameter, System.Globalization.CultureInfo culture)
        {
            // Only the forward direction is used; converting back always returns null.
            return null;
        }
    }
    #endregion
}
