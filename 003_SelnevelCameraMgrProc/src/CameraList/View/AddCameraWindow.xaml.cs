/*
 * A WPF dialog that gathers a camera's address, port, SSL choice and credentials, checks them,
 * asks the camera for its HWID over HTTP or HTTPS, and builds a camera object from the reply. The
 * OK handler checks the input, locks the UI and starts an HttpConnect request. GetHWIDCompleted
 * receives the result: it retries with the next shared account on an authentication error, or once
 * more on a certificate error. For a factory-default camera it finishes at once; otherwise it
 * starts InitializeSetting, and CameraInitilizeSettingCompleted finishes the job. Both finishing
 * paths compare UUIDs with the registered cameras and offer an overwrite through CameraFound, or
 * close with DialogResult true and NewCamera set. The private address, port, account and SSL
 * properties carry the inputs between these asynchronous steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Input;
using Selnevel.CameraMgrProc.Camera;
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.Camera.Data;
using Selnevel.CameraMgrProc.Camera.Network;
using Selnevel.CameraMgrProc.Data;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.Utilities.CheckData;
using Selnevel.CameraMgrProc.Utilities.Log;
using Selnevel.CameraMgrProc.Utilities.Msg;
using Selnevel.CameraMgrProc.Utilities.WindowBase;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.AdminSet;

namespace Selnevel.CameraMgrProc.CameraList.View
{
	/// <summary>
	/// 「AddCameraWindow.xaml」のロジック
	/// </summary>
	public partial class AddCameraWindow : Window
	{
		#region フィールド
		/// <summary>
		/// 新規に登録するカメラ
		/// </summary>
		public CameraBase NewCamera;
		#endregion

		#region プロパティ
		/// <summary>
		/// IPv4アドレス
		/// </summary>
		private string ipv4Address { get; set; }
		/// <summary>
		/// カメラアカウント集ID
		/// </summary>
		private AppData.CommonUserID userID { get; set; }
		/// <summary>
		/// ユーザー名
		/// </summary>
		private string username { get; set; }
		/// <summary>
		/// パスワード
		/// </summary>
		private string password { get; set; }
		/// <summary>
		/// ポート番号
		/// </summary>
		private int portNum { get; set; }
		/// <summary>
		/// セキュアな通信を行うかどうか
		/// </summary>
		private bool isUseSSL { get; set; }

		#endregion

		/// <summary>
		/// 登録したCameraをCameraListに反映するイベント用ハンドラ
		/// </summary>
		/// <param name="newCamera">新規に登録したカメラ</param>
		/// <param name="isOverWrite">上書き確認([true]してOK、[false]してCancol)</param>
		public delegate void CameraFoundHandler(CameraBase newCamera, bool isOverWrite = true);
		/// <summary>
		/// 登録したCameraをCameraListに反映するイベント用オブジェクト
		/// </summary>
		public event CameraFoundHandler CameraFound;
		/// <summary>
		/// 登録したCameraをCameraListに反映させるイベントのデリゲート
		/// </summary>
		/// <param name="newCamera">新規に登録したカメラ</param>
		public delegate void ModifyCameraToListHandler(CameraBase newCamera);
		/// <summary>
		/// 登録したCameraをCameraListに反映させるイベント用オブジェクト
		/// </summary>
		public event Action<CameraBase> ModifyCameraToList;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public AddCameraWindow()
		{
			this.InitializeComponent();

			// 各情報の初期化
			this.Control_TextBox_AddCameraUserName.Text = string.Empty;
			this.Control_PasswordBox_AdminPassword.Password = string.Empty;
			this.Control_CheckBox_UseCommonUsers.IsChecked = false;
			// Port 80 and the HTTP range label match the unchecked SSL state, which the SSL click
			// handler also maps to 80.
			this.Control_TextBox_AddCameraPortNumber.Text = 80.ToString();
			this.Control_Label_PortNumberRange.Content = Utils.GetResourceString("Other_HttpPortRange");

		}

		/// <summary>
		/// チェックボックスの状態を取得し、ポート番号と端末認証ラベルのテキスト状態変更
		/// </summary>
		/// <param name="sender">送信オブジェクト</param>
		/// <param name="e">イベントデータ</param>
		private void Control_CheckBox_AddCameraUseSSL_Click(object sender, RoutedEventArgs e)
		{
			// IsChecked is a nullable bool, so an indeterminate box counts as off. Either branch
			// overwrites whatever port the user typed with that protocol's default.
			if (this.Control_CheckBox_AddCameraUseSSL.IsChecked != null
				&& this.Control_CheckBox_AddCameraUseSSL.IsChecked.Value)
			{
				this.Control_TextBox_AddCameraPortNumber.Text = "443";
				this.Control_Label_PortNumberRange.Content = Utils.GetResourceString("Other_HttpsPortRange");
			}
			else
			{
				this.Control_TextBox_AddCameraPortNumber.Text = "80";
				this.Control_Label_PortNumberRange.Content = Utils.GetResourceString("Other_HttpPortRange");
			}
		}

		/// <summary>
		/// OKボタン押下ハンドラ
		/// </summary>
		/// <param name="sender">送信オブジェクト</param>
		/// <param name="e">イベントデータ</param>
		private void Control_Button_AddCameraOK_Click(object sender, RoutedEventArgs e)
		{
			// CameraInfo設定値のチェックを行う
			CameraMgrMessageBox.MessageCode msgCode = IsValidSettings();
			// IsValidSettings returns None only when every check passes. Any other code stops
			// here, before the UI is locked or a request is sent.
			if (msgCode != CameraMgrMessageBox.MessageCode.None)
			{
				string msgParams;

				if (msgCode == CameraMgrMessageBox.MessageCode.Warning_InvalidPort)
				{
					// The invalid-port message takes the current protocol's default port as its
					// parameter, for example "443" when SSL is checked.
					msgParams = (this.Control_CheckBox_AddCameraUseSSL.IsChecked == true)
						? "443" : "80";

					CameraMgrProc.MessageBox.Show(
						msgCode,
						msgParams);
				}
				else
				{
					CameraMgrProc.MessageBox.Show(msgCode);

				}

				return;
			}

			// UIの状態を「待ち」にする
			this.Control_StackPanel_AddCamera.IsEnabled = false;
			// CtrlWindow(this, false) is paired with CtrlWindow(this, true) in each completion
			// path that ends the wait. The two retry paths in GetHWIDCompleted deliberately skip
			// it, because the wait continues.
			var waitCtrlHandle = new CloseCtrl();
			if (waitCtrlHandle != null)
			{
				waitCtrlHandle.CtrlWindow(this, false);
			}
			this.Cursor = Cursors.Wait;
			// OverrideCursor applies to the whole application. Each ending path resets it to null,
			// along with the window cursor.
			Mouse.OverrideCursor = Cursors.Wait;

			// The inputs are captured in properties because GetHWIDCompleted runs later. It reuses
			// them for retries and for the CameraData it builds.
			this.ipv4Address = this.Control_TextBox_AddCameraHostName.Text;
			this.userID = AppData.CommonUserID.None;
			// When shared accounts are checked, the typed name and password are ignored. The
			// account is chosen below instead.
			this.username = this.Control_CheckBox_UseCommonUsers.IsChecked.Value
				? string.Empty : this.Control_TextBox_AddCameraUserName.Text;
			this.password = this.Control_CheckBox_UseCommonUsers.IsChecked.Value
				? string.Empty : this.Control_PasswordBox_AdminPassword.Password;
			// The port text has already passed int.TryParse in IsValidSettings, so this conversion
			// gets a valid integer.
			this.portNum = Convert.ToInt32(this.Control_TextBox_AddCameraPortNumber.Text);
			this.isUseSSL = this.Control_CheckBox_AddCameraUseSSL.IsChecked != null
				&& this.Control_CheckBox_AddCameraUseSSL.IsChecked.Value;

			if (this.Control_CheckBox_UseCommonUsers.IsChecked.Value)
			{
				// The attempt starts with the first ID in CommonUserPriority. CommonUserList is
				// indexed by that ID cast to int, with element 0 as the user name and element 1 as
				// the password.
				this.userID = AppData.CommonUserPriority.First();
				var commonUser = AppData.CommonUserList[(int)this.userID];
				this.username = commonUser[0];
				this.password = commonUser[1];
			}
			else
			{
				this.userID = AppData.CommonUserID.None;
			}

			var connectData = new ConnectionData()
			{
				HostName = this.ipv4Address + ":" + this.portNum.ToString(),
				ConnectType = this.isUseSSL ? ConnectionData.ConnectionType.SSL : ConnectionData.ConnectionType.Nomal,
				UserName = this.username,
				Password = this.password,
				ProxyUserName = "",
				ProxyPassword = "",
			};

			// The certificate-validation list and notDiplayConfirm are reset so the single
			// certificate retry in GetHWIDCompleted is available again for this attempt.
			CameraMgrProc.clearCvList();
			CameraMgrProc.notDiplayConfirm = false;

			// The reply arrives through GetHWIDCompleted, which also handles the replies to every
			// retry issued from it.
			var tc = new HttpConnect(connectData);
			tc.GetHWIDCompleted += this.GetHWIDCompleted;
			tc.StartGetHWID(null, null);

			return;
		}

		/// <summary>
		/// HWIDを取得した際に呼ばれる
		/// </summary>
		/// <param name="hwid">取得したHWID</param>
		/// <param name="code">成功した場合はCode.None(=0)</param>
		private void GetHWIDCompleted(
			CameraBase targetCamera,
			CameraData targetCameraData,
			string hwid,
			string MACaddr,
			bool isFactoryDefault,
			AdminSetManager.Code code = AdminSetManager.Code.RetNrml)
		{
			// 初期設定状態がファクトリーデフォルトの場合
			if (isFactoryDefault == true)
			{
				// FactoryDefaultのカメラの場合は下記のcamDataのみ初期化したカメラデータのインスタンスを生成する。
				var camData = new CameraData();
				// For a factory-default camera, the credentials are stored blank with UserID None,
				// whatever was entered or tried.
				camData.IPv4AddressFirst = this.ipv4Address;
				camData.ProfileQStatus = CameraData.ProfileQStatusType.FactoryDefault;
				camData.UserID = AppData.CommonUserID.None;
				camData.User = string.Empty;
				camData.Password = string.Empty;
				camData.PortNumFirst = this.portNum;
				camData.IsUseSSL = this.isUseSSL;
				// The HWID string is parsed as hexadecimal, so "1A" yields 26.
				camData.HWID = Convert.ToInt32(hwid, 16);
				// カメラ情報からMACアドレスを取得
				camData.MacAddress = MACaddr;

				// getHWIDCompleted一時作成カメラ情報をセット
				// 新規カメラにファクトリーデフォルトのカメラを登録する場合（端末認証以外）、
				if (targetCameraData != null)
				{
					// Build number, firmware version and serial number come from the data returned
					// with the HWID when present. The firmware version then takes part in choosing
					// the model class.
					camData.BuildNo = targetCameraData.BuildNo;
					camData.FirmVersion = targetCameraData.FirmVersion;
					camData.SerialNumber = targetCameraData.SerialNumber;
					targetCameraData = null;
				}
				// 正規のカメラインスタンスを作成
				this.NewCamera = CameraMgrProc.CamFactory.CreateCameraInstance(camData.HWID, camData.FirmVersion);
				if (this.NewCamera == null) {
					// そのHWIDに相応なカメラの機種クラスが存在しないため、未登録としてUnknownインスタンスを作成
					this.NewCamera = new HWID_Unknown();
					//何も操作しなかった場合でも、HTTPS通信にしておく。
					if (this.isUseSSL)
					{
						this.NewCamera.IsSSLChecked = true;
					}
				}
				this.NewCamera.CameraStatus = CameraBase.CameraStatusType.FactoryDefault;
				this.NewCamera.CamData = camData;

				// 端末認証の証明書情報をカメラ自体に保持
				if (this.isUseSSL)
				{
					// Only the first certificate-validation entry is used. The list is then
					// cleared so a later attempt starts empty.
					List<CertificateValidation> cvs = CameraMgrProc.getCvList();
					if (cvs != null && cvs.Count > 0)
					{
						CertificateValidation cv = cvs[0];
						if (cv != null)
						{
							this.NewCamera.CameraCertStatus = cv.CameraCertStatus;
						}
					}
					CameraMgrProc.clearCvList();
				}

				// The UUID is taken from the new camera object and compared with a copy of the
				// registered cameras to detect a duplicate.
				string uuid = this.NewCamera.GetUuid();
				this.NewCamera.CamData.Uuid = uuid;
				this.NewCamera.CameraStatus = CameraBase.CameraStatusType.FactoryDefault;

				// 既に登録されているか
				Dictionary<string, CameraBase> depCameraList = CameraMgrProc.GetCameraListCopy();
			
				// 同じuuidのカメラがある場合
				if (depCameraList.Values.FirstOrDefault((x) => { return x.CamData.Uuid == uuid; }) != null)
				{
					// The wait cursor is dropped before asking whether to overwrite, so the user
					// can answer the question.
					this.Cursor = null;
					Mouse.OverrideCursor = null;
					// 上書きするか聞く
					MessageBoxResult msgResult = CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_AlreadyAddedCamera);
					// UIの状態を「待ち」を解除
					this.Control_StackPanel_AddCamera.IsEnabled = true;
					var closeCtrl = new CloseCtrl();
					if (closeCtrl != null)
					{
						closeCtrl.CtrlWindow(this, true);
					}
					// 上書きする場合
					if (msgResult == MessageBoxResult.Yes && this.CameraFound != null)
					{
						// CameraFound is raised with isOverWrite at its default of true. The
						// dialog is not closed here, so the user can enter another camera or
						// cancel.
						this.CameraFound(this.NewCamera);
					}

					return;
				}

				// ファクトリーデフォルトの場合、初期設定画面を表示してから設定完了にする。
				// （カメラが設定未完了の場合、MainWindowに表示するカメラの取得出来ない）
				this.NewCamera.SettingStatus = CameraBase.SettingStatusType.NoSettings;

				// On the factory-default success path, SettingStatus is left as NoSettings.
				// Setting DialogResult true then signals the caller to read NewCamera.
				this.Control_StackPanel_AddCamera.IsEnabled = true;
				var closeCtrl2 = new CloseCtrl();
				if (closeCtrl2 != null)
				{
					closeCtrl2.CtrlWindow(this, true);
				}
				this.Cursor = null;
				Mouse.OverrideCursor = null;

				DialogResult = true;
				Close();
				return;
			}

			// エラー情報表示
			if (code != AdminSetManager.Code.RetNrml)
			{
				// When SSL is used, the simpler connection-failure message is the default. The
				// switch below replaces it for the authentication, not-found and certificate
				// cases.
				var msg = CameraMgrMessageBox.MessageCode.Warning_ConnectCameraFailed;
				if (this.isUseSSL)
				{
					msg = CameraMgrMessageBox.MessageCode.Warning_ConnectCameraFailedSimple;
				}
				switch (code)
				{
					case AdminSetManager.Code.ErrAuth:

						// With shared accounts, each ErrAuth moves to the next ID and sends the
						// request again through this same handler. The loop ends only when
						// GetNextCommonUserID returns None.
						if (this.Control_CheckBox_UseCommonUsers.IsChecked == true)
						{
							// AppData//CommonUsers で定義されたアカウントの総当たり
							this.userID = AppData.GetNextCommonUserID(this.userID);
							if (this.userID != AppData.CommonUserID.None)
							{
								var commonUser = AppData.CommonUserList[(int)this.userID];
								this.username = commonUser[0];
								this.password = commonUser[1];
								var connectData1 = new ConnectionData()
								{
									HostName = this.ipv4Address + ":" + this.portNum.ToString(),
									ConnectType = this.isUseSSL ? ConnectionData.ConnectionType.SSL : ConnectionData.ConnectionType.Nomal,
									UserName = this.username,
									Password = this.password,
									ProxyUserName = "",
									ProxyPassword = "",
								};
								
								// Resetting the flag lets the next account get its own certificate
								// retry.
								CameraMgrProc.notDiplayConfirm = false;

								var tempCamera1 = new HttpConnect(connectData1);
								tempCamera1.GetHWIDCompleted += this.GetHWIDCompleted;
								tempCamera1.StartGetHWID(null, null);
								return;
							}
							else
							{
								// Clearing the account state ensures no shared account stays
								// selected once every one has failed.
								this.userID = AppData.CommonUserID.None;
								this.username = string.Empty;
								this.password = string.Empty;
							}
						}
						// This warning is reached both for typed credentials and after the shared
						// accounts run out.
						msg = CameraMgrMessageBox.MessageCode.Warning_CameraAuthentication;
						break;

					case AdminSetManager.Code.NotFound:
						// NotFound is reported as an unsupported camera.
						msg = CameraMgrMessageBox.MessageCode.Warning_NotSupport;
						break;
					case AdminSetManager.Code.ErrCertificate:
						// A certificate error is retried once. The retry happens only if this
						// address has a validation entry with a status other than None and
						// notDiplayConfirm is still false. Setting the flag makes a second
						// ErrCertificate fall through to the message.
						if (this.isUseSSL)
						{
							CertificateValidation cv = CameraMgrProc.getCvList(this.ipv4Address);
							if (cv != null && cv.CameraCertStatus != CameraBase.CameraCertStatusType.None
								&& !CameraMgrProc.notDiplayConfirm)
							{
								var connectData2 = new ConnectionData()
								{
									HostName = this.ipv4Address + ":" + this.portNum.ToString(),
									ConnectType = this.isUseSSL ? ConnectionData.ConnectionType.SSL : ConnectionData.ConnectionType.Nomal,
									UserName = this.username,
									Password = this.password,
									ProxyUserName = "",
									ProxyPassword = "",
								};

								CameraMgrProc.clearCvList();

								CameraMgrProc.notDiplayConfirm = true;

								var tempCamera2 = new HttpConnect(connectData2);
								tempCamera2.GetHWIDCompleted += this.GetHWIDCompleted;
								tempCamera2.StartGetHWID(null, null);
								return;
							}
						}
						// When no retry is made, ErrCertificate keeps the connection-failure
						// message chosen above.
						break;

					default:
						break;
				}

				// UIの状態を「待ち」を解除
				this.Cursor = null;
				// Error paths show the message and unlock the UI but leave the dialog open, so the
				// input can be corrected.
				Mouse.OverrideCursor = null;

				CameraMgrProc.MessageBox.Show(msg);
				this.Control_StackPanel_AddCamera.IsEnabled = true;
				var closeCtrl2 = new CloseCtrl();
				if (closeCtrl2 != null)
				{
					closeCtrl2.CtrlWindow(this, true);
				}
				return;
			}

			// HWIDが取得できない場合はエラーにする
			if (string.IsNullOrEmpty(hwid) == true)
			{
				// UIの状態を「待ち」を解除
				this.Cursor = null;
				Mouse.OverrideCursor = null;

				// A successful code with no HWID is treated as an unsupported camera.
				CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_NotSupport);
				this.Control_StackPanel_AddCamera.IsEnabled = true;
				var closeCtrl = new CloseCtrl();
				if (closeCtrl != null)
				{
					closeCtrl.CtrlWindow(this, true);
				}
				return;
			}

			// 設定画面＿カメラ情報登録処理
			var camData1 = new CameraData();
			// UserID records which shared account succeeded. With shared accounts, User and
			// Password are stored empty even though the username and password properties hold that
			// account's values.
			camData1.IPv4AddressFirst = this.ipv4Address;
			camData1.UserID = this.userID;
			camData1.User = this.Control_CheckBox_UseCommonUsers.IsChecked.Value
				? string.Empty : this.Control_TextBox_AddCameraUserName.Text;
			camData1.Password = this.Control_CheckBox_UseCommonUsers.IsChecked.Value
				? string.Empty : this.Control_PasswordBox_AdminPassword.Password;
			camData1.PortNumFirst = this.portNum;
			camData1.IsUseSSL = this.isUseSSL;
			// Same hexadecimal parse as the factory-default path.
			camData1.HWID = Convert.ToInt32(hwid, 16);
			// カメラ情報からMACアドレスを取得
			camData1.MacAddress = MACaddr;
			// HWID設定で認証に成功した情報を使用
			camData1.FirmVersion = (targetCameraData != null)
				? targetCameraData.FirmVersion : null;
			// 正規のカメラインスタンスを生成
			this.NewCamera = CameraMgrProc.CamFactory.CreateCameraInstance(camData1.HWID, camData1.FirmVersion);
			// Same HWID_Unknown fallback as the factory-default path.
			if (this.NewCamera == null) {
				// そのHWIDに相応なカメラの機種クラスが存在しないため、未登録としてUnknownインスタンスを作成
				this.NewCamera = new HWID_Unknown();
				//何も操作しなかった場合でも、HTTPS通信にしておく。
				if (this.isUseSSL)
				{
					this.NewCamera.IsSSLChecked = true;
				}
			}
			// 端末認証の証明書情報をカメラ自体に保持
			if (this.isUseSSL)
			{
				// Unlike the factory-default path, every SSL camera is marked IsSSLChecked here,
				// and the certificate flag is reset for the next addition.
				List<CertificateValidation> cvs = CameraMgrProc.getCvList();
				if (cvs != null && cvs.Count > 0)
				{
					CertificateValidation cv = cvs[0];
					if (cv != null)
					{
						this.NewCamera.CameraCertStatus = cv.CameraCertStatus;
					}
				}
				CameraMgrProc.clearCvList();
				this.NewCamera.IsSSLChecked = true;
				CameraMgrProc.notDiplayConfirm = false;
			}

			// カメラデバイスの初期化（カメラ情報登録）
			this.NewCamera.InitializeSettingCompleted += this.CameraInitilizeSettingCompleted;
			// The UI stays locked until CameraInitilizeSettingCompleted reports the result of this
			// call.
			this.NewCamera.InitializeSetting(camData1);
		}

		/// <summary>
		/// 設定入力値の有効性をチェック
		/// </summary>
		private CameraMgrMessageBox.MessageCode IsValidSettings()
		{
			// The checks run in order: host empty, host format, port empty, leading zero, port
			// parse and range, then credentials. The first failure's code is returned, and None is
			// returned if all pass.
			var code = CameraMgrMessageBox.MessageCode.None;

			// ホスト名（アドレス）が入力されていない場合
			if (string.IsNullOrEmpty(this.Control_TextBox_AddCameraHostName.Text) == true)
			{
				code = CameraMgrMessageBox.MessageCode.Warning_InvalidSettingValues;
				return code;
			}

			string hostName = this.Control_TextBox_AddCameraHostName.Text;

			// ホスト名（アドレス）が正しい書式かどうかを調べる
			if (CheckData.CheckAdressType(hostName) == false)
			{
				code = CameraMgrMessageBox.MessageCode.Warning_InvalidSettingValues;
				return code;
			}

			string portNumberText = this.Control_TextBox_AddCameraPortNumber.Text;

			if (string.IsNullOrEmpty(portNumberText) == true)
			{
				code = CameraMgrMessageBox.MessageCode.Warning_InvalidPort;
				return code;
			}

			// A leading zero is rejected before parsing, so "0" and "080" both fail.
			if (portNumberText.StartsWith("0"))
			{
				code = CameraMgrMessageBox.MessageCode.Warning_InvalidPort;
				return code;
			}

			int portNumber = 0;
			bool isHTTPS;
			// TryParse fails on non-digits or values beyond int, for example "8o".
			if (int.TryParse(portNumberText, out portNumber))
			{
				isHTTPS = (this.Control_CheckBox_AddCameraUseSSL.IsChecked == true)
					? true : false; 

				// Port番号がHTTPS:443,HTTP:80でない かつ、1024未満/65535超過の場合
				if ((!isHTTPS && portNumber != 80 && (portNumber < 1024 || portNumber > 65535))
					|| (isHTTPS && portNumber != 443 && (portNumber < 1024 || portNumber > 65535)))
				{
					// Only exactly 80 for HTTP, exactly 443 for HTTPS, or 1024 to 65535 for either
					// is allowed. So HTTP on 443 fails, HTTPS on 8443 passes, and HTTP on 1023
					// fails.
					code = CameraMgrMessageBox.MessageCode.Warning_InvalidPort;
					return code;
				}
			}
			else
			{
				code = CameraMgrMessageBox.MessageCode.Warning_InvalidPort;
				return code;
			}

			string userName = this.Control_TextBox_AddCameraUserName.Text.ToString();
			string password = this.Control_PasswordBox_AdminPassword.Password.ToString();
			// Credentials are checked only when shared accounts are off.
			if (!this.Control_CheckBox_UseCommonUsers.IsChecked.Value)
			{
				// rootの場合
				if (userName == "root")
				{
					// For "root", only the password length is checked, and it must be 1 to 31
					// characters.
					if (password.Length == 0 || password.Length > 31)
					{
						return CameraMgrMessageBox.MessageCode.Warning_InvalidPassword_From8to31;
					}
				}
				// rootではない場合
				else {
					// Other user names must be 4 to 15 characters, so "adm" is rejected, and the
					// password must be 1 to 31.
					if (userName.Length < 4 || userName.Length > 15)
					{
						return CameraMgrMessageBox.MessageCode.Warning_InvalidUser;
					}
					if (password.Length < 1 || password.Length > 31)
					{
						return CameraMgrMessageBox.MessageCode.Warning_InvalidPassword_From8to31;
					}
				}
			}

			return code;
		}

		/// <summary>
		/// カメラ機種クラスの設定情報の初期設定完了時に呼ばれる
		/// </summary>
		/// <param name="camera">カメラ機種クラスのインスタンス</param>
		/// <param name="code">正常に終了した場合はCamera.Code.None(=0)が渡される</param>
		private void CameraInitilizeSettingCompleted(
			CameraBase camera,
			AdminSetManager.Code code = AdminSetManager.Code.RetNrml)
		{
			// Unsubscribing first means the same camera raising the event again will not reenter
			// this handler.
			camera.InitializeSettingCompleted -= this.CameraInitilizeSettingCompleted;
			// エラー情報表示
			if (code != AdminSetManager.Code.RetNrml)
			{
				// This uses the same message selection as GetHWIDCompleted, but with no retries.
				// NewCamera is cleared so the caller cannot read a camera whose setup failed.
				var msg = CameraMgrMessageBox.MessageCode.Warning_ConnectCameraFailed;
				if (this.isUseSSL)
				{
					msg = CameraMgrMessageBox.MessageCode.Warning_ConnectCameraFailedSimple;
				}
				switch (code)
				{
					case AdminSetManager.Code.ErrAuth:
						msg = CameraMgrMessageBox.MessageCode.Warning_CameraAuthentication;
						break;
					case AdminSetManager.Code.NotFound:
						msg = CameraMgrMessageBox.MessageCode.Warning_NotSupport;
						break;
					default:
						break;
				}

				this.NewCamera = null;
				// UIの状態を「待ち」を解除
				this.Cursor = null;
				Mouse.OverrideCursor = null;

				CameraMgrProc.MessageBox.Show(msg);
				this.Control_StackPanel_AddCamera.IsEnabled = true;
				var closeCtrl = new CloseCtrl();
				if (closeCtrl != null)
				{
					closeCtrl.CtrlWindow(this, true);
				}
				return;
			}

			// The UUID duplicate check is repeated here because the non-factory path has not
			// checked yet.
			string uuid = camera.GetUuid();

			// 既に登録されているか
			Dictionary<string, CameraBase> depCameraList = CameraMgrProc.GetCameraListCopy();

			// 既に登録されている場合
			if (depCameraList.Values.FirstOrDefault((x) => { return x.CamData.Uuid == uuid; }) != null)
			{
				// NewCamera is cleared before the question. If the user confirms, the initialized
				// camera is marked Online and passed directly to CameraFound. The dialog stays
				// open either way.
				this.NewCamera = null;
				this.Cursor = null;
				Mouse.OverrideCursor = null;

				MessageBoxResult msgResult = CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_AlreadyAddedCamera);
				this.Control_StackPanel_AddCamera.IsEnabled = true;
				var closeCtrl = new CloseCtrl();
				if (closeCtrl != null)
				{
					closeCtrl.CtrlWindow(this, true);
				}
				if (msgResult == MessageBoxResult.Yes && this.CameraFound != null)
				{
					camera.CamData.Uuid = uuid;
					camera.CameraStatus = CameraBase.CameraStatusType.Online;
					//CameraManagerに リストに追加する処理を追加。
					if (this.ModifyCameraToList != null)
					{
						// ModifyCameraToList is attached and AbnDetectStart called only when that
						// event has a subscriber.
						camera.SetModifyCameraToList(this.ModifyCameraToList);
						camera.AbnDetectStart();
					}
					this.CameraFound(camera);
				}

				return;
			}

			// 正常ステータス設定
			camera.CamData.Uuid = uuid;
			// On success, the camera is marked Online with NoSettings, and NewCamera, set in
			// GetHWIDCompleted, remains the dialog's result.
			camera.CameraStatus = CameraBase.CameraStatusType.Online;
			// セッティング情報がない場合を設定
			camera.SettingStatus = CameraBase.SettingStatusType.NoSettings;
			// カメラの画面ステータス
			this.Control_StackPanel_AddCamera.IsEnabled = true;
			var closeCtrl2 = new CloseCtrl();
			if (closeCtrl2 != null)
			{
				closeCtrl2.CtrlWindow(this, true);
			}
			this.Cursor = null;
			Mouse.OverrideCursor = null;

			DialogResult = true;
			Close();
		}

		/// <summary>
		/// キャンセルボタン押下ハンドラ
		/// </summary>
		/// <param name="sender">送信オブジェクト</param>
		/// <param name="e">イベントデータ</param>
		private void Control_Button_AddCameraCancel_Click(object sender, RoutedEventArgs e)
		{
			// UIの状態を「待ち」を解除
			this.Cursor = null;
			// Setting DialogResult to false closes the dialog and tells the caller no camera was
			// added.
			Mouse.OverrideCursor = null;

			DialogResult = false;
		}

		/// <summary>
		/// 共通設定チェックボックス押下ハンドラ
		/// </summary>
		/// <param name="sender">送信オブジェクト</param>
		/// <param name="e">イベントデータ</param>
		private void Control_CheckBox_UseCommonUsers_Click(object sender, RoutedEventArgs e)
		{
			// An indeterminate state counts as off. Turning shared accounts on disables the typed
			// credential boxes, whose contents are kept but ignored.
			bool on = (this.Control_CheckBox_UseCommonUsers.IsChecked == true) ? true : false;
			this.Control_TextBox_AddCameraUserName.IsEnabled = this.Control_PasswordBox_AdminPassword.IsEnabled = !on;
		}

		/// <summary>
		/// 表示準備後に呼び出されます。
		/// </summary>
		/// <param name="e">イベントデータを格納しているEventArgs</param>
		protected override void OnSourceInitialized(EventArgs e)
		{
			// OnSourceInitialized runs once the window handle exists, which is when the icon can
			// be removed.
			IconHelper.RemoveIcon(this);
		}
	}
}
