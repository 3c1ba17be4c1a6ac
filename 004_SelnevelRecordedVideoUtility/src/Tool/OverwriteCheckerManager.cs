/*
 * Tracks, for each record type, how many images are known and which IDs carry the latest recording
 * time, and checks the camera on a timer for newer files that would push a type's count past
 * int.MaxValue. The single shared instance is reset by initialize and fed by UpdateImageInfo and
 * DeleteImageInfo. Its timer runs only after StartOverwriteChecker. Each tick, skipped while
 * IsPlay is set, tests every type against a threshold. For a type past it, the tick fetches files
 * dated from that type's last time through GetAddImageIdList, drops IDs already known, and raises
 * OverwriteEvent with the rest if they would overflow the count.
 */
using Selnevel.RecordedVideoUtility.Data;
using Selnevel.RecordedVideoUtility.Network.WVData;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Selnevel.RecordedVideoUtility.Tool
{
    public class OverwriteCheckerManager
    {
        public delegate void OverwriteDelegate(List<BaseMovieData.ImageId> imageIdList);
        /// <summary>
        /// The timer raises this public delegate field on the dispatcher thread; while it is null
        /// the warning is skipped.
        /// </summary>
        public OverwriteDelegate OverwriteEvent;

        private static OverwriteCheckerManager manager;
        /// <summary>
        /// Holds one LastRecInfo per RecType value, all added in the constructor, so the indexers
        /// below always find an entry for a defined enum value.
        /// </summary>
        private Dictionary<BaseMovieData.RecType, LastRecInfo> recInfoList;
        private DispatcherTimer overwriteCheckerTimer;

        public bool IsPlay
        {
            get;
            set;
        }

        private DateTime timerStartTime = DateTime.MinValue;
        /// <summary>
        /// Equals int.MaxValue (2147483647).
        /// </summary>
        private const long MAX_IMAGE_COUNT = 0x7FFFFFFF;
        /// <summary>
        /// TimeSpan ticks are 100 ns, so 6,000,000,000 ticks gives a tick interval of 600 seconds
        /// (10 minutes).
        /// </summary>
        private const long CHECK_INTERVAL = 60000000L * 100;

        private OverwriteCheckerManager()
        {
            recInfoList = new Dictionary<BaseMovieData.RecType, LastRecInfo>();
            foreach (BaseMovieData.RecType recType in Enum.GetValues(typeof(BaseMovieData.RecType)))
            {
                recInfoList.Add(recType, new LastRecInfo());
            }
        }

        /// <summary>
        /// Creates the single instance on the first call and returns the same one afterwards; no
        /// locking is done.
        /// </summary>
        public static OverwriteCheckerManager GetInstance()
        {
            if (manager == null)
            {
                manager = new OverwriteCheckerManager();
            }
            return manager;
        }

        /// <summary>
        /// Stops a running timer, resets every category, and then queues the creation of a new,
        /// stopped timer on the application dispatcher. The timer field is replaced only when that
        /// queued action runs, so StartOverwriteChecker does nothing before then.
        /// </summary>
        public void initialize()
        {
            if (overwriteCheckerTimer != null && overwriteCheckerTimer.IsEnabled)
            {
                overwriteCheckerTimer.Stop();
                overwriteCheckerTimer = null;
            }

            foreach (BaseMovieData.RecType recType in Enum.GetValues(typeof(BaseMovieData.RecType)))
            {
                recInfoList[recType].Init();
            }

            App.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                overwriteCheckerTimer = new DispatcherTimer();
                overwriteCheckerTimer.Interval = new TimeSpan(CHECK_INTERVAL);
                overwriteCheckerTimer.Tick += OverwriteCheckerTimer_Tick;
            }));

            Thread.Sleep(200);
        }

        /// <summary>
        /// Adds the batch size to the type's count and keeps the IDs that share the batch's newest
        /// date. For example, with LastRecTime at 10:00 and a batch dated 09:00, 10:00 and 10:00,
        /// the count grows by 3 and the ID list is replaced by the two 10:00 IDs. A batch whose
        /// newest date is older leaves the time and the IDs unchanged. An equal time replaces the
        /// list rather than merging into it.
        /// </summary>
        public void UpdateImageInfo(BaseMovieData.RecType type, List<BaseMovieData.ImageId> imageList)
        {
            if (imageList == null || imageList.Count <= 0)
            {
                return;
            }

            LastRecInfo category = recInfoList[type];

            category.ImageCount += imageList.Count;

            DateTime lastTime = imageList.Max(x => x.Date);

            List<BaseMovieData.ImageId> workList = imageList.FindAll(x => x.Date.CompareTo(lastTime) == 0);

            if (category.LastRecTime <= lastTime)
            {
                category.LastRecTime = lastTime;
                category.LastRecImageIdList.Clear();

                for (int i = 0; i < workList.Count; i++)
                {
                    category.LastRecImageIdList.Add(workList[i].ID);
                }
            }
        }

        /// <summary>
        /// A count of zero or less is ignored, and the result is clamped at zero so deleting more
        /// images than were recorded cannot make the count negative.
        /// </summary>
        public void DeleteImageInfo(BaseMovieData.RecType type, int deleteImageCount)
        {
            if (deleteImageCount > 0)
            {
                LastRecInfo category = recInfoList[type];
                category.ImageCount -= deleteImageCount;
                if (category.ImageCount < 0)
                {
                    category.ImageCount = 0;
                }
            }
        }

        /// <summary>
        /// Starts only an existing timer that is stopped, and stamps the start time used by the
        /// tick's threshold test. A second call while the timer runs keeps the earlier stamp.
        /// </summary>
        public void StartOverwriteChecker()
        {
            if (overwriteCheckerTimer != null && !overwriteCheckerTimer.IsEnabled)
            {
                overwriteCheckerTimer.Start();
                timerStartTime = DateTime.Now;
            }
        }

        private void OverwriteCheckerTimer_Tick(object sender, EventArgs e)
        {
            if (IsPlay)
            {
                //再生中はセッション占有中でタイマアウトするので無視する
                return;
            }

            bool isGetImageInfo = false;

            foreach (BaseMovieData.RecType recType in Enum.GetValues(typeof(BaseMovieData.RecType)))
            {
                LastRecInfo category = recInfoList[recType];
                // The seconds elapsed since the timer started are added to the known count. For
                // example, with a count of 2,147,480,000 the fetch starts once 3,648 seconds have
                // passed.
                if ((long)(DateTime.Now - timerStartTime).TotalSeconds + category.ImageCount > MAX_IMAGE_COUNT)
                {
                    // The session and SD card checks run at most once per tick, and only when some
                    // type passes the threshold. If either check fails, the whole tick ends and
                    // later types are not checked.
                    if (!isGetImageInfo)
                    {
                        if (!((App)Application.Current).CameraCommunicator.CheckSession())
                        {
                            return;
                        }
                        if (((App)Application.Current).CameraCommunicator.CheckSDCardStatus(false) != 0)
                        {
                            return;
                        }
                        isGetImageInfo = true;
                    }

                    // A null or empty result, including one from a failed fetch, skips this type.
                    List<BaseMovieData.ImageId> retList = GetAddImageIdList(recType, category.LastRecTime);
                    if (retList != null && retList.Count > 0)
                    {
                        List<BaseMovieData.ImageId> workImageIds = new List<BaseMovieData.ImageId>();
                        // Keeps files newer than the stored time and, at exactly that time, only
                        // IDs not already recorded, so images counted by UpdateImageInfo are not
                        // counted twice.
                        for (int i = 0; i < retList.Count; i++)
                        {
                            //同じ最終撮影日時で記録されていた画像IDは包含
                            if (category.LastRecTime.CompareTo(retList[i].Date) != 0
                                || string.IsNullOrEmpty(category.LastRecImageIdList.Find(x => x == retList[i].ID)))
                            {
                                workImageIds.Add(retList[i]);
                            }
                        }

                        // The threshold is tested again using the actual number of new files.
                        // ImageCount itself is not updated here.
                        if ((long)workImageIds.Count + category.ImageCount > MAX_IMAGE_COUNT)
                        {
                            if (OverwriteEvent != null)
                            {
                                OverwriteEvent(workImageIds);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks the camera for file entries dated from fromDate to ten years later and parses them
        /// into ImageIds. STRM uses the file-list API only when the camera's hardware ID is
        /// supported; otherwise the in-memory list is read. Any exception during the request leaves
        /// the list null, and the method then returns null.
        /// </summary>
        private List<BaseMovieData.ImageId> GetAddImageIdList(BaseMovieData.RecType recType, DateTime fromDate)
        {
            List<string> resultStringList = null;

            try
            {
                if (recType != BaseMovieData.RecType.STRM ||
                    UtilFunction.IsSuppotWvdataCamera(((App)Application.Current).CameraCommunicator.GetHWID()))
                {
                    // 独自APIでファイル一覧を取得する
                    ExFileParameter.ExFileType fileType = ExFileParameter.ExFileType.Other;
                    // OTHR and any type not listed keep ExFileType.Other.
                    switch (recType)
                    {
                        case BaseMovieData.RecType.UPLD:
                            fileType = ExFileParameter.ExFileType.U;
                            break;
                        case BaseMovieData.RecType.EVNT:
                            fileType = ExFileParameter.ExFileType.E;
                            break;
                        case BaseMovieData.RecType.MANL:
                            fileType = ExFileParameter.ExFileType.M;
                            break;
                        case BaseMovieData.RecType.TIMR:
                            fileType = ExFileParameter.ExFileType.T;
                            break;
                        case BaseMovieData.RecType.ONVF:
                            fileType = ExFileParameter.ExFileType.O;
                            break;
                        case BaseMovieData.RecType.STRM:
                            fileType = ExFileParameter.ExFileType.R;
                            break;
                    }

                    ExFileParameter param = new ExFileParameter();
                    param.type = fileType;
                    param.fromDate = fromDate;
                    param.toDate = fromDate.AddYears(10);
                    resultStringList = ((App)Application.Current).CameraCommunicator.GetExFileList(param, null);
                }
                else
                {
                    // メモリ上のみの取得
                    ((App)Application.Current).CameraCommunicator.GetFileListExMem(out resultStringList, fromDate, fromDate.AddYears(10), null);
                }
            }
            catch
            {
            }

            if (resultStringList == null || resultStringList.Count <= 0)
            {
                return null;
            }

            // An entry is used only if it matches this pattern. The ID and the 14-digit date are
            // then taken from its upper-cased text, and the date is read as yyyyMMddHHmmss.
            Regex fileNameRegex = new Regex(@"^[E|M|U|T|O|R][0-9]{10} JPEG|H264 [0-9]{14} 0|1$");
            Regex imageIdRegex = new Regex(@"[E|M|U|T|O|R][0-9]{10}");
            Regex dateRegex = new Regex(@"[0-9]{14}");
            DateTime dtRefImg = DateTime.MinValue;

            List<BaseMovieData.ImageId> imageIDs = new List<BaseMovieData.ImageId>();
            foreach (string workName in resultStringList)
            {
                try
                {
                    if (!fileNameRegex.IsMatch(workName))
                    {
                        continue;
                    }

                    if (UtilFunction.DateTimeTryParseExact(dateRegex.Match(workName.ToUpper()).Value, "yyyyMMddHHmmss", DateTimeStyles.None, out dtRefImg))
                    {
                        // Entries whose date fails to parse, or whose handling throws, are skipped
                        // without any report.
                        imageIDs.Add(new BaseMovieData.ImageId(imageIdRegex.Match(workName.ToUpper()).Value, dtRefImg, 0L));
                    }
                }
                catch
                {
                }
            }

            return imageIDs;
        }

        /// <summary>
        /// Holds the changeable state for one record type. Init reuses the existing ID list instead
        /// of replacing it, so any reference held elsewhere sees the list cleared.
        /// </summary>
        private class LastRecInfo
        {
            public LastRecInfo()
            {
                Init();
            }

            public void Init()
            {
                ImageCount = 0;
                LastRecTime = DateTime.MinValue;
                if (LastRecImageIdList == null)
                {
                    LastRecImageIdList = new List<string>();
                }
                else
                {
                    LastRecImageIdList.Clear();
                }
            }

            public int ImageCount
            {
                get;
                set;
            }

            public DateTime LastRecTime
            {
                get;
                set;
            }

            public List<string> LastRecImageIdList
            {
                get;
                set;
            }
        }
    }
}
