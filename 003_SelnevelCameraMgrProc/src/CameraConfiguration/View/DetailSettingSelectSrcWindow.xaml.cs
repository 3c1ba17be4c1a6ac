/*
 * SetCameraList fills targetList with matching online cameras and shows a new CameraBase built
 * from each, in the same order, as a list row. The header sort later reorders both and replaces
 * the rows by index, and the file path uses the first row as the camera to merge against. Both
 * load paths build XmlDoc from a camera, overwrite its admin values, then fetch that camera's
 * not-apply list into the static NotApplyAdminList, which every instance shares. On any failure
 * XmlDoc is set to null, so a caller should treat a null document as no result. CameraListSorter
 * and CompareIPv4Address give the list a numeric address order with address and MAC tie-breaks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml;
using Selnevel.CameraMgrProc.Utilities.Msg;
using Selnevel.CameraMgrProc.Utilities.ExceptionHandling;

using Selnevel.CameraMgrProc.Utilities.FileDlg;
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.Camera.Network;
using Selnevel.CameraMgrProc.CameraConfiguration.Tools;
using Selnevel.CameraMgrProc.Utilities.Log;
using Selnevel.CameraMgrProc.Utilities;
using CameraStatusType = Selnevel.CameraMgrProc.Camera.Base.CameraBase.CameraStatusType;

namespace Selnevel.CameraMgrProc.CameraConfiguration.View
{
    /// <summary>
    /// DetailSettingSelectSrcWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class DetailSettingSelectSrcWindow : Window
    {
        /// <summary>
        /// XmlDocument
        /// </summary>
        public XmlDocument XmlDoc;

        /// <summary>
        /// Not Applyリスト
        /// </summary>
        public static List<string> NotApplyAdminList;

        #region プロパティ

        /// <summary>
        /// プロパティ ファイルから取得したキーリスト
        /// </summary>
        public List<string> FileKey { get; set; }

        // #70,#88 カメラリスト(他カメラから), カメラリスト(ファイルから) 修正  >>
        /// <summary>
        /// Ipv4Address
        /// </summary>
        public string Ipv4Address { get; set; }

        /// <summary>
        /// MacAddress
        /// </summary>
        public string MacAddress { get; set; }

        /// <summary>
        /// ModelName
        /// </summary>
        public string ModelName { get; set; }

        // #70,#88 カメラリスト(他カメラから), カメラリスト(ファイルから) 修正  <<

        #endregion

        #region 列挙型

        /// <summary>
        /// 列挙型 SrcCameraListColumns
        /// </summary>
        public enum SrcCameraListColumns
        {
            /// <summary>
            /// CameraName
            /// </summary>
            CameraName,

            /// <summary>
            /// Ipv4Address
            /// </summary>
            IPv4Address,

            /// <summary>
            /// MacAddress
            /// </summary>
            MacAddress,
        }
        #endregion

        /// <summary>
        /// メンバ変数 現在のソート対象列
        /// </summary>
        private SrcCameraListColumns currentSortType = SrcCameraListColumns.IPv4Address;

        /// <summary>
        /// メンバ変数 現在のソート方向
        /// </summary>
        private CameraGridViewColumn.SortDirection currentSortDirection;

        /// <summary>
        /// メンバ変数 取得カメラリスト
        /// </summary>
        private List<CameraBase> targetList;

        /// <summary>
        /// 既定のコンストラクタ DetailSettingSelectSrc
        /// </summary>
        public DetailSettingSelectSrcWindow()
        {
            this.InitializeComponent();

            // The button stays disabled until the SelectionChanged handler sees a selected row, so
            // the camera path can assume SelectedItem is set.
            this.Control_ListView_FromCameraList.SelectedItem = null;
            this.Control_Button_FromCamera.IsEnabled = false;

            // FileKey stays null unless a file is loaded; Ipv4Address starts empty, while
            // MacAddress and ModelName remain null until a load sets them.
            this.FileKey = null;
            this.Ipv4Address = string.Empty;

            // ソート対象列
            (this.Control_ListView_FromCameraList.View
                as GridView
            ).Columns.ToList().ForEach(x =>
                CameraGridViewColumn.ResetSortDirectionArrow(x as CameraGridViewColumn));
        }

        /// <summary>
        /// カメラリスト設定 SetCameraList
        /// </summary>
        /// <param name="hwid">HWID</param>
        /// <param name="firmVersion">firmVersion</param>
        public void SetCameraList(int hwid, string firmVersion)
        {
            try
            {
                // カメラリストをHWIDとFirmware Versionでフィルタリング
                IEnumerable<CameraBase> resultSet = CameraMgrProc.GetCameraListCopy().Values.Where(
                    x => (x.CamData.HWID == hwid) && (x.CamData.FirmVersion == firmVersion) &&
                    ((x.CameraStatus == CameraStatusType.Online) || (x.CameraStatus == CameraStatusType.OnlineError)));

                // targetList keeps the filtered cameras themselves and is the order source for
                // later header sorts; it starts in the same ascending address order that
                // currentSortType defaults to.
                this.targetList = resultSet.ToList();

                // デフォルトソート
                this.targetList.Sort(CompareIPv4Address);

                foreach (var target in this.targetList)
                {
                    // Each row is a new CameraBase built from a target and sits at the same index
                    // as that target in targetList, which the header sort relies on when it
                    // replaces rows by position.
                    CameraBase cam = new CameraBase(target);
                    // The shown name prefers CameraNameMulti when it is non-empty, otherwise the
                    // plain CameraName.
                    cam.CamData.CameraName = (string.IsNullOrEmpty(cam.CamData.CameraNameMulti)) ? cam.CamData.CameraName : cam.CamData.CameraNameMulti;
                    this.Control_ListView_FromCameraList.Items.Add(cam);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.OnException(ex);
            }
        }

        /// <summary>
        /// IPアドレス比較
        /// 対象IPv4が"-"または、""の場合と比較する対象IPv4が
        /// ","かつ”-”の場合は優先度を低くする
        /// </summary>
        /// <param name="x">x</param>
        /// <param name="y">y</param>
        /// <returns>比較結果</returns>
        private static int CompareIPv4Address(CameraBase x, CameraBase y)
        {
            string[] xArray = x.CamData.IPv4Address.Split(new char[] { '.' });
            string[] yArray = y.CamData.IPv4Address.Split(new char[] { '.' });

            int result = 0;

            // A single part on both sides counts as equal, and a single part on one side sorts
            // that camera after any dotted address, so undotted entries collect at the end in
            // ascending order.
            if ((xArray.Length == 1) && (yArray.Length == 1))
            {
                return 0;
            }
            else if (xArray.Length == 1)
            {
                return 1;
            }
            else if (yArray.Length == 1)
            {
                return -1;
            }

            for (int i = 0; i < xArray.Length; i++)
            {
                int x1 = Convert.ToInt32(xArray[i]);
                int y1 = Convert.ToInt32(yArray[i]);

                result = x1.CompareTo(y1);

                if (result != 0)
                {
                    break;
                }
            }

            // Zero means every part matched; in the header sort the sorter then falls back to MAC
            // addresses, while the initial sort in SetCameraList leaves such cameras in
            // List.Sort's unstable order.
            return result;
        }

        #region イベントハンドラ

        /// <summary>
        /// イベントハンドラ カメラより取得 Control_Button_FromCamera_Click
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベントハンドラ</param>
        /// <remarks>
        /// カメラからカメラ設定を取得するためのボタンイベント。
        /// </remarks>
        private void Control_Button_FromCamera_Click(object sender, RoutedEventArgs e)
        {
            // The previous cursor is saved so the finally block can restore it whatever the
            // outcome.
            Cursor cursor = this.Cursor;
            this.Cursor = Cursors.Wait;

            try
            {
                // The cast relies on the button being enabled only while a row is selected.
                CameraBase selectedCamera = (CameraBase)this.Control_ListView_FromCameraList.SelectedItem;

                this.XmlDoc = new XmlDocument();

                // The document is first built for the selected camera without a file path; the
                // admin values written into it come later, after the camera's data has been
                // fetched.
                XmlFileCtrl.XmlDocumentLoad(ref this.XmlDoc, null, selectedCamera);
                if (this.XmlDoc == null)
                {
                    return;
                }

                // カメラから取得する前にカメラへ接続する (選択したカメラの接続情報)
                if (selectedCamera.CamConfig == null)
                {
                    // A camera without a configuration object is connected first, because the
                    // fetch below dereferences CamConfig; the camera is passed by reference so the
                    // call can update the variable.
                    AdminSetManagerForCameraConfiguration.SetCameraConnection(ref selectedCamera, null, true);
                }

                // カメラから管理パラメータを取得する
                if (!selectedCamera.CamConfig.GetCameraData(ref selectedCamera, false, null) ||
                    (selectedCamera.CameraStatus == CameraStatusType.FactoryDefault))
                {
                    // 取得失敗
                    this.XmlDoc = null;
                    // A failed fetch or a camera reporting factory default after the fetch both
                    // abort; XmlDoc was cleared above so the caller sees no document, and the
                    // finally block still closes the window.
                    Log.PutLog(Log.LogLevel.ERROR, 0, Log.LOG_SET, selectedCamera.CamData.IPv4Address,
                        "Load Setting From Camera Failed.");
                    CameraMgrMessageBox.ShowCamMsgFromCode(301, ""); // ファクトリデフォルト・ネットワーク異常メッセージ表示
                    return;
                }
                // The not-apply list is read only after a successful fetch and is stored in the
                // static field, replacing any list from an earlier load.
                NotApplyAdminList = selectedCamera.CamConfig.GetNotApplyAdminList();

                // XMLファイルへ編集対象を編集中カメラ情報で上書きする
                XmlFileCtrl.SetXmlAdminData(ref this.XmlDoc, selectedCamera.CamAdminData.DataDictionary);

                // 選択カメラの先行情報を設定
                this.Ipv4Address = selectedCamera.CamData.IPv4Address;
                // The fetched DataDictionary has already been written over the document's admin
                // values; the selected camera's address, MAC and model are now copied out for the
                // caller.
                this.MacAddress = selectedCamera.CamData.MacAddress;
                this.ModelName = selectedCamera.CamData.ModelName;

                Log.PutLog(Log.LogLevel.INFO, 0, Log.LOG_SET, selectedCamera.CamData.IPv4Address,
                    "Load Setting From Camera.");
                // Only this path sets DialogResult to true; the exception and failure paths close
                // the window through finally without it, so ShowDialog does not report success.
                DialogResult = true;
                return;
            }
            catch (Exception ex)
            {
                ExceptionHandling.OnException(ex);
                return;
            }
            finally
            {
                this.Cursor = cursor;
                // Close runs on every path, including failures, so this button always ends the
                // dialog.
                this.Close(); // ウィンドウを閉じる
            }
        }

        /// <summary>
        /// リストボックスの項目を選択したときに発生するイベント Control_ListView_FromCameraList_SelectionChanged
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベントハンドラ</param>
        /// <remarks>
        /// リストボックスの項目を選択したときに発生するイベント。
        /// </remarks>
        private void Control_ListView_FromCameraList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItems is also empty while the header sort clears the selection, so the
            // button is disabled during a sort until a row is reselected.
            this.Control_Button_FromCamera.IsEnabled = this.Control_ListView_FromCameraList.SelectedItems.Count > 0;
        }

        /// <summary>
        /// イベントハンドラ ファイルより取得 Control_Button_FromFile_Click
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベントハンドラ</param>
        /// <remarks>
        /// ファイルからカメラ設定を取得するためのボタンイベント。
        /// </remarks>
        [SuppressMessage("Microsoft.CodeQuality", "CA1031:ModifyCatchClauseToUseMoreSpecificType",
            Justification = "Judged to be unnecessary")]
        private void Control_Button_FromFile_Click(object sender, RoutedEventArgs e)
        {
            CameraMgrOpenFileDialog dlg = new CameraMgrOpenFileDialog();

            // .xml ファイル (*.xml)|*.xml
            dlg.Filter = Utils.GetResourceString("EditCamera_Setting_XML_FileName");
            dlg.MsgCode = CameraMgrMessageBox.MessageCode.Information_NotExistFileUpload;
            dlg.ParentWindow = this;

            // filePath is still empty if opening the dialog fails, so that log entry carries no
            // path.
            string filePath = string.Empty;

            // Open the dialog modally
            bool? fileDialogResult = null;
            try
            {
                // Any exception from showing the dialog reports a missing file and returns without
                // closing this window, so the user can try again.
                fileDialogResult = dlg.OpenOpenFileDialog();
            }
            catch
            {
                CameraMgrProc.MessageBox.Show(Utilities.Msg.CameraMgrMessageBox.MessageCode.Information_NotExistFileUpload, false);
                Log.PutLog(Log.LogLevel.ERROR, 0, Log.LOG_SET, "",
                    "Load Setting From File Failed. : " + filePath);
                dlg = null;
                return;
            }

            // User clicked OK 
            if (fileDialogResult.HasValue && fileDialogResult.Value)
            {
                // Open document
                filePath = dlg.FileName;

                // From here every failure leaves XmlDoc null and returns with this window still
                // open; only a full success reaches the DialogResult assignment at the end.
                try
                {
                    // xmlファイルをロードして
                    XmlFileCtrl.XmlDocumentLoad(ref this.XmlDoc, filePath, null);

                    // ファイルが何らかの影響でロードされなかったら終了
                    if (this.XmlDoc == null)
                    {
                        // A load that leaves XmlDoc null returns silently, without a message or
                        // log entry, and the window stays open.
                        return;
                    }

                    // 管理データを取得する
                    Dictionary<string, AdminDataSet> adminData = new Dictionary<string, AdminDataSet>();
                    // adminData is filled from the file's own admin entries, before any camera
                    // values are merged in.
                    XmlFileCtrl.GetXmlAdminData(this.XmlDoc, ref adminData);

                    // FileKey is taken now, so it lists only keys present in the file and not the
                    // ones filled in from the camera below.
                    this.FileKey = adminData.Keys.ToList();

                    // 暗号化されているパスワードを復号化する
                    if (!DetailSetting.DecodingPasswordFromEditCameraDataSet(ref adminData))
                    {
                        // If the passwords in the file cannot be decoded, the file is rejected
                        // with a warning and the dialog stays open.
                        CameraMgrProc.MessageBox.Show(Utilities.Msg.CameraMgrMessageBox.MessageCode.Warning_EditCamera_Setting_File_Fail, false);
                        Log.PutLog(Log.LogLevel.ERROR, 0, Log.LOG_SET, "",
                            "Load Setting From File Failed. : " + filePath);
                        this.XmlDoc = null;
                        dlg = null;
                        return;
                    }
                    // Every listed camera shares the requested HWID and firmware, so the first row
                    // serves as the camera the file is matched against; with no rows the index
                    // throws and the catch below reports the load as failed.
                    CameraBase targetCamera = (CameraBase)this.Control_ListView_FromCameraList.Items[0];

                    // 取得したXmlFIleに対して、いったん現在のデバイスの設定にする
                    XmlFileCtrl.XmlDocumentLoad(ref this.XmlDoc, null, targetCamera);
                    if (this.XmlDoc == null)
                    {
                        return;
                    }

                    // キーがないものは補完する
                    foreach (string keys in targetCamera.CamAdminData.DataDictionary.Keys)
                    {
                        // The document was just rebuilt from the target camera, replacing the
                        // file's tree, while adminData still holds the file values; keys the
                        // camera has but the file lacks are added here.
                        if (!adminData.ContainsKey(keys))
                        {
                            // A missing key gets a clone of the camera's entry with its value
                            // emptied, so its structure comes from the camera but no camera value
                            // is carried into the written document.
                            adminData[keys] = targetCamera.CamAdminData.DataDictionary[keys].Clone();
                            adminData[keys].Value = string.Empty;
                        }
                    }

                    // The merged set, file values plus emptied fill-ins, is written into the
                    // camera-built document.
                    XmlFileCtrl.SetXmlAdminData(ref this.XmlDoc, adminData);

                    // 選択カメラの先行情報を設定
                    XmlNodeList selectValue = this.XmlDoc.SelectNodes("//Admin[@id='ca02']");
                    // Each identity value is read from the first attribute of the single matching
                    // Admin node; when zero or several nodes match, the property keeps its earlier
                    // value, empty for Ipv4Address and null for the other two unless an earlier
                    // load set them.
                    if (selectValue.Count == 1)
                    {
                        this.Ipv4Address = selectValue[0].Attributes[0].Value;
                    }

                    selectValue = this.XmlDoc.SelectNodes("//Admin[@id='ra02']");
                    if (selectValue.Count == 1)
                    {
                        this.MacAddress = selectValue[0].Attributes[0].Value;
                    }

                    selectValue = this.XmlDoc.SelectNodes("//Admin[@id='ra00']");
                    if (selectValue.Count == 1)
                    {
                        this.ModelName = selectValue[0].Attributes[0].Value;
                    }

                    // The wait cursor is set application-wide for the connection and fetch that
                    // follow.
                    Mouse.OverrideCursor = Cursors.Wait;

                    // カメラから取得する前にカメラへ接続する (選択したカメラの接続情報)
                    if (targetCamera.CamConfig == null)
                    {
                        // The target camera is connected only if it has no configuration object
                        // yet, as in the camera path.
                        AdminSetManagerForCameraConfiguration.SetCameraConnection(ref targetCamera, null, true);
                    }

                    // カメラから管理パラメータを取得する
                    if (!targetCamera.CamConfig.GetCameraData(ref targetCamera, null))
                    {
                        // 取得失敗
                        Mouse.OverrideCursor = null;
                        // A failed fetch drops the merged document and keeps this window open,
                        // unlike the camera path, which closes the window on failure.
                        this.XmlDoc = null;
                        Log.PutLog(Log.LogLevel.ERROR, 0, Log.LOG_SET, targetCamera.CamData.IPv4Address,
                            "Load Setting From Camera Failed.");

                        CameraMgrMessageBox.ShowCamMsgFromCode(301, ""); // ファクトリデフォルト・ネットワーク異常メッセージ表示
                        return;
                    }
                    // On this file path too, the not-apply list comes from the listed target
                    // camera rather than from the file.
                    NotApplyAdminList = targetCamera.CamConfig.GetNotApplyAdminList();
                    Mouse.OverrideCursor = null;
                }
                catch (Exception ex)
                {
                    // Any exception in the load, merge or fetch goes to the shared handler and is
                    // then reported to the user as a file load failure.
                    Mouse.OverrideCursor = null;
                    ExceptionHandling.OnException(ex);

                    CameraMgrProc.MessageBox.Show(Utilities.Msg.CameraMgrMessageBox.MessageCode.Information_NotExistFileUpload, false);
                    Log.PutLog(Log.LogLevel.ERROR, 0, Log.LOG_SET, "",
                        "Load Setting From File Failed. : " + filePath);
                    this.XmlDoc = null;
                    dlg = null;
                    return;
                }

                // Only a fully successful load is logged with its path before the dialog is closed
                // below.
                Log.PutLog(Log.LogLevel.INFO, 0, Log.LOG_SET, "",
                    "Load Setting From File : " + filePath);
            }
            else
            {
                // Cancelling the file dialog clears XmlDoc, including any document left from an
                // earlier attempt, and keeps this window open.
                this.XmlDoc = null;
                dlg = null;
                return;
            }

            // ウィンドウを閉じる
            dlg = null;
            // Setting DialogResult to true on a window shown with ShowDialog closes it and makes
            // ShowDialog return true.
            DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// イベントハンドラ 設定値編集キャンセルボタン
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベントハンドラ</param>
        private void Control_Button_SettingTreeView_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // ウィンドウを閉じる
            DialogResult = false;
        }

        /// <summary>
        /// OnSourceInitialized EditCameraWindow
        /// </summary>
        /// <param name="e">e</param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // ICONを削除する
            IconHelper.RemoveIcon(this, true);
        }

        /// <summary>
        /// リストビューの列ヘッダをクリック時に発生するイベント GridViewColumnHeader_Clicked
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベントハンドラ</param>
        /// <remarks>
        /// リストビューの列ヘッダをクリック時に発生するイベント。
        /// </remarks>
        private void GridViewColumnHeader_Clicked(object sender, RoutedEventArgs e)
        {
            // Any exception, including an Enum.Parse failure, is swallowed without a message; the
            // finally block re-enables the list either way.
            try
            {
                GridViewColumnHeader selectedColumnHeader = sender as GridViewColumnHeader;

                // クリックされた列を取得する
                CameraGridViewColumn column = (CameraGridViewColumn)((GridView)this.Control_ListView_FromCameraList.View).Columns
                                .First(x => x.Header == selectedColumnHeader);

                // Each header's x:Uid must spell a SrcCameraListColumns member exactly
                // (CameraName, IPv4Address or MacAddress), because Enum.Parse throws on any other
                // text.
                string headerIndex = selectedColumnHeader.Uid;

                // ソートタイプを取得
                this.currentSortType = (SrcCameraListColumns)Enum.Parse(
                typeof(SrcCameraListColumns),
                headerIndex);

                // ソート方向を取得する
                switch (column.ColumnHeaderStatus)
                {
                    // Clicking toggles the clicked column: an ascending column turns descending,
                    // and a descending or never-sorted column turns ascending, so the first click
                    // on any column sorts ascending.
                    case CameraGridViewColumn.SortDirection.Ascend:
                        this.currentSortDirection = CameraGridViewColumn.SortDirection.Descend;
                        break;
                    case CameraGridViewColumn.SortDirection.Descend:
                    case null:
                        this.currentSortDirection = CameraGridViewColumn.SortDirection.Ascend;
                        break;
                }

                // ソート中は操作禁止
                this.Control_ListView_FromCameraList.IsEnabled = false;

                // 選択中のカメラ
                CameraBase selctedCamera = (CameraBase)this.Control_ListView_FromCameraList.SelectedItem;
                CameraBase selectedTarget = (this.Control_ListView_FromCameraList.SelectedIndex >= 0) ? this.targetList[this.Control_ListView_FromCameraList.SelectedIndex] : null;
                // The selection is cleared before rows are replaced; SelectionChanged then
                // disables the source-camera button.
                if (this.Control_ListView_FromCameraList.SelectedIndex >= 0)
                {
                    this.Control_ListView_FromCameraList.SelectedIndex = -1;
                }

                // Sorting works on a separate list so that targetList can be cleared and refilled
                // in the new order.
                List<CameraBase> sortList = new List<CameraBase>(this.targetList);

                // ソート
                sortList.Sort(new CameraListSorter(this.currentSortType, this.currentSortDirection));

                // ソート結果の反映
                this.targetList.Clear();

                // j walks the rows in step with the sorted list; replacing Items[j] in place needs
                // the row count to equal targetList's count, as SetCameraList set it up.
                int j = 0;

                foreach (CameraBase cam in sortList)
                {
                    this.targetList.Add(cam);

                    // Rows are rebuilt from the sorted targets with the same display-name rule as
                    // SetCameraList.
                    CameraBase c = new CameraBase(cam);
                    c.CamData.CameraName = (string.IsNullOrEmpty(c.CamData.CameraNameMulti)) ? c.CamData.CameraName : c.CamData.CameraNameMulti;

                    // 画面表示に反映
                    this.Control_ListView_FromCameraList.Items[j] = c;
                    j++;
                }

                // The reselection uses the new row at the sorted position of the previously selected target.
                if (selctedCamera != null)
                {
                    this.Control_ListView_FromCameraList.SelectedIndex = this.targetList.IndexOf(selectedTarget);
                }

                // 列ヘッダのソート方向の矢印を初期化
                foreach (CameraGridViewColumn gridCol in (this.Control_ListView_FromCameraList.View as GridView).Columns)
                {
                    // Only the clicked column shows the new direction; every other column is reset
                    // to unsorted, so its next click sorts ascending.
                    if (gridCol == column)
                    {
                        gridCol.ColumnHeaderStatus = this.currentSortDirection;
                    }
                    else
                    {
                        gridCol.ColumnHeaderStatus = null;
                    }
                }

                // After a sort the view scrolls back to the first row.
                if (this.Control_ListView_FromCameraList.Items.Count > 0)
                {
                    this.Control_ListView_FromCameraList.ScrollIntoView(this.Control_ListView_FromCameraList.Items[0]);
                }

                return;
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                // The list is re-enabled on every path, including exceptions.
                this.Control_ListView_FromCameraList.IsEnabled = true;
            }
        }

        /// <summary>
        /// 列ヘッダーのサイズ変更完了時に発生するイベント Control_GridViewColumnHeader_SizeChanged
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベントハンドラ</param>
        /// <remarks>
        /// 列ヘッダーのサイズ変更完了時に発生するイベント。
        /// </remarks>
        [SuppressMessage("Microsoft.CodeQuality", "CA1031:ModifyCatchClauseToUseMoreSpecificType",
            Justification = "Judged to be unnecessary")]
        private void Control_GridViewColumnHeader_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The event is marked handled, and any column shrunk below 10 units is set back to 10
            // so a header cannot be dragged to nothing and hidden.
            e.Handled = true;
            try
            {
                if (e.NewSize.Width < 10)
                {
                    ((GridViewColumnHeader)sender).Column.Width = 10;
                }
            }
            catch (Exception)
            {
                return;
            }
        }

        #endregion

        /// <summary>
        /// Sorter Class CameraListSorter
        /// </summary>
        private class CameraListSorter : IComparer<CameraBase>
        {
            /// <summary>
            /// メンバ変数 ソート対象カラム.
            /// </summary>
            private SrcCameraListColumns type = SrcCameraListColumns.IPv4Address;

            /// <summary>
            /// メンバ変数 ソート方向.
            /// </summary>
            private CameraGridViewColumn.SortDirection direction = CameraGridViewColumn.SortDirection.Descend;

            /// <summary>
            /// 既定のコンストラクタ CameraListSorter
            /// </summary>
            public CameraListSorter(SrcCameraListColumns in_type, CameraGridViewColumn.SortDirection in_direction)
            {
                // Both fields are always set from the constructor arguments, so their initial
                // values never take effect.
                this.type = in_type;
                this.direction = in_direction;
            }

            /// <summary>
            /// 設定値のソートを行う
            /// </summary>
            /// <param name="x">比較対象のオブジェクト x</param>
            /// <param name="y">比較対象のオブジェクト y</param>
            /// <returns>比較結果</returns>
            public int Compare(CameraBase x, CameraBase y)
            {
                int result = 0;

                // A null on either side counts as equal.
                if ((x == null) || (y == null))
                {
                    return result;
                }

                // The address column uses numeric part order; the name and MAC columns use
                // CompareString.
                if (this.type == SrcCameraListColumns.IPv4Address)
                {
                    result = CompareIPv4Address(x, y);
                }
                else
                {
                    result = CompareString(x, y, this.type);
                }

                if (this.direction == CameraGridViewColumn.SortDirection.Descend)
                {
                    result *= -1;
                }

                // ソート対象がIPv4Address以外、かつ同じだったらIPv4Addressで比較する
                if ((this.type != SrcCameraListColumns.IPv4Address) && (result == 0))
                {
                    // Equal names fall back to address and, if still equal, to MAC; sorting by
                    // address falls back to MAC, and sorting by MAC falls back to address only.
                    result = CompareIPv4Address(x, y);
                }

                // ソート対象がMacAddress以外、かつ同じだったらMacAddressで比較する
                if ((this.type != SrcCameraListColumns.MacAddress) && (result == 0))
                {
                    result = CompareString(x, y, SrcCameraListColumns.MacAddress);
                }

                return result;
            }

            /// <summary>
            /// 文字列ベースで比較 CompareString
            /// </summary>
            /// <param name="x">比較対象のオブジェクト x</param>
            /// <param name="y">比較対象のオブジェクト y</param>
            /// <param name="col">比較対象Enu</param>
            /// <returns>比較結果</returns>
            private int CompareString(CameraBase x, CameraBase y, SrcCameraListColumns col)
            {
                // 衝突回避のためにソート対象以外になり得ないKeyを入れご確認しなくてもいいように対応
                string propertyKey = Enum.GetName(typeof(SrcCameraListColumns), col);
                string xItem = string.Empty;
                string yItem = string.Empty;

                // Only the CameraName and MacAddress keys read a value; any other column leaves
                // both strings empty, which compares as equal below.
                if (propertyKey == "CameraName")
                {
                    xItem = x.CamData.CameraName;
                    yItem = y.CamData.CameraName;
                }
                else if (propertyKey == "MacAddress")
                {
                    xItem = x.CamData.MacAddress;
                    yItem = y.CamData.MacAddress;
                }

                // 両方空の場合は同じとし、
                // 片方だけ空の場合は空の方が優先度を低くする
                if (string.IsNullOrEmpty(xItem) && string.IsNullOrEmpty(yItem))
                {
                    // Because Compare negates the result for descending order, empty values end up
                    // last when ascending and first when descending.
                    return 0;
                }
                else if (string.IsNullOrEmpty(xItem))
                {
                    return 1;
                }
                else if (string.IsNullOrEmpty(yItem))
                {
                    // Non-empty values are compared with string.CompareTo, which is
                    // culture-sensitive, so MAC addresses are ordered as text rather than as
                    // numbers.
                    return -1;
                }

                // 文字列で比較
                return xItem.CompareTo(yItem);
            }
        }
    }
}
