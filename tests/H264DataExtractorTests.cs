/*
 * These tests build minimal MOV/MP4 files in memory and check what H264DataExtractor.AnalyzeMoov
 * reads from them: start and end times, frames with key flags and durations, and the parameter
 * sets. Each file is an ftyp box, a free box holding a start offset in milliseconds, an mdat box
 * and a moov box with one video trak. Every box is a big-endian 32-bit size that counts its 8-byte
 * header, a four-character type and a body. GetVideoFrame and the GetSPSPPS family return only
 * what the last AnalyzeMoov call found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Selnevel.Common.Tools;
using Xunit;

namespace Selnevel.Tests
{
    public class H264DataExtractorTests
    {
        static readonly byte[] Sps = { 0x67, 0x42, 0x00, 0x1E, 0xAB };
        static readonly byte[] Pps = { 0x68, 0xCE, 0x3C, 0x80 };
        static readonly DateTime Created = new DateTime(2024, 5, 1, 9, 30, 0, DateTimeKind.Utc);

        /// <summary>
        /// The value is written big-endian, and only its low 32 bits are kept.
        /// </summary>
        static byte[] U32(long v) { return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }
        static byte[] U16(int v) { return new[] { (byte)(v >> 8), (byte)v }; }
        static byte[] Cat(params byte[][] parts) { return parts.SelectMany(p => p).ToArray(); }
        /// <summary>
        /// The size includes the 8-byte header, so an empty body gives a size of 8. The method is
        /// internal so other tests can build boxes too.
        /// </summary>
        internal static byte[] Box(string type, params byte[][] content)
        {
            byte[] body = Cat(content);
            return Cat(U32(body.Length + 8), Encoding.ASCII.GetBytes(type), body);
        }
        /// <summary>
        /// A 16-bit length prefix is used here, as in the parameter-set arrays of avcC and hvcC.
        /// </summary>
        static byte[] Nal(byte[] nal) { return Cat(U16(nal.Length), nal); }
        /// <summary>
        /// Each NAL gets a 4-byte length prefix, as the samples in mdat carry them.
        /// </summary>
        static byte[] LengthPrefixed(params byte[][] nals) { return Cat(nals.Select(n => Cat(U32(n.Length), n)).ToArray()); }

        // カメラの書き方の小さな MOV/MP4: ftyp, free(開始のミリ秒), mdat(1 チャンク 1 サンプル), moov
        public static byte[] Movie(string sampleEntry, byte[] codecBox, int milliseconds, uint timeScale, uint delta, byte[][] samples, params int[] keyFrames)
        {
            return Movie(sampleEntry, codecBox, milliseconds, timeScale, delta, samples, 1, new byte[0], keyFrames);
        }

        // samplesPerChunk サンプルずつのチャンク、ビデオトラックの前に trakBefore
        static byte[] Movie(string sampleEntry, byte[] codecBox, int milliseconds, uint timeScale, uint delta, byte[][] samples, int samplesPerChunk, byte[] trakBefore, int[] keyFrames)
        {
            // The ftyp box is 16 bytes and the free box is 20, so the head is 36 bytes.
            byte[] head = Cat(Box("ftyp", Encoding.ASCII.GetBytes("mp42"), U32(0)), Box("free", U32(milliseconds), new byte[8]));
            var offsets = new List<long>();
            // The first sample starts after the head and the 8-byte mdat header: 36 + 8 = 44.
            long offset = head.Length + 8;
            // An offset is recorded at every samplesPerChunk-th sample, while the running offset
            // grows by each sample's length. With 2 samples per chunk and 3 samples there are two
            // chunk offsets.
            for (int i = 0; i < samples.Length; offset += samples[i++].Length) { if (i % samplesPerChunk == 0) offsets.Add(offset); }
            // mdhd times count seconds from 1904-01-01 UTC, the MP4 epoch.
            long seconds = (long)(Created - new DateTime(1904, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            // Width 640 is written at byte 76 and height 360 at byte 80, as the integer parts of
            // 16.16 values.
            byte[] tkhd = new byte[84];
            Array.Copy(Cat(U16(640), U16(0), U16(360)), 0, tkhd, 76, 6);
            byte[] entry = Box(sampleEntry, new byte[78], codecBox);
            // stts gives every sample the same delta. stss lists the 1-based numbers of the key
            // samples. stsc has one entry for every chunk. stsz lists each sample's size, and stco
            // lists the chunk offsets.
            byte[] stbl = Box("stbl",
                Box("stsd", U32(0), U32(1), entry),
                Box("stts", U32(0), U32(1), U32(samples.Length), U32(delta)),
                Box("stss", U32(0), U32(keyFrames.Length), Cat(keyFrames.Select(k => U32(k)).ToArray())),
                Box("stsc", U32(0), U32(1), U32(1), U32(samplesPerChunk), U32(1)),
                Box("stsz", U32(0), U32(0), U32(samples.Length), Cat(samples.Select(s => U32(s.Length)).ToArray())),
                Box("stco", U32(0), U32(offsets.Count), Cat(offsets.Select(o => U32(o)).ToArray())));
            byte[] trak = Box("trak", Box("tkhd", tkhd), Box("mdia",
                Box("mdhd", U32(0), U32(seconds), U32(seconds), U32(timeScale), U32(delta * samples.Length), U32(0)),
                Box("hdlr", U32(0), U32(0), Encoding.ASCII.GetBytes("vide"), new byte[13]),
                Box("minf", stbl)));
            // mdat comes before moov, so the stco offsets worked out from the head's length point
            // into mdat.
            return Cat(head, Box("mdat", samples), Box("moov", Box("mvhd", new byte[100]), trakBefore, trak));
        }

        /// <summary>
        /// The second sample holds two NALs, and the first and third hold one each.
        /// </summary>
        static byte[][] H264Samples()
        {
            return new[]
            {
                LengthPrefixed(new byte[] { 0x65, 0x88, 0x84, 0x00 }),
                LengthPrefixed(new byte[] { 0x41, 0x9A, 0x02 }, new byte[] { 0x41, 0x9A, 0x03, 0x04 }),
                LengthPrefixed(new byte[] { 0x65, 0x88, 0x85 }),
            };
        }

        [Fact]
        public void MovieTimesFramesAndParameterSetsComeFromTheMoov()
        {
            byte[][] samples = H264Samples();
            // In avcC, 0xE1 announces one SPS and the later byte 1 announces one PPS, each
            // followed by its 16-bit length.
            byte[] avcC = Box("avcC", new byte[] { 1, 0x42, 0, 0x1E, 0xFF, 0xE1 }, Nal(Sps), new byte[] { 1 }, Nal(Pps));
            using (var extractor = new H264DataExtractor())
            {
                // At timescale 90000 a delta of 3000 makes each frame 33.3 ms, so three frames
                // last 100 ms. The times run from the 250 ms in the free box to 350 ms. Samples 1
                // and 3 are key frames.
                Assert.True(extractor.AnalyzeMoov(Movie("avc1", avcC, 250, 90000, 3000, samples, 1, 3)));
                Assert.Equal(Created.AddMilliseconds(250), extractor.VideoStartTime);
                Assert.Equal(Created.AddMilliseconds(350), extractor.VideoEndTime);
                Assert.Equal(3u, extractor.TotalVideoFrameCount);

                H264DataExtractorBase.Frame[] frames = null;
                Assert.True(extractor.GetVideoFrame(ref frames));
                Assert.Equal(samples, frames.Select(f => f.Data));
                Assert.Equal(new[] { true, false, true }, frames.Select(f => f.IsKeyFrame));
                Assert.All(frames, f => Assert.Equal(100.0 / 3, f.Duration, 6));

                // 呼び出し側は受け取った配列を詰め直すので、次の呼び出しには影響しない
                Array.Copy(frames, 2, frames, 0, 1);
                // GetVideoFrame builds a new array, so again[0] still holds the first sample, not
                // the third one copied in above.
                H264DataExtractorBase.Frame[] again = null;
                extractor.GetVideoFrame(ref again);
                Assert.Equal(samples[0], again[0].Data);

                // The returned SPS and PPS no longer carry their 2-byte length prefixes.
                byte[] sps = null, pps = null;
                extractor.GetSPSPPS(ref sps, ref pps);
                Assert.Equal(Sps, sps);
                Assert.Equal(Pps, pps);
            }
        }

        [Fact]
        public void VideoTrackAfterASoundTrackAndSamplesSharingAChunkAreRead()
        {
            byte[][] samples = H264Samples();
            // This sound trak, which has only an hdlr of "soun", comes before the video trak, and
            // the video must still be found.
            byte[] soundTrak = Box("trak", Box("mdia", Box("hdlr", U32(0), U32(0), Encoding.ASCII.GetBytes("soun"), new byte[13])));
            // The second file puts two samples in each chunk, so the second sample must be placed
            // by adding stsz sizes onto its chunk's offset.
            foreach (byte[] movie in new[] { Movie("avc1", new byte[0], 0, 90000, 3000, samples, 1, soundTrak, new[] { 1 }),
                                             Movie("avc1", new byte[0], 0, 90000, 3000, samples, 2, new byte[0], new[] { 1 }) })
            {
                var extractor = new H264DataExtractor();
                H264DataExtractorBase.Frame[] frames = null;
                Assert.True(extractor.AnalyzeMoov(movie));
                Assert.True(extractor.GetVideoFrame(ref frames));
                Assert.Equal(samples, frames.Select(f => f.Data));
            }
        }

        [Fact]
        public void ParameterSetsCarriedInTheKeyFrameAreFoundByTheOtherFormat()
        {
            byte[][] samples = H264Samples();
            // With an empty codec box, the SPS and PPS exist only inside the first sample.
            samples[0] = LengthPrefixed(Sps, Pps, new byte[] { 0x65, 0x88, 0x84, 0x00 });
            var extractor = new H264DataExtractor();
            // A start offset of 0 ms makes VideoStartTime equal the mdhd creation time.
            Assert.True(extractor.AnalyzeMoov(Movie("avc1", new byte[0], 0, 30000, 1001, samples, 1)));
            Assert.Equal(Created, extractor.VideoStartTime);

            byte[] sps = null, pps = null;
            extractor.GetSPSPPS(ref sps, ref pps);
            // GetSPSPPS finds nothing without avcC, while GetSPSPPSOtherFormat takes the SPS and
            // PPS from the key frame's NALs.
            Assert.Null(sps);
            extractor.GetSPSPPSOtherFormat(ref sps, ref pps);
            Assert.Equal(Sps, sps);
            Assert.Equal(Pps, pps);
        }

        [Fact]
        public void H265MovieGivesVpsSpsPpsFromHvcC()
        {
            byte[] vps = { 0x40, 0x01, 0x0C }, sps = { 0x42, 0x01, 0x01 }, pps = { 0x44, 0x01, 0xC1 };
            // After 22 header bytes, the byte 3 announces three arrays. Each array is a type byte
            // with NAL type 32, 33 or 34 and the top bit set, a count of 1 and one NAL.
            byte[] hvcC = Box("hvcC", new byte[22], new byte[] { 3 },
                new byte[] { 0xA0 }, U16(1), Nal(vps), new byte[] { 0xA1 }, U16(1), Nal(sps), new byte[] { 0xA2 }, U16(1), Nal(pps));
            var extractor = new H264DataExtractor();
            Assert.True(extractor.AnalyzeMoov(Movie("hvc1", hvcC, 0, 90000, 3000, new[] { LengthPrefixed(new byte[] { 0x26, 0x01, 0xAF }) }, 1)));

            byte[] gotVps = null, gotSps = null, gotPps = null;
            extractor.GetVPSSPSPPS(ref gotVps, ref gotSps, ref gotPps);
            Assert.Equal(vps, gotVps);
            Assert.Equal(sps, gotSps);
            Assert.Equal(pps, gotPps);
        }

        [Fact]
        public void FilesWithoutMoovOrWithSamplesOutsideTheFileAreRejected()
        {
            var extractor = new H264DataExtractor();
            H264DataExtractorBase.Frame[] frames = null;
            // A file with only ftyp is rejected, and afterwards GetVideoFrame has no frames to
            // give.
            Assert.False(extractor.AnalyzeMoov(Box("ftyp", new byte[8])));
            Assert.False(extractor.GetVideoFrame(ref frames));

            byte[] movie = Movie("avc1", new byte[0], 0, 90000, 3000, H264Samples(), 1);
            // The same extractor accepts the intact file first; the corrupted copy below must then
            // make both calls fail again.
            Assert.True(extractor.AnalyzeMoov(movie));
            // stsz の最後のサンプルの大きさをファイルより大きくする
            int lastSize = Encoding.ASCII.GetString(movie).IndexOf("stsz") + 4 + 12 + 4 * 2;
            // The offset goes past "stsz", its 12 bytes of version, sample size and count, and the
            // first two sizes, landing on the third size. Setting that size to the file's length
            // puts the sample's end outside the file.
            Array.Copy(U32(movie.Length), 0, movie, lastSize, 4);
            Assert.False(extractor.AnalyzeMoov(movie));
            Assert.False(extractor.GetVideoFrame(ref frames));
        }
    }
}
