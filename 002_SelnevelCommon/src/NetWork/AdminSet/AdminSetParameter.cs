/*
 * Holds one request's fields: item lists, write settings, language and mode values. The manager
 * classifies a returned request by these contents: a non-empty Settings means a write, El alone a
 * read, and El with Tl an existence query. Value equality over all fields is how the manager
 * recognises its open, save and close requests.
 */
using System;
using System.Linq;

namespace Selnevel.Common.NetWork.AdminSet
{
    /// <summary>
    /// Admin Setの実行に必要な情報を含む
    /// </summary>
    public class AdminSetParameter : IEquatable<AdminSetParameter>
    {
        #region 言語コード定義
        /// <summary>
        /// 言語列挙型
        /// </summary>
        public enum LanguageType
        {
            /// <summary>
            /// Members after none count up from 1 in declared order.
            /// </summary>
            none = 0,
            en , //英語
            ja , //日本語
            fr , //フランス語
            it , //イタリア語
            de , //ドイツ語
            es , //スペイン語
            zh , //中国語
            tr , //トルコ語
            ru , //ロシア語
            th , //タイ語
            id , //インドネシア語      
        }
        #endregion

        #region 処理属性定義
        /// <summary>
        /// 処理属性列挙型
        /// </summary>
        public enum TransactionAttributeType
        {
            none,
            h,        // 保存
            p,        // カメラのサーバの使用停止し
            s         // カメラのサーバの使用と書き込みを優先する
        }
        #endregion


        /// <summary>
        /// トランザクション属性
        /// </summary>

        public int Pt { get; set; }
        /// <summary>
        /// Pa takes part in Equals and starts as none.
        /// </summary>
        public TransactionAttributeType Pa { get; set; }

        /// <summary>
        /// 取得項目名
        /// </summary>
        public string El { get; set; }

        /// <summary>
        /// 照会項目名
        /// </summary>
        public string Tl { get; set; }

        /// <summary>
        /// 対応機能名
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Emode
        /// </summary>
        public int Em { get; set; }

        /// <summary>
        /// 言語パラメータ
        /// </summary>
        public string Lg { get; set; }

        /// <summary>
        /// 書き込み項目と値
        /// </summary>
        public string[] Settings { get; set; }

        /// <summary>
        /// IsGetParam and IsExistParam differ only in whether Tl is empty. A write is recognised by
        /// Settings alone, so one instance can satisfy IsSetParam together with one of the others.
        /// </summary>
        public bool IsSetParam { get { return this.Settings != null && this.Settings.Length > 0; } }
        public bool IsGetParam { get { return string.IsNullOrEmpty(this.El) == false && string.IsNullOrEmpty(this.Tl); } }
        public bool IsExistParam { get { return string.IsNullOrEmpty(this.El) == false && string.IsNullOrEmpty(this.Tl) == false; } }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AdminSetParameter()
        {
            // A fresh instance has an empty Settings array and empty strings, so all three flags
            // are false and it equals any other default instance.
            this.Pt = -1;
            this.Pa = TransactionAttributeType.none;
            this.El = string.Empty;
            this.Tl = string.Empty;
            this.Id = string.Empty;
            this.Em = -1;
            this.Lg = string.Empty;
            this.Settings = new string[0];
        }

        /// <summary>
        /// 自身とotherのインスタンスが等しいか判断します
        /// </summary>
        /// <param name="other">比較対象のインスタンス</param>
        /// <returns>自身とotherのインスタンスが等しいならtrue、さもなければfalse</returns>
        public bool Equals(AdminSetParameter other)
        {
            if (other == null)
            {
                return false;
            }

            // Settings arrays are compared by their comma-joined text, so order matters and
            // {"a,b"} equals {"a","b"}. Both null count as equal; exactly one null counts as
            // unequal.
            if (this.Settings != null && other.Settings != null)
            {
                string sitem1 = string.Join(",", this.Settings);
                string sitem2 = string.Join(",", other.Settings);

                if (sitem1 != sitem2)
                {
                    return false;
                }
            }
            else if (this.Settings != null || other.Settings != null)
            {
                return false;
            }

            // The remaining strings compare ordinally, so a different Lg, such as "en" against
            // "ja", makes otherwise identical parameters unequal.
            return  this.Pt == other.Pt &&
                    this.Pa == other.Pa &&
                    this.El == other.El &&
                    this.Tl == other.Tl &&
                    this.Id == other.Id &&
                    this.Em == other.Em &&
                    this.Lg == other.Lg;
        }
    }
}
