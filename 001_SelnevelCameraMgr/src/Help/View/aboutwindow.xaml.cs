using Selnevel.Common.Tools;
using Selnevel.CameraMgrProc;
using Selnevel.CameraMgrProc.Utilities;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

namespace Selnevel.CameraMgr.Help.View
{
	/// <summary>
	/// AboutWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class AboutWindow : Window
	{
		#region Constructors
		/// <summary>
		/// 初期化
		/// </summary>
		public AboutWindow()
		{
			InitializeComponent();

            Selnevel.Common.Tools.TextFormattingModeSetup.SetTextFormattingMode(this);

            this.ShowInTaskbar = false;
            // Reads the version resource of the executing assembly's file on disk, which supplies
            // ProductVersion and LegalCopyright below.
            FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            this.Control_Image_AppIcon.Source = BitmapFrame.Create(new Uri(@"pack://application:,,,/ELTEVEX;component/Image/CMT_48_n.png", UriKind.RelativeOrAbsolute));
            // FindResource throws if the key is missing from the application resources.
            this.Control_Label_ApplicationName.Content = (string)Application.Current.FindResource("Other_ApplicationName");
            // Builds the header text, a space, then ProductVersion, e.g. header "Ver." and version
            // "1.2.0" give "Ver. 1.2.0".
            this.Control_Label_ApplicationVersion.Content = Utils.GetResourceString("Other_ApplicationVersionHeader") + " " + fileVersion.ProductVersion;
            this.Control_Label_Copyright.Content = fileVersion.LegalCopyright;
        }
        #endregion // Constructors

        #region EventHandler
        /// <summary>
		/// OKボタン押下時の処理
		/// </summary>
		/// <param name="sender">イベント発生元オブジェクト</param>
		/// <param name="e">イベント引数</param>
		private void Control_Button_OK_Click(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes a window opened with ShowDialog and returns true to the
			// caller.
			this.DialogResult = true;
		}
        #endregion
        #region Methods
        /// <summary>
        /// ソース初期化時処理
        /// </summary>
        /// <param name="e">イベント引数</param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // アイコン非表示
            IconHelper.RemoveIcon(this, true);
        }
        #endregion
    }
}
