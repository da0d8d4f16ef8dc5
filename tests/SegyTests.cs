/*
 * Writes SEG-Y files with SegyHelper and reads them back through SegyFile. Covered are format
 * detection, whole-file reads, single-trace reads by index, number or byte position, windowed and
 * buffered reads, the background list, saving, normalisation and the raw header bytes. Sample
 * recomputes the value MakeTrace stores, so any sample can be checked without keeping the written
 * data.
 */
using System;
using System.Collections;
using System.IO;
using LanveRa;
using Xunit;

namespace Tests
{
    public class SegyTests
    {
        static float Sample(int i, int j) { return i * 10 + j * 0.25f - 3; }

        [Fact]
        public void ReadIbmFileEveryWay()
        {
            string fn = SegyHelper.Write(SegyHelper.TempDir(), "ibm.sgy", 1, 6);
            SegyFile sf = new SegyFile();
            Assert.True(sf.GetFormat(fn));
            Assert.Equal(1, sf.format);
            Assert.Equal(6, sf.NtrasInFile);
            Assert.Equal(50, sf.TrasLen);
            // The 2000 sample interval is expected back as 2.0.
            Assert.Equal(2.0f, sf.DT);
            Assert.Equal(0, sf.GetFileType(fn));

            sf.OpenFile(fn, 0, false, 0);
            Assert.Equal(6, sf.TrasList.Count);
            Assert.Equal(Sample(3, 7), ((Trass)sf.TrasList[3]).tr[7]);
            Assert.Equal(new int[] { 1, 2, 3, 4, 5, 6 }, sf.GetLabels("Num"));
            Assert.Equal(new int[] { 100, 101, 102, 103, 104, 105 }, sf.GetLabels("CDP"));

            Assert.Equal(5, (int)sf.GetOneTraceHeader(fn, 4).Header["Num"]);
            Trass t = sf.GetOneTraceByNum(fn, 2);
            Assert.Equal(Sample(2, 49), t.tr[49]);
            // The 3600-byte file header comes first. Each trace is then 240 header bytes plus 50
            // four-byte samples, 440 in all, so the sixth trace starts at byte 5800.
            Assert.Equal(Sample(5, 1), sf.GetOneTracePos(fn, 3600 + 5 * (240 + 200)).tr[1]);

            ArrayList win = sf.GetOneTraceNum(fn, 3, 4);
            Assert.Equal(4, win.Count);
            // Four traces are expected, the first being Num 2 (index 1).
            Assert.Equal(2, (int)((Trass)win[0]).Header["Num"]);

            sf.Max_Traces = 2;
            Assert.True(sf.GetBufByTraceNum(fn, 3, false));
            // The start 3 is a zero-based index: with two traces per buffer, Num 4 and 5 are
            // expected.
            Assert.Equal(new int[] { 4, 5 }, sf.GetLabels("Num"));
            sf.Max_Traces = 10;   // a buffer longer than the file
            // The buffer must be cut at the file's end, giving all six traces rather than failing.
            Assert.True(sf.GetBufByTraceNum(fn, 0, false));
            Assert.Equal(new int[] { 1, 2, 3, 4, 5, 6 }, sf.GetLabels("Num"));
            Assert.False(sf.GetBufByTraceNum(fn, -1, false));
            // File.Open with default arguments asks for read-write access and no sharing. It
            // throws if any earlier read still holds the file open.
            File.Open(fn, FileMode.Open).Close();   // the file is free again

            SegyFile fon = new SegyFile();   // the background list in chunks of 4
            fon.Max_Traces = 4;
            // The returned position is passed back in to continue. After the first four traces
            // only two remain, starting at Num 5.
            long at = fon.OpenFile(fn, 0, true, 0);
            fon.FonTrasList.Clear();
            fon.OpenFile(fn, 0, true, at);
            Assert.Equal(2, fon.FonTrasList.Count);
            Assert.Equal(5, (int)((Trass)fon.FonTrasList[0]).Header["Num"]);

            SegyFile one = new SegyFile();
            int n = 0;
            while (one.GetOneTrace(fn)) n++;
            Assert.Equal(6, n);
            SegyFile h = new SegyFile();   // the trace whose header was read
            h.GetOneTraceHeader(fn, 4);
            Assert.True(h.GetOneTrace(fn));
            // Reading a header leaves this SegyFile positioned so that the next GetOneTrace
            // returns that same trace, index 4.
            Assert.Equal(Sample(4, 3), h.traceOne.tr[3]);
        }

