/*
 * Backs the network settings page: it copies camera values from an AdminDataDictionary into the
 * address, mask, gateway, automatic IP and port controls, checks them as they change, and writes
 * them back with a SetFlag per key. Loading runs through UpdateDialogItem, and its text and
 * selection assignments raise the same change handlers the user triggers. The address, mask and
 * gateway checks each read all three text boxes. An edit to any of them, to the gateway check box
 * or to the method combo box therefore reruns all three checks and refreshes their error icons
 * together, while each port box is checked alone. CheckDialogParam reruns every check before
 * saving, and SaveParameter marks a key for setting only when its control is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Selnevel.CameraMgrProc.Camera.Data;
using Selnevel.CameraMgrProc.CameraConfiguration.Tools;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.Utilities.CheckData;
using Selnevel.CameraMgrProc.Utilities.ExceptionHandling;

namespace Selnevel.CameraMgrProc.CameraConfiguration.View
{
    /// <summary>
    /// Implement of the SettingBasicNetWorkUserControl.xaml
    /// </summary>
    public partial class SettingBasicNetWorkUserControl : SettingBasicUserControl
    {
        /// <summary>
        /// Create an instance of the SettingBasicNetWorkUserControl class.
        /// </summary>
        public SettingBasicNetWorkUserControl()
        {
            this.InitializeComponent();
        }

        #region Method

        /// <summary>
        /// SaveParameter
        /// </summary>
        /// <param name="currentValueDialog">currentValueDialog</param>
        public override void SaveParameter(ref AdminDataDictionary currentValueDialog)
        {
            // Combo box values are resolved against the entries of canSetValueDialog, while text
            // and flags go into currentValueDialog; every key used below must exist in the
            // dictionary it is read from, or the indexer throws KeyNotFoundException.
            Dictionary<string, AdminDataSet> originValueDialogList_ =
                this.canSetValueDialog.DataDictionary;
            // Text is copied for every field even when its control is disabled; the SetFlag
            // assignments further down decide which of these values are marked.
            currentValueDialog.DataDictionary["ca02"].Value =
                this.Control_TextBox_NetWork_IPv4Address.Text;
            currentValueDialog.DataDictionary["ca03"].Value =
                this.Control_TextBox_NetWork_SubNetMask.Text;
            currentValueDialog.DataDictionary["ca30"].Value =
                this.Control_TextBox_NetWork_AutoIPv4Address.Text;
            currentValueDialog.DataDictionary["cc01"].Value =
                this.Control_TextBox_NetWork_DefaultGateway.Text;
            // The cast requires IsChecked to hold true or false. This flag is provisional and may
            // be cleared at the end of the method.
            currentValueDialog.DataDictionary["cc01"].SetFlag =
                (bool)
                this.Control_CheckBox_NetWork_DefaultGateway.IsChecked;
            // The combo box value is cast to int and joined with string.Empty to give its decimal
            // text; for example, a value of 1 is stored as "1".
            currentValueDialog.DataDictionary["ca01"].Value =
                (int)
                this.GetComboBoxValue(
                    this.Control_ComboBox_NetWork_IPv4Method,
                    originValueDialogList_["ca01"]) + string.Empty;
            currentValueDialog.DataDictionary["ca34"].Value =
                (int)
                this.GetComboBoxValue(
                    this.Control_ComboBox_NetWork_AutoIP,
                    originValueDialogList_["ca34"]) + string.Empty;
            currentValueDialog.DataDictionary["ia00"].Value =
                this.Control_TextBox_NetWork_Http_Port.Text;
            currentValueDialog.DataDictionary["ia05"].Value =
                this.Control_TextBox_NetWork_Https_Port.Text;
            // Each of these keys is marked exactly when its control is enabled, so fields disabled
            // through the method combo box are not marked.
            currentValueDialog.DataDictionary["ca02"].SetFlag =
                this.Control_TextBox_NetWork_IPv4Address.IsEnabled;
            currentValueDialog.DataDictionary["ca03"].SetFlag =
                this.Control_TextBox_NetWork_SubNetMask.IsEnabled;
            currentValueDialog.DataDictionary["ca30"].SetFlag =
                this.Control_TextBox_NetWork_AutoIPv4Address.IsEnabled;
            currentValueDialog.DataDictionary["ca01"].SetFlag =
                this.Control_ComboBox_NetWork_IPv4Method.IsEnabled;
            currentValueDialog.DataDictionary["ca34"].SetFlag =
                this.Control_ComboBox_NetWork_AutoIP.IsEnabled;
            currentValueDialog.DataDictionary["ia00"].SetFlag =
                this.Control_TextBox_NetWork_Http_Port.IsEnabled;
            currentValueDialog.DataDictionary["ia05"].SetFlag =
                this.Control_TextBox_NetWork_Https_Port.IsEnabled;
            // The gateway flag ends up true only when the check box is both checked and enabled;
            // for example, a checked box that the method selection disabled still clears it here.
            if (false == (bool)this.Control_CheckBox_NetWork_DefaultGateway.IsChecked ||
                false == this.Control_CheckBox_NetWork_DefaultGateway.IsEnabled)
            {
                currentValueDialog.DataDictionary["cc01"].SetFlag = false;
            }
        }

        /// <summary>
        /// InitComboBox
        /// </summary>
        public override void InitComboBox()
        {
            try
            {
                // Each combo box starts with one blank item selected at index 0. When the method
                // combo box value is neither 0 nor 1, its selection handler treats index 0 as this
                // blank state and disables the address controls.
                int defaultIndex = 0;
                // Clearing the items and setting SelectedIndex raise SelectionChanged on the
                // method combo box, so the enabled states and error icons are recomputed during
                // this reset.
                this.Control_ComboBox_NetWork_IPv4Method.Items.Clear();
                this.Control_ComboBox_NetWork_AutoIP.Items.Clear();
                this.Control_ComboBox_NetWork_IPv4Method.Items.Add(string.Empty);
                this.Control_ComboBox_NetWork_AutoIP.Items.Add(string.Empty);
                this.Control_ComboBox_NetWork_IPv4Method.SelectedIndex =
                    defaultIndex;
                this.Control_ComboBox_NetWork_AutoIP.SelectedIndex =
                    defaultIndex;
            }
            catch (Exception ex)
            {
                // Failures are passed to ExceptionHandling.OnException instead of propagating to
                // the caller.
                ExceptionHandling.OnException(ex);
            }
        }

        /// <summary>
        /// AddComboBoxItem
        /// </summary>
        /// <param name="currentValueDialog">currentValueDialog</param>
        public override void AddComboBoxItem(
            AdminDataDictionary currentValueDialog)
        {
            try
            {
                // Fills both combo boxes through SetComboBox from the entries keyed "ca01" and
                // "ca34".
                SetComboBox(
                    Control_ComboBox_NetWork_IPv4Method,
                    "ca01");
                SetComboBox(
                    Control_ComboBox_NetWork_AutoIP,
                    "ca34");
            }
            catch (Exception ex)
            {
                ExceptionHandling.OnException(ex);
            }
        }

        /// <summary>
        /// UpdateDialogItem
        /// </summary>
        /// <param name="currentValueDialog">currentValueDialog</param>
        public override void UpdateDialogItem(
            ref AdminDataDictionary currentValueDialog)
        {
            try
            {
                // This local is the incoming currentValueDialog dictionary, read but not written.
                Dictionary<string, AdminDataSet> originValueDialogList_ =
                    currentValueDialog.DataDictionary;
                // Each Text assignment raises TextChanged, so validation runs on the fields filled
                // so far. For example, the address is checked before the mask is loaded, and the
                // later mask assignment reruns all three checks and refreshes that icon.
                this.Control_TextBox_NetWork_IPv4Address.Text =
                    originValueDialogList_["ca02"].Value;
                this.Control_TextBox_NetWork_SubNetMask.Text =
                    originValueDialogList_["ca03"].Value;
                this.Control_TextBox_NetWork_DefaultGateway.Text =
                    originValueDialogList_["cc01"].Value;
                // The check box is restored before the method combo box because the selection
                // change below reruns the checks, and those checks read this check box.
                this.Control_CheckBox_NetWork_DefaultGateway.IsChecked =
                    originValueDialogList_["cc01"].SetFlag;
                this.Control_TextBox_NetWork_AutoIPv4Address.Text =
                    originValueDialogList_["ca30"].Value;
                // A SelectedIndex of -1 from SetComboBoxItemValue leaves the combo box with no
                // selection. Any exception from a lookup stops the remaining assignments and is
                // passed to ExceptionHandling.OnException.
                this.Control_ComboBox_NetWork_IPv4Method.SelectedIndex =
                    this.SetComboBoxItemValue(
                        this.Control_ComboBox_NetWork_IPv4Method,
                        originValueDialogList_["ca01"]);
                this.Control_ComboBox_NetWork_AutoIP.SelectedIndex =
                    this.SetComboBoxItemValue(
                        this.Control_ComboBox_NetWork_AutoIP,
                        originValueDialogList_["ca34"]);
                this.Control_TextBox_NetWork_Http_Port.Text =
                    originValueDialogList_["ia00"].Value;
                this.Control_TextBox_NetWork_Https_Port.Text =
                    originValueDialogList_["ia05"].Value;
            }
            catch (Exception ex)
            {
                ExceptionHandling.OnException(ex);
            }
        }

        /// <summary>
        /// SetComboBoxItemValue
        /// </summary>
        /// <param name="cBox">cBox</param>
        /// <param name="data">data</param>
        /// <returns>cBoxIndex</returns>
        public override int SetComboBoxItemValue(
            ComboBox cBox,
            AdminDataSet data)
        {
            // An AdminDataSet without restriction entries has nothing to map, so -1 is returned,
            // which WPF treats as no selection.
            if (data.RestrictionDictionary.Count <= 0)
            {
                return -1;
            }

            // Finds the first restriction key whose value equals data.Value and asks for that
            // key's position in the combo box. For example, with entries "A"->"2" and "B"->"5" and
            // a Value of "5", the key "B" is looked up. At least one entry must match, because
            // First throws otherwise.
            string strKey = data.RestrictionDictionary.First(x => x.Value == data.Value).Key;
            int cBoxIndex = this.GetComboBoxIndex(cBox, strKey);
            return cBoxIndex;
        }

        /// <summary>
        /// CheckDialogParam
        /// </summary>
        /// <param name="currentValueDialog">currentValueDialog</param>
        /// <returns>bool</returns>
        public override bool CheckDialogParam(
            ref AdminDataDictionary currentValueDialog)
        {
            // The checks run in this order and stop at the first failure, so later ones are
            // skipped. The gateway check also sets the gateway text box's IsEnabled as a side
            // effect, while error icons are not touched here.
            if (false == this.Control_TextBox_NetWork_IPv4Address_Check() ||
                false == this.Control_TextBox_NetWork_SubNetMask_Check() ||
                false == this.Control_TextBox_NetWork_DefaultGateway_Check() ||
                false == this.Control_TextBox_NetWork_Http_Port_Check() ||
                false == this.Control_TextBox_NetWork_Https_Port_Check())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// check if default gateway is enabled.
        /// </summary>
        /// <param name="defAddress">default gate way</param>
        /// <returns>true or false</returns>
        private bool CheckDefaultGatewayAndCheckBox(string defAddress)
        {
            // IsChecked != false counts both true and null as checked. The result decides whether
            // the address and mask checks take the gateway into account, so an inactive or
            // malformed gateway is ignored by them and reported only by the gateway's own check.
            if (CheckData.CheckDefaultGateway(defAddress) &&
                (this.Control_CheckBox_NetWork_DefaultGateway.IsChecked != false &&
                 this.Control_CheckBox_NetWork_DefaultGateway.IsEnabled != false))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Check ipv4Address is ok or not。
        /// </summary>
        /// <returns>true or false</returns>
        private bool Control_TextBox_NetWork_IPv4Address_Check()
        {
            string strIPv4 = this.Control_TextBox_NetWork_IPv4Address.Text;
            string strDefaultGateway =
                this.Control_TextBox_NetWork_DefaultGateway.Text;
            string strSubnetmask =
                this.Control_TextBox_NetWork_SubNetMask.Text;
            // An empty or disabled address is accepted, so a blank field or a method that does not
            // use an address never blocks saving.
            if (string.Empty == strIPv4 ||
                false == this.Control_TextBox_NetWork_IPv4Address.IsEnabled)
            {
                return true;
            }

            if (false == CheckData.CheckIPv4Address(strIPv4))
            {
                return false;
            }

            // The network address test runs only when the mask is well formed and CheckAdressType
            // reports type 1 for the address; with any other type or an unusable mask, this step
            // is skipped.
            if (CheckData.CheckSubNetMask(strSubnetmask))
            {
                int ipTypeOfAddress = 0;
                CheckData.CheckAdressType(strIPv4, ref ipTypeOfAddress);
                if (false == CheckData.CheckNetWorkAddress(strIPv4, strSubnetmask) &&
                    1 == ipTypeOfAddress)
                {
                    return false;
                }
            }
            
            if (this.CheckDefaultGatewayAndCheckBox(strDefaultGateway) &&
                strIPv4 == strDefaultGateway)
            {
                return false;
            }
            
            // The three-way combination test needs both a well-formed mask and an active gateway.
            if (CheckData.CheckSubNetMask(strSubnetmask) &&
                this.CheckDefaultGatewayAndCheckBox(strDefaultGateway) &&
                !CheckData.CheckAddressTypeCombination(
                    strIPv4,
                    strSubnetmask,
                    strDefaultGateway))
            {
                return false;
            }

            // An invalid mask or an inactive gateway reaches GetIPRange as an empty string, so the
            // range is computed only from parts that passed their own checks.
            string subnetmask=String.Empty;
            if(CheckData.CheckSubNetMask(strSubnetmask))
            {
                subnetmask=strSubnetmask;
            }

            string defaultGateWay=String.Empty;
            if(CheckDefaultGatewayAndCheckBox(strDefaultGateway))
            {
                defaultGateWay=strDefaultGateway;
            }

            IPRange range=CheckData.GetIPRange(strIPv4,subnetmask,defaultGateWay);
            // Only a valid range whose Counter is above 65536 is rejected; a Counter of exactly
            // 65536 passes, and so does an InvalidIPRange result.
            if(range!=IPRange.InvalidIPRange 
               && range.Counter>65536)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check subnetMask is ok or not。
        /// </summary>
        /// <returns>true or false</returns>
        private bool Control_TextBox_NetWork_SubNetMask_Check()
        {
            string strIPv4 = this.Control_TextBox_NetWork_IPv4Address.Text;
            string strDefaultGateway =
                this.Control_TextBox_NetWork_DefaultGateway.Text;
            string strSubnetmask =
                this.Control_TextBox_NetWork_SubNetMask.Text;
            // A disabled or empty mask is accepted, matching the rule for the address.
            if (false == this.Control_TextBox_NetWork_SubNetMask.IsEnabled ||
                string.IsNullOrEmpty(strSubnetmask))
            {
                return true;
            }

            if (false == CheckData.CheckSubNetMask(strSubnetmask))
            {
                return false;
            }

            // The address-dependent tests run only once the address is well formed, so a
            // half-typed address does not mark the mask as wrong.
            if (true == CheckData.CheckIPv4Address(strIPv4))
            {
                int ipTypeOfAddress = 0;
                CheckData.CheckAdressType(strIPv4, ref ipTypeOfAddress);
                if (false == CheckData.CheckNetWorkAddress(strIPv4, strSubnetmask) &&
                    1 == ipTypeOfAddress)
                {
                    return false;
                }
            }
            
            // An active gateway must pass the network address test with this mask, the same test
            // the gateway's own check applies.
            if (this.CheckDefaultGatewayAndCheckBox(strDefaultGateway) &&
                !CheckData.CheckNetWorkAddress(strDefaultGateway, strSubnetmask))
            {
                return false;
            }

            // The combination test uses this mask only when the address is valid and the gateway
            // is active.
            if (CheckData.CheckIPv4Address(strIPv4) &&
                this.CheckDefaultGatewayAndCheckBox(strDefaultGateway) &&
                !CheckData.CheckAddressTypeCombination(
                    strIPv4,
                    strSubnetmask,
                    strDefaultGateway))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Check default gateway is ok or not。
        /// </summary>
        /// <returns>true or false</returns>
        private bool Control_TextBox_NetWork_DefaultGateway_Check()
        {
            string strIPv4 = this.Control_TextBox_NetWork_IPv4Address.Text;
            string strDefaultGateway =
                this.Control_TextBox_NetWork_DefaultGateway.Text;
            string strSubnetmask =
                this.Control_TextBox_NetWork_SubNetMask.Text;
            // Besides validating, this method sets the gateway text box's enabled state from the
            // check box. A null IsChecked does not equal false, so it falls through and is treated
            // as checked.
            if (false == this.Control_CheckBox_NetWork_DefaultGateway.IsChecked ||
                false == this.Control_CheckBox_NetWork_DefaultGateway.IsEnabled)
            {
                this.Control_TextBox_NetWork_DefaultGateway.IsEnabled = false;
                return true;
            }

            // An empty gateway with the box checked and enabled is accepted, and the text box
            // stays editable.
            if (string.IsNullOrEmpty(strDefaultGateway))
            {
                this.Control_TextBox_NetWork_DefaultGateway.IsEnabled = true;
                return true;
            }

            // Reaching this point means the box is checked and enabled, so the text box is made
            // editable before the format and address tests.
            this.Control_TextBox_NetWork_DefaultGateway.IsEnabled = true;

            // Check if gateway has correct format.
            if (false == CheckData.CheckDefaultGateway(strDefaultGateway))
            {
                return false;
            }

            // The address comparisons need a well-formed address, so an incomplete address does
            // not flag the gateway.
            if (CheckData.CheckIPv4Address(strIPv4) &&
                strIPv4 == strDefaultGateway)
            {
                return false;
            }

            if (CheckData.CheckSubNetMask(strSubnetmask) &&
                !CheckData.CheckNetWorkAddress(
                    strDefaultGateway,
                    strSubnetmask))
            {
                return false;
            }

            // This test does not go through CheckDefaultGatewayAndCheckBox, because reaching this
            // point already means the box is checked and enabled and the gateway format passed.
            if (CheckData.CheckSubNetMask(strSubnetmask) &&
                CheckData.CheckIPv4Address(strIPv4) &&
                !CheckData.CheckAddressTypeCombination(
                    strIPv4,
                    strSubnetmask,
                    strDefaultGateway))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// ControlLoaded
        /// </summary>
        public override void ControlLoaded()
        {
            try
            {
                // The resource string's first placeholder receives a line break, placed where that
                // text puts its {0}.
                this.Control_Label_NetWork_IPv4Method_Explain.Text = string.Format(
                    Utils.GetResourceString("Control_TextBlock_IPSpecfiedFormat"), "\n");
            }
            catch (Exception ex)
            {
                ExceptionHandling.OnException(ex);
            }
        }
        #endregion

        #region Event

        /// <summary>
        /// When selection changed in ipv4method combox
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">combox selectionChanged event handler.</param>
        private void Control_ComboBox_NetWork_IPv4Method_SelectionChanged(
            object sender,
            SelectionChangedEventArgs e)
        {
            // Value 0 enables the address, mask and gateway controls and value 1 disables them;
            // the checks are rerun afterwards because enabled states change what they accept.
            switch (this.GetComboBoxValue(
                this.Control_ComboBox_NetWork_IPv4Method,
                this.canSetValueDialog.DataDictionary["ca01"]))
            {
                case 0: // specify
                    this.Control_TextBox_NetWork_IPv4Address.IsEnabled = true;
                    this.Control_TextBox_NetWork_SubNetMask.IsEnabled = true;
                    this.Control_CheckBox_NetWork_DefaultGateway.IsEnabled =
                        true;
                    this.Control_TextBox_NetWork_DefaultGateway.IsEnabled =
                        true;
                    break;
                case 1: //don't specify
                    this.Control_TextBox_NetWork_IPv4Address.IsEnabled = false;
                    this.Control_TextBox_NetWork_SubNetMask.IsEnabled = false;
                    this.Control_CheckBox_NetWork_DefaultGateway.IsEnabled =
                        false;
                    this.Control_TextBox_NetWork_DefaultGateway.IsEnabled =
                        false;
                    break;
                default:
                    // Any other value leaves the enabled states as they are, unless the blank item
                    // added by InitComboBox is selected, in which case they are disabled.
                    if (0 == this.Control_ComboBox_NetWork_IPv4Method.SelectedIndex)
                    {
                        this.Control_TextBox_NetWork_IPv4Address.IsEnabled = false;
                        this.Control_TextBox_NetWork_SubNetMask.IsEnabled = false;
                        this.Control_CheckBox_NetWork_DefaultGateway.IsEnabled = false;
                        this.Control_TextBox_NetWork_DefaultGateway.IsEnabled = false;
                    }

                    break;
            }

            // Revalidating lets the gateway check override the gateway text box state; for
            // example, with value 0 and an unchecked box, the text box enabled above is disabled
            // again.
            this.Control_TextBox_NetWork_Checked();
        }

        /// <summary>
        /// ipv4 address textbox content change
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">TextChanged event handler.</param>
        private void Control_TextBox_NetWork_IPv4Address_TextChanged(
            object sender,
            RoutedEventArgs e)
        {
            // An edit to one address field can change the verdict on the others, so all three are
            // rechecked.
            this.Control_TextBox_NetWork_Checked();
        }

        /// <summary>
        /// ipv4 address textbox content checked.
        /// </summary>
        private void Control_TextBox_NetWork_IPv4Address_Checked()
        {
            if (false == this.Control_TextBox_NetWork_IPv4Address_Check())
            {
                this.Control_Image_NetWork_IPv4Address_ErrorIcon.Visibility = Visibility.Visible;
            }
            else
            {
                // Hidden rather than Collapsed keeps the icon's space, so the text box does not
                // move when the icon toggles.
                this.Control_Image_NetWork_IPv4Address_ErrorIcon.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// SubNetMask textbox content change
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">TextChanged event handler.</param>
        private void Control_TextBox_NetWork_SubNetMask_TextChanged(
            object sender,
            RoutedEventArgs e)
        {
            this.Control_TextBox_NetWork_Checked();
        }

        /// <summary>
        /// check subnet mask.
        /// </summary>
        private void Control_TextBox_NetWork_SubNetMask_Checked()
        {
            if (false == this.Control_TextBox_NetWork_SubNetMask_Check())
            {
                this.Control_Image_NetWork_SubNetMask_ErrorIcon.Visibility = Visibility.Visible;
            }
            else
            {
                this.Control_Image_NetWork_SubNetMask_ErrorIcon.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// DefaultGateway textbox content change
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">TextChanged event handler.</param>
        private void Control_TextBox_NetWork_DefaultGateway_TextChanged(
            object sender,
            RoutedEventArgs e)
        {
            this.Control_TextBox_NetWork_Checked();
        }

        /// <summary>
        /// check default gateway.
        /// </summary>
        private void Control_TextBox_NetWork_DefaultGateway_Checked()
        {
            if (false == this.Control_TextBox_NetWork_DefaultGateway_Check())
            {
                this.Control_Image_NetWork_DefaultGateway_ErrorIcon.Visibility = Visibility.Visible;
            }
            else
            {
                this.Control_Image_NetWork_DefaultGateway_ErrorIcon.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// default gateway use check
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">Click event args.</param>
        private void Control_CheckBox_NetWork_DefaultGateway_Click(
            object sender,
            RoutedEventArgs e)
        {
            // The check box changes which checks consider the gateway, so all three fields are
            // rechecked.
            this.Control_TextBox_NetWork_Checked();
        }

        /// <summary>
        /// network page checked
        /// </summary>
        private void Control_TextBox_NetWork_Checked()
        {
            // The gateway check runs last, so its setting of the gateway text box's IsEnabled is
            // the one left in place after this call.
            this.Control_TextBox_NetWork_IPv4Address_Checked();
            this.Control_TextBox_NetWork_SubNetMask_Checked();
            this.Control_TextBox_NetWork_DefaultGateway_Checked();
        }

        /// <summary>
        /// HTTP port textbox content change
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">TextChanged event handler.</param>
        private void Control_TextBox_NetWork_Http_Port_TextChanged(
            object sender,
            TextChangedEventArgs e)
        {
            // A port box depends on no other field, so only this one is rechecked.
            this.Control_TextBox_NetWork_Http_Port_Checked();
        }

        /// <summary>
        /// HTTP port textbox content checked.
        /// </summary>
        private void Control_TextBox_NetWork_Http_Port_Checked()
        {
            if (true ==
                this.Control_TextBox_NetWork_Http_Port_Check())
            {
                this.Control_Image_NetWork_Http_Port_ErrorIcon.Visibility =
                    Visibility.Hidden;
            }
            else
            {
                this.Control_Image_NetWork_Http_Port_ErrorIcon.Visibility =
                    Visibility.Visible;
            }
        }

        /// <summary>
        /// HTTP port Value check。
        /// </summary>
        private bool Control_TextBox_NetWork_Http_Port_Check()
        {
            // An empty port is accepted. Otherwise a temporary AdminDataSet with data type "hport"
            // carries the text to CheckData.IsValidValue, whose result is returned unchanged.
            if (false == string.IsNullOrEmpty(
                this.Control_TextBox_NetWork_Http_Port.Text))
            {
                AdminDataSet checkValueItem = new AdminDataSet();
                checkValueItem.DataType = "hport";
                checkValueItem.Value =
                    this.Control_TextBox_NetWork_Http_Port.Text;
                return CheckData.IsValidValue(checkValueItem);
            }
            return true;
        }

        /// <summary>
        /// HTTPS port textbox content change
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">TextChanged event handler.</param>
        private void Control_TextBox_NetWork_Https_Port_TextChanged(
            object sender,
            TextChangedEventArgs e)
        {
            this.Control_TextBox_NetWork_Https_Port_Checked();
        }

        /// <summary>
        /// HTTPS port textbox content checked.
        /// </summary>
        private void Control_TextBox_NetWork_Https_Port_Checked()
        {
            if (true ==
                this.Control_TextBox_NetWork_Https_Port_Check())
            {
                this.Control_Image_NetWork_Https_Port_ErrorIcon.Visibility =
                    Visibility.Hidden;
            }
            else
            {
                this.Control_Image_NetWork_Https_Port_ErrorIcon.Visibility =
                    Visibility.Visible;
            }
        }

        /// <summary>
        /// HTTPS port Value check。
        /// </summary>
        private bool Control_TextBox_NetWork_Https_Port_Check()
        {
            // Same rule as the HTTP port, using data type "hsport": empty text passes, and
            // anything else is judged by CheckData.IsValidValue.
            if (false == string.IsNullOrEmpty(
                this.Control_TextBox_NetWork_Https_Port.Text))
            {
                AdminDataSet checkValueItem = new AdminDataSet();
                checkValueItem.DataType = "hsport";
                checkValueItem.Value =
                    this.Control_TextBox_NetWork_Https_Port.Text;
                return CheckData.IsValidValue(checkValueItem);
            }
            return true;
        }
        #endregion
    }
}
