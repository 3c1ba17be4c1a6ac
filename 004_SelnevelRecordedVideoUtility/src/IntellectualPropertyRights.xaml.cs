/*
 * Code-behind for a modal dialog that shows a patent logo, loaded from an application pack
 * resource in the constructor. Its OK handler sets DialogResult to true, which closes the dialog
 * when it was opened with ShowDialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Selnevel.RecordedVideoUtility {
    public partial class IntellectualPropertyRightsWindow : Window {

        /// <summary>
        /// Constructor
        /// </summary>
        public IntellectualPropertyRightsWindow() {
            InitializeComponent();
            Control_Image_HevcAdvance.Source = BitmapFrame.Create( new Uri( "pack://application:,,,/record;component/Image/HEVCA_Patent_Horizontal_Grayscale.png", UriKind.RelativeOrAbsolute ) );
        }

        #region Private event handlers

        /// <summary>
        /// Called when [OK click].
        /// </summary>
        private void Control_Button_OK_Click( object sender, RoutedEventArgs e ) {
            DialogResult = true;
        }

        #endregion //Private event handlers
    }
}
