/*
 * Holds one recording's metadata (codec, recording kind, start and end dates, offsets and a list
 * of ImageId entries with dates) and derives durations and the entries inside the recording
 * window. CalculateSpan sorts ImageList by date and stores each entry's offset from the earliest.
 * GetInRangeImageIdList filters ImageList against an IndexData's dates and a 120-minute limit,
 * then caches the result. Durations are in tenths of a second: a DateTime tick is 100 ns and tick
 * differences are divided by 1,000,000. FilterSettingData carries selection criteria: date range,
 * codecs, recording kinds, camera presence and download states.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Selnevel; 

namespace Selnevel.RecordedVideoUtility.Data
{
    public class BaseMovieData
    {
        /// <summary>
        /// 指定可能な日差(分)
        /// </summary>
        public static int VIDEO_VALID_TIME_RANGE = 120;

        /// <summary>
        /// ムービーファイルを再生しようとしたタイミングでクラス化したものと画像（録活：静止画。録ス：MP4）の形式が異なる対応
        /// </summary>
        /// <remarks>また、ムービーファイルが.movの時も安全の為に入れておくべき</remarks>
        public enum MovieType { UNKNOWN, MP4, MOV};

        /// <summary>
        /// ムービーファイルを再生しようとしたタイミングでクラス化したものと画像（録活：静止画。録ス：MP4）の形式が異なる対応
        /// </summary>
        /// <remarks>また、ムービーファイルが.movの時も安全の為に入れておくべき</remarks>
        public static string[] MovieTypeExt = new string[]{"mov", "mp4", "mov"};

        /// <summary>
        /// ムービーのコーデック
        /// </summary>
        public enum CodecType {
            /// <summary>
            /// Values start at 1, so a CodecType of 0 matches no named member.
            /// </summary>
            JPEG = 1,
            H264 = 2,
            H265 = 3,
        };

        /// <summary>
        /// ムービーのファイル名最初の4文字を元に区分け
        /// </summary>
        public enum RecType {
            /// <summary>
            /// OTHR is 0 and so is the value of an unset RecordType.
            /// </summary>
            OTHR = 0,
            UPLD = 1,
            STRM = 2,
            EVNT = 3,
            MANL = 4,
            TIMR = 5,
            ONVF = 6
        };


        /// <summary>
        /// ムービーのコーデック
        /// </summary>
        public CodecType Codec { get; set; }

        public RecType RecordType { get; set; }

        public int SummerTimeOffset { get; set; }

        public double DateOffset { get; set; }

        /// <summary>
        /// Latest minus earliest ImageList date in tenths of a second, e.g. entries 30 s apart give
        /// 300,000,000 ticks / 1,000,000 = 300; Max and Min throw on an empty list, unlike
        /// GetLocalDataTotalTime, which returns 0.
        /// </summary>
        public long TotalTime
        {
            get { return (ImageList.Max(x => x.Date.Ticks) - ImageList.Min(x => x.Date.Ticks)) / 1000000; }
        }

        /// <summary>
        /// ムービーの撮影開始日時
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// ムービーの終了日時
        /// </summary>
        public DateTime LastDate { get; set; }

        /// <summary>
        /// 画面表示用リスト
        /// </summary>
        public List<ImageId> ImageList { get; set; }

        /// <summary>
        /// 条件にマッチしたリスト
        /// </summary>
        private List<ImageId> EffectiveRangeImageIdList { get; set; }

        public MovieType MovieFileType { get; set; }

        /// <summary>
        /// ムービーファイルのダウンロード先
        /// </summary>
        public string DownloadFolderPath { get; set; }


        public class ImageId
        {
            public string ID { get; set; }
            public DateTime Date { get; set; }
            //originalDateTimeから取得した日時をUtlTimeクラスでYYYY/MM/DD HH:MM形式にしたものを使用しているので、secはMIN(tick)で丸めたものとして扱う
            public long TimeSpan { get; set; }
            /// <summary>
            /// TimeSpan starts at 0 whatever is passed; CalculateSpan fills it in later.
            /// </summary>
            public ImageId(string id, DateTime date, long timeSpan) { ID = id; Date = date; TimeSpan = 0; }
        }

        /// <summary>
        /// Only this constructor creates ImageList; the copy constructor leaves it null when the
        /// source's is null.
        /// </summary>
        public BaseMovieData()
        {
            ImageList = new List<ImageId>();
        }

        /// <summary>
        /// Both lists are copied into new List instances, so sorting one copy leaves the other's
        /// order alone, but the ImageId objects are shared, so CalculateSpan on either changes
        /// TimeSpan values seen by both; a non-empty cached range list is carried over too.
        /// </summary>
        public BaseMovieData(BaseMovieData data) {
            Codec = data.Codec;
            RecordType = data.RecordType;
            SummerTimeOffset = data.SummerTimeOffset;
            DateOffset = data.DateOffset;
            StartDate = data.StartDate;
            LastDate = data.LastDate;
            MovieFileType = data.MovieFileType;
            if(data.ImageList != null)
            {
                ImageList = new List<ImageId>(data.ImageList);
            }
            if(data.EffectiveRangeImageIdList != null)
            {
                EffectiveRangeImageIdList = new List<ImageId>(data.EffectiveRangeImageIdList);
            }
            DownloadFolderPath = data.DownloadFolderPath;
        }

        /// <summary>
        /// Span計算
        /// </summary>

        public void CalculateSpan()
        {
            // An empty list returns early, which also keeps Min below from throwing.
            if (ImageList.Count == 0)
            {
                return;
            }
            // Sorts in place, so ImageList order changes for every later reader.
            ImageList.Sort(delegate (ImageId x, ImageId y) { return x.Date.CompareTo(y.Date); });
            long dg = ImageList.Min(x => x.Date.Ticks);
            foreach (var v in ImageList)
            {
                // Offset from the earliest date in tenths of a second: an entry 2.5 s after the
                // first gets 25,000,000 / 1,000,000 = 25.
                v.TimeSpan = (v.Date.Ticks - dg) / (long)1000000.0;
            }
        }

        /// <summary>
        /// 時間範囲限定
        /// </summary>
        /// <returns></returns>
        public List<ImageId> GetInRangeImageIdList(IndexData indexData)
        {
            // The cached list is returned only when non-empty, whichever IndexData is passed; an
            // empty result is rebuilt on every call.
            if ((EffectiveRangeImageIdList != null) && EffectiveRangeImageIdList.Count > 0)
            {
                return EffectiveRangeImageIdList;
            }

            EffectiveRangeImageIdList = new List<ImageId>();
            for (int i = 0; i < ImageList.Count; i++)
            {
                ImageId item = ImageList[i];
                //■XXXX_YYMMDDhhmmssN_kk.ext xxxxは上位4桁、YYMMDDhhmmss（YYMMDDはJST日付（録画開始時の日付）、hhmmssはJST時刻）、N：1～9の1桁の連番。9超えたら後述で現段階では未定のコマンドで初期化
                //■Date metadataの値から、プレイヤーに表示する時刻の仕様を取り出す
                System.DateTime startDate = Tool.UtilFunction.GetEventTime(item.ID, indexData.RecStartDate);
                // Entries whose event time, worked out from the ID and RecStartDate, falls outside
                // RecStartDate..RecLastDate are skipped, but the scan goes on.
                if ((startDate >= indexData.RecStartDate) && (startDate <= indexData.RecLastDate))
                {
                    //ビデオ
                    if (indexData.Codec == CodecType.JPEG)
                    {
                        // JPEG entries compare their own date with RecStartDate shifted by
                        // DateOffset hours; e.g. with DateOffset 9, an entry 121 minutes after
                        // RecStartDate+9h exceeds the 120-minute limit.
                        System.TimeSpan diffTime = item.Date - indexData.RecStartDate.AddHours(indexData.DateOffset);
                        if (diffTime.TotalMinutes > BaseMovieData.VIDEO_VALID_TIME_RANGE)
                        {
                            // break ends the whole scan at the first entry past the limit, so
                            // later entries are not checked.
                            break;
                        }
                        EffectiveRangeImageIdList.Add(item);
                    }
                    else
                    {
                        // Any failure here (missing file, no local folder, unreadable data) leaves
                        // the entry out without stopping the scan.
                        try
                        {   //ローカルDBを読み込んだ場合のみ実施し、サーバから読み込んだ場合はskipする
                            // Other codecs open the entry's downloaded file, load it whole into
                            // memory and take the video end time from its moov data.
                            System.IO.FileInfo fr = new System.IO.FileInfo(System.IO.Path.Combine(indexData.LocalIndexData.DownloadFolderPath, LocalMovieData.GetFileName(item, false)));
                            using (System.IO.FileStream fs = fr.OpenRead())
                            using (System.IO.BinaryReader r = new System.IO.BinaryReader(fs))
                            using (var h264DataExtractor = new Selnevel.Common.Tools.H264DataExtractor())
                            {

                                if ((fs != null) && (r != null))
                                {
                                    h264DataExtractor.AnalyzeMoov(r.ReadBytes((int)fr.Length));
                                    System.DateTime endDate = h264DataExtractor.VideoEndTime;
                                    // Here the limit runs from RecStartDate to the file's end
                                    // time, with no DateOffset shift.
                                    if ((endDate - indexData.RecStartDate).TotalMinutes > BaseMovieData.VIDEO_VALID_TIME_RANGE)
                                    {
                                        break;
                                    }
                                    EffectiveRangeImageIdList.Add(item);
                                }
                            }
                        }
                        catch
                        {
                            //skip
                            //録画中は対象ファイルが無いタイミングがあるので
                        }
                    }
                }

            }
            return EffectiveRangeImageIdList;
        }

        /// <summary>
        /// ローカルの録画データのトータル再生時間を算出
        /// </summary>
        /// <param name="imageIdList"></param>
        /// <returns></returns>
        public long GetLocalDataTotalTime(List<ImageId> imageIdList)
        {
            // Null or empty gives 0; otherwise the same formula as TotalTime, applied to the given
            // list.
            if(imageIdList == null || imageIdList.Count <= 0)
            {
                return 0;
            }
            return (imageIdList.Max(x => x.Date.Ticks) - imageIdList.Min(x => x.Date.Ticks)) / 1000000;
        }

    }

    public class FilterSettingData
    {
        /// <summary>
        /// 抽出する日時の範囲の開始月日
        /// </summary>
        public DateTime? StartDate { get; set; }
        /// <summary>
        /// 抽出する日時の範囲の終端月日
        /// </summary>
        public DateTime? EndDate { get; set; }
        /// <summary>
        /// 指定したい録画コーデック
        /// </summary>
        public List<BaseMovieData.CodecType> Codec { get; set; }
        /// <summary>
        /// 録画の種類
        /// </summary>
        public List<BaseMovieData.RecType> RecordType { get; set; }
        /// <summary>
        /// 録画した動画はカメラ内に存在するか？
        /// </summary>
        public bool? ExistInCamera { get; set; }
        /// <summary>
        /// ダウンロードされているか
        /// </summary>
        public List<IndexData.DownloadedType> Download { get; set; }


        /// <summary>
        /// Dates and ExistInCamera start as null, and the lists start empty but non-null so callers
        /// can add to them directly.
        /// </summary>
        public FilterSettingData()
        {
            this.StartDate = null;
            this.EndDate = null;
            this.Codec = new List<BaseMovieData.CodecType>();
            this.RecordType = new List<BaseMovieData.RecType>();
            this.ExistInCamera = null;
            this.Download = new List<IndexData.DownloadedType>();
        }
    }
}
