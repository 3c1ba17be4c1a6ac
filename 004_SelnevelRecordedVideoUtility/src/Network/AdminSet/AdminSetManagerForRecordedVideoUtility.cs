/*
 * Asks the device, through the inherited admin-set channel, for the single setting keyed "bc00"
 * and returns its text as the current GMT offset, or an empty string when nothing usable comes
 * back.
 */
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.AdminSet;

namespace Selnevel.RecordedVideoUtility.Network.AdminSet
{
    /// <summary>
    /// AdminSetProtocolの独自クラスです
    /// </summary>
    public class AdminSetManagerForRecordedVideoUtility : AdminSetManager
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="connectData">接続情報</param>
        public AdminSetManagerForRecordedVideoUtility(ConnectionData connectData)
            : base(connectData, true)
        {
        }

        /// <summary>
        /// カレントタイムゾーンのGMT表記オフセットを取得する
        /// </summary>
        /// <returns>カレントタイムゾーンのGMTオフセット取得に成功した場合は文字列、失敗した場合はブランク</returns>
        public string GetGMTOffset()
        {
            string gmtOffset = string.Empty;

            // 設定値の取得
            string responseString = this.adminSet.DoAdminSetSyncStr(
                new AdminSetParameter() { Em = 2, El = "bc00", });

            // レスポンス解析
            if (!string.IsNullOrEmpty(responseString))
            {
                // Because gmtOffset is an out argument, GetStringValue always overwrites the blank
                // default here; the default is returned unchanged only when the response is null
                // or empty.
                this.GetStringValue(responseString, "bc00", out gmtOffset);
            }
            return gmtOffset;
        }
    }
}
