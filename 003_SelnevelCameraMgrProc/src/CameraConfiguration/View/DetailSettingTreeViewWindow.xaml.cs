/*
 * Builds a checkable tree from a template XML and lets the checked items be sent to cameras or
 * saved to a file. CameraList must be set before MakeTreeViewForWindow, which keeps the XML and
 * fills treeRoot. GetTreeViewItems exposes that root for display. Checkbox clicks keep parents and
 * children consistent. Both OK and Save go through GetCheckedSetData, which walks the tree for
 * checked items and rejects the whole set if any value is invalid. OK starts SettingExecution on
 * the checked items, and the progress panel's cancel stops cameras not yet reached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.Camera.TaskManagement;
using Selnevel.CameraMgrProc.CameraConfiguration.Tools;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.Utilities.FileDlg;
using Selnevel.CameraMgrProc.Utilities.Msg;

namespace Selnevel.CameraMgrProc.CameraConfiguration.View
{
    /// <summary>
    /// DetailSettingTreeViewWindow.xaml の相互作用ロジック
    /// お手本(カメラまたはファイル)の全設定項目をツリーで表示し、チェックした項目を選択したカメラへ設定する。
    /// チェックした項目をお手本ファイルとして保存することもできる。
    /// </summary>
    public partial class DetailSettingTreeViewWindow : Window
    {
        /// <summary>
        /// お手本のXML
        /// </summary>
        private XmlDocument templateXml;

        /// <summary>
        /// 設定項目のツリー
        /// </summary>
        private TreeViewItemNode<TreeViewItemValues> treeRoot;

        /// <summary>
        /// 実行中の設定
        /// </summary>
        private BasicSetting basicSetting;

        /// <summary>
        /// 設定対象のカメラ
        /// </summary>
        public List<CameraBase> CameraList { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DetailSettingTreeViewWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// お手本のXMLから設定項目のツリーを作る
        /// </summary>
        /// <param name="xmlDocument">お手本のXML</param>
        /// <param name="fileKeys">お手本ファイルにあった項目(チェックして表示する)。カメラがお手本ならnull。</param>
        /// <returns>false:ツリーを作れない</returns>
        public bool MakeTreeViewForWindow(ref XmlDocument xmlDocument, List<string> fileKeys)
        {
            // Keep the XML reference, because Save later writes the checked items out against this
            // same document.
            this.templateXml = xmlDocument;
            DetailSetting.SetDisplayCameraNameMulti(this.CameraList);
            // treeRoot is passed by ref and filled by MakeTree, and the method returns MakeTree's
            // result. fileKeys is null when the template is a camera.
            return DetailSetting.MakeTree(ref xmlDocument, ref this.treeRoot, fileKeys);
        }

        /// <summary>
        /// ツリーの表示項目
        /// </summary>
        public IEnumerable GetTreeViewItems()
        {
            // The node itself is returned. It is enumerable over its children, as the foreach in
            // GetDataSetDictionary shows, so a binding lists the root's children, not the root.
            return this.treeRoot;
        }

        /// <summary>
        /// ツリーでチェックされた設定項目を集める(key = 管理項目ID)
        /// </summary>
        /// <param name="node">ツリー</param>
        /// <param name="setData">設定項目</param>
        public static void GetDataSetDictionary(TreeViewItemNode<TreeViewItemValues> node, ref Dictionary<string, AdminDataSet> setData)
        {
            // Depth-first recursion over the descendants only; the node passed in is not itself
            // tested. A Name seen twice keeps the first one found in traversal order. Collected
            // items get SetFlag = true, but unchecked items are never reset to false here.
            foreach (TreeViewItemNode<TreeViewItemValues> child in node)
            {
                if (child.Value.DataSet != null && child.Value.IsChecked == true && !setData.ContainsKey(child.Value.DataSet.Name))
                {
                    child.Value.DataSet.SetFlag = true;
                    setData.Add(child.Value.DataSet.Name, child.Value.DataSet);
                }
                GetDataSetDictionary(child, ref setData);
            }
        }

        /// <summary>
        /// 項目のチェック：子項目と親項目のチェックを合わせる
        /// </summary>
        private void Control_CheckBox_SettingItem_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is compared with true elsewhere, so it can be null for a partly checked
            // node. Children are set from the clicked node first, and then the states above are
            // recomputed starting at its parent.
            TreeViewItemNode<TreeViewItemValues> node = (sender as FrameworkElement).DataContext as TreeViewItemNode<TreeViewItemValues>;
            DetailSetting.SetCheckMarkForChild(node, node.Value.IsChecked);
            DetailSetting.SetCheckMarkForParent(node.Value.Parent);
        }

        /// <summary>
        /// パスワード項目の入力
        /// </summary>
        private void Control_PasswordBox_SettingItem_PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;
            TreeViewItemNode<TreeViewItemValues> node = passwordBox.DataContext as TreeViewItemNode<TreeViewItemValues>;
            // The typed password is stored both as the new password and as the text value.
            node.Value.PasswordNew = passwordBox.Password;
            node.Value.TextBoxValue = passwordBox.Password;
        }

        /// <summary>
        /// チェックされた設定項目。入力値が不正な項目があればメッセージを表示してnullを返す。
        /// </summary>
        private Dictionary<string, AdminDataSet> GetCheckedSetData()
        {
            // Collect first, then validate against the whole tree with the collected items. Any
            // invalid item shows a message listing each invalid DataPath on its own line and
            // returns null, so nothing partial is used.
            Dictionary<string, AdminDataSet> setData = new Dictionary<string, AdminDataSet>();
            GetDataSetDictionary(this.treeRoot, ref setData);
            List<TreeViewItemValues> invalidList = new List<TreeViewItemValues>();
            DetailSetting.IsSettingValuesValid(this.treeRoot, ref invalidList, setData);
            if (invalidList.Count > 0)
            {
                CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_InvalidSettingValues,
                    string.Join("\n", invalidList.Select(x => x.DataPath)), false);
                return null;
            }
            return setData;
        }

        /// <summary>
        /// OKボタン：チェックした項目を選択したカメラへ設定する
        /// </summary>
        private void Control_Button_SettingTreeView_OK_Click(object sender, RoutedEventArgs e)
        {
            Dictionary<string, AdminDataSet> setData = this.GetCheckedSetData();
            // Null means invalid input, and a message has already been shown. An empty dictionary
            // means nothing was checked, and OK then does nothing silently.
            if (setData == null || setData.Count == 0)
            {
                return;
            }
            this.Control_DockPanel_EditCameraWindowSettingTreeView.IsEnabled = false;
            this.basicSetting = SettingExecution.Start(this, this.Control_Grid_EditCameraWindowSettingTreeView_Processor,
                setData, this.CameraList, TaskData.EnumTaskName.DetailSettingTreeViewWindow);
        }

        /// <summary>
        /// 保存ボタン：チェックした項目をお手本ファイル(XML)に保存する
        /// </summary>
        private void Control_Button_SettingTreeView_Save_Click(object sender, RoutedEventArgs e)
        {
            // Unlike OK, Save only stops on null, so a file can be saved with no checked items.
            Dictionary<string, AdminDataSet> setData = this.GetCheckedSetData();
            if (setData == null)
            {
                return;
            }
            CameraMgrSaveFileDialog dlg = new CameraMgrSaveFileDialog();
            dlg.Filter = Utils.GetResourceString("EditCamera_Setting_XML_FileName");
            dlg.Ext = ".xml";
            dlg.OverwritePrompt = true;
            dlg.MsgCode = CameraMgrMessageBox.MessageCode.Error_Save_Path_TooLong;
            dlg.ParentWindow = this;
            // An exception from the save dialog is treated like cancelling it, and no message is
            // shown.
            try
            {
                if (dlg.OpenSaveFileDialog() != true)
                {
                    return;
                }
            }
            catch
            {
                return;
            }
            // The file is built from the checked items together with the template XML kept when
            // the tree was made.
            if (!DetailSetting.SaveSettingsFromTreeToFile(setData, this.templateXml, dlg.FileName))
            {
                CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Error_EditCamera_Setting_Complete_Save_File_Fail, false);
            }
        }

        /// <summary>
        /// キャンセルボタン
        /// </summary>
        private void Control_Button_SettingTreeView_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 進捗パネルのキャンセルボタン：未送信のカメラへの設定を中止する
        /// </summary>
        private void Control_Button_Processor_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // This relies on basicSetting having been set by an earlier OK.
            this.basicSetting.IsEditCancel = true;
            this.Control_Button_Processor_Cancel.IsEnabled = false;
        }

        /// <summary>
        /// ウインドウのアイコンを削除
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this, true);
        }
    }
}
