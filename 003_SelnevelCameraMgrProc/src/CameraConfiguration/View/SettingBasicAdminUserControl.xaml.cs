/*
 * Keeps three entries of the admin data dictionary ("aa00", "aa01", "aa02") in step with a name
 * box and two password boxes, and validates what the user types. UpdateDialogItem fills the boxes
 * from a dictionary and SaveParameter copies them back. ControlLoaded and SetControlIsEnable read
 * size limits and SetFlag from the inherited canSetValueDialog. The check methods also write the
 * current text into canSetValueDialog, so that dictionary works as shared scratch state for both
 * the live error icons and CheckDialogParam. Change events in either password box re-run both
 * password checks, because the confirmation result depends on both boxes.
 */
using System;
using Selnevel.CameraMgrProc.Camera.Data;
using Selnevel.CameraMgrProc.Utilities.CheckData;
using System.Windows.Controls;

namespace Selnevel.CameraMgrProc.CameraConfiguration.View
{
    public partial class SettingBasicAdminUserControl : SettingBasicUserControl
    {
        public SettingBasicAdminUserControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Copies the raw control values without any checks; validation happens only in
        /// CheckDialogParam.
        /// </summary>
        public override void SaveParameter(ref AdminDataDictionary currentValueDialog)
        {
            currentValueDialog.DataDictionary["aa00"].Value = Control_TextBox_Admin_Name.Text;
            currentValueDialog.DataDictionary["aa01"].Value = Control_TextBox_AdministratorPassword_Password.Password;
            currentValueDialog.DataDictionary["aa02"].Value = Control_TextBox_AdministratorPassword_ConfirmPassword.Password;
        }

        /// <summary>
        /// A missing key throws from the indexer and is passed to OnException. Boxes assigned
        /// before the failing key keep their new values.
        /// </summary>
        public override void UpdateDialogItem(ref AdminDataDictionary currentValueDialog)
        {
            try
            {
                var currentDictionary = currentValueDialog.DataDictionary;
                Control_TextBox_Admin_Name.Text = currentDictionary["aa00"].Value;
                Control_TextBox_AdministratorPassword_Password.Password = currentDictionary["aa01"].Value;
                Control_TextBox_AdministratorPassword_ConfirmPassword.Password = currentDictionary["aa02"].Value;
            }
            catch (Exception e)
            {
                Utilities.ExceptionHandling.ExceptionHandling.OnException(e);
            }
        }

