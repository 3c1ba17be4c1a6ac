/*
 * Orders IndexData rows for the movie list by one chosen column and a direction. Compare picks one
 * of five helpers based on the column type. The date is compared to the hour and then by
 * DateOffset. Codec, record type, SD card presence and local download state are ranked through one
 * shared table of fixed numbers. Descending order negates only this primary result. Ties then fall
 * back to date, record type and codec, skipping whichever of these is the primary column, and the
 * fallbacks are never negated.
 */
using Selnevel.RecordedVideoUtility.Control;
using Selnevel.RecordedVideoUtility.Data;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Selnevel.RecordedVideoUtility.Tool
{
    public class MovieListSorter : IComparer<IndexData>
    {
        public enum SortDirection
        {
            Ascend,
            Descend
        }

        private MovieListViewColumn.ColumnDataType type;
        /// <summary>
        /// The constructor always overwrites this default, since it is the only constructor and it
        /// sets the direction.
        /// </summary>
        private SortDirection direction = SortDirection.Descend;

        // 要素名とそれに応じた比較結果用の数値をマッピングさせる
        private Dictionary<object, int> compareValueDic
            = new Dictionary<object, int>()
            {
                { true, 1 },
                { false, 2 },

                { BaseMovieData.CodecType.JPEG, 1 },
                { BaseMovieData.CodecType.H264, 2 },
                { BaseMovieData.CodecType.H265, 3 },

                { BaseMovieData.RecType.UPLD, 1 },
                { BaseMovieData.RecType.STRM, 2 },
                { BaseMovieData.RecType.MANL, 3 },
                { BaseMovieData.RecType.TIMR, 4 },
                { BaseMovieData.RecType.EVNT, 5 },
                { BaseMovieData.RecType.ONVF, 6 },
                { BaseMovieData.RecType.OTHR, 0 },

                { (string)Application.Current.FindResource("Other_NonDownload"), 1 },
                { (string)Application.Current.FindResource("Other_DownloadPartly"), 2 },
                { (string)Application.Current.FindResource("Other_Downloading"), 3 },
                { (string)Application.Current.FindResource("Other_DownloadComplete"), 4 },
            };

        /// <summary>
        /// The rank table is built for each instance at construction and reads four strings from
        /// application resources, so Application.Current must exist and hold those keys when a
        /// sorter is created.
        /// </summary>
        public MovieListSorter(MovieListViewColumn.ColumnDataType in_type, SortDirection in_direction)
        {
            this.type = in_type;
            this.direction = in_direction;
        }

        public int Compare(IndexData x, IndexData y)
        {
            int retVal = 0;
            // A null on either side reports equality and returns before the direction flip and
            // before any tie-breaker.
            if (x == null || y == null)
            {
                return retVal;
            }

            // 選択された列に応じてソートを行う
            switch (this.type)
            {
                // A column type not listed here leaves retVal at 0, so that column sorts only by
                // the fallback keys below.
                case MovieListViewColumn.ColumnDataType.RecDate:
                    retVal = this.CompareRecDate(x, y);
                    break;
                case MovieListViewColumn.ColumnDataType.Codec:
                    retVal = this.CompareCodec(x, y);
                    break;
                case MovieListViewColumn.ColumnDataType.Type:
                    retVal = this.CompareRecordType(x, y);
                    break;
                case MovieListViewColumn.ColumnDataType.SDCard:
                    retVal = this.CompareSDExist(x, y);
                    break;
                case MovieListViewColumn.ColumnDataType.Local:
                    retVal = this.CompareLocalExist(x, y);
                    break;
            }

            // 降順の場合は反転する
            if (this.direction == SortDirection.Descend)
            {
                // Only the primary key is negated. For example, codec ranks JPEG 1 and H265 3 give
                // 1 - 3 = -2 ascending but 2 descending, so H265 comes first.
                retVal *= -1;
            }

            // ソートの補助として以下の順序で評価する
            // 日付→録画種別→コーデック
            if (this.type != MovieListViewColumn.ColumnDataType.RecDate && retVal == 0)
            {
                // The fallbacks run after the flip, so ties in descending order are still broken
                // with the earliest hour first.
                retVal = this.CompareRecDate(x, y);
            }

            if (this.type != MovieListViewColumn.ColumnDataType.Type && retVal == 0)
            {
                retVal = this.CompareRecordType(x, y);
            }

            if (this.type != MovieListViewColumn.ColumnDataType.Codec && retVal == 0)
            {
                retVal = this.CompareCodec(x, y);
            }

            return retVal;
        }

        /// <summary>
        /// Both start times are cut back to the hour before comparing: 10:37:52 becomes 10:00:00,
        /// so 10:05 and 10:59 on the same day compare equal here. AddMinutes and AddSeconds leave
        /// the milliseconds in place.
        /// </summary>
        private int CompareRecDate(IndexData x, IndexData y)
        {
            // 分、秒を省いて時刻を比較する
            var xDate = x.RecStartDate.AddMinutes(-1 * x.RecStartDate.Minute).AddSeconds(-1 * x.RecStartDate.Second);
            var yDate = y.RecStartDate.AddMinutes(-1 * y.RecStartDate.Minute).AddSeconds(-1 * y.RecStartDate.Second);

            // DateTimeで取得すると、フレームレートの影響で秒が正確でない場合がある
            // そのため、そのまま時刻で比較できるように細工しなければならないため、粗い比較ができるようにした
            //返り値: 値	説明
            //-1	t1がt2より早い時刻である。
            //0	t1とt2は同じ時刻である。
            //1	t1がt2より遅い時刻である。
            int retVal = DateTime.Compare(xDate, yDate);

            // ソートの補助としてタイムゾーンを比較する
            if (retVal == 0)
            {
                // When the hours are equal, the smaller DateOffset comes first; the subtraction is
                // used only for its sign.
                if (x.DateOffset - y.DateOffset < 0)
                {
                    retVal = -1;
                }
                else if (x.DateOffset - y.DateOffset > 0)
                {
                    retVal = 1;
                }
                else
                {
                    retVal = 0;
                }
            }

            return retVal;
        }

        private int CompareCodec(IndexData x, IndexData y)
        {
            // Returns x's rank minus y's rank, so a lower-ranked codec sorts first in ascending
            // order. A codec with no entry in the table throws KeyNotFoundException.
            int yVal = this.compareValueDic[x.Codec];
            int xVal = this.compareValueDic[y.Codec];
            return yVal - xVal;
        }

        private int CompareRecordType(IndexData x, IndexData y)
        {
            // Uses the same scheme on the record type. OTHR ranks 0, so it comes before UPLD (1)
            // through ONVF (6) in ascending order.
            int yVal = this.compareValueDic[x.RecordType];
            int xVal = this.compareValueDic[y.RecordType];
            return yVal - xVal;
        }

        private int CompareSDExist(IndexData x, IndexData y)
        {
            // SDCardExist true ranks 1 and false ranks 2, so true minus false gives -1 and entries
            // present on the card come first when ascending.
            int yVal = this.compareValueDic[x.SDCardExist];
            int xVal = this.compareValueDic[y.SDCardExist];
            return yVal - xVal;
        }

        private int CompareLocalExist(IndexData x, IndexData y)
        {
            // The keys are the localized resource strings, so LocalExistString must match one of
            // those four texts exactly. Ascending order runs not downloaded, partly, downloading,
            // complete.
            int yVal = this.compareValueDic[x.LocalExistString];
            int xVal = this.compareValueDic[y.LocalExistString];
            return yVal - xVal;
        }
    }
}
