/*
 * Converts the 14-digit yyyyMMddHHmmss strings of the camera and save folders into DateTime
 * values, and formats DateTime values for display in the current culture.
 */
using System;
using System.Globalization;

namespace Selnevel.RecordedVideoUtility.Tool
{
    /// <summary>
    /// カメラ・保存フォルダの日時文字列（yyyyMMddHHmmss）と表示用文字列の変換
    /// </summary>
    public static class DateTimeUtility
    {
        private const string DATE_TIME_FORMAT = "yyyyMMddHHmmss";

        /// <summary>
        /// 表示用の日時文字列（現在のカルチャ）
        /// </summary>
        public static string GetDateTimeString(DateTime dateTime)
        {
            return dateTime.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// 日付部(yyyyMMdd)と時刻部(HHmmss)から日時を得る
        /// </summary>
        public static DateTime Parse(string date, string time)
        {
            // The date part must be eight digits and the time part six, so the concatenation
            // matches the 14-character format exactly.
            return Parse(date + time);
        }

        /// <summary>
        /// yyyyMMddHHmmss形式の文字列から日時を得る（形式が違う場合は例外）
        /// </summary>
        public static DateTime Parse(string dateTime)
        {
            return DateTime.ParseExact(dateTime, DATE_TIME_FORMAT, CultureInfo.InvariantCulture);
        }
    }
}
