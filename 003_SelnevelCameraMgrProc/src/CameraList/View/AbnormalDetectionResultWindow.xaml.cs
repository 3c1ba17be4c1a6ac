/*
 * Shows the abnormal-detection entries of one camera in a modal list window. The caller assigns
 * Cam and then calls InitData, which sets the title from the camera's address and copies each
 * entry of Cam.AbnormalDetectList into the list view. The OK and Cancel handlers both set
 * DialogResult to true and close the window, and the selection handler has no effect, so the
 * window only displays results. If Cam is still null when InitData runs, the list stays empty and
 * the title stays as declared in the markup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.Camera.Base;

namespace Selnevel.CameraMgrProc.CameraList.View
{
    ///-----------------------------------------------------------------------
    /// <summary>
    ///     [異常検知]異常検知結果ウィンドウのイベントハンドラクラスです。</summary>
    ///<remarks>
    ///     使用履歴：
    ///     2014/07/23  v3.0.0   異常検知結果表示
    /// </remarks>
    ///-----------------------------------------------------------------------
    public partial class AbnormalDetectionResultWindow : Window
    {
        #region プロパティ定義

        /// <summary>
        /// Source of both the title and the list rows; InitData reads it, so it must be assigned
        /// before that call.
        /// </summary>
        public CameraBase Cam { get; set; }

        #endregion

        #region メンバー変数定義

        /// <summary>
        /// 異常検知用のXML文書の設定
        /// </summary>
        public System.Xml.XmlDocument XmlDoc;

        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AbnormalDetectionResultWindow()
        {
            // Builds the XAML-declared controls, which must exist before the named controls below
            // are touched.
            InitializeComponent();

            // 異常検知結果初期化
            Control_ListView_ErrorList.SelectedItem = null;
            // Starts with no row selected and OK usable, so the window can be dismissed even when
            // the list turns out empty.
            Control_Button_AbnOK.IsEnabled = true;
        }

        /// <summary>
        /// Windowの表示時の処理
        /// </summary>
        public void InitData()
        {
            // With no camera assigned, nothing is filled in and the window shows an empty list.
            if (Cam != null)
            {
                // Titleにエラーのあったカメラ名称を設定
                this.Title = Cam.CamData.GetValidIPAddress(false, true);

                // 異常検知リストの内容を一覧に追加する
                for (int i = 0; i < Cam.AbnormalDetectList.Count; i++)
                {
                    // Rows are appended to Items directly rather than bound through ItemsSource,
                    // so calling InitData a second time adds every entry again.
                    Control_ListView_ErrorList.Items.Add(Cam.AbnormalDetectList[i]);
                }
            }
        }

        /// <summary>
        /// OKボタン押下時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_AbnOK_Click(object sender, RoutedEventArgs e)
        {
            //処理結果を返却（このApplicationを実行していたウィンドウに戻る）
            DialogResult = true;

            //処理結果ウィンドウを閉じる
            Close();
        }

        /// <summary>
        /// Cancelボタン押下時（表示されてないので使われてない可能性有）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_AbnCancel_Click(object sender, RoutedEventArgs e)
        {
            //処理結果を返却（このApplicationを実行していたウィンドウに戻る）
            DialogResult = true;

            //処理結果ウィンドウを閉じる
            Close();
        }

        /// <summary>
        /// 異常検知結果一覧：選択行変更
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_ListView_ErrorList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>Windowのソース読込ｲﾍﾞﾝﾄ処理。</summary>
        /// <param name="e">ｲﾍﾞﾝﾄ ﾃﾞｰﾀ</param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // Runs here because the native window handle exists from this point, which icon
            // removal on the title bar relies on.
            IconHelper.RemoveIcon(this, true);
        }
    }
}
