/*
 * Backs a modal dialog that asks whether a camera address may be added to the trusted sites, and
 * records the answer in the static CameraMgrProc.CanAddTrustSite and in isCancel. The caller sets
 * TgtIP, calls InitData to fill the message texts, and then shows the window. The button handlers
 * set isPressedYesNo and DialogResult, and Window_Closing turns the checkbox state and that flag
 * into the final value of CanAddTrustSite.
 */
using System;

using System.Security;
using Selnevel.CameraMgrProc.Utilities;
using System.Windows;
using System.Windows.Interop;

namespace Selnevel.CameraMgrProc.Maintenance.View
{
    /// <summary>
    /// TrustConfirm.xaml の相互作用ロジック
    /// </summary>
    public partial class TrustConfirm : Window
    {
		#region フィールド

        /// <summary>
        /// Address placed into the messages; it must be set before InitData, since the texts are
        /// formatted only there.
        /// </summary>
        public string TgtIP;
		#endregion

        #region プロパティ

        /// <summary>
        /// 画面クローズがYes/No処理によるものかを示すプロパティ
        /// </summary>
        private bool isPressedYesNo { get; set; }

        /// <summary>
        /// クローズボタン押下有無を示すプロパティ
        /// </summary>
        public bool isCancel { get; set; }

        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TrustConfirm()
        {
            InitializeComponent();

            TgtIP = "";

            isPressedYesNo = false;
            isCancel = false;
        }

        /// <summary>
        /// Window_Closing
        /// 信頼済み確認画面closing時の処理を記述
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // 今後表示しない場合は信頼サイト追加不可に
            if (Control_CheckBox_Future.IsChecked.HasValue)
            {
                // A ticked box sets CanAddTrustSite to false; unticked or indeterminate (null)
                // both leave it true.
                if (Control_CheckBox_Future.IsChecked.Value)
                {
                    CameraMgrProc.CanAddTrustSite = false;
                }
                else
                {
                    CameraMgrProc.CanAddTrustSite = true;
                }
            }
            else
            {
                CameraMgrProc.CanAddTrustSite = true;
            }


            // OK/NO押下以外で画面閉じられたときは信頼済みサイトには登録しない処理に追加する。
            if (!isPressedYesNo)
            {
                // Any close other than Yes or No, such as Cancel or the title-bar button, marks
                // the dialog cancelled and overrides the checkbox result with true.
                isCancel = true;
                CameraMgrProc.CanAddTrustSite = true;
            }
        }

        /// <summary>
        /// OKボタン押下された場合の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_OK_Click(object sender, RoutedEventArgs e)
        {
            // OK/NO押下フラグ
            isPressedYesNo = true;
            // With the flag set first, Window_Closing keeps the checkbox result; on a dialog shown
            // with ShowDialog, setting DialogResult already starts the close.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Noボタン押下された場合の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_No_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = null;

            // OK/NO押下フラグ
            isPressedYesNo = true;
            // No Close call is made: on a window shown with ShowDialog, assigning DialogResult
            // closes it, and the flag set above keeps isCancel false.
            DialogResult = false;
        }

        /// <summary>
        /// Cancelボタン押下された場合の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = null;

            // OK/NO押下フラグ
            isPressedYesNo = false;
            // The flag stays false, so Window_Closing marks this close as cancelled.
            DialogResult = false;
        }

        /// <summary>
        /// ウインドウハンドル生成時の処理
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // ウインドウハンドルからアイコンを削除する
            IconHelper.RemoveIcon(this, true);
        }

        /// <summary>
        /// データの初期化を行う
        /// </summary>
        public void InitData()
        {
            // Any exception, such as a missing resource key, is swallowed and leaves the affected
            // texts as they were.
            try
            {
                // Overmessage
                Control_TextBlock_OverTop.Text = string.Format((Application.Current.FindResource("Information_AddTrust_top")).ToString(), TgtIP);
                Control_TextBlock_Top.Text = string.Format((Application.Current.FindResource("Information_AddTrust_mid1")).ToString(), TgtIP);
                Control_TextBlock_Top.FontWeight = FontWeights.Bold;

                // The bottom text is the two resource strings joined by a newline, shown wrapped
                // with a fixed 18-unit line height.
                string messagepattern = (Application.Current.FindResource("Information_AddTrust_bottom")).ToString() + "\n";
                messagepattern += (Application.Current.FindResource("Information_AddTrust_topdown")).ToString();

                Control_TextBlock_Bottom.Text = messagepattern;
                Control_TextBlock_Bottom.TextWrapping = TextWrapping.Wrap;
                Control_TextBlock_Bottom.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
                Control_TextBlock_Bottom.LineHeight = 18;


                // 画像ファイルの描画
                System.Drawing.Icon Icon = (System.Drawing.Icon)System.Drawing.SystemIcons.Information.Clone();
                // The cloned system information icon is turned into an image source for InfoImage,
                // and the clone is disposed afterwards.
                InfoImage.Source = Imaging.CreateBitmapSourceFromHIcon(Icon.Handle, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                Icon.Dispose();
            }
            catch
            {
            }
        }
    }
}
