/*
 * Shows a dialog listing the strings handed to SetList and closes with DialogResult true from
 * either button. Construction clears the list selection and enables OK. The window's icon is
 * removed through IconHelper once the native window has been created.
 */
using System;
using System.Collections.Generic;

using Selnevel.CameraMgrProc.Utilities;
using System.Windows;

namespace Selnevel.CameraMgrProc.CameraList.View
{
    public partial class CertificationFailedResultWindow : Window
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CertificationFailedResultWindow()
        {
            InitializeComponent();
            // Starts the list with nothing highlighted; the selection-changed handler does
            // nothing, so selecting a row has no effect.
            Control_ListView_ErrorList.SelectedItem = null;
            Control_Button_AbnOK.IsEnabled = true;
        }

        /// <summary>
        /// 異常データリストをセットする
        /// </summary>
        /// <param name="FailedList">異常データリスト</param>
        public void SetList(List<string> FailedList)
        {
            // A null list is ignored. Items are appended rather than replaced, so calling SetList
            // twice shows both lists, duplicates included.
            if (FailedList != null)
            {
                foreach (string s in FailedList)
                {
                    Control_ListView_ErrorList.Items.Add(s);
                }
            }
        }

        /// <summary>
        /// [OK]がクリックされた時の処理です。
        /// </summary>
        /// <param name="sender">イベント発生しているコントロール</param>
        /// <param name="e">イベントデータ</param>
        private void Control_Button_AbnOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult throws InvalidOperationException unless the window was opened
            // with ShowDialog.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// [キャンセル]がクリックされた時の処理です。
        /// </summary>
        /// <param name="sender">イベント発生しているコントロール</param>
        /// <param name="e">イベントデータ</param>
        private void Control_Button_AbnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel also sets true, so the caller cannot tell from the result which button closed
            // the dialog.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// リストの選択が変更された時の処理です。
        /// </summary>
        /// <param name="sender">イベント発生しているコントロール</param>
        /// <param name="e">イベントデータ</param>
        private void Control_ListView_ErrorList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// [SecurityCertificate画面が開いた]時の処理
        /// </summary>
        /// <param name="e">イベント発生情報</param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            //ダイアログボックスを[Alt]+[Tab]からアクティブ表示されないようにする
            IconHelper.RemoveIcon(this, true);
        }

    }
}
