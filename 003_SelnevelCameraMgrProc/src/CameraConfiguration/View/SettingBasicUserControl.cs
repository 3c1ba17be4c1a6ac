/*
 * Base WPF control for a settings page, holding the set of allowed values loaded at construction
 * and empty virtual hooks that derived pages override to fill, check and save their fields. Its
 * helpers connect combo boxes to that data. SetComboBox fills a box from a setting's restriction
 * keys. GetComboBoxIndex finds an item by its text. GetComboBoxValue maps the selected text back
 * to its integer restriction value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Selnevel.CameraMgrProc.Camera.Data;
using Selnevel.CameraMgrProc.CameraConfiguration.Tools;
using Selnevel.CameraMgrProc.Utilities.ExceptionHandling;

namespace Selnevel.CameraMgrProc.CameraConfiguration.View
{
    public class SettingBasicUserControl : UserControl
    {
        #region Instance Members
        /// <summary>
        /// Built by the constructor with the BasicSetting init code; SetComboBox looks setting
        /// names up in its DataDictionary.
        /// </summary>
        public AdminDataDictionary canSetValueDialog;
        public const string AdditionalInfoKeySelectedCameras = "selectedCameras";

        public SettingBasicUserControl()
        {
            canSetValueDialog = new AdminDataDictionary(AdminDataDictionary.AdminDataInitCode.BasicSetting, null);
        }

        public virtual void SaveParameter(ref AdminDataDictionary currentValueDialog)
        {

        }

        public virtual void InitComboBox()
        {


        }

        /// <summary>
        /// Returns the integer stored for the selected item's text in the restriction table, or -1
        /// when the text is not a key, the value does not parse as an int, or an exception occurs.
        /// Example: content "Auto" mapped to "3" returns 3.
        /// </summary>
        public int GetComboBoxValue(ComboBox cBox, AdminDataSet canSetValue)
        {
            try
            {
                string strTemp = "";
                if (cBox.SelectedItem != null)
                {
                    // ComboBoxItem.ToString gives the type name, a colon, a space, then the
                    // content, so stripping that prefix leaves only the content text.
                    strTemp = cBox.SelectedItem.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", "");
                }
                int nResult = 0;
                if (canSetValue.RestrictionDictionary.ContainsKey(strTemp))
                {
                    if (int.TryParse(canSetValue.RestrictionDictionary[strTemp], out nResult))
                    {
                        return nResult;
                    }
                    return -1;
                }
                return -1;
            }
            catch (Exception exp)
            {
                ExceptionHandling.OnException(exp);
                return -1;
            }
        }

        public virtual void AddComboBoxItem(AdminDataDictionary currentValueDialog)
        {

        }

        public virtual void UpdateDialogItem(ref AdminDataDictionary currentValueDialog)
        {

        }

        public virtual int SetComboBoxItemValue(ComboBox cBox, AdminDataSet data)
        {
            return 0;
        }

        public virtual bool CheckDialogParam(ref AdminDataDictionary currentValueDialog)
        {
            return true;
        }

        public virtual void ControlLoaded()
        {

        }

        public virtual void SetAdditionalInformation(Dictionary<string, object> infoTable)
        {

        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Compares each item's text, with the same prefix stripped as in GetComboBoxValue, and
        /// returns the first matching index, or -1 if none matches.
        /// </summary>
        protected int GetComboBoxIndex(ComboBox cBox, string str)
        {
            for (int nIndex = 0; nIndex < cBox.Items.Count; nIndex++)
            {
                if (cBox.Items[nIndex].ToString().Replace("System.Windows.Controls.ComboBoxItem: ", "") == str)
                {
                    return nIndex;
                }
            }
            return -1;
        }

        /// <summary>
        /// Appends one item per restriction key, in the dictionary's enumeration order, without
        /// clearing existing items. A missing setting name or an empty restriction table instead
        /// disables the box and sets index 1.
        /// </summary>
        protected virtual void SetComboBox(ComboBox box, string setName)
        {
            try
            {
                if (!canSetValueDialog.DataDictionary.ContainsKey(setName))
                {
                    box.IsEnabled = false;
                    box.SelectedIndex = 1;
                    return;
                }

                AdminDataSet data = this.canSetValueDialog.DataDictionary[setName];
                if ((data != null) && (data.RestrictionDictionary.Count >= 1))
                {
                    for (int i = 0; i <= data.RestrictionDictionary.Count - 1; i++)
                    {
                        string strAdd = String.Empty;
                        // Keys and Values are each listed by position, so index i pairs a key with
                        // its own value for the bc34 case.
                        string strShow = data.RestrictionDictionary.Keys.ToList()[i];

                        if (setName == "bc34")
                        {
                            strAdd = data.RestrictionDictionary.Values.ToList()[i];
                        }
                        else if (data.TimeZone != null)
                        {
                            // Builds the Tag from the time zone string for this key.
                            // "TimeZone_3_1_900_81" gives offset 900/100 = 9, sign 1 makes it -9,
                            // and the Tag is "-9_81". Invariant culture keeps 550 as "5.5".
                            Regex regex = new Regex("TimeZone_[0-9]+_(?<sign>[01]+)_(?<offset>[0-9]+)_(?<country>[0-9]+)", RegexOptions.Singleline);
                            Match match = regex.Match(data.TimeZone[strShow]);
                            double offset = (double.Parse(match.Groups["offset"].Value) / 100);
                            offset = match.Groups["sign"].Value == "1" ? offset * -1 : offset;
                            strAdd = offset.ToString(System.Globalization.CultureInfo.InvariantCulture) + "_" + match.Groups["country"].Value;
                        }
                        box.Items.Add(new ComboBoxItem() { 
                                                            Name = string.Format("{0}_{1}", box.Name, i), 
                                                            Content = strShow, 
                                                            Tag = strAdd, 
                                                            HorizontalContentAlignment = HorizontalAlignment.Left, 
                                                            VerticalContentAlignment = VerticalAlignment.Center 
                                                        });
                    }
                }
                else
                {
                    box.IsEnabled = false;
                    box.SelectedIndex = 1;
                }
            }
            catch (Exception exp)
            {
                // A parse failure or a key absent from TimeZone stops the loop here; items added
                // before it stay in the box.
                ExceptionHandling.OnException(exp);
            }
        }
        #endregion
    }
}
