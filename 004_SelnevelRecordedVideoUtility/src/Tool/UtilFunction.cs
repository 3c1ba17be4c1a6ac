/*
 * Static helpers for the recorded-video utility: invariant-culture date parsing and formatting,
 * the name patterns of stored recordings and captured files, and model checks by hexadecimal HWID.
 * Each HWID check parses the string again into an int and tests it against inclusive ranges. An
 * unparsable HWID becomes -1, which lies in no range. The old-protocol range lies inside the first
 * supported range, so a model counts as WVDATA-capable only when it is supported and outside
 * 0x15–0x1C. GetMovieFileExt chains these checks, and GetEventTime reads back the time that
 * captured file names carry.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Selnevel.RecordedVideoUtility.Data;

namespace Selnevel.RecordedVideoUtility.Tool
{
    /// <summary>
    /// 共通の小さな処理（日時の書式、ファイル名・フォルダ名の規則、対応機種の判定）
    /// </summary>
    public static class UtilFunction
    {
        /// <summary>
        /// 録画映像ユーティリティで使用できる機種のHWID（カメラ管理ツールで録画ツールを起動できる機種）
        /// </summary>
        private static readonly int[][] SUPPORT_HWID_RANGES = new int[][]
        {
            new int[] { 0x15, 0x3C }, new int[] { 0x3F, 0x40 }, new int[] { 0x45, 0x70 }, new int[] { 0x75, 0x88 },
            new int[] { 0x101, 0x104 }, new int[] { 0x107, 0x108 }, new int[] { 0x201, 0x202 }, new int[] { 0x205, 0x208 },
        };

        /// <summary>
        /// 旧プロトコルの機種（VB-Hシリーズ）のHWID。ストリーム記録はexmem経由、動画はMOV
        /// </summary>
        private static readonly int[] OLD_PROTOCOL_HWID_RANGE = new int[] { 0x15, 0x1C };

        /// <summary>
        /// nullを偽として扱う
        /// </summary>
        public static bool IsTrue(bool? value)
        {
            return value == true;
        }

        /// <summary>
        /// カルチャに依存しない日時の解析
        /// </summary>
        public static bool DateTimeTryParseExact(string s, string format, DateTimeStyles style, out DateTime result)
        {
            return DateTime.TryParseExact(s, format, CultureInfo.InvariantCulture, style, out result);
        }

        /// <summary>
        /// カルチャに依存しない日時の文字列化
        /// </summary>
        public static string DateTimeToString(DateTime dateTime, string format)
        {
            return dateTime.ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 機種の動画ファイルの拡張子（旧プロトコルの機種・不明はmov、それ以外はmp4）
        /// </summary>
        /// <param name="hwid">HWID（16進文字列）</param>
        public static string GetMovieFileExt(string hwid)
        {
            BaseMovieData.MovieType movieType = BaseMovieData.MovieType.UNKNOWN;
            if (IsSupportCamera(hwid))
            {
                // "1A" is 26, supported and old-protocol, so it gets MOV; "50" is 80 and gets MP4;
                // "ZZ" becomes -1 and stays UNKNOWN.
                movieType = IsSuppotWvdataCamera(hwid) ? BaseMovieData.MovieType.MP4 : BaseMovieData.MovieType.MOV;
            }
            // The enum's numeric value indexes MovieTypeExt, so the array's order has to follow
            // the enum's order.
            return BaseMovieData.MovieTypeExt[(int)movieType];
        }

        /// <summary>
        /// 取り込んだファイル名 "&lt;日付&gt;-HHmmss-&lt;画像ID&gt;.&lt;拡張子&gt;" に一致する正規表現
        /// </summary>
        /// <param name="ext">拡張子（jpg/mov/mp4）</param>
        public static Regex GetFileNameRegex(string ext)
        {
            // Escaping keeps a dot in ext literal. The first and last fields exclude '-', and the
            // middle field is exactly six digits. With IgnoreCase, "x-123456-abc.MP4" matches ext
            // "mp4".
            return new Regex(@"^[^-]+-[0-9]{6}-[^-]+\." + Regex.Escape(ext) + "$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// 録画データの保存フォルダ名（ホストフォルダからの相対パス）
        /// "&lt;開始日 yyyyMMdd&gt;\&lt;開始時刻 HHmmss&gt;_&lt;終了時刻 HHmmss&gt;_&lt;時差&gt;_&lt;記録種別&gt;_&lt;コーデック&gt;_&lt;動画種別&gt;"
        /// IndexManager.SetLocalIndexDataがこの名前から開始・終了日時と時差を読み戻す
        /// </summary>
        public static string GetMoiveFolderName(IndexData data)
        {
            // Only the end time's HHmmss goes into the name, so the end day is not recorded here.
            string folderName = string.Join("_", DateTimeToString(data.RecStartDate, "HHmmss"), DateTimeToString(data.RecLastDate, "HHmmss"),
                data.DateOffset.ToString(), data.RecordType.ToString(), data.Codec.ToString(), data.MovieType.ToString());
            return Path.Combine(DateTimeToString(data.RecStartDate, "yyyyMMdd"), folderName);
        }

        /// <summary>
        /// 画像IDまたはファイル名から撮影時刻を取得する
        /// 取り込んだファイル名 "&lt;日付&gt;-HHmmss-&lt;画像ID&gt;" は録画開始日＋HHmmss、
        /// "XXXX_YYMMDDhhmmssN_kk" はYYMMDDhhmmss、それ以外は録画開始日時
        /// </summary>
        public static DateTime GetEventTime(string imageId, DateTime recStartDate)
        {
            DateTime eventTime;
            // For "x-001500-id" the pieces are x, 001500 and id; the second-to-last piece is taken
            // as HHmmss.
            string[] names = Path.GetFileNameWithoutExtension(imageId).Split('-');
            // The six digits are joined to the start day. A piece that is not a valid HHmmss makes
            // the parse fail, and the code moves on to the next pattern.
            if (names.Length >= 3 && DateTimeTryParseExact(DateTimeToString(recStartDate, "yyyyMMdd") + names[names.Length - 2], "yyyyMMddHHmmss", DateTimeStyles.None, out eventTime))
            {
                // 録画開始から日付をまたいだ場合
                return (eventTime < recStartDate) ? eventTime.AddDays(1) : eventTime;
            }
            // Twelve digits then one more digit between underscores; group 1 keeps the twelve
            // digits and drops the last one.
            Match match = Regex.Match(imageId, "_([0-9]{12})[0-9]_");
            if (match.Success && DateTimeTryParseExact(match.Groups[1].Value, "yyMMddHHmmss", DateTimeStyles.None, out eventTime))
            {
                return eventTime;
            }
            // This is reached when neither name pattern yields a valid time.
            return recStartDate;
        }

        /// <summary>
        /// 録画映像ユーティリティで使用できる機種かどうか
        /// </summary>
        /// <param name="hwid">HWID（16進文字列）</param>
        public static bool IsSupportCamera(string hwid)
        {
            int id = ParseHWID(hwid);
            // Both range ends are inclusive. -1 matches no range because every bound is positive.
            return SUPPORT_HWID_RANGES.Any(range => range[0] <= id && id <= range[1]);
        }

        /// <summary>
        /// ストリーム記録をWVDATA(ExFile*)で扱える機種かどうか（旧プロトコルの機種はexmem.cgi）
        /// </summary>
        /// <param name="hwid">HWID（16進文字列）</param>
        public static bool IsSuppotWvdataCamera(string hwid)
        {
            int id = ParseHWID(hwid);
            // "1C" (28) gives false; "1D" (29) gives true.
            return IsSupportCamera(hwid) && !(OLD_PROTOCOL_HWID_RANGE[0] <= id && id <= OLD_PROTOCOL_HWID_RANGE[1]);
        }

        /// <summary>
        /// 16進文字列のHWIDを数値にする（解析できない場合は-1）
        /// </summary>
        private static int ParseHWID(string hwid)
        {
            try
            {
                // A null string gives 0 here, which is in no supported range; an optional "0x"
                // prefix is accepted.
                return Convert.ToInt32(hwid, 16);
            }
            catch
            {
                // Format and overflow errors, for example more than eight hex digits, end here.
                return -1;
            }
        }
    }
}
