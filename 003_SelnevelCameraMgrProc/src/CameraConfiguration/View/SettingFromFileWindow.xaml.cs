/*
 * Lets the user pick a settings file and applies it to the cameras the caller passed in, on a
 * background thread, while a progress panel is shown. On load, the file path and the network-check
 * flag are restored from the registry. OK validates the file and reads it into dictionaries keyed
 * by MAC address, then saves the path and flag back. It keeps only the selected cameras whose MAC
 * appears in the file, disables the inputs and starts the worker. SettingFromFile raises
 * CloseEvent, and CloseWindow waits for completion, reports results and closes the window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.CameraConfiguration.Tools;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.Utilities.FileDlg;
using Selnevel.CameraMgrProc.Utilities.Msg;
using Selnevel.CameraMgrProc.Utilities.WindowBase;

namespace Selnevel.CameraMgrProc.CameraConfiguration.View
{
	/// <summary>
	/// 「ファイルから設定」ダイアログ。
	/// および「ファイルから設定」進捗ダイアログ。
	/// </summary>
	public partial class SettingFromFileWindow : Window
	{

		/// <summary>
		/// Cameras chosen by the caller, which must be set before OK is pressed; while it is null,
		/// OK returns without doing anything.
		/// </summary>
		public Dictionary<string, CameraBase> selectCameraList = null;

		/// <summary>
		/// Selected cameras whose MAC address appears in the file, keyed by MAC. The worker thread
		/// and CloseWindow both read it.
		/// </summary>
		private Dictionary<string, CameraBase> camDicObj;

		private SettingFromFile settingFromFile;

		private CameraConfigurationRegistry reg;

		/// <summary>
		/// SettingFromFileWindow
		/// </summary>
		public SettingFromFileWindow()
		{
			InitializeComponent();
			this.reg = new CameraConfigurationRegistry();
			this.settingFromFile = new SettingFromFile();
			// Completion of the settings job reaches this window only through this subscription,
			// which runs CloseWindow.
			this.settingFromFile.CloseEvent += this.CloseWindow;
		}

		/// <summary>
		/// 「ファイルの参照」ボタンを押下した時の処理。
		/// </summary>
		/// <param name="sender">オブジェクト</param>
		/// <param name="e">RoutedEventArgs</param>
		private void Control_Button_SettingFromFile_Click(object sender, RoutedEventArgs e)
		{

			CameraMgrOpenFileDialog ofd = new CameraMgrOpenFileDialog();
			ofd.Filter = (string)Application.Current.FindResource("Other_FileDialog_Filter");
			ofd.ParentWindow = this;

			bool? result;
			// If the dialog throws, the text box keeps its previous path and the error is dropped.
			try
			{
				result = ofd.OpenOpenFileDialog();
			}
			catch
			{
				ofd = null;
				return;
			}

			if (result == true)
			{
				this.Control_TextBox_SettingFromFile_File.Text = ofd.FileName;
			}
			ofd = null;
		}

		/// <summary>
		/// 「キャンセル」ボタンを押下した時の処理。
		/// </summary>
		/// <param name="sender">オブジェクト</param>
		/// <param name="e">RoutedEventArgs</param>
		private void Control_Button_SettingFromFile_Cancel_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// OKボタンを押下した時の処理。
		/// </summary>
		/// <param name="sender">オブジェクト</param>
		/// <param name="e">RoutedEventArgs</param>
		private void Control_Button_SettingFromFile_OK_Click(object sender, RoutedEventArgs e)
		{
			string strFilePath = Control_TextBox_SettingFromFile_File.Text;

			if (string.IsNullOrEmpty(strFilePath))
			{
				CameraMgrMessageBox.ShowCamMsgFromCode(402, "");	// お手本ファイルが選択されていません。
				return;
			}

			if (!File.Exists(strFilePath))
			{
				CameraMgrMessageBox.ShowCamMsgFromCode(405, "");				// 指定されたファイルが存在しません。
				return;
			}

			if (selectCameraList == null)
			{
				return;
			}

            Dictionary<string, Dictionary<string, AdminDataSet>> macIPDictionary = new Dictionary<string, Dictionary<string, AdminDataSet>>();	// KEY=MACアドレス, IPアドレス  
			Dictionary<string, Dictionary<string, AdminDataSet>> ipList = new Dictionary<string, Dictionary<string, AdminDataSet>>();
			// Both dictionaries are filled through ref; only macIPDictionary is used after this
			// point.
			if (!SettingFromFile.ReadAutoSettingIPList(strFilePath, ref macIPDictionary, ref ipList, selectCameraList))
			{
				CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_EditCamera_Setting_File_Fail, false);
				return;
			}

			// When CheckFileValue returns true, the handler stops here, before anything is saved
			// or started.
			if (SettingFromFile.CheckFileValue(macIPDictionary))
			{
				return;
			}


			reg.FileName = this.Control_TextBox_SettingFromFile_File.Text;
			reg.IsPing = Control_CheckBox_Check_SettingFromFile.IsChecked.Value;
			reg.SaveToRegistry();

			this.settingFromFile.IsCheckNetWork = Control_CheckBox_Check_SettingFromFile.IsChecked.Value;

            this.camDicObj = new Dictionary<string, CameraBase>();
            foreach (KeyValuePair<string, CameraBase> selectCamera in selectCameraList)
            {
                // For example, if cameras A (MAC m1) and B (MAC m2) are selected and the file
                // lists only m1, camDicObj holds just A. Add throws if two selected cameras share
                // a MAC.
                if (macIPDictionary.ContainsKey(selectCamera.Value.CamData.MacAddress))
                {
                    camDicObj.Add(selectCamera.Value.CamData.MacAddress, selectCamera.Value);
                }
            }
			// Controls are disabled before the thread starts, so a second OK click cannot launch a
			// second run; only the progress Cancel button is left enabled.
			this.EditCameraControlDisable();
			Thread th = new Thread(()=> { this.settingFromFile.SetAutoSettingFromIPList(this.camDicObj, macIPDictionary); });
			th.Start();

			Control_Grid_SettingFromFile_Prossessor.Visibility = Visibility.Visible;

		}

		/// <summary>
		/// 進捗ウィンドウの「キャンセル」ボタンを押下した時の処理。
		/// </summary>
		/// <param name="sender">オブジェクト</param>
		/// <param name="e">RoutedEventArgs</param>
		private void Control_Button_Prossessor_SettingFromFile_Cancel_Click(object sender, RoutedEventArgs e)
		{
			// This only asks the running job to stop. The wait cursor and the disabled panel stay
			// until CloseWindow closes the window.
			this.settingFromFile.CancelSetting();

			// マウスカーソル（待機状態）
			Cursor = Cursors.Wait;

			Control_Grid_SettingFromFile_Prossessor.IsEnabled = false;
		}

		/// <summary>
		/// ウィンドウが表示された時の処理。
		/// </summary>
		/// <param name="sender">オブジェクト</param>
		/// <param name="e">RoutedEventArgs</param>
		private void Control_Window_SettingFromFile_Loaded(object sender, RoutedEventArgs e)
		{
			this.reg.LoadFromRegistry();
			Control_TextBox_SettingFromFile_File.Text = reg.FileName;
			Control_CheckBox_Check_SettingFromFile.IsChecked = reg.IsPing;
		}


		private void CloseWindow()
		{
			// Polls every 100 ms and blocks whichever thread raised CloseEvent until the job
			// reports complete.
			while (!this.settingFromFile.GetCompleteSettingFromFile())
			{
				Thread.Sleep(100);
			}
			
			// The UI change goes through the Dispatcher so it works when this runs on a thread
			// other than the UI thread.
			this.Dispatcher.Invoke(() => { Control_Grid_SettingFromFile_Prossessor.Visibility = Visibility.Hidden; });

			// If no selected camera matched the file, no result message is shown. Otherwise the
			// message covers every selected camera, not only the matched ones.
			if (this.camDicObj.Count >= 1)
			{
				CameraMgrMessageBox.ShowCamMsgFromCameraList(this.selectCameraList.Values.ToList());
			}

			// Queued on the UI thread. CtrlWindow(this, true) comes before Close, pairing with the
			// CtrlWindow(this, false) call made when the job started.
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				CloseCtrl close = new CloseCtrl();
				if (close != null)
				{
					close.CtrlWindow(this, true);
				}
				this.Close();
			}));
		}

		/// <summary>
		/// コントロール二重押し防止のため、コントロールを無効にする。
		/// </summary>
		private void EditCameraControlDisable()
		{

			ControlDisableVisualTreeStart();

			CloseCtrl close = new CloseCtrl();
			if (close != null)
			{
				close.CtrlWindow(this, false);
			}
			this.Control_Button_Prossessor_SettingFromFile_Cancel.IsEnabled = true;



		}

		/// <summary>
		/// コントロールの有効/無効切り替えツリー走査の開始。
		/// </summary>
		private void ControlDisableVisualTreeStart()
		{
			// Walks the whole visual tree depth-first, starting from the window at depth 0.
			ControlDisableVisualTree(0, this);
		}
		/// <summary>
		/// コントロールの有効/無効切り替えツリー走査。
		/// </summary>
		/// <param name="level"></param>
		/// <param name="obj"></param>
		private static void ControlDisableVisualTree(int level, DependencyObject obj)
		{
			// コントロールの場合のみ、処理
			ControlDisableObject(level, obj as System.Windows.Controls.Control);

			// 子オブジェクトを列挙。
			foreach (object o in SettingFromFileWindow.GetVisualChildren(obj))
			{
				// 子オブジェクトが依存オブジェクトの場合
				if (o is DependencyObject)
				{
					// 再帰的に走査。
					ControlDisableVisualTree(level + 1, (DependencyObject)o);
				}
				else
				{
					ControlDisableObject(level + 1, obj as System.Windows.Controls.Control);
				}
			}
		}
		/// <summary>
		/// 今回はグリッドパネルなので、Childrenではなく、Childを取得する
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		private static IEnumerable<object> GetVisualChildren(DependencyObject obj)
		{
			// Returns the direct visual children by index. No items are returned for an element
			// that has no children.
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
			{
				yield return VisualTreeHelper.GetChild(obj, i);
			}
		}
		/// <summary>
		/// 渡されたのがボタンだった場合だけ、ボタンを無効にする
		/// </summary>
		private static void ControlDisableObject(int level, System.Windows.Controls.Control obj)
		{
			if (obj != null)
			{
				// Only these six control types are disabled, so labels and panels keep their
				// state. Disabling a TabControl also disables the content it hosts.
				if (obj is System.Windows.Controls.Button || obj is System.Windows.Controls.RadioButton || obj is System.Windows.Controls.TextBox || obj is System.Windows.Controls.ComboBox || obj is System.Windows.Controls.CheckBox || obj is System.Windows.Controls.TabControl)
				{
					// trueの場合、コントロールを無効にする
					(obj as Control).IsEnabled = false;
				}
			}
		}

		/// <summary>
		/// ソースが初期化されました。
		/// </summary>
		/// <param name="e">イベント情報を含む <see cref="EventArgs"/>。</param>
		protected override void OnSourceInitialized(EventArgs e)
		{
			// Runs once the window's native handle exists, which the icon removal works on.
			IconHelper.RemoveIcon(this, true);
		}
	}
}
