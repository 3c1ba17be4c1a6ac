using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Selnevel.Common.Tools;
using Selnevel.RecordedVideoUtility;
using Selnevel.RecordedVideoUtility.Data;
using Selnevel.RecordedVideoUtility.Network;
using Selnevel.RecordedVideoUtility.Network.WVData;
using Selnevel.RecordedVideoUtility.Tool;
using Selnevel.RecordedVideoUtility.Tool.Mov;
using Xunit;
using ErrorCode = Selnevel.RecordedVideoUtility.Network.WVHttp.Exmem.ErrorCode;
using MessageCode = Selnevel.RecordedVideoUtility.RecordedVideoUtilityMessageBox.MessageCode;

namespace Selnevel.Tests
{
    // The jobs of 004 (record.exe) against the camera stand-in. MainWindow, which joins them, is a WPF window and does
    // not run under Mono, so each test makes the calls under it in the order MainWindow's member makes them
    // (Connect, DownloadWorker, DeleteWorker, ConvertMp4Worker, BackgroundAckWorker_DoWork, Disconnect). The list update
    // (ReloadWorker), the unsupported model and the write-protection refusal of DeleteWorker are in CameraCommunicatorTests.
    public class RecordedVideoJobTests : IDisposable
    {
        /// <summary>
        /// Base time for the recordings. For example, Nine.AddMinutes(20) gives the 09:20:00 that
        /// appears in the downloaded file name "20240501-092000-…".
        /// </summary>
        static readonly DateTime Nine = new DateTime(2024, 5, 1, 9, 0, 0);
        /// <summary>
        /// A new folder name for each instance, and xUnit makes a new instance for each test. The
        /// folder is not created here; tests that write into it create it, and Dispose removes it
        /// only if it exists.
        /// </summary>
        readonly string host = Path.Combine(Path.GetTempPath(), "rvjobs-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(host)) Directory.Delete(host, true);
        }

        /// <summary>
        /// Locking the card is the step every job needs first. Asserting CODE_NORMAL here makes a
        /// test fail at connect rather than at a later call.
        /// </summary>
        static CameraCommunicator Connect(CameraStandInFixture cam)
        {
            var communicator = new CameraCommunicator(cam.Connection);
            Assert.Equal(ErrorCode.CODE_NORMAL, communicator.LockExMem());
            return communicator;
        }

