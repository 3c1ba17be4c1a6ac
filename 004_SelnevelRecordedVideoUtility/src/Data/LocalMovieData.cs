/*
 * Keeps the PC-side image list of a recording in step with the files in its download folder.
 * LoadImageList picks files by the codec's extension and drops names the filename regex rejects or
 * the IsSpecifiedName delegate flags. It then rebuilds ImageList from JPEG capture times or from
 * the movie's moov data. GetFileName builds the expected file name for one image.
 * IsSpecifiedRangeFileName matches the delegate's signature and reports whether a name contains
 * none of the listed IDs.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using Selnevel.Common.Tools;
using Selnevel.RecordedVideoUtility.Tool;
using encoding = System.Text.Encoding;
using Selnevel.RecordedVideoUtility.Tool.Mov;

namespace Selnevel.RecordedVideoUtility.Data
{
    /// <summary>
    /// PC側動画情報
    /// </summary>
    public class LocalMovieData : BaseMovieData
    {
        #region メンバ変数
        /// <summary>
        /// ファイル名が指定対象かどうか
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <returns>ファイル名が指定対象かどうか</returns>
        public delegate bool IsSpecifiedNameDelegate(string fileName);

        /// <summary>
        /// 指定対象かを問い合わせるためのデリゲート
        /// </summary>
        public IsSpecifiedNameDelegate IsSpecifiedName;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LocalMovieData()
            : base()
        {
        }

        /// <summary>
        /// ミニコンストラクタ
        /// </summary>
        /// <param name="data">BaseMovieData</param>
        public LocalMovieData(LocalMovieData data)
            : base(data)
        {

        }

        /// <summary>
        /// ファイル名取得
        /// </summary>
        /// <param name="data">データ</param>
        /// <param name="isJpeg">Jpegかどうか</param>
        /// <returns>ファイル名</returns>
        public static string GetFileName(BaseMovieData.ImageId data, bool isJpeg)
        {
            // A null image gives an empty name. Otherwise the ID gets .jpg for JPEG, or the movie
            // extension UtilFunction reports for the current hardware ID; ID A1 becomes A1.jpg.
            if (data == null)
            {
                return string.Empty;
            }
            return string.Format((isJpeg == true) ? "{0}.jpg" : "{0}." + UtilFunction.GetMovieFileExt(((App)Application.Current).CurrentHWID), data.ID);
        }
        #endregion

        #region インスタンスメソッド
        /// <summary>
        /// ファイルから画像リストを取得・作成する
        /// </summary>
        /// <param name="worker">BackgroundWorker</param>
        /// <returns>ファイルから画像リストを取得・作成するかどうか</returns>
        public bool LoadImageList(BackgroundWorker worker)
        {
            // A missing folder empties the list and returns false, the same result as a folder
            // with no matching files.
            if (!Directory.Exists(this.DownloadFolderPath))
            {
                // 保存フォルダが存在しない場合
                this.ImageList.Clear();
                return false;
            }
            string fileExt = (Codec == CodecType.JPEG) ? "jpg" : UtilFunction.GetMovieFileExt(((App)Application.Current).CurrentHWID);
            string[] fileList = Directory.GetFiles(this.DownloadFolderPath, string.Format("*.{0}", fileExt));
            Regex reg = UtilFunction.GetFileNameRegex(fileExt);
            var chkFileList = fileList.ToList();
            bool isSpecifiedName = false;
            foreach (string fileName in fileList)
            {
                // Without a delegate no file is excluded by name; with one, a true result removes
                // the file even when it matches the regex.
                if (IsSpecifiedName != null)
                {
                    isSpecifiedName = IsSpecifiedName(fileName);
                }
                else
                {
                    isSpecifiedName = false;
                }

                if (isSpecifiedName || !reg.IsMatch(Path.GetFileName(fileName)))
                {
                    chkFileList.Remove(fileName);
                }
            }
            fileList = chkFileList.ToArray();
            if (fileList == null || fileList.Length == 0)
            {
                this.ImageList.Clear();
                return false;
            }
            // The list is rebuilt only when its count differs from the number of matching files;
            // with equal counts the existing entries are kept as they are.
            if (ImageList.Count != fileList.Length)
            {
                ImageList.Clear();
                foreach (string file in fileList)
                {
                    // Cancellation returns true with only the files read so far in the list; the
                    // next call then sees a different count and rebuilds.
                    if (worker != null && worker.CancellationPending)
                    {
                        // キャンセルされた時はここへ来る
                        return true;
                    }
                    if (Codec == CodecType.JPEG)
                    {
                        #region JPEG
                        DateTime imageTakenTime = DateTime.MinValue;
                        short timeZone = 0;

                        // Files whose capture time cannot be read are skipped, which leaves the
                        // count short, so the next call rebuilds again. The time zone value is
                        // added as minutes, and the span argument is 0.
                        if (JpegInformation.GetImageTime(file, out imageTakenTime, out timeZone))
                        {
                            ImageList.Add(new ImageId(Path.GetFileNameWithoutExtension(file),
                                imageTakenTime.AddMinutes(timeZone) , 0));

                            CalculateSpan();
                        }
                        #endregion
                    }
                    else
                    {
                        using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
                        {
                            H264DataExtractor ext = new H264DataExtractor();
                            // The whole file is read into memory and passed to AnalyzeMoov. On
                            // success the entry gets the video start time and the span between end
                            // and start in ticks; files that cannot be analyzed are left out.
                            byte[] moov = new byte[fs.Length];
                            fs.Read(moov, 0, moov.Length);
                            if (ext.AnalyzeMoov(moov))
                            {
                                ImageList.Add(new ImageId(Path.GetFileNameWithoutExtension(file),
                                    ext.VideoStartTime, (ext.VideoEndTime - ext.VideoStartTime).Ticks));
                            }
                        }
                    }
                    // Sorting after each addition keeps ImageList in Date order even when the loop
                    // stops on cancellation.
                    ImageList.Sort((x, y) => x.Date.CompareTo(y.Date));
                }
            }
            return true;
        }
        /// <summary>
        /// PC内が指定ファイルかどうか
        /// </summary>
        /// <param name="fileName">PC内ファイル名</param>
        /// <returns>指定ファイルかどうか</returns>
        public bool IsSpecifiedRangeFileName(string fileName)
        {
            // Returns false as soon as the name contains any listed ID as a substring, and true
            // otherwise, including when ImageList is empty.
            foreach (var image in ImageList)
            {
                if(fileName.Contains(image.ID))
                {
                    return false;
                }
            }
            return true;
        }
       #endregion
    }
}
