/*
 * Wraps a reusable Windows Forms folder picker. The caller sets Description, SelectedPath and
 * RootFolder, then calls OpenFolderBrowserDialog, which copies those values into the dialog,
 * raises AppData's child-window flag while the dialog is modal, and copies the chosen folder back
 * into SelectedPath on OK. One dialog instance lives as long as this object, so a value pushed in
 * by an earlier call stays on the dialog when a later call leaves that property empty.
 */
using Selnevel.CameraMgrProc.Data;
using Microsoft.Win32;
using System;

namespace Selnevel.CameraMgrProc.Utilities.FileDlg
{
    /// <summary>
    /// CCMT用のフォルダ選択ダイアログクラス
    /// </summary>
    public class CameraMgrFolderBrowserDialog
    {
        /// <summary> 
        /// フォルダ選択ダイアログ
        /// </summary>
        protected System.Windows.Forms.FolderBrowserDialog dialog;

        /// <summary>
        /// 説明
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 選択されたパス
        /// </summary>
        public string SelectedPath { get; set; }

        /// <summary>
        /// 初期表示  
        /// </summary>
        public System.Environment.SpecialFolder RootFolder { get; set; }

        #region #1 コンストラクタ
        /// <summary>
        /// CCMTフォルダ選択ダイアログクラスのコンストラクタ
        /// </summary>
        public CameraMgrFolderBrowserDialog()
        {
            // フォルダ選択ダイアログ
            this.dialog = new System.Windows.Forms.FolderBrowserDialog();


            // 説明
            this.Description = string.Empty;
            // 選択されたパス
            this.SelectedPath = string.Empty;
            // 初期表示 
            this.RootFolder = this.dialog.RootFolder;
        }
        #endregion

        /// <summary>
        /// フォルダ選択ダイアログを開く
        /// </summary>
        /// <returns>ダイアログの結果</returns>
        public System.Windows.Forms.DialogResult OpenFolderBrowserDialog()
        {
            // Cancel is the default result, so a missing dialog looks to the caller like the user
            // backed out.
            System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.Cancel;

            // ダイアログのチェック
            if (this.dialog == null)
            {
                return result;
            }

            // 説明
            if (!string.IsNullOrEmpty(this.Description))
            {
                // An empty Description is not pushed, which leaves whatever the dialog already
                // holds, including text from an earlier call.
                this.dialog.Description = this.Description;
            }

            // 選択されたパス
            if (!string.IsNullOrEmpty(this.SelectedPath))
            {
                this.dialog.SelectedPath = this.SelectedPath;
            }

            // 初期表示
            if (this.dialog.RootFolder != this.RootFolder)
            {
                // RootFolder starts as the dialog's own default in the constructor, so this only
                // assigns when the caller has changed it.
                this.dialog.RootFolder = this.RootFolder;
            }

            // 子画面の終了待ちをする
            AppData.IsChildWindowExists = true;

            // The flag is raised just before this blocking call and lowered right after it
            // returns.
            result = this.dialog.ShowDialog();

            // 子画面の終了待ちを解除する
            AppData.IsChildWindowExists = false;

            if (result == System.Windows.Forms.DialogResult.OK)
            {

                // Only OK writes back; on Cancel SelectedPath keeps the caller's value, so a
                // preset C:\Data survives a cancelled dialog.
                this.SelectedPath = this.dialog.SelectedPath;
            }

            return result;
        }
    }
}
