/*
 * Keeps recording index entries in three collections: entries read from the camera's SD card,
 * entries for folders already downloaded to the host, and the merged DataList that callers read.
 * SetSDIndexData and SetLocalIndexData fill the two side dictionaries, and Merge folds them into
 * DataList. Merge matches entries on start time, record type, codec, time offset and movie type,
 * then rechecks download state against the files on disk. SaveIndex writes DataList as one text
 * line per entry, and LoadIndex reads those lines back and re-registers the downloaded folders.
 * GMTOffset must be set before SD data is registered, because SetSDIndexData copies it into each
 * entry.
 */
using Selnevel.RecordedVideoUtility.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Selnevel.RecordedVideoUtility.Tool
{
    public class IndexManager
    {
        /// <summary>
        /// File name joined to the host root folder by SaveIndex and LoadIndex; SaveIndex appends
        /// ".tmp" to this path for its backup copy.
        /// </summary>
        private static readonly string INDEXFILENAME = "rvListIndex";

        /// <summary>
        /// Largest DataList size Merge keeps; since the list is sorted oldest first, the earliest
        /// recordings are the ones dropped.
        /// </summary>
        private static readonly int LIST_LIMITNUMBER = 10000;

        /// <summary>
        /// 日本にてサマータイム時の時差
        /// 実際に適用される時期はイベント毎に異なるが、保存しておいた時と取り込んでいる時の「だいたいのサマータイム判断」を加算することで対応する。
        ///         //正確に判定しようとすると以下の様な膨大なテーブルが必要になるため、単純に＋１時間で対応をする。
            ///          1948～1951-05-01	日本	JDT	+02:00	WDT	+01:00
            ///		1974-01-06 02:00	日本	JST	+01:00	KDT	+02:00
            ///		1974-11-24 02:00	日本	KST	+02:00	KDT	+02:00
            ///		1975-01-05 03:00	日本	JST	+01:00	KDT	+02:00
            ///		1975-10-26 02:00	日本	KST	+02:00	KDT	+02:00
            ///		1976-01-04 02:00	日本	JST	+01:00	KDT	+02:00
            ///		1976-10-31 02:00	日本	KST	+02:00	KDT	+02:00
            ///		1977-01-02 02:00	日本	JST	+01:00	KDT	+02:00
            ///		1977-10-30 02:00	日本	KST	+02:00	KDT	+02:00
            ///		1978-12-31 21:00	日本	JST	+01:00
        /// </summary>
        private static readonly int SUMMER_TIME_OFFSET = 1;

        /// <summary>
        /// Camera-side entries, each keyed by an IndexData built in SetSDIndexData; Merge copies
        /// unmatched keys into DataList or links matched ones to their values.
        /// </summary>
        private Dictionary<IndexData, SDMoiveData> sdList { get; set; }
        /// <summary>
        /// Downloaded-folder entries keyed by the IndexData built in SetLocalIndexData; the key's
        /// LocalIndexData and the value refer to the same object.
        /// </summary>
        private Dictionary<IndexData, LocalMovieData> localList { get; set; }
        /// <summary>
        /// Merged list returned to callers; rebuilt by Merge, persisted by SaveIndex and replaced
        /// by LoadIndex.
        /// </summary>
        public List<IndexData> DataList { get; set; }

        /// <summary>
        /// Hours added to camera timestamps to get local time; read only when SD data is
        /// registered, so later changes do not touch entries already stored.
        /// </summary>
        public double GMTOffset { get; set; }
        public IndexManager()
        {
            DataList = new List<IndexData>();
            sdList = new Dictionary<IndexData, SDMoiveData>();
            localList = new Dictionary<IndexData, LocalMovieData>();
        }

        /// <summary>
        /// Errors such as an empty ImageList, where First() throws, are caught and ignored, so no
        /// entry is added.
        /// </summary>
        public void SetSDIndexData(SDMoiveData data)
        {
            try
            {
                data.DateOffset = GMTOffset;
                if (data.SummerTimeOffset != 0)
                {
                    data.DateOffset += SUMMER_TIME_OFFSET;
                }

                //なぜか、一つのフォルダに何分かのファイルが残ってしまったものがあったので、データの整理として処理を追加
                DateTime dt = data.ImageList.First().Date.AddHours(data.DateOffset);

                // Snaps the window to the whole local hour of the first image, e.g. offset 9 and
                // first image at 03:25 give local 12:25, so start 12:00:00 and end 12:59:59.
                DateTime start = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, 0, 0);
                DateTime end = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, 59, 59);

                // Subtracting the offset again stores the window in camera time: the example above
                // becomes 03:00:00 to 03:59:59.
                data.StartDate = start.AddHours(data.DateOffset * -1);
                data.LastDate = end.AddHours(data.DateOffset * -1);

                IndexData indexData = new IndexData();
                indexData.SDIndexData = data;
                indexData.SDCardExist = true;
                indexData.SDCardImageNumber = data.ImageList.Count;
                // DateOffset is set after SetProperties, so this entry ends with the offset
                // computed above whatever SetProperties assigns.
                indexData.SetProperties();
                indexData.DateOffset = data.DateOffset;

                // Only stored here; nothing reaches DataList until Merge runs.
                sdList.Add(indexData, data);
            }
            catch
            {
            }
        }

        /// <summary>
        /// IndexDataより撮影開始時刻等を用いて取り除く
        /// </summary>
        /// <param name="data"></param>
        public void RemoveSDIndexData(IndexData data)
        {
            // Matches on four fields, not movie type; First throws when nothing matches, the catch
            // swallows it and DataList is left unchanged.
            try
            {
                //一致する撮影開始時刻を持つものを探して削除する
                var sd = sdList.First(x => (x.Key.RecStartDate.CompareTo(data.RecStartDate) == 0
                    && x.Key.RecordType.CompareTo(data.RecordType) == 0)
                    && x.Key.Codec.CompareTo(data.Codec) == 0
                    && x.Key.DateOffset.CompareTo(data.DateOffset)==0);

                sdList.Remove(sd.Key);

                // An entry that is not fully downloaded has nothing left once it leaves the
                // camera, so it is removed; a completed one stays with its camera flags cleared.
                if (data.LocalExist == IndexData.DownloadedType.NOTDOWNLOAD || data.LocalExist == IndexData.DownloadedType.DOWNLOADPARTLY)
                {
                    DataList.Remove(data);
                }
                else
                {
                    data.SDCardExist = false;
                    data.SDCardImageNumber = 0;
                }

                // For never-downloaded entries the matching local record is dropped too; the Count
                // check guards the First call that follows.
                if (data.LocalExist == IndexData.DownloadedType.NOTDOWNLOAD && localList.Count(x => (x.Key.RecStartDate.CompareTo(data.RecStartDate) == 0
                    && x.Key.RecordType.CompareTo(data.RecordType) == 0)
                    && x.Key.Codec.CompareTo(data.Codec) == 0
                    && x.Key.DateOffset.CompareTo(data.DateOffset)==0) > 0)
                {
                    var loc = localList.First(x => (x.Key.RecStartDate.CompareTo(data.RecStartDate) == 0
                        && x.Key.RecordType.CompareTo(data.RecordType) == 0)
                        && x.Key.Codec.CompareTo(data.Codec) == 0
                        && x.Key.DateOffset.CompareTo(data.DateOffset)==0);

                    localList.Remove(loc.Key);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// IndexDataより撮影開始時刻等を用いて取り除く
        /// </summary>
        /// <param name="data"></param>
        public void RemoveLocalIndexData(IndexData data)
        {
            // Same four-field match as RemoveSDIndexData; when no local record matches, only the
            // image list below is cleared.
            try
            {
                if (localList.Count(x => (x.Key.RecStartDate.CompareTo(data.RecStartDate) == 0
                    && x.Key.RecordType.CompareTo(data.RecordType) == 0)
                    && x.Key.Codec.CompareTo(data.Codec) == 0
                    && x.Key.DateOffset.CompareTo(data.DateOffset)==0) > 0)
                {
                    var loc = localList.First(x => (x.Key.RecStartDate.CompareTo(data.RecStartDate) == 0
                        && x.Key.RecordType.CompareTo(data.RecordType) == 0)
                        && x.Key.Codec.CompareTo(data.Codec) == 0
                        && x.Key.DateOffset.CompareTo(data.DateOffset)==0);

                    localList.Remove(loc.Key);
                }

                // Empties the entry's local image list even when no dictionary record matched; a
                // null LocalIndexData throws and is swallowed.
                data.LocalIndexData.ImageList.Clear();
            }
            catch
            {
            }
        }

        /// <summary>
        /// 「カメラに残されたデータ」を削除
        /// </summary>
        public void ClearSDIndexData()
        {
            // The same SDMoiveData objects can be linked to DataList entries by Merge, so clearing
            // their image lists also empties those entries' lists.
            foreach (var indexData in sdList.Keys)
            {
                indexData.SDIndexData.ImageList.Clear();
            }
            sdList.Clear();
        }

        /// <summary>
        /// 取り込み動作の記録
        /// </summary>
        /// <param name="data"></param>
        public void SetLocalIndexData(LocalMovieData data)
        {
            try
            {
                // The folder name is split on '_' into start, last and offset parts, and its
                // parent folder's name is passed to DateTimeUtility.Parse with each time part.
                string fileName = System.IO.Path.GetFileName(data.DownloadFolderPath);
                string[] dir = data.DownloadFolderPath.Split(Path.DirectorySeparatorChar);
                // A path with fewer than two segments, or a name with fewer than three parts,
                // throws; the catch drops the call, but StartDate may already be changed.
                string serialNumber = dir[dir.Length - 2];

                string[] arr = fileName.Split('_');

                data.StartDate = DateTimeUtility.Parse(serialNumber, arr[0]);
                data.LastDate = DateTimeUtility.Parse(serialNumber, arr[1]);

                double offset = 0.0;
                // A non-numeric third part leaves DateOffset as the caller set it, which LoadIndex
                // relies on.
                if (double.TryParse(arr[2], out offset))
                {
                    data.DateOffset = offset;
                }

                //一致する撮影開始時刻を持つものがあれば更新する
                if (localList.Count(x => (x.Key.RecStartDate.CompareTo(data.StartDate) == 0
                    && x.Key.RecordType.CompareTo(data.RecordType) == 0)
                    && x.Key.Codec.CompareTo(data.Codec) == 0
                    && x.Key.DateOffset.CompareTo(data.DateOffset)==0
                    && x.Key.MovieType.CompareTo(data.MovieFileType)==0) > 0)
                {
                    // Unlike the Remove methods, this match also requires the same movie type.
                    var loc = localList.First(x => (x.Key.RecStartDate.CompareTo(data.StartDate) == 0
                        && x.Key.RecordType.CompareTo(data.RecordType) == 0)
                        && x.Key.Codec.CompareTo(data.Codec) == 0
                    && x.Key.DateOffset.CompareTo(data.DateOffset)==0
                    && x.Key.MovieType.CompareTo(data.MovieFileType)==0);

                    // Both the dictionary value and the key's LocalIndexData are repointed, so the
                    // two stay the same object.
                    localList[loc.Key] = data;
                    loc.Key.LocalIndexData = data;
                }
                else
                {
                    // A newly seen folder is treated as fully downloaded until Merge checks its
                    // files.
                    IndexData indexData = new IndexData();
                    indexData.LocalIndexData = data;
                    indexData.LocalExist = IndexData.DownloadedType.COMPLETE;
                    indexData.SetProperties();
                    indexData.DateOffset = data.DateOffset;
                    localList.Add(indexData, data);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 取り込み動作の記録を削除
        /// </summary>
        public void ClearLocalIndexData()
        {
            foreach (var indexData in localList.Keys)
            {
                indexData.LocalIndexData.ImageList.Clear();
            }
            localList.Clear();
        }

        public RecordedVideoUtilityMessageBox.MessageCode SaveIndex(string hostRootFolderPath)
        {
            // An empty path counts as nothing to save and returns None without writing.
            if (string.IsNullOrEmpty(hostRootFolderPath))
            {
                return RecordedVideoUtilityMessageBox.MessageCode.None;
            }
            //まだ動画の取り込みが失敗してないのにフォルダOpenするとなくなってることがある。
            if (!Directory.Exists(hostRootFolderPath))
            {
                try
                {
                    // Creation errors are ignored here; the directory check below turns them into
                    // Error_DownloadFolderCreateFailed.
                    Directory.CreateDirectory(hostRootFolderPath);
                }
                catch (Exception)
                {
                }
            }

            if (!Directory.Exists(hostRootFolderPath))
            {
                return RecordedVideoUtilityMessageBox.MessageCode.Error_DownloadFolderCreateFailed;
            }

            string indexFile = System.IO.Path.Combine(hostRootFolderPath, INDEXFILENAME);
            string backUpFile = indexFile + ".tmp";
            bool isSuccess = true;

            StringBuilder fileString = new StringBuilder();

            // Each entry is written as its ToString text on its own line; LoadIndex parses each
            // line with the IndexData(string) constructor.
            foreach (IndexData test in DataList)
            {
                fileString.AppendLine(test.ToString());
            }

            if (System.IO.File.Exists(indexFile))
            {
                //ファイルを上書きしようとした時にクラッシュすると終わってしまうので、
                //念のため簡易のバックアップを作っておく
                try
                {
                    // If the backup cannot be made, the method returns before the index file is
                    // touched.
                    System.IO.File.Copy(indexFile, backUpFile, true);
                }
                catch (Exception)
                {
                    return RecordedVideoUtilityMessageBox.MessageCode.Error_UpdateFailed;
                }
            }

            try
            {
                // FileMode.Create truncates an existing index, which is why the backup is taken
                // first.
                using (System.IO.FileStream fs = new System.IO.FileStream(indexFile, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                {
                    using (System.IO.StreamWriter sw = new System.IO.StreamWriter(fs))
                    {
                        sw.Write(fileString.ToString());
                        sw.Flush();
                    }
                }
            }
            catch (Exception)
            {
                isSuccess = false;
                try
                {
                    // Restores the previous index after a failed write; when no backup existed the
                    // copy throws and is ignored.
                    System.IO.File.Copy(backUpFile, indexFile, true);
                }
                catch
                {
                }
            }
            finally
            {
                try
                {
                    // The backup is removed whether the write succeeded or not.
                    if (System.IO.File.Exists(backUpFile))
                    {
                        System.IO.File.Delete(backUpFile);
                    }
                }
                catch
                {
                }
            }

            if (!isSuccess)
            {
                return RecordedVideoUtilityMessageBox.MessageCode.Error_UpdateFailed;
            }

            return RecordedVideoUtilityMessageBox.MessageCode.None;
        }

        public bool LoadIndex(string hostRootFolderPath)
        {
            // A missing folder returns false without touching DataList.
            if (!System.IO.Directory.Exists(hostRootFolderPath))
            {
                return false;
            }
            // DataList is emptied before the file check, so a folder with no index returns true
            // with an empty list and keeps its local records.
            DataList.Clear();
            string filePath = System.IO.Path.Combine(hostRootFolderPath, INDEXFILENAME);
            if (!System.IO.File.Exists(filePath))
            {
                return true;
            }

            // Local records are rebuilt from the file below, so older ones are discarded first.
            ClearLocalIndexData();

            try
            {
                string file = null;

                using (System.IO.FileStream fs = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(fs))
                    {
                        file = sr.ReadToEnd();
                    }
                }

                if (file == null)
                {
                    return false;
                }
                // AppendLine writes Environment.NewLine, so on Windows each piece keeps a trailing
                // carriage return, which is passed on to IndexData.
                string[] lines = file.Split('\n');

                List<IndexData> newList = new List<IndexData>();
                foreach (string line in lines)
                {
                    // Skips empty pieces, such as the one after the final newline.
                    if (!string.IsNullOrEmpty(line))
                    {
                        // A line that fails to parse throws to the catch and returns false;
                        // DataList stays empty because it is filled only after every line parses.
                        newList.Add(new IndexData(line));
                    }
                }

                if (newList.Count > 0)
                {
                    DataList.AddRange(newList);

                    //ローカルに保存されたデータがあるかどうかチェック
                    foreach (IndexData indexData in DataList)
                    {
                        // Entries marked as downloaded, even partly, get a LocalMovieData for the
                        // folder named by GetMoiveFolderName; SetLocalIndexData then reads times
                        // and offset from that folder name.
                        if (indexData.LocalExist != IndexData.DownloadedType.NOTDOWNLOAD)
                        {
                            LocalMovieData local = new LocalMovieData();
                            local.DownloadFolderPath = System.IO.Path.Combine(hostRootFolderPath, UtilFunction.GetMoiveFolderName(indexData));
                            local.Codec = indexData.Codec;
                            local.MovieFileType = indexData.MovieType;
                            local.RecordType = indexData.RecordType;
                            // Set beforehand so the stored offset survives when the folder name's
                            // third part is not numeric.
                            local.DateOffset = indexData.DateOffset;
                            SetLocalIndexData(local);
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 「カメラに残された動画のデータ」を現在保持しているListに登録する。 
        /// "カメラに残されて動画"かつ"現在の判定状態である"ものは削除
        /// </summary>
        /// <param name="isInitializeStatus">[in]状態を初期化するかどうか</param>
        public RecordedVideoUtilityMessageBox.MessageCode Merge(bool isInitializeStatus = true)
        {
            //一旦白紙にする
            foreach (IndexData indexData in DataList)
            {
                // Camera presence is rebuilt from sdList alone, so entries whose data has left the
                // camera lose their flags.
                indexData.SDCardExist = false;
                indexData.SDCardImageNumber = 0;
            }

            //カメラ内に動画のデータがあれば更新
            if (sdList.Count > 0)
            {
                foreach (IndexData key in sdList.Keys)
                {
                    // Matches on all five fields; an entry whose data is on the camera takes the
                    // camera's image count, data and offset.
                    IndexData hit = DataList.Find(x => (x.RecStartDate.CompareTo(key.RecStartDate) == 0
                        && x.RecordType.CompareTo(key.RecordType) == 0)
                        && x.Codec.CompareTo(key.Codec) == 0
                        && x.DateOffset.CompareTo(key.DateOffset)==0
                        && x.MovieType.CompareTo(key.MovieType)==0
                        );
                    if (hit != null)
                    {
                        hit.SDCardExist = true;
                        hit.SDCardImageNumber = sdList[key].ImageList.Count;
                        hit.SDIndexData = sdList[key];

                        hit.DateOffset = hit.SDIndexData.DateOffset;
                    }
                    else
                    {
                        // Recordings not yet in the list are added using the key object itself.
                        DataList.Add(key);
                    }
                }
            }

            //操作中のデータを確認
            bool isInitializeAll = true;
            // Collects entries whose operation state is not Normal; their presence means some work
            // is still in progress.
            List<IndexData> unInitlizeData = new List<IndexData>();
            foreach (IndexData checkOperationStarted in DataList)
            {
                if (checkOperationStarted.CurrentOperateState != IndexData.OperateState.Normal)
                {
                    unInitlizeData.Add(checkOperationStarted);
                    isInitializeAll = false;
                }
            }

            //「初期化が必要」な場合は全て初期化する。ただし、削除と取り込みを行っているものは除外する
            if (isInitializeStatus)
            {
                // With nothing in progress every entry drops to NOTDOWNLOAD before the file check
                // below; otherwise only in-progress entries reset, and Downloading ones keep their
                // download state.
                foreach (IndexData indexData in DataList)
                {
                    if (isInitializeAll || indexData.CurrentOperateState != IndexData.OperateState.Normal)
                    {
                        if (indexData.CurrentOperateState != IndexData.OperateState.Downloading)
                        {
                            indexData.LocalExist = IndexData.DownloadedType.NOTDOWNLOAD;
                        }
                        indexData.CurrentOperateState = IndexData.OperateState.Normal;
                    }
                }
            }

            if (localList.Count > 0)
            {
                // Image file pattern used unless the codec is H264 or H265.
                Regex re = UtilFunction.GetFileNameRegex("jpg");

                foreach (IndexData key in localList.Keys)
                {
                    var ind = DataList.Find(x => ((x.RecStartDate.CompareTo(key.RecStartDate) == 0
                        && x.RecordType.CompareTo(key.RecordType) == 0)
                        && x.Codec.CompareTo(key.Codec) == 0
                        && x.DateOffset.CompareTo(key.DateOffset) == 0
                        && x.MovieType.CompareTo(key.MovieType) == 0)
                        );
                    if (ind == null)
                    {
                        // A downloaded folder with no list entry is added as its own key, still
                        // marked COMPLETE from SetLocalIndexData.
                        DataList.Add(key);
                        continue;
                    }

                    // When work is in progress, only local records matching an in-progress entry
                    // on four fields are rechecked; the rest keep their state and local data.
                    if (unInitlizeData.Count > 0
                        && unInitlizeData.Find(x => ((x.RecStartDate.CompareTo(ind.RecStartDate) == 0
                        && x.RecordType.CompareTo(ind.RecordType) == 0)
                        && x.Codec.CompareTo(ind.Codec) == 0
                        && x.DateOffset.CompareTo(ind.DateOffset) == 0)) == null)
                    {
                        continue;
                    }

                    if (ind.SDIndexData != null)
                    {
                        string pattern = "*.jpg";
                        // Movie codecs use the file extension of the current hardware from the App
                        // instance; other codecs keep "*.jpg".
                        if (key.Codec == BaseMovieData.CodecType.H264 || key.Codec == BaseMovieData.CodecType.H265)
                        {
                            pattern = "*." + UtilFunction.GetMovieFileExt(((App)App.Current).CurrentHWID);
                        }

                        DirectoryInfo fi = new DirectoryInfo(key.LocalIndexData.DownloadFolderPath);
                        // A missing folder means nothing has been downloaded.
                        if (!fi.Exists)
                        {
                            ind.LocalExist = IndexData.DownloadedType.NOTDOWNLOAD;
                            continue;
                        }

                        FileInfo[] fileInfo = fi.GetFiles(pattern);
                        List<FileInfo> fileInfoList = new List<FileInfo>(fileInfo.ToArray());
                        Regex re2 = re;
                        if (key.Codec == BaseMovieData.CodecType.H264 || key.Codec == BaseMovieData.CodecType.H265)
                        {
                            re2 = UtilFunction.GetFileNameRegex(UtilFunction.GetMovieFileExt(((App)App.Current).CurrentHWID));
                        }

                        // GetFiles matches on the wildcard alone, so names that fail the stricter
                        // regex are dropped.
                        foreach (FileInfo f in fileInfo)
                        {
                            if (!re2.IsMatch(f.Name))
                            {
                                fileInfoList.Remove(f);
                            }
                        }

                        fileInfo = fileInfoList.ToArray();

                        if (fileInfo.Length != 0)
                        {
                            // With at least as many files as camera images, every expected name
                            // must be found; with an empty image list this holds at once and gives
                            // COMPLETE.
                            if (fileInfo.Length >= ind.SDIndexData.ImageList.Count)
                            {
                                Array.Sort(fileInfo, (a, b) =>
                                {
                                    return a.Name.CompareTo(b.Name);
                                });

                                // Builds the name fragment each image's file should contain, e.g.
                                // an image at 12:34:56 with ID 7 gives "-123456-7.jpg".
                                var fileMatchFormatName = new string[ind.SDIndexData.ImageList.Count];
                                for (int i = 0; i < fileMatchFormatName.Length; ++i)
                                {
                                    string split = "-";
                                    split += UtilFunction.DateTimeToString(ind.SDIndexData.ImageList[i].Date, "HHmmss");
                                    split += "-";
                                    split += ind.SDIndexData.ImageList[i].ID.ToString();
                                    split += pattern.TrimStart('*');
                                    fileMatchFormatName[i] = split;
                                }
                                // Both arrays are sorted so one forward pass works: num2 is not
                                // reset, so each fragment is searched from the file where the
                                // previous one matched.
                                Array.Sort(fileMatchFormatName);

                                int num = 0, num2 = 0;
                                for (; num < ind.SDIndexData.ImageList.Count; num++)
                                {
                                    bool isMatch = false;
                                    for (; num2 < fileInfo.Length; num2++)
                                    {
                                        if (0 <= fileInfo[num2].Name.IndexOf(fileMatchFormatName[num]))
                                        {
                                            isMatch = true;
                                            break;
                                        }
                                    }
                                    // The first fragment that no remaining file contains marks the
                                    // entry as partly downloaded and ends the check.
                                    if (!isMatch)
                                    {
                                        ind.LocalExist = IndexData.DownloadedType.DOWNLOADPARTLY;
                                        break;
                                    }
                                }

                                // The loop ran to the end only when every fragment was found.
                                if (num == ind.SDIndexData.ImageList.Count)
                                {
                                    ind.LocalExist = IndexData.DownloadedType.COMPLETE;
                                }
                            }
                            //数が一致しないなら一部
                            else if (fileInfo.Length < ind.SDIndexData.ImageList.Count)
                            {
                                // Fewer files than camera images can only be a partial download.
                                ind.LocalExist = IndexData.DownloadedType.DOWNLOADPARTLY;
                            }
                        }
                        else
                        {
                            //実体ファイルなし
                            ind.LocalExist = IndexData.DownloadedType.NOTDOWNLOAD;
                        }
                    }
                    else
                    {
                        // With no camera data to compare, the folder is taken as complete, and the
                        // local key's camera flags are cleared.
                        ind.LocalExist = IndexData.DownloadedType.COMPLETE;
                        key.SDCardExist = false;
                        key.SDCardImageNumber = 0;
                    }
                    // Links the entry to the latest local record and takes that record's offset.
                    ind.LocalIndexData = localList[key];
                    ind.DateOffset = ind.LocalIndexData.DateOffset;
                }
            }

            //map削除
            DataList.RemoveAll(x => !x.SDCardExist && x.LocalExist == IndexData.DownloadedType.NOTDOWNLOAD);
            // Sorting oldest first means the RemoveRange below drops the earliest recordings.
            DataList.Sort(new MovieListSorter(Control.MovieListViewColumn.ColumnDataType.RecDate, MovieListSorter.SortDirection.Ascend));

            if (DataList.Count > LIST_LIMITNUMBER)
            {
                // For example 10003 entries lose the first 3, and the caller gets a warning
                // instead of None.
                DataList.RemoveRange(0, DataList.Count - LIST_LIMITNUMBER);
                return RecordedVideoUtilityMessageBox.MessageCode.Warning_DownloadLimit;
            }

            return RecordedVideoUtilityMessageBox.MessageCode.None;
        }

        public void GetFilteredDataList(FilterSettingData setting, ref List<IndexData> filteredList, FilterSettingData getSpanFilterSetting, bool isCheckSpan)
        {
            // A null setting leaves filteredList untouched, not even created.
            if (setting == null)
            {
                return;
            }

            List<IndexData> returnedData = new List<IndexData>();
            foreach (IndexData data in DataList)
            {
                if (setting.StartDate.HasValue)
                {
                    // An entry is kept only if its local time range overlaps the window: with
                    // offset 9, a last time of 03:59:59 is 12:59:59 local, so a 13:00 start
                    // excludes it.
                    if (DateTime.Compare(data.RecLastDate.AddHours(data.DateOffset), setting.StartDate.Value) <= 0)
                    {
                        continue;
                    }
                }
                if (setting.EndDate.HasValue)
                {
                    if (DateTime.Compare(data.RecStartDate.AddHours(data.DateOffset), setting.EndDate.Value) >= 0)
                    {
                        continue;
                    }
                }
                // An empty codec, record type or download set means no restriction on that field.
                if (setting.Codec.Count > 0 && !setting.Codec.Contains(data.Codec))
                {
                    continue;
                }

                if (setting.RecordType.Count > 0 && !setting.RecordType.Contains(data.RecordType))
                {
                    continue;
                }

                // A null ExistInCamera accepts entries both on and off the camera.
                if (setting.ExistInCamera.HasValue)
                {
                    if (setting.ExistInCamera.Value != data.SDCardExist)
                    {
                        continue;
                    }
                }

                if (setting.Download.Count > 0 && !setting.Download.Contains(data.LocalExist))
                {
                    continue;
                }

                //追加の日付判定
                if (isCheckSpan)
                {
                    // The second window narrows the result with the same overlap rule; it is read
                    // only when isCheckSpan is true.
                    if (getSpanFilterSetting.StartDate.HasValue)
                    {
                        if (DateTime.Compare(data.RecLastDate.AddHours(data.DateOffset), getSpanFilterSetting.StartDate.Value) <= 0)
                        {
                            continue;
                        }
                    }
                    if (getSpanFilterSetting.EndDate.HasValue)
                    {
                        if (DateTime.Compare(data.RecStartDate.AddHours(data.DateOffset), getSpanFilterSetting.EndDate.Value) >= 0)
                        {
                            continue;
                        }
                    }
                }

                returnedData.Add(data);
            }

            // Results are appended, so entries already in filteredList are kept.
            if (filteredList == null)
            {
                filteredList = new List<IndexData>();
            }

            filteredList.AddRange(returnedData);
        }
    }
}
