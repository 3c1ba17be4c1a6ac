/*
 * Finds, loads and checks a device settings XML file, and converts between its Admin elements and
 * a dictionary of AdminDataSet items. When no path is given, GetDefaultXmlFileName searches the
 * xml folder under the application directory for files matching the camera's hardware ID. It picks
 * the first file whose version is not below the firmware version. XmlDocumentLoad rejects a
 * document whose root name or version is not accepted; GetXmlSetting reads each Admin element into
 * an item keyed by its second attribute, and SetXmlSetting writes item values back into the first
 * attribute. GetNodeResourceString reads XMLFILE_HWID, which only a default-file lookup sets, so
 * it returns an empty string until such a lookup has run.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.Utilities.ExceptionHandling;
using Selnevel.CameraMgrProc.Utilities.Msg;
using Selnevel.CameraMgrProc.Utilities.Log;
using Selnevel.CameraMgrProc.Camera.Base;
using System.Linq;

namespace Selnevel.CameraMgrProc.CameraConfiguration.Tools
{
    public static class XmlFileCtrl
    {
        #region "Fields"
        /// <summary>
        /// Base folder searched, including all its subfolders, for setting files.
        /// </summary>
        private static String FILE_PATH_XML = AppDomain.CurrentDomain.BaseDirectory + @"xml\";
        /// <summary>
        /// Root version values that CheckXmlDoc accepts; any other value, including a missing
        /// attribute, fails the check.
        /// </summary>
        private static List<String> XML_FILE_VERSION_LIST = new List<String>() { "1.0.0", "1.1.0", "2.0.0", "3.0.0" };
        private static List<String> xmlFileList = new List<String>();
        /// <summary>
        /// Hardware ID as hex text from the last default-file lookup; ReplaceNumforVideoType reads
        /// this shared static value.
        /// </summary>
        private static String XMLFILE_HWID = null;
        private const String XML_FILE_ADMIN = "//Admin";
        private const String XML_FILE_NAME_SETTING = "setting_";

        private const String RESOURCE_ID_PREFIX = "Setting_";
        private const String XML_FILE_HEADER = "DeviceSettingFile";
        private const String XML_FILE_ATTRIBUTE = "version";
        #endregion

        #region "Methods"

        /// <summary>
        /// XMLファイルを読み込み、設定項目データを取得する
        /// </summary>
        /// <param name="cam"></param>
        /// <param name="dataDictionary"></param>
        /// <param name="xmlElementData"></param>
        /// <param name="xmlFilePath"></param>
        public static void GetXmlAllBasicData(CameraBase cam, ref Dictionary<string, AdminDataSet> dataDictionary, XmlDocument xmlElementData = null, String xmlFilePath = null)
        {
            try
            {
                XmlDocumentLoad(ref xmlElementData, xmlFilePath, cam);
                // xmlElementData is null here when no document was passed in and the file was
                // missing, or when the loaded file failed the header check.
                if (xmlElementData == null)
                {
                    return;
                }

                GetXmlAdminData(xmlElementData, ref dataDictionary);
            }
            catch (Exception e)
            {
                ExceptionHandling.OnException(e);
            }
        }

        public static void XmlDocumentLoad(ref XmlDocument xmlDoc, String xmlFilePath = null, CameraBase cam = null)
        {
            // An explicit path takes priority; the camera is used to find the default file only
            // when no path is given. With neither, File.Exists gets null and reports the file as
            // missing.
            if (xmlFilePath == null && cam != null)
            {
                GetDefaultXmlFileName(cam, out xmlFilePath);
            }

            // A missing file leaves xmlDoc unchanged, so a document passed in keeps its earlier
            // content.
            if (File.Exists(xmlFilePath) == false)
            {
                ExceptionHandling.DebugFunc(MethodInfo.GetCurrentMethod());
                return;
            }
            if (xmlDoc == null)
            {
                xmlDoc = new XmlDocument();
                xmlDoc.Load(xmlFilePath);
            }
            else
            {
                xmlDoc.Load(xmlFilePath);
            }

            // A failed check shows a warning, logs the path and sets xmlDoc to null; the null is
            // how callers learn the file was rejected.
            if (CheckXmlDoc(xmlDoc) == false)
            {
                CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_EditCamera_Setting_File_Fail, false);

                Log.PutLog(Log.LogLevel.ERROR, 0, Log.LOG_SET, "", "Load Setting From File Failed. : " + xmlFilePath);
                xmlDoc = null;
            }
        }

        public static void GetXmlAdminData(XmlDocument xmlDoc, ref Dictionary<string, AdminDataSet> dataDictionary)
        {
            GetXmlSetting(xmlDoc, ref dataDictionary);
        }

        public static void SetXmlAdminData(ref XmlDocument XmlDoc, Dictionary<string, AdminDataSet> dataDictionary)
        {
            SetXmlSetting(ref XmlDoc, dataDictionary);
        }

        private static void GetXmlSetting(XmlDocument xmldoc, ref Dictionary<string, AdminDataSet> dataDictionary)
        {
            try
            {
                var admins = xmldoc.SelectNodes(XML_FILE_ADMIN);
                foreach (XmlElement admin in admins)
                {
                    // The key is the Admin element's second attribute. An Admin whose key is
                    // already in the dictionary, from an earlier element or from the caller, is
                    // skipped with a debug note, so the first occurrence wins.
                    if (dataDictionary.ContainsKey(admin.Attributes[1].Value))
                    {
                        ExceptionHandling.DebugFunc(MethodInfo.GetCurrentMethod(), admin.Name);
                        continue;
                    }

                    XmlNodeList childNode = admin.ChildNodes;
                    String value = String.Empty;
                    String name = String.Empty;
                    String attr = String.Empty;
                    String dataType = String.Empty;
                    String convType = String.Empty;
                    String convFrom = String.Empty;
                    String convTo = String.Empty;
                    String invisibility = String.Empty;
                    String dataFormat = String.Empty;

                    for (int i = 0; i < admin.ChildNodes.Count; i++)
                    {
                        // Attributes are read by position, so their order in the file matters.
                        // Conversion gives type, from and to in its first three attributes. Data
                        // gives the data type, then the access attribute, then an optional data
                        // format. The Admin element supplies value first, then name.
                        switch (admin.ChildNodes[i].Name)
                        {
                            case "Conversion":
                                convType = admin.ChildNodes[i].Attributes[0].Value;
                                convFrom = admin.ChildNodes[i].Attributes[1].Value;
                                convTo = admin.ChildNodes[i].Attributes[2].Value;
                                break;
                            case "Data":
                                value = admin.Attributes[0].Value;
                                name = admin.Attributes[1].Value;
                                attr = admin.ChildNodes[i].Attributes[1].Value;
                                dataType = admin.ChildNodes[i].Attributes[0].Value;

                                if (admin.ChildNodes[i].Attributes.Count == 3)
                                {
                                    dataFormat = admin.ChildNodes[i].Attributes[2].Value;
                                }
                                break;
                            default: break;
                        }

                        // A third Admin attribute holds the visibility in the detail view; the
                        // check repeats for each child but gives the same result every time.
                        if (admin.Attributes.Count == 3)
                        {
                            invisibility = admin.Attributes[2].Value;
                        }

                    }
                    // If a required attribute is missing, the exception ends the whole loop, and
                    // items already added stay in the dictionary.
                    dataDictionary.Add(admin.Attributes[1].Value, new AdminDataSet {Value = value, Name = name, Attribute = attr, DataType = dataType, ConversionType = convType,ConversionFrom=convFrom, ConversionTo = convTo, DetailSetVisibility = invisibility, DataFomat = dataFormat });

                    // Children after the first become restriction entries. The key is the child's
                    // inner text, used raw for bc00 and bc34 and otherwise converted by
                    // DetailSetting.GetXMLItemString; the value is the child's first attribute.
                    // Empty keys and repeated keys are skipped, so the first entry is kept.
                    for (int i = 1; i < childNode.Count; i++)
                    {
                        String restriction_ = string.Empty;
                        String itemValue = string.Empty;
                        if (name == "bc00" || name == "bc34")
                        {
                            restriction_ = childNode.Item(i).InnerText;
                        }
                        else
                        {
                            restriction_ = DetailSetting.GetXMLItemString(childNode.Item(i).InnerText, name, ref itemValue);
                        }

                        if (!string.IsNullOrEmpty(restriction_))
                        {
                            if (!dataDictionary.Last().Value.RestrictionDictionary.Keys.Contains(restriction_))
                            {
                                dataDictionary.Last().Value.RestrictionDictionary.Add(restriction_, childNode.Item(i).Attributes[0].Value);
                            }
                        }
                    }
                }
                return;
            }

            catch (Exception e)
            {
                ExceptionHandling.OnException(e);
            }
        }
        /// <summary>
        /// 設定項目データの値をXMLに反映する
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="dataDictionary"></param>
        private static void SetXmlSetting(ref XmlDocument xmlDoc, Dictionary<string, AdminDataSet> dataDictionary)
        {
            try
            {
                var xmlAttributeList = xmlDoc.SelectNodes(XML_FILE_ADMIN);

                // For each Data element, the parent Admin is looked up in the dictionary by its
                // second attribute, and its first attribute is overwritten with the item's Value.
                // A key missing from the dictionary throws, which ends the loop with the earlier
                // elements already updated.
                var xmlDataNodeList = xmlDoc.SelectNodes("//Data");
                for (int i = 0; xmlDataNodeList.Count > i; i++)
                {
                    var xmlKey = xmlDataNodeList.Item(i).ParentNode.Attributes[1].Value;
                    xmlDataNodeList.Item(i).ParentNode.Attributes[0].Value = dataDictionary[xmlKey].Value;
                }
            }
            catch (Exception e)
            {
                ExceptionHandling.OnException(e);
            }
        }
        #endregion

        /// <summary>
        /// XMLファイルのヘッダとバージョンをチェックする
        /// </summary>
        /// <param name="xmldoc"></param>
        /// <returns></returns>
        public static bool CheckXmlDoc(XmlDocument xmldoc)
        {
            // The root must have the expected name and a listed version. GetAttribute returns an
            // empty string for a missing attribute, and an empty string is not in the list.
            if (!(xmldoc.DocumentElement.Name == XML_FILE_HEADER
                   && XML_FILE_VERSION_LIST.Contains(xmldoc.DocumentElement.GetAttribute(XML_FILE_ATTRIBUTE))))
            {
                return false;
            }

            return true;
        }

        private static void GetDefaultXmlFileName(CameraBase cam, out String xmlFilePath)
        {
            // Takes the first digits.digits.digits run in a path; a path without one gets
            // 999.999.999, so it sorts after every real version.
            Func<String, String> extractVersion = (String x) =>
                {
                    var regEx = new Regex(@"\d+\.\d+\.\d+");
                    Match match = regEx.Match(x);
                    if (match.Success == false)
                    {
                        return "999.999.999"; //if error, return max version
                    }
                    return match.Value;
                };

            // X2 formats the hardware ID as uppercase hex with at least two digits. The pattern
            // matches file names containing setting_ followed by that text in any subfolder, and a
            // missing xml folder throws out of this method.
            XMLFILE_HWID = cam.CamData.HWID.ToString("X2");
            String firmVer = cam.CamData.FirmVersion;
            xmlFileList = Directory.GetFiles(FILE_PATH_XML, "*" + XML_FILE_NAME_SETTING + XMLFILE_HWID + "*",
                                                            SearchOption.AllDirectories).ToList();
            // The files are sorted in ascending version order, with CompareVersion deciding the
            // order, so the search below finds the lowest suitable version.
            if (xmlFileList.Count > 0)
            {
                //Sort version info
                xmlFileList.Sort((String x, String y) =>
                {
                    return Utils.CompareVersion(extractVersion(x), extractVersion(y));
                });
                // With files at 1.0.0 and 2.0.0 and firmware 1.5.0, the result is the 2.0.0 file.
                // When every file is older than the firmware, Find returns null, and File.Exists
                // later treats that as missing.
                xmlFilePath = xmlFileList.Find((String x) =>
                            { return Utils.CompareVersion(extractVersion(x), firmVer) >= 0; });
            }
            else
            {
                // No matching file gives an empty path, which XmlDocumentLoad reports as missing.
                xmlFilePath = "";
            }
        }

        /// <summary>
        /// VideoTypeのXMLと名前と数値部分のつなげ方が異なるため、VideoTypeの表示不正を修正
        /// XMLファイル名
        /// Setting_1.0.0_Video_VideoType X
        /// Setting_2.0.0_Video_VideoType1
        /// 表示場所
        /// Setting_Video_Video_VideoType X VideoTypeのVideoType1以外はリソース修正でなく、ここで修正する
        /// </summary>
        /// <param name="num"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        private static string ReplaceNumforVideoType(string num, string id)
        {

            // レイヤー構造がなく、数値部分の表示がないタグは処理を行わない
            if (!XMLFILE_HWID.Equals("101")
                && !XMLFILE_HWID.Equals("102")
                && !XMLFILE_HWID.Equals("103")
                && !XMLFILE_HWID.Equals("104")
                )
            {
                return num;
            }

            // レイヤー構造があるからといって、すべてのタグについて1/2を除去して表示しては困るものがあるので
            // 明確に対象と分かるタグ名を指定して処理する
            if (id.Equals("Setting_Video_Video_VideoSize") ||
                id.Equals("Setting_Video_Video_VideoCodec") ||
                id.Equals("Setting_Video_Video_VideoQuality") ||
                id.Equals("Setting_Video_Video_FrameRate") ||
                id.Equals("Setting_Video_Video_IFrameIntervalSec") ||
                id.Equals("Setting_Video_Video_BitRateControl") ||
                id.Equals("Setting_Video_Video_MaxBitRate") ||
                id.Equals("Setting_Video_Video_ProfileH264") ||
                id.Equals("Setting_Video_Video_MaxFrameRate") ||
                id.Equals("Setting_Video_Video_BackgroundReductionLevel") ||
                id.Equals("Setting_RTP_RTPStreaming_MulticastAddress") ||
                id.Equals("Setting_RTP_RTPStreaming_MulticastPort") ||
                id.Equals("Setting_RTP_RTPStreaming_MulticastTTL") ||
                id.Equals("Setting_RTP_RTPStreaming_AudioTransmission")
            )
            {
                // For the listed ids, a suffix from "-1" to "-8" is replaced by "-" plus the
                // resource text of the matching VideoType, so "-2" becomes "-" followed by the
                // text for Setting_Video_VideoType2.
                var numText = "";

                if (num.Equals("-1"))
                {
                    numText = "Setting_Video_VideoType1";
                }
                else if (num.Equals("-2"))
                {
                    numText = "Setting_Video_VideoType2";
                }
                else if (num.Equals("-3"))
                {
                    numText = "Setting_Video_VideoType3";
                }
                else if (num.Equals("-4"))
                {
                    numText = "Setting_Video_VideoType4";
                }
                else if (num.Equals("-5"))
                {
                    numText = "Setting_Video_VideoType5";
                }
                else if (num.Equals("-6"))
                {
                    numText = "Setting_Video_VideoType6";
                }
                else if (num.Equals("-7"))
                {
                    numText = "Setting_Video_VideoType7";
                }
                else if (num.Equals("-8"))
                {
                    numText = "Setting_Video_VideoType8";
                }
                num = @"-" + Utils.GetResourceString(numText);
            }
            return num;
        }

        public static string GetNodeResourceString(string tagName)
        {
            string nodename = string.Empty;
            try
            {
                // Matches a hyphen and any digits at the end of the tag. For
                // "Video/Video/FrameRate-1" the suffix is "-1", the tag becomes
                // "Video/Video/FrameRate" and the resource id becomes
                // "Setting_Video_Video_FrameRate".
                var NumRegex = new Regex(@"-\d*$");
                string num = NumRegex.Match(tagName).ToString();

                if (!string.IsNullOrEmpty(num))
                {
                    tagName = NumRegex.Replace(tagName, "");
                }

                var id = RESOURCE_ID_PREFIX + tagName;
                id = id.Replace("/", "_");

                // VideoTypeなどは特殊処理
                num = ReplaceNumforVideoType(num, id);


                // The suffix follows the resource text after a space, so a tag without a suffix
                // still ends with a space. Any exception, including one from
                // ReplaceNumforVideoType before any default-file lookup, leaves the result empty.
                nodename = Utils.GetResourceString(id) + " " + num;
            }
            catch
            {
                ;
            }
            return nodename;
        }
    }
}