        [Theory]
        [InlineData(5)]
        [InlineData(3)]
        public void EveryTraceOfEachFormatReadsBack(int format)
        {
            string fn = SegyHelper.Write(SegyHelper.TempDir(), "f.sgy", format, 5, 51);
            SegyFile sf = new SegyFile();
            sf.GetFormat(fn);
            Assert.Equal(format, sf.format);
            Assert.Equal(5, sf.NtrasInFile);
            sf.OpenFile(fn, 0, false, 0);
            Assert.Equal(5, sf.TrasList.Count);
            for (int i = 0; i < 5; i++)
            {
                Trass t = (Trass)sf.TrasList[i];
                Assert.Equal(i + 1, (int)t.Header["Num"]);
                for (int j = 0; j < 51; j++)
                {
                    float want = Sample(i, j);
                    // Format 3 holds rounded shorts, so the expected value goes through the same
                    // half-to-even Math.Round the writer used.
                    if (format == 3) want = (float)Math.Round(want);
                    Assert.Equal(want, t.tr[j]);
                }
            }
            Assert.Equal(4, (int)sf.GetOneTraceHeader(fn, 3).Header["Num"]);
            Assert.Equal(3, (int)sf.GetOneTraceByNum(fn, 2).Header["Num"]);
        }

        [Fact]
        public void SaveTracesWritesAReadableFile()
        {
            string dir = SegyHelper.TempDir();
            string fn = SegyHelper.Write(dir, "in.sgy", 3, 3);
            SegyFile sf = new SegyFile();
            sf.OpenFile(fn, 0, false, 0);
            ((Trass)sf.TrasList[1]).tr[0] = 1234.5f;
            string outName = Path.Combine(dir, "out.sgy");
            sf.SaveTraces(outName);

            SegyFile back = new SegyFile();
            back.OpenFile(outName, 0, false, 0);
            Assert.Equal(3, back.TrasList.Count);
            // The edited sample must come back unrounded. The untouched ones still carry the
            // rounding from the format-3 input.
            Assert.Equal(1234.5f, ((Trass)back.TrasList[1]).tr[0]);
            Assert.Equal(Math.Round(Sample(2, 9)), ((Trass)back.TrasList[2]).tr[9]);
        }

        [Fact]
        public void NormalisedBackgroundTracesAreSavedScaled()
        {
            string dir = SegyHelper.TempDir();
            string fn = SegyHelper.Write(dir, "in.sgy", 1, 4);
            SegyFile sf = new SegyFile();
            sf.OpenFile(fn, 0, false, 0);
            // The same file is read twice: once into TrasList and once, as background, into
            // FonTrasList.
            sf.OpenFile(fn, 0, true, 0);
            Assert.Equal(4, sf.FonTrasList.Count);
            sf.NormFile();
            string outName = Path.Combine(dir, "fon.sgy");
            sf.SaveFonTraces(outName);

            SegyFile back = new SegyFile();
            back.OpenFile(outName, 0, false, 0);
            float max = Sample(3, 49);
            Assert.Equal(1000f, ((Trass)back.TrasList[3]).tr[49], 2);
            // The largest sample of the whole file, Sample(3, 49) = 39.25, becomes 1000. Trace 1
            // scales by the same factor, so 8.25 becomes about 210.2: normalisation is across the
            // file, not per trace.
            Assert.Equal(Sample(1, 5) * 1000f / max, ((Trass)back.TrasList[1]).tr[5], 2);
        }

        [Fact]
        public void MakeBinaryHeaderTakesIntervalAndLengthFromTrace()
        {
            SegyFile sf = new SegyFile();
            sf.format = 5;
            sf.MakeBinaryHeader(SegyHelper.MakeTrace(0, 300, 4000));
            Assert.Equal(3600, sf.FileHeaderBytes.Length);
            // The interval and sample count are big-endian shorts at zero-based bytes 3216 and
            // 3220. These are the SEG-Y binary-header fields at 3217 and 3221 counted from 1.
            Assert.Equal(4000, (sf.FileHeaderBytes[3216] << 8) | sf.FileHeaderBytes[3217]);
            Assert.Equal(300, (sf.FileHeaderBytes[3220] << 8) | sf.FileHeaderBytes[3221]);
            Assert.Equal(5, sf.FileHeaderBytes[3225]);
        }

        [Fact]
        public void TraceToByteAndWriteFormat5()
        {
            Trass t = SegyHelper.MakeTrace(1, 10, 2000);
            byte[] b = t.ToByte();
            Assert.Equal(240 + 40, b.Length);
            // 240 header bytes plus 10 samples of 4 bytes. Sample 3 sits at 240 + 12 in this
            // machine's byte order.
            Assert.Equal(t.tr[3], BitConverter.ToSingle(b, 240 + 12));

            MemoryStream ms = new MemoryStream();
            Assert.True(t.Write(ms, 5));
            byte[] w = ms.ToArray();
            // Format 5 writes the same four bytes in reverse, big-endian, so reversing them back
            // gives the sample.
            byte[] s3 = new byte[] { w[240 + 15], w[240 + 14], w[240 + 13], w[240 + 12] };
            Assert.Equal(t.tr[3], BitConverter.ToSingle(s3, 0));
        }
    }
}
