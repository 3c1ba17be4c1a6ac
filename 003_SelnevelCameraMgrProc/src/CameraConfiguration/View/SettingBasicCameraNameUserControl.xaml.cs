/*
 * Binds a camera's ASCII name ("db01-0") and multibyte name ("db02-0") to two text boxes. Only the
 * ASCII name gets a live error icon and takes part in CheckDialogParam. ControlLoaded applies
 * length limits and decides whether to show the multibyte panel through
 * DoesDisplayCameraNameMulti. In the English UI that decision reads _selectedCameras, so
 * SetAdditionalInformation has to run before ControlLoaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.Camera.Data;
using Selnevel.Common.Tools;
using Selnevel.CameraMgrProc.Utilities.CheckData;
using System.Windows.Controls;

namespace Selnevel.CameraMgrProc.CameraConfiguration.View
{
    public partial class SettingBasicCameraNameUserControl : SettingBasicUserControl
    {
        /// <summary>
        /// Assigned only in SetAdditionalInformation and read only by DoesDisplayCameraNameMulti.
        /// </summary>
        private IEnumerable<CameraBase> _selectedCameras;

        public SettingBasicCameraNameUserControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Both names are written even when the multibyte panel is hidden, so the second entry
        /// receives whatever that box holds.
        /// </summary>
        public override void SaveParameter(ref AdminDataDictionary currentValueDialog)
        {
            currentValueDialog.DataDictionary["db01-0"].Value = Control_TextBox_CameraIndividual_CameraName.Text;
            currentValueDialog.DataDictionary["db02-0"].Value = Control_TextBox_CameraIndividual_CameraNameMulti.Text;
        }

        public override void UpdateDialogItem(ref AdminDataDictionary currentValueDialog)
        {
            try
            {
                var currentDictionary = currentValueDialog.DataDictionary;
                Control_TextBox_CameraIndividual_CameraName.Text = currentDictionary["db01-0"].Value;
                Control_TextBox_CameraIndividual_CameraNameMulti.Text = currentDictionary["db02-0"].Value;
            }
            catch (Exception e)
            {
                Utilities.ExceptionHandling.ExceptionHandling.OnException(e);
            }
        }

        /// <summary>
        /// The result depends only on the ASCII name box; the ref parameter is not read.
        /// </summary>
        public override bool CheckDialogParam(ref AdminDataDictionary currentValueDialog)
        {
            if (!Control_TextBox_CameraIndividual_CameraName_Check())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// An empty name is valid; otherwise CheckAdminDataTypeAsciiString decides. Unlike the
        /// admin panel, nothing is written to canSetValueDialog.
        /// </summary>
        private bool Control_TextBox_CameraIndividual_CameraName_Check()
        {
            if (Control_TextBox_CameraIndividual_CameraName.Text == "")
            {
                return true;
            }

            if (!CheckData.CheckAdminDataTypeAsciiString(Control_TextBox_CameraIndividual_CameraName.Text))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A size of 0 or a clear SetFlag blanks the length label and leaves MaxLength unchanged.
        /// The multibyte size is read only when the panel is shown.
        /// </summary>
        public override void ControlLoaded()
        {
            try
            {
                int cameraNameLength = canSetValueDialog.DataDictionary["db01-0"].GetDataTypeSizeInt();
                if (cameraNameLength != 0 && canSetValueDialog.DataDictionary["db01-0"].SetFlag)
                {
                    Control_Label_CameraIndividual_CameraName_Length.Content = canSetValueDialog.DataDictionary["db01-0"].GetDataRangeString(true);
                    Control_TextBox_CameraIndividual_CameraName.MaxLength = cameraNameLength;
                }
                else
                {
                    Control_Label_CameraIndividual_CameraName_Length.Content = "";
                }

                // カメラ名(マルチバイト)を表示しない場合、テキストボックス以下を非表示にする。
                if (!DoesDisplayCameraNameMulti)
                {
                    // Hidden keeps the panel's layout space, so the dialog height stays the same.
                    Control_StackPanel_CameraIndividual_CameraNameMulti.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    cameraNameLength = canSetValueDialog.DataDictionary["db02-0"].GetDataTypeSizeInt();
                    if (cameraNameLength != 0 && canSetValueDialog.DataDictionary["db02-0"].SetFlag)
                    {
                        Control_Label_CameraIndividual_CameraNameMulti_Length.Content = canSetValueDialog.DataDictionary["db02-0"].GetDataRangeString(true);
                        Control_TextBox_CameraIndividual_CameraNameMulti.MaxLength = cameraNameLength;
                    }
                    else
                    {
                        Control_Label_CameraIndividual_CameraNameMulti_Length.Content = "";
                    }
                }
            }
            catch (Exception e)
            {
                Utilities.ExceptionHandling.ExceptionHandling.OnException(e);
            }
        }

        public override void SetAdditionalInformation(Dictionary<string, object> infoTable)
        {
            // A direct cast and indexer: a missing key or a wrong type throws here, and nothing in
            // this method catches it.
            _selectedCameras = (IEnumerable<CameraBase>)infoTable[AdditionalInfoKeySelectedCameras];
        }

        /// <summary>
        /// In the English UI, All is true for an empty selection and false as soon as one camera
        /// returns false. For example, with two cameras where one does not display a multibyte
        /// name, the panel is hidden.
        /// </summary>
        private bool DoesDisplayCameraNameMulti
        {
            get
            {
                if (ViewLanguage.IsEnglishVersion())
                {
                    return _selectedCameras.All(c => c.DoesDisplayMultibyteCameraName());
                }
                else
                {
                    return true; // 日本語UIの場合は常に表示する
                }
            }
        }

        /// <summary>
        /// Shows the icon when the ASCII check fails and hides it otherwise; the multibyte box has
        /// no handler.
        /// </summary>
        private void Control_TextBox_CameraIndividual_CameraName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!Control_TextBox_CameraIndividual_CameraName_Check())
            {
                Control_Image_CameraIndividual_CameraName_ErrorIcon.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                Control_Image_CameraIndividual_CameraName_ErrorIcon.Visibility = System.Windows.Visibility.Hidden;
            }
        }
    }
}
