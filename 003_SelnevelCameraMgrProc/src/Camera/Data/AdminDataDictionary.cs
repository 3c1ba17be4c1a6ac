/*
 * Holds a camera's admin parameters as a dictionary keyed by parameter name, whose starting key
 * set depends on an init code. The constructor sends the code to one of three fixed key lists
 * (BasicSetting, AutoSetting, AdminSetting), to an empty dictionary (None), or to a set read from
 * XML for the given camera (DeteilSetting). Each fixed list holds new AdminDataSet entries and is
 * written into the DataDictionary field through a ref parameter. Clone builds a new instance for a
 * given code and copies field values for keys that also exist here, so it can narrow or widen the
 * key set while keeping known data.
 */
using Selnevel.CameraMgrProc.CameraConfiguration.Tools;
using System.Collections.Generic;
using Selnevel.CameraMgrProc.Camera.Base;
using System.Linq;

namespace Selnevel.CameraMgrProc.Camera.Data
{
    /// <summary>
    /// カメラ接続時に使用するAdminデータクラス
    /// </summary>
    public class AdminDataDictionary
    {
        /// <summary>
        /// Selects which key set the constructor creates; DeteilSetting is the only code that also
        /// uses the camera argument.
        /// </summary>
        public enum AdminDataInitCode
        {
            None = 0,
            BasicSetting = 1,
            AutoSetting = 2,
            DeteilSetting = 3,
            AdminSetting = 4
        }

        /// <summary>
        /// カメラのAdminデータ
        /// 名前
        /// 取り扱いデータ
        /// </summary>
        public Dictionary<string, AdminDataSet> DataDictionary;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="code">初期化タイプ</param>
        /// <param name="c">対象カメラ</param>
        public AdminDataDictionary(AdminDataInitCode code,CameraBase c = null)
        {
            // All construction goes through InitAdminDataDictionary, so the key set is fixed by
            // the code from the start; Clone relies on this to get a template holding the target
            // keys.
            this.InitAdminDataDictionary(code,c);
        }

        /// <summary>
        /// カメラのパラメータの初期化処理
        /// </summary>
        /// <param name="code">初期化タイプ</param>
        /// <param name="c">対象カメラ</param>
        private void InitAdminDataDictionary(AdminDataInitCode code, CameraBase c = null)
        {
            // 初期値を作成する
            if (code == AdminDataInitCode.None)
            {
                // None gives an empty but non-null dictionary, so callers can add entries without
                // a null check.
                this.DataDictionary = new Dictionary<string, AdminDataSet>();
            }
            else if (code == AdminDataInitCode.BasicSetting)
            {
                // Passing the field by ref lets the helper replace the whole dictionary rather
                // than fill an existing one.
                this.InitForBasicSetting(ref this.DataDictionary);
            }
            else if (code == AdminDataInitCode.AutoSetting)
            {
                this.InitForAutoSetting(ref this.DataDictionary);
            }
            else if (code == AdminDataInitCode.AdminSetting)
            {
                this.InitForAdminSetting(ref this.DataDictionary);
            }
            else if(code == AdminDataInitCode.DeteilSetting&&c!= null)
            {
                //XMLから全情報作成
                this.DataDictionary = new Dictionary<string, AdminDataSet>();
                // The XML reader fills the fresh dictionary through ref for camera c; with
                // DeteilSetting and no camera no branch runs and DataDictionary stays null, as it
                // does for any code value not listed above.
                XmlFileCtrl.GetXmlAllBasicData(c, ref this.DataDictionary, null, null);
            }
        }

        /// <summary>
        /// 基本情報用初期化
        /// </summary>
        public void InitForBasicSetting(ref Dictionary<string, AdminDataSet> d)
        {
            try
            {
                // Assigning d replaces the caller's dictionary and drops any earlier entries; this
                // is the widest fixed list and contains every AutoSetting and AdminSetting key.
                d = new Dictionary<string, AdminDataSet>()
                {
                    { "ca01", new AdminDataSet() },
                    { "ca02", new AdminDataSet() },
                    { "ca03", new AdminDataSet() },
                    { "ca30", new AdminDataSet() },
                    { "cc01", new AdminDataSet() },
                    { "ca34", new AdminDataSet() },
                    { "ia00", new AdminDataSet() },
                    { "ia05", new AdminDataSet() },

                    { "dp00", new AdminDataSet() },

                    { "dh00-0", new AdminDataSet() },
                    { "dh01-0", new AdminDataSet() },
                    { "dh02-0", new AdminDataSet() },
                    { "dh03-0", new AdminDataSet() },
                    { "dh04-0", new AdminDataSet() },
                    { "dh05-0", new AdminDataSet() },
                    { "dh00-1", new AdminDataSet() },
                    { "dh01-1", new AdminDataSet() },
                    { "dh02-1", new AdminDataSet() },
                    { "dh03-1", new AdminDataSet() },
                    { "dh04-1", new AdminDataSet() },
                    { "dh05-1", new AdminDataSet() },
                    { "dh05", new AdminDataSet() },

                    { "dr01", new AdminDataSet() },
                    { "dr03", new AdminDataSet() },
                    { "dh10", new AdminDataSet() },

                    { "dc02-0", new AdminDataSet() },
                    { "dc22-0", new AdminDataSet() },
                    { "dc06-0", new AdminDataSet() },
                    { "dc10-0", new AdminDataSet() },
                    { "dc08-0", new AdminDataSet() },
                    { "dc05-0", new AdminDataSet() },
                    { "dc09-0", new AdminDataSet() },
                    { "dc07-0", new AdminDataSet() },

                    { "dc02-1", new AdminDataSet() },
                    { "dc22-1", new AdminDataSet() },
                    { "dc06-1", new AdminDataSet() },
                    { "dc10-1", new AdminDataSet() },
                    { "dc08-1", new AdminDataSet() },
                    { "dc05-1", new AdminDataSet() },
                    { "dc09-1", new AdminDataSet() },
                    { "dc07-1", new AdminDataSet() },

                    { "bc00", new AdminDataSet() },
                    { "bc01", new AdminDataSet() },
                    { "bc10", new AdminDataSet() },
                    { "bc11", new AdminDataSet() },
                    { "bc20", new AdminDataSet() },
                    { "bc30", new AdminDataSet() },
                    { "bc31", new AdminDataSet() },
                    { "bc34", new AdminDataSet() },

                    { "aa00", new AdminDataSet() },
                    { "aa01", new AdminDataSet() },
                    { "aa02", new AdminDataSet() },

                    { "db01-0", new AdminDataSet() },
                    { "db02-0", new AdminDataSet() },
                };
            }
            catch (System.Exception ex)
            {
                // If building the dictionary throws, the exception goes to the shared handler and
                // d keeps the value it had before the call.
                Utilities.ExceptionHandling.ExceptionHandling.OnException(ex);
            }
        }