        /// <summary>
        /// The checks short-circuit in order, so a failing name skips the password checks. The ref
        /// parameter is never read: the checks use the controls and canSetValueDialog.
        /// </summary>
        public override bool CheckDialogParam(ref AdminDataDictionary currentValueDialog)
        {
            if (!Control_TextBox_AutoSetting_Admin_Name_Check() ||
                !Control_TextBox_AdministratorPassword_Password_Check() ||
                !Control_TextBox_AdministratorPassword_ConfirmPassword_Check())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The text is written into the scratch entry before the early exit, so the entry always
        /// mirrors the box. An empty name, or an entry that is not writable, counts as valid;
        /// otherwise IsValidValue decides.
        /// </summary>
        private bool Control_TextBox_AutoSetting_Admin_Name_Check()
        {
            canSetValueDialog.DataDictionary["aa00"].Value = Control_TextBox_Admin_Name.Text;
            if (string.IsNullOrEmpty(Control_TextBox_Admin_Name.Text) ||
               !canSetValueDialog.DataDictionary["aa00"].IsWritable()
               )
            {
                return true;
            }
            return CheckData.IsValidValue(canSetValueDialog.DataDictionary["aa00"]);
        }

        /// <summary>
        /// An empty password is valid and returns before the write, so the "aa01" scratch entry
        /// keeps whatever was last written to it.
        /// </summary>
        private bool Control_TextBox_AdministratorPassword_Password_Check()
        {
            if (Control_TextBox_AdministratorPassword_Password.Password == "")
            {
                return true;
            }

            canSetValueDialog.DataDictionary["aa01"].Value = Control_TextBox_AdministratorPassword_Password.Password;
            if (!CheckData.IsValidValue(canSetValueDialog.DataDictionary["aa01"]))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only both boxes empty skips the checks. Example: password "abc" and confirmation "" are
        /// not both empty, so "" goes to IsValidValue and is then compared with "abc". That
        /// comparison fails, so the result is false. Equals is an ordinal, case-sensitive
        /// comparison.
        /// </summary>
        private bool Control_TextBox_AdministratorPassword_ConfirmPassword_Check()
        {
            if (System.String.IsNullOrEmpty(Control_TextBox_AdministratorPassword_Password.Password) &&
                System.String.IsNullOrEmpty(Control_TextBox_AdministratorPassword_ConfirmPassword.Password))
            {
                return true;
            }

            canSetValueDialog.DataDictionary["aa02"].Value = Control_TextBox_AdministratorPassword_ConfirmPassword.Password;
            if (!CheckData.IsValidValue(canSetValueDialog.DataDictionary["aa02"]))
            {
                return false;
            }

            if (!Control_TextBox_AdministratorPassword_ConfirmPassword.Password.Equals(Control_TextBox_AdministratorPassword_Password.Password))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The confirmation box reuses the size and range text of "aa01", so both password boxes
        /// share one limit; for example, a size of 16 sets both MaxLength values to 16. A size of 0
        /// or less, or a clear SetFlag, only blanks the labels and leaves MaxLength unchanged.
        /// </summary>
        public override void ControlLoaded()
        {
            try
            {                
                int administratorPasswordLength = canSetValueDialog.DataDictionary["aa01"].GetDataTypeSizeInt();
                if (administratorPasswordLength > 0 && canSetValueDialog.DataDictionary["aa01"].SetFlag)
                {
                    Control_Label_Admin_Password_Length.Content = canSetValueDialog.DataDictionary["aa01"].GetDataRangeString(true);
                    Control_Label_AdministratorPassword_ConfirmPassword_Length.Content = canSetValueDialog.DataDictionary["aa01"].GetDataRangeString(true);
                    Control_TextBox_AdministratorPassword_Password.MaxLength = administratorPasswordLength;
                    Control_TextBox_AdministratorPassword_ConfirmPassword.MaxLength = administratorPasswordLength;
                }
                else
                {
                    Control_Label_Admin_Password_Length.Content = "";
                    Control_Label_AdministratorPassword_ConfirmPassword_Length.Content = "";
                }

                int adminNameLength = canSetValueDialog.DataDictionary["aa00"].GetDataTypeSizeInt();
                if (adminNameLength > 0 && canSetValueDialog.DataDictionary["aa00"].SetFlag)
                {
                    Control_Label_Admin_Name_Length.Content = canSetValueDialog.DataDictionary["aa00"].GetDataRangeString(true);
                    Control_TextBox_Admin_Name.MaxLength = adminNameLength;
                }
                else
                {
                    Control_Label_Admin_Name_Length.Content = "";
                }
            }
            catch (Exception e)
            {
                Utilities.ExceptionHandling.ExceptionHandling.OnException(e);
            }
        }

        /// <summary>
        /// Each box follows its own entry's SetFlag. Here the confirmation box uses "aa02", while
        /// ControlLoaded takes its limit from "aa01".
        /// </summary>
        public void SetControlIsEnable()
        {
            try
            {
                Control_TextBox_Admin_Name.IsEnabled = canSetValueDialog.DataDictionary["aa00"].SetFlag;
                Control_TextBox_AdministratorPassword_Password.IsEnabled = canSetValueDialog.DataDictionary["aa01"].SetFlag;
                Control_TextBox_AdministratorPassword_ConfirmPassword.IsEnabled = canSetValueDialog.DataDictionary["aa02"].SetFlag;
            }
            catch (Exception e)
            {
                Utilities.ExceptionHandling.ExceptionHandling.OnException(e);
            }
        }

        private void Control_TextBox_Admin_Name_TextChanged(object sender, TextChangedEventArgs e)
        {
            Control_TextBox_Admin_Name_TextChanged();
        }

        /// <summary>
        /// Both password handlers call the same method, because changing either box can change
        /// whether the two passwords match.
        /// </summary>
        private void Control_TextBox_AdministratorPassword_Password_TextChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            Control_TextBox_AdministratorPassword_TextChanged();
        }

        private void Control_TextBox_AdministratorPassword_ConfirmPassword_TextChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            Control_TextBox_AdministratorPassword_TextChanged();
        }

        private void Control_TextBox_Admin_Name_TextChanged()
        {
            if (!Control_TextBox_AutoSetting_Admin_Name_Check())
            {
                Control_Image_Admin_Name_ErrorIcon.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                Control_Image_Admin_Name_ErrorIcon.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Both icons are re-evaluated on every change. Typing in the password box can therefore
        /// show or clear the mismatch icon on the confirmation box. Hidden keeps the icon's layout
        /// space, so the boxes do not shift.
        /// </summary>
        private void Control_TextBox_AdministratorPassword_TextChanged()
        {
            if (!Control_TextBox_AdministratorPassword_Password_Check())
            {
                Control_Image_AdministratorPassword_Password_ErrorIcon.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                Control_Image_AdministratorPassword_Password_ErrorIcon.Visibility = System.Windows.Visibility.Hidden;
            }
            if (!Control_TextBox_AdministratorPassword_ConfirmPassword_Check())
            {
                Control_Image_AdministratorPassword_ConfirmPassword_ErrorIcon.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                Control_Image_AdministratorPassword_ConfirmPassword_ErrorIcon.Visibility = System.Windows.Visibility.Hidden;
            }
        }
    }
}
