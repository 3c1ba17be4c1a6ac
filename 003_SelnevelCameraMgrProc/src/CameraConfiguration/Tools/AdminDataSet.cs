/*
 * Holds one configurable setting item read from a device settings file and derives size and range
 * information from its DataType text. DataType is parsed by position: a bracket part such as
 * "[16]" gives a size, and a "(min,max)" part gives bounds. The Int variants turn these into
 * numbers, with -1 as the failure value. GetDataRangeString combines the parts into display text
 * using resource strings, and GetUserListPasswordSize reads an upper bound out of DataFomat. Every
 * string member starts empty and SetFlag starts true, so the string parsers can run on a fresh
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.CameraMgrProc.Utilities.ExceptionHandling;
using Selnevel.CameraMgrProc.Utilities;

namespace Selnevel.CameraMgrProc.CameraConfiguration.Tools
{
    /// <summary>
    /// 設定項目データクラス
    /// </summary>
    public class AdminDataSet
    {
        public string Name { get; set; } // 項目名
        public string Value { get; set; } // 値
        public string Attribute { get; set; } // アトリビュート
        public string DataType { get; set; } // データタイプ
        /// <summary>
        /// Maps restriction text to its value. It is a public field rather than a property; the
        /// constructor creates it empty and Clone gives the copy its own dictionary.
        /// </summary>
        public Dictionary<string, string> RestrictionDictionary; // 制限リスト
        public bool SetFlag { get; set; }
        public string ConversionType { get; set; }
        public string ConversionFrom { get; set; }
        public string ConversionTo { get; set; }
        /// <summary>
        /// Left null by the constructor; Clone keeps a null TimeZone null instead of creating an
        /// empty dictionary.
        /// </summary>
        public Dictionary<String, String> TimeZone; //TimeZone, TimeZone名→値の辞書
        public string DetailSetVisibility { get; set; } // 詳細設定内表示非表示
        public string DataFomat { get; set; }           // データフォーマット

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AdminDataSet()
        {
            InitializeAdminDataSet();
        }

        /// <summary>
        /// 初期化
        /// </summary>
        private void InitializeAdminDataSet()
        {
            try
            {
                Name = string.Empty;         // 項目名
                Value = string.Empty;        // 値
                Attribute = string.Empty;    // アトリビュート
                DataType = string.Empty;     // データタイプ
                RestrictionDictionary = new Dictionary<string, string>(); // 制限リスト
                SetFlag = true;
                ConversionType = string.Empty;
                ConversionFrom = string.Empty;
                ConversionTo = string.Empty;
                DetailSetVisibility = string.Empty;
                DataFomat = string.Empty;
            }
            catch (Exception e)
            {
                ExceptionHandling.OnException(e);
            }
        }
        /// <summary>
        /// クローンを生成
        /// </summary>
        /// <returns></returns>
        public AdminDataSet Clone()
        {
            try
            {
                // Both dictionaries are copied into new instances, so changing the clone's
                // restriction or time zone entries does not change this instance.
                return new AdminDataSet
                {
                    Name = this.Name,
                    Value = this.Value,
                    Attribute = this.Attribute,
                    DataType = this.DataType,
                    RestrictionDictionary = new Dictionary<string, string>(this.RestrictionDictionary),
                    SetFlag = this.SetFlag,
                    ConversionType = ConversionType,
                    ConversionFrom = ConversionFrom,
                    ConversionTo = ConversionTo,
                    DetailSetVisibility = DetailSetVisibility,
                    DataFomat = DataFomat,
                    TimeZone = TimeZone == null ? null : new Dictionary<String, String>(TimeZone)
                };
            }
            catch (Exception e)
            {
                ExceptionHandling.OnException(e);
                return null;
            }
        }

        /// <summary>
        /// 設定可能かどうか
        /// </summary>
        /// <returns></returns>
        public bool IsWritable()
        {
            // Any Attribute text containing an uppercase W counts as writable, so "RW" and "W"
            // both pass; the check is case-sensitive.
            return Attribute.Contains("W");
        }

        /// <summary>
        /// Int型
        /// </summary>
        /// <returns></returns>
        public int GetDataTypeSizeInt()
        {
            int value = 0;

            // Returns -1 when there is no bracket part or its text is not an integer: "string[16]"
            // gives 16, and "string" gives -1.
            if (int.TryParse(GetDataTypeSizeString(), out value))
            {
                return value;
            }
            return -1;
        }
        /// <summary>
        /// Int型
        /// </summary>
        /// <returns></returns>
        public int GetDataTypeMaxInt()
        {
            int value = 0;

            if (int.TryParse(GetDataTypeMaxString(), out value))
            {
                return value;
            }
            return -1;
        }
        /// <summary>
        /// Int型
        /// </summary>
        /// <returns></returns>
        public int GetDataTypeMinInt()
        {
            int value = 0;

            // A real minimum of -1, as in "int(-1,5)", returns the same -1 as a parse failure, so
            // this result alone cannot tell the two apart.
            if (int.TryParse(GetDataTypeMinString(), out value))
            {
                return value;
            }
            return -1;
        }
        /// <summary>
        /// string型
        /// </summary>
        /// <returns></returns>
        public string GetDataTypeSizeString()
        {
            if (DataType.IndexOf("[") != -1 && DataType.IndexOf("]") != -1)
            {
                // Takes the text between the first "[" and the first "]", so "string[16]" gives
                // "16".
                return DataType.Substring(DataType.IndexOf("[") + 1, DataType.IndexOf("]") - (DataType.IndexOf("[") + 1));
            }
            return string.Empty;
        }

        /// <summary>
        /// 最大値 string型
        /// </summary>
        /// <returns></returns>
        public string GetDataTypeMaxString()
        {
            if (DataType.IndexOf("(") != -1 && DataType.IndexOf(",") != -1 && DataType.IndexOf(")") != -1)
            {
                // Takes the text between the first "," and the first ")", so "int(0,100)" gives
                // "100".
                return DataType.Substring(DataType.IndexOf(",") + 1, DataType.IndexOf(")") - (DataType.IndexOf(",") + 1));
            }
            return string.Empty;
        }
        /// <summary>
        /// 最小値 string型
        /// </summary>
        /// <returns></returns>
        public string GetDataTypeMinString()
        {
            if (DataType.IndexOf("(") != -1 && DataType.IndexOf(",") != -1 && DataType.IndexOf(")") != -1)
            {
                // Takes the text between the first "(" and the first ",", so "int(0,100)" gives
                // "0"; a "-" here is later blanked by GetDataRangeString.
                return DataType.Substring(DataType.IndexOf("(") + 1, DataType.IndexOf(",") - (DataType.IndexOf("(") + 1));
            }
            return string.Empty;
        }

        /// <summary>
        /// getDataTypeWithoutRangeInfoString
        /// </summary>
        /// <returns></returns>
        public string GetDataTypeWithoutRangeInfoString()
        {
            // Cuts at the first "(", "[" or "<", so "int(0,100)" gives "int" and "string[16]"
            // gives "string"; text with none of these is returned whole.
            int index = this.DataType.IndexOfAny(new char[] { '(', '[', '<' });
            if (index != -1)
            {
                return this.DataType.Substring(0, index);
            }
            return this.DataType;
        }

        #region "getDataRangeString"
        /// <summary>
        /// getDataRangeString(withCharMark = false)
        /// length = (min, max)
        /// length = [size]
        /// </summary>
        /// <param name="withCharMark"></param>
        /// <returns></returns>
        public string GetDataRangeString(bool withCharMark = false)
        {
            string min = this.GetDataTypeMinString();
            string max = this.GetDataTypeMaxString();
            string size = this.GetDataTypeSizeString();
            // With no bounds and no size there is nothing to show, so the result is empty.
            if (String.IsNullOrEmpty(min) && String.IsNullOrEmpty(max) && String.IsNullOrEmpty(size))
            {
                return String.Empty;
            }

            // A "-" bound means no limit and is blanked. A missing maximum falls back to the
            // bracket size, so "string[16]" yields maximum "16" with an empty minimum.
            var _min = min == "-" ? String.Empty : min;
            var _max = max == "-" ? String.Empty : max;
            _max = String.IsNullOrEmpty(_max) ? size : _max;

            // With character marks, an empty minimum selects the less-than template filled with
            // the maximum; otherwise the range template receives both values.
            if (withCharMark && String.IsNullOrEmpty(_min))
            {
                return String.Format(Selnevel.CameraMgrProc.Utilities.Utils.GetResourceString("Control_Less_Than_Characters"), _max);
            }
            if (withCharMark)
            {
                return String.Format(Selnevel.CameraMgrProc.Utilities.Utils.GetResourceString("Other_CharacterRange"), _min, _max);
            }

            // Without marks, "string[16]" returns "16", while "int(0,100)" returns "0", then the
            // range mark resource, then "100".
            if (String.IsNullOrEmpty(_min))
            {
                return _max;
            }
            return _min + Selnevel.CameraMgrProc.Utilities.Utils.GetResourceString("Other_ValueRangeMark") + _max;

        } 
        #endregion

        /// <summary>
        /// UserListのパスワード桁数を取得
        /// </summary>
        /// <returns></returns>
        public int GetUserListPasswordSize()
        {
            try
            {
                // DataFomat must split on "=" into exactly two parts, and the right part holds
                // "(min,max)"; for "length=(8,32)" the text between "," and ")" gives 32.
                string[] resultStrings = DataFomat.Split(new char[] { '=' });


                if (resultStrings.Count() == 2)
                {
                    var targetPara = resultStrings[0];
                    var resolustionRange = resultStrings[1];

                    var maxCount2 = string.Empty;
                    int count = 0;

                    if (!(resolustionRange.IndexOf("(") == -1) && !(resolustionRange.IndexOf(",") == -1) && !(resolustionRange.IndexOf(")") == -1))
                    {
                        if (int.TryParse((resolustionRange.Substring(resolustionRange.IndexOf(",") + 1, resolustionRange.IndexOf(")") - (resolustionRange.IndexOf(",") + 1))), out count))
                        {
                            return count;
                        }
                    }
                }

                // Reached when the split does not give two parts, when "(", "," or ")" is missing,
                // or when the maximum is not an integer.
                return 16; //設定できなかったらデフォルトは16を返す
            }
            catch (Exception e)
            {
                ExceptionHandling.OnException(e);
                return 16; //デフォルトは16を返す
            }
        }
    }
}