        /// <summary>
        /// 自動設定用初期値
        /// </summary>
        public void InitForAutoSetting(ref Dictionary<string, AdminDataSet> d)
        {
            try
            {
                // Keeps the leading identity keys and the trailing aa and db keys of the basic
                // list without its middle groups, so it is a subset of the BasicSetting keys.
                d = new Dictionary<string, AdminDataSet>()
                {
                    { "ca01", new AdminDataSet() },
                    { "ca02", new AdminDataSet() },
                    { "ca03", new AdminDataSet() },
                    { "ca30", new AdminDataSet() },
                    { "cc01", new AdminDataSet() },
                    { "ca34", new AdminDataSet() },
                    { "ia00", new AdminDataSet() },
                    { "ia05", new AdminDataSet() },

                    { "aa00", new AdminDataSet() },
                    { "aa01", new AdminDataSet() },
                    { "aa02", new AdminDataSet() },

                    { "db01-0", new AdminDataSet() },
                    { "db02-0", new AdminDataSet() },
                };
            }
            catch (System.Exception ex)
            {
                Utilities.ExceptionHandling.ExceptionHandling.OnException(ex);
            }
        }

        /// <summary>
        /// 詳細設定用 初期値
        /// </summary>
        public void InitForAdminSetting(ref Dictionary<string, AdminDataSet> d)
        {
            try
            {
                // The smallest fixed list; its three keys also appear in both the AutoSetting and
                // BasicSetting lists.
                d = new Dictionary<string, AdminDataSet>()
                {
                    { "aa00", new AdminDataSet() },
                    { "aa01", new AdminDataSet() },
                    { "aa02", new AdminDataSet() },
                };
            }
            catch (System.Exception ex)
            {
                Utilities.ExceptionHandling.ExceptionHandling.OnException(ex);
            }
        }

        /// <summary>
        /// Returns a new instance whose keys come from code (and c for DeteilSetting); entries
        /// whose key also exists here take this instance's Name, Value, Attribute,
        /// RestrictionDictionary, DataType, SetFlag and TimeZone, keys found only here are dropped,
        /// and keys found only in the new set keep their fresh defaults. For example, cloning a
        /// BasicSetting instance with AdminSetting yields just aa00, aa01 and aa02 carrying their
        /// current values.
        /// </summary>
        public AdminDataDictionary Clone(AdminDataInitCode code, CameraBase c = null)
        {
            try
            {
                AdminDataDictionary tmp = new AdminDataDictionary(code, c);
                foreach (var item in tmp.DataDictionary.Select((v, i) => new { i, v }))
                {
                    // Only keys present in both dictionaries are copied; the loop may write to
                    // tmp's entries while enumerating because it changes fields of the values, not
                    // the dictionary's key set.
                    if (DataDictionary.Keys.Contains(item.v.Key))
                    {
                        item.v.Value.Name = DataDictionary[item.v.Key].Name;
                        item.v.Value.Value = DataDictionary[item.v.Key].Value;
                        item.v.Value.Attribute = DataDictionary[item.v.Key].Attribute;
                        item.v.Value.RestrictionDictionary = DataDictionary[item.v.Key].RestrictionDictionary;
                        item.v.Value.DataType = DataDictionary[item.v.Key].DataType;
                        item.v.Value.SetFlag = DataDictionary[item.v.Key].SetFlag;
                        item.v.Value.TimeZone = DataDictionary[item.v.Key].TimeZone;
                    }
                }
                return tmp;
            }
            catch (System.Exception ex)
            {
                Utilities.ExceptionHandling.ExceptionHandling.OnException(ex);
                // On any failure the exception is reported and the caller receives null instead of
                // a partial copy.
                return null;
            }
        }
    }
}
