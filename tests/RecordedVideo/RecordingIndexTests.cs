/*
 * Checks how the record program's index turns SD recordings into hour slots in the camera's local
 * time. It also checks how download folder and file names carry those slots and times, which
 * models are accepted, and how the rvListIndex file is saved and read back. SdData builds the SD
 * data that the slot, folder and save tests all start from. Each instance uses its own temporary
 * root folder, which Dispose deletes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Selnevel.RecordedVideoUtility;
using Selnevel.RecordedVideoUtility.Data;
using Selnevel.RecordedVideoUtility.Tool;
using Xunit;

namespace Selnevel.Tests
{
    // 004 の一覧の索引: SD 側の時間単位のまとめ、保存フォルダ名・ファイル名の規則、rvListIndex の保存と読み込み
    // (IndexManager.Merge は App と一覧の並べ替え(WPF)に触れるので Mono では動かない)
    public class RecordingIndexTests : IDisposable
    {
        /// <summary>
        /// The folder is created only by SaveIndex or by files written into it, so Dispose checks
        /// that it exists first.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "rvindex-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }

        /// <summary>
        /// All built data is EVNT and MP4. IDs are "E000000010" plus the index, so dates 0 to 9
        /// give E0000000100 to E0000000109.
        /// </summary>
        static SDMoiveData SdData(BaseMovieData.CodecType codec, params DateTime[] dates)
        {
            var data = new SDMoiveData { Codec = codec, RecordType = BaseMovieData.RecType.EVNT, MovieFileType = BaseMovieData.MovieType.MP4 };
            for (int i = 0; i < dates.Length; i++) data.ImageList.Add(new BaseMovieData.ImageId("E000000010" + i, dates[i], 0));
            return data;
        }

        [Fact]
        public void SdRecordingsAreGroupedByTheCameraLocalHour()
        {
            var manager = new IndexManager { GMTOffset = 5.5 };
            // 03:40 UTC は現地 09:10、現地 09:00-09:59:59 の枠は UTC 03:30-04:29:59
            SDMoiveData data = SdData(BaseMovieData.CodecType.JPEG, new DateTime(2024, 5, 1, 3, 40, 0));
            manager.SetSDIndexData(data);
            // DateOffset takes the manager's GMTOffset when the data has no summer-time offset.
            Assert.Equal(5.5, data.DateOffset);
            Assert.Equal(new DateTime(2024, 5, 1, 3, 30, 0), data.StartDate);
            Assert.Equal(new DateTime(2024, 5, 1, 4, 29, 59), data.LastDate);

            SDMoiveData summer = SdData(BaseMovieData.CodecType.JPEG, new DateTime(2024, 5, 1, 3, 40, 0));
            // A summer-time offset of 1 adds to 5.5, giving 6.5. The start is still 03:30 UTC:
            // 03:40 plus 6.5 is 10:10 local, and the 10:00 local slot begins at 03:30 UTC.
            summer.SummerTimeOffset = 1;
            manager.SetSDIndexData(summer);
            Assert.Equal(6.5, summer.DateOffset);
            Assert.Equal(new DateTime(2024, 5, 1, 3, 30, 0), summer.StartDate);
        }

        [Fact]
        public void DownloadFolderNameIsReadBackByIndexManager()
        {
            // At offset 9, the UTC times 00:40:10 and 00:50:00 are 09:40 and 09:50 local, so both
            // fall in one slot.
            var manager = new IndexManager { GMTOffset = 9 };
            SDMoiveData sd = SdData(BaseMovieData.CodecType.H264, new DateTime(2024, 5, 1, 0, 40, 10), new DateTime(2024, 5, 1, 0, 50, 0));
            manager.SetSDIndexData(sd);
            var index = new IndexData { SDIndexData = sd };
            index.SetProperties();

            string folder = UtilFunction.GetMoiveFolderName(index);
            var local = new LocalMovieData
            {
                DownloadFolderPath = Path.Combine(root, folder),
                Codec = index.Codec, RecordType = index.RecordType, MovieFileType = index.MovieType
            };
            // SetLocalIndexData recovers the slot start, slot end and offset from the folder name
            // alone, matching what the SD side produced.
            manager.SetLocalIndexData(local);
            Assert.Equal(index.RecStartDate, local.StartDate);
            Assert.Equal(index.RecLastDate, local.LastDate);
            Assert.Equal(9, local.DateOffset);

            // 同じ時間枠でもコーデック・記録種別・動画種別が違えば別のフォルダ
            var jpeg = new IndexData(index) { Codec = BaseMovieData.CodecType.JPEG };
            var manual = new IndexData(index) { RecordType = BaseMovieData.RecType.MANL };
            var mov = new IndexData(index) { MovieType = BaseMovieData.MovieType.MOV };
            Assert.Equal(4, new[] { index, jpeg, manual, mov }.Select(UtilFunction.GetMoiveFolderName).Distinct().Count());
        }

        [Fact]
        public void DownloadedFileNamesAndTheirTimes()
        {
            // A name must be an eight-digit date, a dash, a six-digit time, a dash and the ID. The
            // extension matches in either case but must be the one asked for.
            var mov = UtilFunction.GetFileNameRegex("mov");
            Assert.Matches(mov, "20240501-004010-E0000000100.mov");
            Assert.Matches(mov, "20240501-004010-E0000000100.MOV");
            Assert.DoesNotMatch(mov, "20240501-004010-E0000000100.mp4");
            Assert.DoesNotMatch(mov, "E0000000100.mov");
            Assert.DoesNotMatch(mov, "20240501-0040-E0000000100.mov");

            var recStart = new DateTime(2024, 4, 30, 23, 30, 0);
            // The time comes from the name's prefix, with or without an extension. A time past
            // midnight keeps its own date rather than the recording start's date.
            Assert.Equal(new DateTime(2024, 4, 30, 23, 40, 10), UtilFunction.GetEventTime("20240430-234010-E0000000100", recStart));
            // 録画開始から日付をまたいだ時刻
            Assert.Equal(new DateTime(2024, 5, 1, 0, 5, 10), UtilFunction.GetEventTime("20240501-000510-E0000000101.mov", recStart));
            // A second name form with underscores also parses, here to 09:30.
            Assert.Equal(new DateTime(2024, 5, 1, 9, 30, 0), UtilFunction.GetEventTime("0001_2405010930001_01.jpg", recStart));
            // A name with no time in it falls back to the recording start.
            Assert.Equal(recStart, UtilFunction.GetEventTime("E0000000100", recStart));
        }

        [Fact]
        public void SupportedModelsAndTheirStreamAccessAndMovieFormat()
        {
            Assert.False(UtilFunction.IsSupportCamera("0D"));   // VB-M: 録画ツールなし
            Assert.False(UtilFunction.IsSupportCamera("3D"));
            Assert.False(UtilFunction.IsSupportCamera(""));
            Assert.True(UtilFunction.IsSupportCamera("15"));
            Assert.True(UtilFunction.IsSupportCamera("208"));

            // 旧プロトコルの VB-H はストリーム記録を exmem.cgi で扱い、動画は mov
            Assert.False(UtilFunction.IsSuppotWvdataCamera("1C"));
            Assert.Equal("mov", UtilFunction.GetMovieFileExt("1C"));
            Assert.True(UtilFunction.IsSuppotWvdataCamera("1D"));
            Assert.Equal("mp4", UtilFunction.GetMovieFileExt("2D"));
            // With no hardware id, the movie extension defaults to mov.
            Assert.Equal("mov", UtilFunction.GetMovieFileExt(null));
        }

        [Fact]
        public void IndexIsSavedAndLoadedBack()
        {
            var manager = new IndexManager { GMTOffset = 9 };
            SDMoiveData sd = SdData(BaseMovieData.CodecType.H264, new DateTime(2024, 5, 1, 0, 40, 10));
            manager.SetSDIndexData(sd);
            // One entry is on the card and not downloaded. Its copy differs in codec and movie
            // type, is off the card and is downloaded, so the saved file must keep all these
            // fields apart.
            var onCard = new IndexData { SDIndexData = sd, SDCardExist = true, SDCardImageNumber = 1, LocalExist = IndexData.DownloadedType.NOTDOWNLOAD };
            onCard.SetProperties();
            var downloaded = new IndexData(onCard) { Codec = BaseMovieData.CodecType.JPEG, MovieType = BaseMovieData.MovieType.UNKNOWN, SDCardExist = false, LocalExist = IndexData.DownloadedType.COMPLETE };
            manager.DataList.AddRange(new[] { onCard, downloaded });

            Assert.Equal(RecordedVideoUtilityMessageBox.MessageCode.None, manager.SaveIndex(root));
            Assert.True(File.Exists(Path.Combine(root, "rvListIndex")));

            var loaded = new IndexManager();
            Assert.True(loaded.LoadIndex(root));
            // Comparing ToString output serves as a field-by-field round-trip check.
            Assert.Equal(manager.DataList.Select(x => x.ToString()), loaded.DataList.Select(x => x.ToString()));
            // 00:40 UTC plus 9 hours is 09:40 local, and the 09:00 local slot starts at 00:00 UTC.
            Assert.Equal(new DateTime(2024, 5, 1, 0, 0, 0), loaded.DataList[0].RecStartDate);

            // an offset of half an hour is written with a decimal point in a culture with a decimal comma, and read back
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                downloaded.DateOffset = 5.5;
                Assert.Equal(RecordedVideoUtilityMessageBox.MessageCode.None, manager.SaveIndex(root));
                loaded = new IndexManager();
                Assert.True(loaded.LoadIndex(root));
                Assert.Equal(5.5, loaded.DataList[1].DateOffset);
                Assert.Equal(BaseMovieData.CodecType.JPEG, loaded.DataList[1].Codec);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            // ホストフォルダを作れない場所（ファイルの下）
            File.WriteAllText(Path.Combine(root, "file"), "");
            Assert.Equal(RecordedVideoUtilityMessageBox.MessageCode.Error_DownloadFolderCreateFailed, manager.SaveIndex(Path.Combine(root, "file", "host")));
        }
    }
}