        [Fact]
        public void ConnectChecksTheModelOpensASessionAndLocksTheCard()
        {
            // The bc00 setting is what GetGMTOffset reads back below as 9.0.
            using (var cam = CameraStandInFixture.Start("hwid=2D", "bc00=9"))
            {
                CameraCommunicator communicator = Connect(cam);
                // Single throws unless LockExMem opened exactly one session, and the lock must
                // belong to that session.
                Assert.Equal(cam.Camera.Sessions.Single(), cam.Camera.LockedSession);
                Assert.Equal("2D", communicator.GetHWID());
                Assert.Equal(9.0, communicator.GetGMTOffset());
                cam.Camera.Settings["bc00"] = "5.5";
                CultureInfo culture = Thread.CurrentThread.CurrentCulture;
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                try
                {
                    Assert.Equal(5.5, communicator.GetGMTOffset());
                }
                finally
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                }
                Assert.Equal(MessageCode.None, communicator.CheckSDCardStatus());

                // a wrong password ends in 401, which MainWindow shows as Warning_CameraAuthentication
                var wrong = cam.Connection;
                wrong.Password = "wrong";
                // A bad password surfaces as a WebException carrying the HTTP response, not as an
                // error code.
                var error = Assert.Throws<WebException>(() => new CameraCommunicator(wrong).LockExMem());
                Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)error.Response).StatusCode);
            }
        }

        [Fact]
        public void ConnectIsRefusedWhileAnotherClientHoldsTheLock()
        {
            using (var cam = CameraStandInFixture.Start("hwid=2D"))
            {
                Connect(cam);
                // A second communicator gets CODE_ERROR_204 while the first still holds the lock.
                // Compare DisconnectUnlocksTheCardAndClosesTheSession, where a connect after
                // unlock succeeds.
                Assert.Equal(ErrorCode.CODE_ERROR_204, new CameraCommunicator(cam.Connection).LockExMem());
            }
        }

        [Fact]
        public void DownloadWritesTwoRecordingsIntoTheHostFolderAndTheIndexMarksThemDownloaded()
        {
            using (var cam = CameraStandInFixture.Start("hwid=2D"))
            {
                // The two payloads differ so the file written for the second recording can be
                // matched byte for byte.
                byte[][] jpegs = { new byte[] { 0xFF, 0xD8, 1 }, new byte[] { 0xFF, 0xD8, 2 } };
                cam.Camera.AddRecording("E0000000001", "JPEG", Nine.AddMinutes(10), false, jpegs[0]);
                cam.Camera.AddRecording("E0000000002", "JPEG", Nine.AddMinutes(20), false, jpegs[1]);
                CameraCommunicator communicator = Connect(cam);

                // The index is built the way the list holds it. SetSDIndexData fills the SD data's
                // dates, and SetProperties gives the IndexData the RecordType, Codec and folder
                // data read below.
                var manager = new IndexManager();
                var sd = new SDMoiveData { Codec = BaseMovieData.CodecType.JPEG, RecordType = BaseMovieData.RecType.EVNT };
                sd.ImageList.Add(new BaseMovieData.ImageId("E0000000001", Nine.AddMinutes(10), 0));
                sd.ImageList.Add(new BaseMovieData.ImageId("E0000000002", Nine.AddMinutes(20), 0));
                manager.SetSDIndexData(sd);
                var index = new IndexData { SDIndexData = sd, SDCardExist = true };
                index.SetProperties();
                manager.DataList.Add(index);

                // The folder is made before the callback runs, because File.WriteAllBytes does not
                // create missing directories.
                string folder = Path.Combine(host, UtilFunction.GetMoiveFolderName(index));
                Directory.CreateDirectory(folder);
                // written indexes sd.ImageList, so the n-th payload delivered is named after the
                // n-th image. The byte check on E0000000002 confirms that delivery follows list
                // order.
                int written = 0;
                // The list argument is passed as null; the test takes the data only through the
                // callback.
                List<byte[]> unused = null;
                int count = 0;
                var result = communicator.GetRecordFileData(index.RecordType, index.Codec, sd.ImageList.First().Date, sd.ImageList.Last().Date, sd.ImageList.First().ID,
                    ref unused, data =>
                    {
                        BaseMovieData.ImageId image = sd.ImageList[written++];
                        // The name is the date as "yyyyMMdd-HHmmss-", then the ID, then ".jpg".
                        // For 09:20 this gives "20240501-092000-E0000000002.jpg", which must also
                        // match GetFileNameRegex("jpg").
                        File.WriteAllBytes(Path.Combine(folder, UtilFunction.DateTimeToString(image.Date, "yyyyMMdd-HHmmss-") + image.ID + ".jpg"), data);
                    }, ref count);
                Assert.Equal(CameraCommunicator.GetRecordFileDataResult.Success, result);
                Assert.Equal(2, count);
                Assert.Equal(jpegs[1], File.ReadAllBytes(Path.Combine(folder, "20240501-092000-E0000000002.jpg")));
                Assert.All(Directory.GetFiles(folder), file => Assert.Matches(UtilFunction.GetFileNameRegex("jpg"), Path.GetFileName(file)));

                // Marking the entry complete, saving it and loading it into a new manager shows
                // that the downloaded state survives a restart.
                index.LocalExist = IndexData.DownloadedType.COMPLETE;
                Assert.Equal(MessageCode.None, manager.SaveIndex(host));
                var reloaded = new IndexManager();
                Assert.True(reloaded.LoadIndex(host));
                Assert.Equal(IndexData.DownloadedType.COMPLETE, reloaded.DataList.Single().LocalExist);
            }
        }

        [Fact]
        public void DeleteRemovesTheRecordingFromTheCard()
        {
            using (var cam = CameraStandInFixture.Start("hwid=2D"))
            {
                cam.Camera.AddRecording("E0000000001", "JPEG", Nine, false, new byte[] { 1 });
                cam.Camera.AddRecording("E0000000002", "JPEG", Nine.AddMinutes(1), false, new byte[] { 2 });
                CameraCommunicator communicator = Connect(cam);
                var events = new ExFileParameter { type = ExFileParameter.ExFileType.E };

                // Passing true makes the pre-delete check include write protection.
                Assert.Equal(MessageCode.None, communicator.CheckSDCardStatus(true));
                Assert.True(communicator.DeleteFile(BaseMovieData.RecType.EVNT, "E0000000001"));
                Assert.Equal(new[] { "E0000000002 JPEG 20240501090100 0" }, communicator.GetExFileList(events));
            }
        }

        // what ConvertMp4Worker does with the downloaded files of the list it is given
        string Export(IEnumerable<byte[]> files, string name)
        {
            // sps stays null until the first file is read, so SPS, PPS and picture size come from
            // the first file only. Frames of every file are appended in the given order. Close
            // writes the file with those values.
            string dstPath = Path.Combine(host, name);
            byte[] sps = null, pps = null;
            var videoSize = new System.Windows.Size();
            using (var writer = new Mp4FileWriter(dstPath))
            {
                foreach (byte[] file in files)
                {
                    using (var extractor = new H264DataExtractor())
                    {
                        H264DataExtractorBase.Frame[] frames = null;
                        Assert.True(extractor.AnalyzeMoov(file) && extractor.GetVideoFrame(ref frames));
                        if (sps == null)
                        {
                            extractor.GetSPSPPS(ref sps, ref pps);
                            videoSize = extractor.VideoSize;
                        }
                        foreach (H264DataExtractorBase.Frame frame in frames) writer.WriteFrame(frame);
                    }
                }
                Assert.True(writer.Close(sps, pps, videoSize));
            }
            return dstPath;
        }

        [Fact]
        public void Mp4ExportWritesTheChosenFileFromTheFramesOfTheClip()
        {
            using (var cam = CameraStandInFixture.Start("hwid=2D"))
            {
                // Both recordings share one avcC configuration, so the SPS and PPS taken from the
                // first file serve the joined file.
                byte[] avcC = H264DataExtractorTests.Box("avcC", new byte[] { 1, 0x42, 0, 0x1E, 0xFF, 0xE1, 0, 5, 0x67, 0x42, 0x00, 0x1E, 0xAB, 1, 0, 4, 0x68, 0xCE, 0x3C, 0x80 });
                byte[] key = { 0, 0, 0, 4, 0x65, 0x88, 0x84, 0x00 }, inter = { 0, 0, 0, 3, 0x41, 0x9A, 0x02 };
                // The first recording has three frames at 3000 units each and the second has two
                // at 6000. Both come back in the duration check further down.
                cam.Camera.AddRecording("E0000000001", "H264", Nine, false, H264DataExtractorTests.Movie("avc1", avcC, 0, 90000, 3000, new[] { key, inter, inter }, 1));
                cam.Camera.AddRecording("E0000000002", "H264", Nine.AddMinutes(1), false, H264DataExtractorTests.Movie("avc1", avcC, 500, 90000, 6000, new[] { key, inter }, 1));
                CameraCommunicator communicator = Connect(cam);
                Directory.CreateDirectory(host);

                // the clip as DownloadWorker fetches it from the card
                var downloaded = new List<byte[]>();
                List<byte[]> unused = null;
                int count = 0;
                // downloaded.Add is the callback, and each recording arrives as one buffer, so two
                // buffers arrive.
                Assert.Equal(CameraCommunicator.GetRecordFileDataResult.Success, communicator.GetRecordFileData(BaseMovieData.RecType.EVNT, BaseMovieData.CodecType.H264,
                    Nine, Nine.AddMinutes(1), "E0000000001", ref unused, downloaded.Add, ref count));
                Assert.Equal(2, downloaded.Count);

                // the whole clip, and a range that RangeExport trims to the second recording
                string whole = Export(downloaded, "out.mp4"), range = Export(downloaded.Skip(1), "range.mp4");
                using (var extractor = new H264DataExtractor())
                {
                    H264DataExtractorBase.Frame[] frames = null;
                    byte[] sps = null, pps = null;
                    Assert.True(extractor.AnalyzeMoov(File.ReadAllBytes(whole)) && extractor.GetVideoFrame(ref frames));
                    // The exported frames are the first recording's three followed by the second's
                    // two, with data and key-frame flags unchanged.
                    Assert.Equal(new[] { key, inter, inter, key, inter }, frames.Select(f => f.Data));
                    Assert.Equal(new[] { true, false, false, true, false }, frames.Select(f => f.IsKeyFrame));
                    // durations in 90 kHz units, as the two recordings have them
                    Assert.Equal(new[] { 3000, 3000, 3000, 6000, 6000 }, frames.Select(f => (int)Math.Round(f.Duration * 90)));
                    extractor.GetSPSPPS(ref sps, ref pps);
                    Assert.Equal(new byte[] { 0x67, 0x42, 0x00, 0x1E, 0xAB }, sps);
                    Assert.Equal(new byte[] { 0x68, 0xCE, 0x3C, 0x80 }, pps);
                    Assert.Equal(new System.Windows.Size(640, 360), extractor.VideoSize);

                    Assert.True(extractor.AnalyzeMoov(File.ReadAllBytes(range)) && extractor.GetVideoFrame(ref frames));
                    Assert.Equal(new[] { key, inter }, frames.Select(f => f.Data));
                    Assert.Equal(new[] { true, false }, frames.Select(f => f.IsKeyFrame));
                }

                // a cancelled or failed export, never closed, leaves no file behind
                using (new Mp4FileWriter(Path.Combine(host, "cancelled.mp4"))) { }
                Assert.False(File.Exists(Path.Combine(host, "cancelled.mp4")));
            }
        }

        // the player's H.264 decoder manager (MoviePlayerControl) decodes the first frame and reports decoding until stopped
        [Fact]
        public void PlayerDecodesTheFirstFrameAndReportsDecodingUntilStopped()
        {
            byte[] avcC = H264DataExtractorTests.Box("avcC", new byte[] { 1, 0x42, 0, 0x1E, 0xFF, 0xE1, 0, 5, 0x67, 0x42, 0x00, 0x1E, 0xAB, 1, 0, 4, 0x68, 0xCE, 0x3C, 0x80 });
            byte[] key = { 0, 0, 0, 4, 0x65, 0x88, 0x84, 0x00 }, inter = { 0, 0, 0, 3, 0x41, 0x9A, 0x02 };
            var decoded = new System.Collections.Concurrent.BlockingCollection<DecodedImageInfo>();
            // Both callbacks feed the same collection, so the test can wait on whichever one
            // reports.
            var manager = new H264DecoderManager(decoded.Add, decoded.Add);
            Assert.True(manager.AnalyzeData(H264DataExtractorTests.Movie("avc1", avcC, 0, 90000, 3000, new[] { key, inter }, 1), "E0000000001"));
            Assert.True(manager.WriteFirstFrame());
            Assert.True(manager.IsDecodeProcess);
            DecodedImageInfo image;
            // TryTake waits up to 10000 ms for the decoded first frame before the test fails.
            Assert.True(decoded.TryTake(out image, 10000));
            Assert.Equal(0, image.isDecodeError);
            manager.StopDecode();
            Assert.False(manager.IsDecodeProcess);
        }

        [Fact]
        public void KeepAliveIsAckedUntilTheCameraDropsTheSession()
        {
            using (var cam = CameraStandInFixture.Start("hwid=2D"))
            {
                CameraCommunicator communicator = Connect(cam);
                Assert.True(communicator.SendAck());
                cam.Camera.Sessions.Clear();
                Assert.False(communicator.SendAck());
            }
        }

        [Fact]
        public void DisconnectUnlocksTheCardAndClosesTheSession()
        {
            using (var cam = CameraStandInFixture.Start("hwid=2D"))
            {
                Connect(cam).UnlockExMem();
                Assert.Null(cam.Camera.LockedSession);
                Assert.Empty(cam.Camera.Sessions);
                Connect(cam);
            }
        }
    }
}
