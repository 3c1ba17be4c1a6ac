/*
 * Holds one row of the recording list: a summary of a recording, plus the SD-side and PC-side
 * movie data behind it. The string constructor rebuilds a row from a comma-separated line, and
 * ToString writes one back in the same field order. The display-string properties read from the SD
 * data when it is set and otherwise from the PC data. SetProperties copies that same source into
 * the summary properties. GetDownloadableImageIdList lists the SD images not found among the PC
 * images, so SDIndexData, LocalIndexData and RecStartDate must be set before it is called.
 * CurrentOperateState affects only LocalExistString here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Selnevel.Common.Tools;
using Selnevel.RecordedVideoUtility.Tool;
using System.Linq;
using System.Windows;


using Selnevel.RecordedVideoUtility.Tool.Mov;
namespace Selnevel.RecordedVideoUtility.Data
{
    /// <summary>
    /// 一覧画面に表示するデータを保持する
    /// </summary>
    public class IndexData
    {
        #region プロパティ
        /// <summary>
        /// 動画撮影開始日時
        /// </summary>
        public DateTime RecStartDate { get; set; }

        /// <summary>
        /// 動画撮影終了日時
        /// </summary>
        public DateTime RecLastDate { get; set; }

        /// <summary>
        /// 動画撮影DateOffset
        /// </summary>
        public double DateOffset { get; set; }

        /// <summary>
        /// コーデック
        /// </summary>
        public BaseMovieData.CodecType Codec { get; set; }

        /// <summary>
        /// 動画撮影タイプ
        /// </summary>
        public BaseMovieData.RecType RecordType { get; set; }

        /// <summary>
        /// SDカード存在
        /// </summary>
        public Boolean SDCardExist { get; set; }

        /// <summary>
        /// ダウンロード状況
        /// </summary>
        public DownloadedType LocalExist { get; set; }

        /// <summary>
        /// SDの画像数
        /// </summary>
        public int SDCardImageNumber { get; set; }

        /// <summary>
        /// SD側動画情報
        /// </summary>
        public SDMoiveData SDIndexData { get; set; }

        /// <summary>
        /// PC側動画情報
        /// </summary>
        public LocalMovieData LocalIndexData { get; set; }

        /// <summary>
        /// 撮影動画種類
        /// </summary>
        public BaseMovieData.MovieType MovieType { get; set; }

        /// <summary>
        /// ダウンロード可能な画像リスト
        /// </summary>
        public List<BaseMovieData.ImageId> DownloadableImageIdList
        {
            // Returns the backing list itself, so callers that add to it or clear it change this
            // row's list; GetDownloadableImageIdList also clears and refills this same instance.
            get { return this.downloadableImageIdList; }
            // A null value can be stored. The copy constructor then gives the copy an empty list
            // of its own, while GetDownloadableImageIdList expects a list it can clear.
            set { this.downloadableImageIdList = value; }
        }

        /// <summary>
        /// 動画撮影開始日時
        /// </summary>
        public String RecDateString
        {
            get
            {
                // Reads the SD data first and the PC data only when no SD data is set; the
                // RecStartDate and RecLastDate properties are not used here.
                BaseMovieData data = GetBaseData();
                if (data != null)
                {
                    // SOC仕様に合わせるためCameraLastUpdateDateを加味して日時表示
                    DateTime startDate = data.StartDate.AddHours(data.DateOffset);
                    // DateOffset is applied as hours to both ends. With an offset of 9, a stored
                    // start of 00:00 is shown as 09:00, and an offset of 5.5 shifts both times by
                    // five and a half hours.
                    DateTime endDate = data.LastDate.AddHours(data.DateOffset);
                    // The start is formatted by DateTimeUtility, the end only with the
                    // Format_DayTime pattern, and the Format_DateTimeSplit resource joins them;
                    // FindResource throws if a key is missing from the application resources.
                    return String.Format((string)Application.Current.FindResource("Format_DateTimeSplit"), DateTimeUtility.GetDateTimeString(startDate), endDate.ToString((string)Application.Current.FindResource("Format_DayTime")));
                }
                else
                {
                    // With neither SD nor PC data the row shows an empty date.
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// コーデック
        /// </summary>
        public String CodecString
        {
            get
            {
                // Uses the SD or PC data rather than the Codec property, so the shown codec can
                // differ from Codec until SetProperties copies it across.
                BaseMovieData data = GetBaseData();
                if (data != null)
                {
                    if (data.Codec == BaseMovieData.CodecType.JPEG)
                    {
                        return (string)Application.Current.FindResource("Other_FormatJpeg");
                    }
                    else if (data.Codec == BaseMovieData.CodecType.H264)
                    {
                        return (string)Application.Current.FindResource("Other_FormatH264");
                    }
                    else if (data.Codec == BaseMovieData.CodecType.H265)
                    {
                        return (string)Application.Current.FindResource("Other_FormatH265");
                    }
                }
                // Reached when there is no source data, or when its codec is none of JPEG, H264
                // and H265.
                return String.Empty;
            }
        }

        /// <summary>
        /// 撮影動画種類文字列
        /// </summary>
        public string RecordTypeString
        {
            get
            {
                // Same source choice as RecDateString: SD data first, then PC data.
                BaseMovieData data = GetBaseData();
                if (data != null)
                {
                    string result = string.Empty;
                    switch (data.RecordType)
                    {
                        case BaseMovieData.RecType.MANL:
                            result = (string)Application.Current.FindResource("Other_TypeManual");
                            break;
                        case BaseMovieData.RecType.EVNT:
                            result = (string)Application.Current.FindResource("Other_TypeEvent");
                            break;
                        case BaseMovieData.RecType.STRM:
                            result = (string)Application.Current.FindResource("Other_TypeStream");
                            break;
                        case BaseMovieData.RecType.UPLD:
                            result = (string)Application.Current.FindResource("Other_TypeUpload");
                            break;
                        case BaseMovieData.RecType.TIMR:
                            result = (string)Application.Current.FindResource("Other_TypeTimer");
                            break;
                        case BaseMovieData.RecType.ONVF:
                            result = (string)Application.Current.FindResource("Other_TypeONVIF");
                            break;
                        // OTHR and any value outside the listed cases both leave the text empty.
                        case BaseMovieData.RecType.OTHR:
                            result = string.Empty;
                            break;
                        default:
                            break;
                    }
                    return result;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// SD存在
        /// </summary>
        public string SDExistString
        {
            get
            {
                string result = string.Empty;
                // Depends only on the SDCardExist flag, not on whether SDIndexData is set.
                if (this.SDCardExist)
                {
                    result = (string)Application.Current.FindResource("Other_DataExist");
                }
                else
                {
                    result = (string)Application.Current.FindResource("Other_DataNotExist");
                }
                return result;
            }
        }

        /// <summary>
        /// ダウンロード状況
        /// </summary>
        public string LocalExistString
        {
            get
            {
                string result = string.Empty;
                // COMPLETE, DOWNLOADPARTLY and NOTDOWNLOAD each map to their own resource text;
                // any other value leaves an empty string.
                switch (this.LocalExist)
                {
                    case DownloadedType.COMPLETE:
                        result = (string)Application.Current.FindResource("Other_DownloadComplete");
                        break;
                    case DownloadedType.DOWNLOADPARTLY:
                        result = (string)Application.Current.FindResource("Other_DownloadPartly");
                        break;
                    case DownloadedType.NOTDOWNLOAD:
                        result = (string)Application.Current.FindResource("Other_NonDownload");
                        break;
                    default:
                        break;
                }
                // A running download overrides the stored status. The row shows the downloading
                // text while CurrentOperateState is Downloading and goes back to the stored status
                // text afterwards; the other operate states do not change the text.
                if (this.CurrentOperateState == OperateState.Downloading)
                {
                    result = (string)Application.Current.FindResource("Other_Downloading");
                }
                return result;
            }
        }

        /// <summary>
        /// ダウンロード状況
        /// </summary>
        public enum DownloadedType
        {
            /// <summary>
            /// COMPLETE
            /// </summary>
            COMPLETE = 1,
            /// <summary>
            /// NOTDOWNLOAD
            /// </summary>
            NOTDOWNLOAD = 2,
            /// <summary>
            /// DOWNLOADPARTLY
            /// </summary>
            DOWNLOADPARTLY = 3,
        }

        /// <summary>
        /// OperateState
        /// </summary>
        public enum OperateState
        {
            /// <summary>
            /// 通常時
            /// </summary>
            Normal = 0,
            /// <summary>
            /// ダウンロード中
            /// </summary>
            Downloading = 1,
            /// <summary>
            /// 削除中
            /// </summary>
            Deleting = 2,
            /// <summary>
            /// PC内画像移動中
            /// </summary>
            MovingLocalImage = 3,
            /// <summary>
            /// PC内画像削除中
            /// </summary>
            RemovingLocalImage = 4,
        }
        /// <summary>
        /// Not written by ToString, not read by the string constructor and not copied by the copy
        /// constructor, so it is Normal in each new instance.
        /// </summary>
        public OperateState CurrentOperateState { get; set; }

        /// <summary>
        /// ファイル上書きの有無
        /// </summary>
        public Boolean IsOverwrite
        { get; set; }

        /// <summary>
        /// ダウンロード可能な画像リスト
        /// </summary>
        private List<BaseMovieData.ImageId> downloadableImageIdList = new List<BaseMovieData.ImageId>();
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public IndexData()
        {
        }

        #region インスタンスメソッド
        /// <summary>
        /// 動画情報セット用のコンストラクタ
        /// </summary>
        /// <param name="data">動画データ</param>
        public IndexData(string data)
            : this()
        {
            // Fields are positional: start, last, date offset, codec, record type, SD flag,
            // download status, SD image count and an optional movie type, the order ToString
            // writes. With fewer than eight fields every property keeps its default.
            string[] splitData = data.Split(',');
            if (splitData != null &&
                splitData.Length >= 8)
            {
                DateTime recStartDateTime = DateTime.MinValue;
                // A start time that UtilFunction cannot parse as yyyyMMddHHmmss falls back to
                // DateTime.MinValue, and an unreadable end time falls back to DateTime.MaxValue
                // below. A bad range therefore becomes as wide as possible instead of throwing.
                if (UtilFunction.DateTimeTryParseExact(splitData[0], "yyyyMMddHHmmss",
                    DateTimeStyles.None, out recStartDateTime))
                {
                    this.RecStartDate = recStartDateTime;
                }
                else
                {
                    this.RecStartDate = DateTime.MinValue;
                }

                DateTime recLastDateTime = DateTime.MaxValue;
                if (UtilFunction.DateTimeTryParseExact(splitData[1], "yyyyMMddHHmmss",
                    DateTimeStyles.None, out recLastDateTime))
                {
                    this.RecLastDate = recLastDateTime;
                }
                else
                {
                    this.RecLastDate = DateTime.MaxValue;
                }
                // The offset is parsed with the invariant culture, matching ToString, so a dot is
                // the decimal separator whatever the current culture. Unlike the dates, this field
                // and the integer fields below throw on text that is not a number.
                this.DateOffset = Convert.ToDouble(splitData[2], CultureInfo.InvariantCulture);

                // Codec and record type are cast from their stored integers with no range check,
                // so an unknown number is kept as an undefined enum value.
                this.Codec = (BaseMovieData.CodecType)(Convert.ToInt32(splitData[3]));

                this.RecordType = (BaseMovieData.RecType)(Convert.ToInt32(splitData[4]));

                bool sDCardExist = false;
                // Expects text that bool.TryParse accepts, such as True or False, which is what
                // ToString writes; anything else counts as no SD data.
                if (bool.TryParse(splitData[5], out sDCardExist))
                {
                    this.SDCardExist = sDCardExist;
                }
                else
                {
                    this.SDCardExist = false;
                }

                // 互換性 ダウンロード中状態がなくなっている
                this.LocalExist = (DownloadedType)((Convert.ToInt32(splitData[6]) == 0) ? (int)DownloadedType.NOTDOWNLOAD : Convert.ToInt32(splitData[6]));

                // Stored as read. ToString writes it back, but no display property here uses it.
                this.SDCardImageNumber = Convert.ToInt32(splitData[7]);
                // A ninth field is present only when ToString wrote a known movie type; a line
                // without it reads back as UNKNOWN, so the round trip holds.
                if (splitData.Length >= 9)
                {
                    this.MovieType = (BaseMovieData.MovieType)Convert.ToInt32(splitData[8]);
                }
                else
                {
                    this.MovieType = BaseMovieData.MovieType.UNKNOWN;
                }
            }
        }

        /// <summary>
        /// 動画情報セット用のコンストラクタ
        /// </summary>
        /// <param name="data">動画データ</param>
        public IndexData(IndexData data)
        {
            // Copies the summary fields and builds new SD and PC data objects through their copy
            // constructors. The downloadable list is a new list, so adding or removing entries in
            // the copy does not touch the source, but the ImageId entries are shared.
            // CurrentOperateState and IsOverwrite are not copied and keep their defaults.
            this.RecStartDate = data.RecStartDate;
            this.RecLastDate = data.RecLastDate;
            this.DateOffset = data.DateOffset;
            this.Codec = data.Codec;
            this.RecordType = data.RecordType;
            this.SDCardExist = data.SDCardExist;
            this.LocalExist = data.LocalExist;
            this.SDCardImageNumber = data.SDCardImageNumber;
            this.MovieType = data.MovieType;

            // A null SD or PC side stays null in the copy.
            if (data.SDIndexData != null)
            {
                this.SDIndexData = new SDMoiveData(data.SDIndexData);
            }

            if (data.LocalIndexData != null)
            {
                this.LocalIndexData = new LocalMovieData(data.LocalIndexData);
            }

            if (data.downloadableImageIdList != null)
            {
                this.downloadableImageIdList = new List<BaseMovieData.ImageId>(data.downloadableImageIdList);
            }
        }

        /// <summary>
        /// ベースデータを取得する
        /// </summary>
        /// <returns> BaseMovieData</returns>
        private BaseMovieData GetBaseData()
        {
            // SD data takes priority; PC data is used only when no SD data is set, and null means
            // neither side is known.
            BaseMovieData result = null;
            if (this.SDIndexData != null)
            {
                result = this.SDIndexData;
            }
            else if (this.LocalIndexData != null)
            {
                result = this.LocalIndexData;
            }
            return result;
        }

        /// <summary>
        /// ToString
        /// </summary>
        /// <returns>string type</returns>
        public override string ToString()
        {
            // Writes the comma-separated order the string constructor reads: dates as
            // yyyyMMddHHmmss, the offset in the invariant culture, enums as integers and the SD
            // flag as True or False. For example, the tail ,9,1,2,True,1,12 stands for offset 9,
            // codec value 1, record type value 2, SD present, status COMPLETE and 12 SD images.
            String dateTimeStr = string.Format("{0},{1},{2}",
                UtilFunction.DateTimeToString(RecStartDate, "yyyyMMddHHmmss"),
                UtilFunction.DateTimeToString(RecLastDate, "yyyyMMddHHmmss"),
                DateOffset.ToString(CultureInfo.InvariantCulture));

            String settingStr = String.Format("{0},{1},{2}", dateTimeStr, Convert.ToString((int)this.Codec), Convert.ToString((int)this.RecordType));
            // SDIndexData, LocalIndexData, the downloadable list, CurrentOperateState and
            // IsOverwrite are not part of the line.
            settingStr = String.Format("{0},{1},{2}", settingStr, this.SDCardExist.ToString(), Convert.ToString((int)this.LocalExist));
            settingStr = String.Format("{0},{1}", settingStr, this.SDCardImageNumber.ToString());

            // 互換性
            if (this.MovieType != BaseMovieData.MovieType.UNKNOWN)
            {
                // Leaving out UNKNOWN keeps such a line at eight fields, which the string
                // constructor reads back as UNKNOWN.
                settingStr = String.Format("{0},{1}", settingStr, Convert.ToString((int)this.MovieType));
            }

            return settingStr;
        }

        /// <summary>
        /// プロパティをセットする。
        /// </summary>
        public void SetProperties()
        {
            // Copies from the same source as the display properties, SD data first. The dates are
            // copied without DateOffset applied, and nothing changes when neither side is set.
            // SDCardExist, LocalExist and SDCardImageNumber are left unchanged.
            BaseMovieData data = GetBaseData();
            if (data != null)
            {
                // CameraStartDate
                this.RecStartDate = data.StartDate;
                // CameraLastUpdateDate
                this.RecLastDate = data.LastDate;
                // Codec
                this.Codec = data.Codec;
                // RecType
                this.RecordType = data.RecordType;
                // DateOffset
                this.DateOffset = data.DateOffset;
                // 動画種別
                this.MovieType = data.MovieFileType;
            }
        }

        /// <summary>
        /// ダウンロード可能な画像リストを取得する。
        /// </summary>
        public void GetDownloadableImageIdList()
        {
            // Clears first, so a call with no SD data leaves an empty list rather than the
            // previous result.
            this.DownloadableImageIdList.Clear();

            if (this.SDIndexData == null)
            {
                return;
            }
            // Starts from every SD image, then removes each one that is also found among the PC
            // images.
            this.DownloadableImageIdList.AddRange(SDIndexData.ImageList);

            if (LocalIndexData != null)
            {
                foreach (BaseMovieData.ImageId LocalData in this.LocalIndexData.ImageList)
                {
                    DateTime local_date;
                    // Once every SD image has been matched there is nothing left to remove, so the
                    // scan stops early.
                    if (DownloadableImageIdList.Count == 0)
                    {
                        return;
                    }
                    // A PC image ID is split on '-'. The last part is compared with the SD image
                    // ID, and the second part, when there is one, gives the time of day as HHmmss.
                    // An ID without '-' is used whole, and the image's own Date supplies the time.
                    // For example, ID X-093015-12 gives ID 12 and time 093015.
                    string local_id = LocalData.ID.Split(new char[] { '-' }).Last();
                    string local_dateSub = LocalData.ID.Split(new char[] { '-' }).Length > 1 ?
                                            LocalData.ID.Split(new char[] { '-' })[1] :
                                            UtilFunction.DateTimeToString(LocalData.Date, "HHmmss");
                    // The day always comes from RecStartDate, so PC images are matched as if taken
                    // on the day the recording started.
                    UtilFunction.DateTimeTryParseExact(UtilFunction.DateTimeToString(RecStartDate, "yyyyMMdd") + local_dateSub, "yyyyMMddHHmmss", System.Globalization.DateTimeStyles.None, out local_date);

                    // An SD image is dropped only when both its ID and its Date equal the values
                    // derived from the PC image. Find returns the first such entry, so each PC
                    // image removes at most one SD entry.
                    BaseMovieData.ImageId remove_data = this.DownloadableImageIdList.Find(x => (x.ID.CompareTo(local_id) == 0 && x.Date.CompareTo(local_date) == 0));
                    if (remove_data != null)
                    {
                        this.DownloadableImageIdList.Remove(remove_data);
                    }
                }
            }
        }
        #endregion
    }
}
