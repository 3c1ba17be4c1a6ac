/*
 * Builds a settings tree for a detail-setting view from a camera configuration XML document, keeps
 * its check marks consistent, validates checked values, and writes edited values back into a
 * pruned copy of the XML. MakeTree resets the shared static state and starts the recursive
 * CreateTreeViewDataList. That walk turns plain elements into category items, Admin ids into item
 * IDs, Data elements into leaf items carrying an AdminDataSet, and value-choice elements into
 * combo items on the most recent leaf. SetCheckMarkForParent and SetCheckMarkForChild move check
 * states up and down the tree. SaveSettingsFromTreeToFile encrypts password-type values, prunes
 * and fills a clone of the document, saves it, and then decrypts the values again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Selnevel.Common.Tools;
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.CameraConfiguration.Tools;
using Selnevel.CameraMgrProc.CameraConfiguration.View;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.Utilities.CheckData;
using Selnevel.CameraMgrProc.Utilities.ExceptionHandling;
using Selnevel.CameraMgrProc.Utilities.Log;

namespace Selnevel.CameraMgrProc.CameraConfiguration
{
    /// <summary>
    /// Detail Setting Support class
    /// </summary>
    public class DetailSetting
    {
        /// <summary>resource ID</summary>
        private const string RESOURCE_ID_COMBO_PREFIX = "Control_ComboBoxItem";

        /// <summary>
        /// -1 means no bc31 Data element has been met since the last MakeTree. Once one is met,
        /// later bc00 items in the same build use this value as their TimeZoneOffset and get a
        /// suffix on their combo tags, so bc31 has to come before bc00 in document order to have
        /// any effect.
        /// </summary>
        private static int currentBc31Value = -1;
        /// <summary>
        /// Set only by SetDisplayCameraNameMulti and read while the tree is built, so it affects a
        /// build only if it is set before MakeTree.
        /// </summary>
        private static bool doesDisplayCameraNameMulti = false;
        /// <summary>
        /// Names from the caller's input data. When a Data element's id is in this list, its owning
        /// item is marked checked. Null means nothing is pre-checked.
        /// </summary>
        private static List<string> inputFileData;

        public DetailSetting()
        {
        }

        /// <summary>
        /// Make tree
        /// </summary>
        /// <param name="xmlDoc">XML Document</param>
        /// <param name="tItem">tree node</param>
        /// <param name="fData">item's data</param>
        /// <returns>valid</returns>
        public static bool MakeTree(ref XmlDocument xmlDoc, ref TreeViewItemNode<TreeViewItemValues> tItem, List<string> fData = null)
        {
            // A null document returns false and leaves tItem and the static state untouched.
            if (xmlDoc is null)
            {
                return false;
            }

            // The state is static and shared by every call, so only one tree build can run at a
            // time; it is reset here so values from an earlier build do not leak into this one.
            inputFileData = fData;
            currentBc31Value = -1;

            // The new root is created without a Value, and CreateTreeViewDataList treats that as
            // the top level when it builds search paths.
            tItem = new TreeViewItemNode<TreeViewItemValues>();
            CreateTreeViewDataList(xmlDoc.DocumentElement, tItem);
            return true;
        }

        /// <summary>
        /// xml item string
        /// </summary>
        /// <param name="innerText">inner text</param>
        /// <param name="preID">pre id</param>
        /// <param name="cName">control name</param>
        /// <returns>item string</returns>
        public static string GetXMLItemString(string innerText, string preID, ref string cName)
        {
            try
            {
                // Null or empty text is returned unchanged, and cName keeps the caller's value.
                if (string.IsNullOrEmpty(innerText))
                {
                    return innerText;
                }

                // Drops the last dash segment of the id, so "dc22-3" becomes "dc22" and "ab-1-2"
                // becomes "ab-1"; an id with no dash is used as it is.
                var valPreID = preID.Contains("-") ? preID.Substring(0, preID.LastIndexOf('-')) : preID;

                // Strips spaces, full-width spaces and the listed punctuation from the text. For
                // example, id "ca10" and text "Auto (On)" give "Control_ComboBoxItem_ca10_AutoOn".
                cName = RESOURCE_ID_COMBO_PREFIX + "_" + valPreID + "_" +
                    innerText.Replace(" ", "").Replace("　", "").Replace("(", "").Replace(")", "").Replace("/", "").Replace("-", "").Replace("_", "").Replace("<", "").Replace(">", "").Replace(".", "");

                // For bc00 and bc34 the raw text is the control name, and CreateTreeViewDataList
                // later reads the part after its last underscore for bc00 tags.
                if (valPreID.StartsWith("bc00") || valPreID.StartsWith("bc34"))
                {
                    cName = innerText;
                }

                string val = string.Empty;
                // ig10 text is shown as it is. bc00 and bc34 text is mapped through ResourceDic
                // first, and every other id looks up the built control name.
                if (valPreID.StartsWith("ig10"))
                {
                    val = innerText;
                }
                else if (valPreID.StartsWith("bc00") || valPreID.StartsWith("bc34"))
                {
                    val = GetComboBoxNodeItemResourceString(CameraConfigurationResource.ResourceDic[innerText]);
                }
                else
                {
                    val = GetComboBoxNodeItemResourceString(cName);
                }

                // A failed or empty lookup falls back to the XML text, so the combo item never
                // shows an empty label because a resource is missing.
                if (string.IsNullOrEmpty(val))
                {
                    val = innerText;
                }

                return val;
            }
            catch (Exception ex)
            {
                ExceptionHandling.OnException(ex);
                // Any exception is reported through ExceptionHandling, and the raw text is then
                // displayed.
                return innerText;
            }
        }

        /// <summary>
        /// Get combo box rsource string
        /// </summary>
        /// <param name="controlName">control name</param>
        /// <returns>combo box rsource string</returns>
        private static string GetComboBoxNodeItemResourceString(string controlName)
        {
            string result = string.Empty;
            try
            {
                // Keeps everything up to and including "_dq" plus the last underscore segment. For
                // example, "Control_ComboBoxItem_dq05_x_High" becomes
                // "Control_ComboBoxItem_dq_High".
                if (controlName.Contains("_dq"))
                {
                    controlName = controlName.Substring(0, controlName.IndexOf("_dq") + 3) + controlName.Substring(controlName.LastIndexOf("_"));
                }

                // Lookup errors are swallowed and give an empty string, which GetXMLItemString
                // replaces with the XML text.
                result = Utils.GetResourceString(controlName);
            }
            catch
            {
            }

            return result;
        }

        private static bool IsComboBoxCharaType(string protocolID)
        {
            // This is a prefix test, so "dc22-0" through "dc22-7" match, and so does a longer id
            // such as "dc22-10", which starts with "dc22-1".
            if (protocolID.StartsWith("dc22-0") ||
                protocolID.StartsWith("dc22-1") ||
                protocolID.StartsWith("dc22-2") ||
                protocolID.StartsWith("dc22-3") ||
                protocolID.StartsWith("dc22-4") ||
                protocolID.StartsWith("dc22-5") ||
                protocolID.StartsWith("dc22-6") ||
                protocolID.StartsWith("dc22-7"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Create tree view data list
        /// </summary>
        /// <param name="xmlNode">XML node</param>
        /// <param name="tItems">tree item node of TreeViewItemValues type</param>
        /// <param name="parent">Parent</param>
        private static void CreateTreeViewDataList(XmlNode xmlNode, TreeViewItemNode<TreeViewItemValues> tItems, TreeViewItemValues parent = null)
        {
            // Elements with no children add nothing to the tree.
            if (!xmlNode.HasChildNodes)
            {
                return;
            }

            // This is the last Data leaf created in this loop. Value-choice siblings add their
            // combo items to it, so they depend on a Data sibling that comes before them. A new
            // category resets it to null.
            TreeViewItemNode<TreeViewItemValues> tLastData = null;
            XmlNodeList nodeList = xmlNode.ChildNodes;
            for (int i = 0; i <= nodeList.Count - 1; i++)
            {
                XmlNode childNode = nodeList[i];
                if (childNode.Name == "Setting")
                {
                    // A Setting wrapper is flattened: its children go under the same tree item,
                    // and no parent values are passed down.
                    CreateTreeViewDataList(childNode, tItems);
                }
                else if (childNode.Name == "#text" ||
                    childNode.Name == "int" ||
                    childNode.Name == "boolean" ||
                    childNode.Name == "fixed" ||
                    childNode.Name == "const" ||
                    (childNode.Name == "ascii" && tItems.Value.ID.StartsWith("bc34")) ||
                    (childNode.Name == "char" && IsComboBoxCharaType(tItems.Value.ID)))
                {
                    // Text nodes have no attribute collection, so "#text" children are skipped by
                    // this check.
                    if (childNode.Attributes is not null)
                    {
                        string dataValue = childNode.Attributes["value"].InnerText;
                        // The first choice turns the leaf from a text box into a combo box.
                        if (tLastData.Value.ComboItems is null)
                        {
                            tLastData.Value.ComboItems = new List<ComboBoxItem>();
                            tLastData.Value.TextBoxVisibility = Visibility.Collapsed;
                            tLastData.Value.ComboBoxVisibility = Visibility.Visible;
                        }

                        string cName = string.Empty;
                        string comText = string.Empty;

                        // For String values
                        comText = GetXMLItemString(childNode.InnerText, tItems.Value.ID, ref cName);

                        // For ca10, the values 2, 3 and 4 are never offered.
                        if (tItems.Value.ID == "ca10" && (childNode.Attributes["value"].InnerText == "2"
                            || childNode.Attributes["value"].InnerText == "3"
                            || childNode.Attributes["value"].InnerText == "4"))
                        {
                            continue;
                        }

                        // After bc31 is seen, each bc00 tag gets the text after the last
                        // underscore of the choice text. For example, value "5" with text "A_9"
                        // becomes "5_9", and text with no underscore is appended whole.
                        if (tItems.Value.ID.StartsWith("bc00") && currentBc31Value >= 0)
                        {
                            string tzOffset = cName.Substring(cName.LastIndexOf("_") + 1);
                            dataValue = dataValue + "_" + tzOffset;
                        }

                        // Tag keeps the value to store, Content the display text, and Name the
                        // control name.
                        tLastData.Value.ComboItems.Add(new ComboBoxItem()
                        {
                            Name = cName,
                            Tag = dataValue,
                            Content = comText,
                            HorizontalContentAlignment = HorizontalAlignment.Left,
                            VerticalContentAlignment = VerticalAlignment.Center
                        });
                    }
                }
                else if (childNode.Name == "Admin")
                {
                    // Detail Settings
                    string tboxContent = childNode.Attributes["id"].InnerText;
                    string dataValue = childNode.Attributes["value"].InnerText;
                    // The Admin id becomes the ID of the current item, and the recursion keeps
                    // that same item, so the Data leaf inside becomes its child. If an item has
                    // several Admin children, the last id wins.
                    tItems.Value.ID = tboxContent;
                    CreateTreeViewDataList(childNode, tItems);
                }
                else if (childNode.Name == "Conversion")
                {
                    // Conversion elements and their content are ignored.
                    continue;
                }
                else if (childNode.Name == "Data")
                {
                    // Id, value and visibility come from the enclosing Admin element, and type,
                    // attribute and format come from the Data element. visibility is read only
                    // when Admin has exactly three attributes, and fomat only when Data has
                    // exactly three.
                    AdminDataSet dSet = new AdminDataSet()
                    { Name = xmlNode.Attributes["id"].InnerText,
                        Value = xmlNode.Attributes["value"].InnerText,
                        DetailSetVisibility = xmlNode.Attributes.Count == 3 ? xmlNode.Attributes["visibility"].InnerText : string.Empty,
                        DataType = childNode.Attributes["type"].InnerText,
                        Attribute = childNode.Attributes["attribute"].InnerText,
                        DataFomat = childNode.Attributes.Count == 3 ? childNode.Attributes["fomat"].InnerText : string.Empty
                    };

                    // Determine if it's in the Tuplelist
                    if (inputFileData is not null)
                    {
                        // The owner is checked before the leaf is built, so the leaf copies that
                        // checked state below.
                        if (inputFileData.Contains(dSet.Name))
                        {
                            tItems.Value.IsChecked = true;
                        }
                    }

                    // When the type gives no maximum, MaxValue falls back to the size string.
                    // Paths are copied from the owner, and TimeZoneOffset is set only for bc00
                    // once bc31 has been seen.
                    TreeViewItemNode<TreeViewItemValues> newItem = new TreeViewItemNode<TreeViewItemValues>(new TreeViewItemValues()
                    {
                        ID = dSet.Name,
                        DataName = string.Empty, // Concat characters
                        DataType = dSet.DataType,
                        MinValue = dSet.GetDataTypeMinString(),
                        MaxValue = string.IsNullOrEmpty(dSet.GetDataTypeMaxString()) ? dSet.GetDataTypeSizeString() : dSet.GetDataTypeMaxString(),
                        MaxDataSize = dSet.GetDataTypeSizeString(),
                        InitValue = dSet.Value,
                        DataSet = dSet,
                        DataPath = tItems.Value.DataPath,
                        DataPathForSearch = tItems.Value.DataPathForSearch,
                        CheckBoxVisibility = Visibility.Collapsed,
                        TextBoxVisibility = Visibility.Visible,
                        TimeZoneOffset = dSet.Name == "bc00" && currentBc31Value >= 0 ? currentBc31Value : -1,
                        IsChecked = tItems.Value.IsChecked,
                        Parent = tItems.Value
                    });

                    // Password-like types show only a password box, and their limit is the data
                    // size.
                    if (newItem.Value.DataType.StartsWith("pass") || newItem.Value.DataType.StartsWith("uaccent"))
                    {
                        newItem.Value.CheckBoxVisibility
                            = newItem.Value.TextBoxVisibility
                            = newItem.Value.ComboBoxVisibility
                            = Visibility.Collapsed;
                        newItem.Value.PasswordBoxVisibility = Visibility.Visible;
                        newItem.Value.MaxValue = newItem.Value.MaxDataSize;
                    }

                    if (dSet.Name == "bc31")
                    {
                        // An empty bc31 value counts as 1.
                        currentBc31Value = string.IsNullOrEmpty(dSet.Value) ? 1 : Convert.ToInt32(dSet.Value);
                    }

                    // Do not use the detailed settings of items for which detailed settings are unnecessary.
                    if (dSet.DetailSetVisibility == "1")
                    {
                        newItem.Value.CheckBoxVisibility
                            = newItem.Value.TextBoxVisibility
                            = newItem.Value.ComboBoxVisibility
                            = newItem.Value.PasswordBoxVisibility
                            = Visibility.Collapsed;
                    }

                    // Every sibling is scanned, including ones already processed, and a name that
                    // starts with the range-stripped type switches the leaf to a combo box. An
                    // empty stripped type matches every sibling.
                    foreach (XmlNode choicesNode in nodeList)
                    {
                        if (choicesNode.Name.StartsWith(dSet.GetDataTypeWithoutRangeInfoString()))
                        {
                            newItem.Value.ComboBoxVisibility = Visibility.Visible;
                        }
                    }

                    // Integer value display range made of small letters
                    if (newItem.Value.ComboBoxVisibility != Visibility.Visible)
                    {
                        // Numeric types get GetDataRangeString(false); the text types below get
                        // GetDataRangeString(true).
                        if (dSet.DataType.StartsWith("int") || dSet.DataType.StartsWith("uint") || dSet.DataType.StartsWith("fixed"))
                        {
                            tItems.Value.DataName = tItems.Value.DataName + "   " + dSet.GetDataRangeString(false);
                        }
                        else
                        {
                            switch (dSet.GetDataTypeWithoutRangeInfoString())
                            {
                                case "uname":
                                case "name":
                                case "pass":
                                case "host":
                                case "mail":
                                case "atext":
                                case "uri":
                                case "ascii":
                                case "char":
                                    tItems.Value.DataName = tItems.Value.DataName + "   " + dSet.GetDataRangeString(true);
                                    break;

                                case "unicode":
                                    tItems.Value.DataName = tItems.Value.DataName + "   " + dSet.GetDataRangeString(true);
                                    break;

                                // These types add no hint.
                                case "const":
                                case "boolean":
                                case "bit":
                                case "hex":
                                case "coord":
                                case "scope":
                                case "date":
                                case "time":
                                case "hpass":
                                case "obuaccent":
                                    break;

                                // Port types use fixed resource texts instead of a computed range.
                                case "hport":
                                    tItems.Value.DataName = tItems.Value.DataName + "   " + Utils.GetResourceString("Other_HttpPortRange");
                                    break;

                                case "hsport":
                                    tItems.Value.DataName = tItems.Value.DataName + "   " + Utils.GetResourceString("Other_HttpsPortRange");
                                    break;

                                case "rport":
                                    tItems.Value.DataName = tItems.Value.DataName + "   " + Utils.GetResourceString("Control_Explain_Rport");
                                    break;

                                case "mcport":
                                    tItems.Value.DataName = tItems.Value.DataName + "   " + Utils.GetResourceString("Control_Explain_Mcport");
                                    break;

                                case "lport":
                                    tItems.Value.DataName = tItems.Value.DataName + "   " + Utils.GetResourceString("Control_Explain_Port");
                                    break;

                                case "record":
                                    tItems.Value.DataName = tItems.Value.DataName + "   YYYYMMDD:HHMMSS";
                                    break;
                                // Any other type looks up an "Other_DataType_" resource. A type
                                // containing "<" also gets a list note. A non-empty result is
                                // shown as the owner's check-box tooltip, and string.Format puts a
                                // line break in place of {0}.
                                default:
                                    if (!string.IsNullOrEmpty(dSet.GetDataTypeWithoutRangeInfoString()))
                                    {
                                        string toolTipString = Utils.GetResourceString("Other_DataType_" + dSet.GetDataTypeWithoutRangeInfoString());

                                        if (dSet.DataType.Contains("<"))
                                        {
                                            toolTipString += "\n" + Utils.GetResourceString("Other_DataType_list");
                                        }

                                        if (!string.IsNullOrEmpty(toolTipString))
                                        {
                                            newItem.Value.Parent.CheckBoxToolTip.Visibility = Visibility.Visible;
                                            newItem.Value.Parent.CheckBoxToolTip.Content = string.Format(toolTipString, "\n");
                                        }
                                    }

                                    break;
                            }
                        }
                    }

                    // The owner points to its leaf and holds it as a child. The leaf becomes the
                    // target for later choice siblings, and check marks are then re-evaluated from
                    // the owner's parent upward.
                    tItems.Value.Child = newItem;
                    tItems.Add(newItem);
                    tLastData = newItem;
                    SetCheckMarkForParent(tItems.Value.Parent);
                }
                else
                {
                    if (isDayNight(childNode.Name))
                    {
                        // This break ends the loop, so this element and all the siblings after it
                        // are skipped, not just this one.
                        break; // Exclude some nodes
                    }

                    // With English display and no multibyte camera names, the Unicode child of
                    // CameraName is dropped, along with every sibling after it.
                    if (isCameraNameEnglishNotation(xmlNode, childNode.Name))
                    {
                        break; // CameraName node isn't necessary in any language
                    }

                    // A new category stops value-choice elements from attaching to the previous
                    // leaf.
                    tLastData = null;
                    string id = null;
                    if (tItems.Value is null)
                    {
                        id = childNode.Name;
                    }
                    else
                    {
                        // The search id is the slash-joined path of element names, for example
                        // "Network/Port".
                        id = string.IsNullOrEmpty(tItems.Value.DataPathForSearch) ? childNode.Name : tItems.Value.DataPathForSearch + "/" + childNode.Name;
                    }

                    string resourceString = string.Empty;
                    string innerText = string.Empty;
                    // When the element has a single child with three attributes, that child's
                    // visibility attribute is read. A non-empty value leaves the category without
                    // a display name.
                    if (childNode.ChildNodes is not null && childNode.ChildNodes.Count == 1)
                    {
                        innerText = childNode.ChildNodes[0].Attributes.Count == 3 ? childNode.ChildNodes[0].Attributes["visibility"].InnerText : string.Empty;
                    }

                    if (string.IsNullOrEmpty(innerText))
                    {
                        // The display name comes from the resource keyed by the search path, or
                        // the path itself when there is none.
                        resourceString = XmlFileCtrl.GetNodeResourceString(id);
                        if (string.IsNullOrEmpty(resourceString))
                        {
                            resourceString = id;
                        }
                    }

                    string dataPath = resourceString;
                    if (tItems.Value is not null)
                    {
                        // DataPath joins display names with commas, while DataPathForSearch joins
                        // element names with slashes.
                        dataPath = string.IsNullOrEmpty(tItems.Value.DataPath) ? resourceString : tItems.Value.DataPath + "," + resourceString;
                    }

                    // Parent is null for categories under the root or directly under a Setting
                    // wrapper, so check-mark updates stop there.
                    TreeViewItemNode<TreeViewItemValues> child = new TreeViewItemNode<TreeViewItemValues>(new TreeViewItemValues()
                    {
                        DataName = resourceString,
                        DataPath = dataPath,
                        DataNameForSearch = childNode.Name,
                        DataPathForSearch = id,
                        Parent = parent,
                    });

                    if (parent is not null)
                    {
                        // parent.Child records the most recent category added under that parent,
                        // which SetCheckMarkForParent later walks.
                        parent.Child = child;
                    }

                    tItems.Add(child);
                    // The new item becomes both the container and the parent for its own children.
                    CreateTreeViewDataList(childNode, child, child.Value);
                }
            }
        }

        /// <summary>
        /// Set mark for parent
        /// </summary>
        /// <param name="parent">tree view data values for parent</param>
        public static void SetCheckMarkForParent(TreeViewItemValues parent)
        {
            // Parent or child don't exist. => Exit process
            if (parent is null)
            {
                return;
            }

            if (parent.Child is null)
            {
                return;
            }

            // itemCount counts the children examined, and canNotSettingCount counts those whose
            // check box ends up collapsed.
            int itemCount = 0;
            int canNotSettingCount = 0;
            Nullable<bool> checkStatus = null;

            // For verify checkmark
            foreach (TreeViewItemNode<TreeViewItemValues> childItem in parent.Child)
            {
                // Items listed in NotApplyAdminList can never be set here, so their check box is
                // hidden.
                if (DetailSettingSelectSrcWindow.NotApplyAdminList.Contains(childItem.Value.ID))
                {
                    childItem.Value.CheckBoxVisibility = Visibility.Collapsed;
                    canNotSettingCount++;
                }
                else if (childItem.Value.Child is not null
                    && childItem.Value.Child.Count == 1
                    && childItem.Value.Child[0].Value.DataSet != null
                    && childItem.Value.Child[0].Value.DataSet.DetailSetVisibility == "1")
                {
                    childItem.Value.CheckBoxVisibility = Visibility.Collapsed;
                    canNotSettingCount++;
                }
                else if (childItem.Value.CheckBoxVisibility != Visibility.Visible)
                {
                    // Detailed settings are not required.
                    childItem.Value.CheckBoxVisibility = Visibility.Collapsed;
                    canNotSettingCount++;
                }
                else if (itemCount - canNotSettingCount == 0)
                {
                    checkStatus = childItem.Value.IsChecked;
                }
                else
                {
                    // On a mismatch the parent becomes indeterminate. Because the break skips the
                    // increment below, itemCount stays below the child count, so the visible
                    // branch below does not overwrite the null.
                    if (checkStatus != childItem.Value.IsChecked && childItem.Value.CheckBoxVisibility == Visibility.Visible)
                    {
                        // Mixed states: the parent becomes indeterminate.
                        parent.IsChecked = null;
                        break;
                    }
                }

                itemCount++;
            }

            // An empty child list, or one with no settable child, hides the parent's check box.
            if (itemCount == canNotSettingCount)
            {
                parent.CheckBoxVisibility = Visibility.Collapsed;
            }
            else if (itemCount != 0 && itemCount == parent.Child.Count)
            {
                parent.CheckBoxVisibility = Visibility.Visible;
                parent.IsChecked = checkStatus;
            }

            // Recursion carries the update up to the top-level item.
            if (parent.Parent is not null)
            {
                SetCheckMarkForParent(parent.Parent);
            }
        }

        /// <summary>
        /// Set mark for child
        /// </summary>
        /// <param name="node">tree view data values</param>
        /// <param name="isSet">Setting</param>
        public static void SetCheckMarkForChild(TreeViewItemNode<TreeViewItemValues> node, Nullable<bool> isSet)
        {
            // Child doesn't exist. => Exit process
            if (node is null)
            {
                return;
            }

            // Children whose parent has a visible check box are set, unless they are in
            // NotApplyAdminList. Top-level children are always set. An excluded child is not
            // descended into, so its whole subtree keeps its state.
            foreach (TreeViewItemNode<TreeViewItemValues> childItem in node)
            {
                if (childItem.Value.Parent is not null
                    && childItem.Value.Parent.CheckBoxVisibility == Visibility.Visible)
                {
                    if (!DetailSettingSelectSrcWindow.NotApplyAdminList.Contains(childItem.Value.ID))
                    {
                        childItem.Value.IsChecked = isSet;
                        SetCheckMarkForChild(childItem, isSet);
                    }
                }
                else if (childItem.Value.Parent is null)
                {
                    childItem.Value.IsChecked = isSet;
                    SetCheckMarkForChild(childItem, isSet);
                }
            }
        }

        /// <summary>
        /// Save settings from tree to file
        /// </summary>
        /// <param name="setData">dictionary data of data set</param>
        /// <param name="xDoc">XML document</param>
        /// <param name="fName">file name</param>
        /// <returns>Saves option settings in a tree to a file.</returns>
        public static bool SaveSettingsFromTreeToFile(Dictionary<string, AdminDataSet> setData, XmlDocument xDoc, string fName)
        {
            // Values are encrypted in place so that the saved file holds encrypted passwords. The
            // return value is not checked.
            EncodingPasswordFromEditCameraDataSet(ref setData);

            // Pruning works on a clone, so the caller's document stays whole for later saves.
            XmlNode xSaveDoc = (XmlDocument)xDoc.Clone();
            try
            {
                GetSaveNodeList(ref xSaveDoc, setData);

                if (!CameraConfigurationFileIO.SaveXmlFile((XmlDocument)xSaveDoc, fName))
                {
                    Log.PutLog(Log.LogLevel.ERROR, 0, "Set", string.Empty, "Save Setting From File Failed. : " + fName);
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception)
            {
                // Exceptions give false without a log entry; only a failed SaveXmlFile is logged.
                return false;
            }
            finally
            {
                // Runs on success and on failure, so the caller's dictionary returns to plain
                // text.
                DecodingPasswordFromEditCameraDataSet(ref setData);
            }
        }

        /// <summary>
        /// Whether the setting values are valid
        /// </summary>
        /// <param name="treeNode">tree node of TreeViewItemValues type</param>
        /// <param name="pathList">Path list of tree view item values</param>
        /// <param name="setData">dictionary data of data set</param>
        public static void IsSettingValuesValid(TreeViewItemNode<TreeViewItemValues> treeNode, ref List<TreeViewItemValues> pathList, Dictionary<string, AdminDataSet> setData)
        {
            // Invalid items are appended in depth-first order, and a null list is created first.
            if (pathList is null)
            {
                pathList = new List<TreeViewItemValues>();
            }

            foreach (TreeViewItemNode<TreeViewItemValues> lp in treeNode)
            {
                // While the item is selected (IsChecked == true)
                if (lp.Value.IsChecked == true && lp.Value.DataSet is not null && lp.Value.DataSet.Value is not null)
                {
                    // hpass and obuaccent items are not validated, and because continue skips the
                    // recursion below, their subtrees are not checked either.
                    if (lp.Value.DataType.StartsWith("hpass")
                        || lp.Value.DataType.StartsWith("obuaccent"))
                    {
                        continue;
                    }

                    // Read-only items are not validated, but their children still are.
                    if (!lp.Value.IsReadOnly)
                    {
                        bool ok = CheckData.IsValidValue(lp.Value.DataSet);

                        // Special treatment for administrator name and password
                        if (lp.Value.ID == "aa01" || lp.Value.ID == "aa02")
                        {
                            // aa01 and aa02 are valid only when both are present with equal
                            // values. If only one is present, or the two differ (for example "x"
                            // and "y"), the item is invalid whatever CheckData says. If neither is
                            // present, CheckData decides.
                            if (!(setData.ContainsKey("aa01") && setData.ContainsKey("aa02") && setData["aa01"].Value == setData["aa02"].Value))
                            {
                                if (setData.ContainsKey("aa01") || setData.ContainsKey("aa02"))
                                {
                                    // For checking only administrator name and password (because accidental change is fatal)
                                    ok = false;
                                }
                            }
                        }

                        if (!ok)
                        {
                            pathList.Add(lp.Value);
                        }
                    }
                }

                IsSettingValuesValid(lp, ref pathList, setData);
            }
        }

        /// <summary>
        /// Get save node list
        /// </summary>
        /// <param name="xmlNode">XML node</param>
        /// <param name="dataDict">dictionary data</param>
        /// <returns>tag hierarchy</returns>
        private static bool GetSaveNodeList(ref XmlNode xmlNode, Dictionary<string, AdminDataSet> dataDict)
        {
            // Keeps Admin elements whose id is in the dictionary, keeps ancestors that have a kept
            // descendant, empties DeviceSettingFile, and removes everything else. Returns true
            // when anything in the subtree was kept.
            XmlNodeList nodeCol = xmlNode.ChildNodes;
            bool retC = false;
            for (int i = 0; i < nodeCol.Count; i++)
            {
                XmlNode node = nodeCol.Item(i);
                // Nodes whose text contains the version, encoding and standalone fields of an XML
                // declaration are left in place.
                if (node.InnerText.Contains("version=") && node.InnerText.Contains("encoding=") && node.InnerText.Contains("standalone="))
                {
                    continue;
                }

                // This assumes the Admin attribute order: value at index 0 and id at index 1. An
                // element with a different order is treated as unmatched.
                if (node.Attributes is not null &&
                    node.Name == "Admin" &&
                    node.Attributes.Count >= 2 &&
                    node.Attributes[1].Name == "id" &&
                    dataDict.ContainsKey(node.Attributes[1].Value))
                {
                    // The stored value, which is already encrypted for password types, replaces
                    // the value attribute.
                    node.Attributes[0].Value = dataDict[node.Attributes[1].Value].Value;
                    retC = true;
                }
                else if (node.HasChildNodes
                    && GetSaveNodeList(ref node, dataDict))
                {
                    retC = true;
                }
                else if (node.Name == "DeviceSettingFile")
                {
                    // Children are copied into a list first, because removing from the live
                    // ChildNodes while walking it would skip nodes. The DeviceSettingFile element
                    // itself stays.
                    IEnumerator ienum = node.ChildNodes.Cast<XmlNode>().ToList().GetEnumerator();
                    while (ienum.MoveNext())
                    {
                        node.RemoveChild((XmlNode)ienum.Current);
                    }
                }
                else
                {
                    xmlNode.RemoveChild(node);
                    // Removing the node shifts the live list left, so the index steps back so that
                    // the next node is not skipped.
                    i--;
                }
            }

            return retC;
        }

        /// <summary>
        /// Encode password from edit time dataset
        /// </summary>
        /// <param name="dataDict">dictionary data</param>
        /// <returns>encoding succeeded</returns>
        public static bool EncodingPasswordFromEditCameraDataSet(ref Dictionary<string, AdminDataSet> dataDict)
        {
            try
            {
                if (dataDict is null)
                {
                    return false;
                }

                // Only the AdminDataSet values change, not the dictionary, so iterating Keys is
                // not disturbed. Contains also matches types such as "hpass".
                foreach (string key in dataDict.Keys)
                {
                    if ((dataDict[key].DataType.Contains("pass") || dataDict[key].DataType.Contains("uaccent"))
                        && !string.IsNullOrEmpty(dataDict[key].Value))
                    {
                        dataDict[key].Value = Utils.EncryptString(dataDict[key].Value);
                        if (string.IsNullOrEmpty(dataDict[key].Value))
                        {
                            // Stops at the first empty result, so entries already processed stay
                            // encrypted and later ones stay plain.
                            return false;
                        }
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Decode password from edit time dataset
        /// </summary>
        /// <param name="dataDict">dictionary data</param>
        /// <returns>decoding succeeded</returns>
        public static bool DecodingPasswordFromEditCameraDataSet(ref Dictionary<string, AdminDataSet> dataDict)
        {
            try
            {
                if (dataDict is null)
                {
                    return false;
                }

                foreach (string key in dataDict.Keys)
                {
                    if ((dataDict[key].DataType.Contains("pass") || dataDict[key].DataType.Contains("uaccent"))
                        && !string.IsNullOrEmpty(dataDict[key].Value))
                    {
                        // Each stored value is treated as Base64. A value that is not Base64
                        // throws, and the method returns false, leaving the remaining entries
                        // encrypted.
                        dataDict[key].Value = Utils.DecryptString(Convert.FromBase64String(dataDict[key].Value));
                        if (string.IsNullOrEmpty(dataDict[key].Value))
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool isDayNight(string id)
        {
            // Only exact element names match, so other suffixes are not excluded.
            if (new[]
                {
                    "DayNightModeSwitchingForInactiveEvent",
                    "DayNightModeSwitchingForInactiveEvent-1",
                    "DayNightModeSwitchingForInactiveEvent-2",
                    "DayNightModeSwitchingEnd",
                    "DayNightModeSwitchingEnd-1",
                    "DayNightModeSwitchingEnd-2",
                    "DayNightModeSwitchingEnd-3",
                    "DayNightModeSwitchingEnd-4"
                }.Contains(id))
            {
                return true;
            }

            return false;
        }

        private static bool isCameraNameEnglishNotation(XmlNode xmlNode, string childName)
        {
            // True only for English display when multibyte camera names are not shown, the parent
            // element is CameraName, and the child is Unicode.
            if (!ViewLanguage.IsEnglishVersion() || doesDisplayCameraNameMulti is true)
            {
                return false;
            }

            if (xmlNode.Name.CompareTo("CameraName") != 0)
            {
                return false;
            }

            if (childName.CompareTo("Unicode") != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Enumerable.All returns true for an empty list, so no cameras enables multibyte display.
        /// </summary>
        public static void SetDisplayCameraNameMulti(IEnumerable<CameraBase> cameraList) =>
            doesDisplayCameraNameMulti = cameraList.All(c => c.DoesDisplayMultibyteCameraName());
    }
}
