/*
 * Runs the library's processing code on synthetic traces and checks the numbers that come out:
 * quality figures and the mean spectrum of a set of sine traces, NMO correction of a single spike,
 * muting, normalisation and AGC. Each test builds its traces with SegyHelper.MakeTrace and then
 * overwrites the samples, so only the header fields and lengths from the helper matter.
 */
using System;
using System.Collections;
using System.IO;
using LanveRa;
using Xunit;

namespace Tests
{
    public class ProcessingTests
    {
        /// <summary>
        /// Makes a sine of hz sampled every 0.002 s, which matches the 2000 interval given to
        /// MakeTrace, with amplitude 100. A weaker term of amplitude 5 at 1.7 rad per sample (about
        /// 135 Hz) is added on top. The trace index i shifts the phase of both, so no two traces
        /// are identical.
        /// </summary>
        static Trass Sine(int n, float hz, int i)
        {
            Trass t = SegyHelper.MakeTrace(i, (short)n, 2000);
            for (int j = 0; j < n; j++)
                t.tr[j] = (float)Math.Sin(2 * Math.PI * hz * j * 0.002 + i) * 100 + (float)Math.Sin(j * 1.7 + i) * 5;
            return t;
        }

        [Fact]
        public void QualityOfASineTraceSet()
        {
            Kachestvo k = new Kachestvo();
            for (int i = 0; i < 6; i++) k.tArr.Add(Sine(256, 30, i));
            k.par.Spec_f1 = 2;
            k.par.Spec_f2 = 150;
            k.Init2(0, 0, 2, 256, true, 2, 150);
            // The expected 512 is twice the 256 samples, and 9 is its base-2 logarithm.
            Assert.Equal(512, k.cm[8]);
            Assert.Equal(9, k.cm[9]);
            k.sigan_();
            Assert.InRange(k.MiddFreq, 25, 35);
            Assert.True(k.SignalNois > 0);
            Assert.InRange(k.Cleanness, 0.01f, 1f);

            float[] s = k.Sredn_Spetr(0, 6);
            Assert.Equal(256, s.Length);
            int peak = 0;
            for (int j = 1; j < s.Length; j++) if (s[j] > s[peak]) peak = j;
            // Bin spacing is the 500 Hz sample rate over 512 points, about 0.98 Hz. The 30 Hz sine
            // should peak near bin 31, since 31 * 500 / 512 ≈ 30.3.
            Assert.InRange(peak * 500f / 512, 28, 32);

            string fn = Path.Combine(SegyHelper.TempDir(), "q.txt");
            k.SaveQual(fn, 2000, 0, 512);
            // The second call must append to the file rather than overwrite it: four lines in all,
            // with the second call's value 2100 showing up negated on the last line.
            k.SaveQual(fn, 2100, 0, 512);
            string[] lines = File.ReadAllLines(fn);
            Assert.StartsWith("MiddFreq", lines[0]);
            Assert.Equal(4, lines.Length);
            Assert.Contains("-2100==", lines[3]);
        }

        [Fact]
        public void NmoMovesASpikeToItsZeroOffsetTime()
        {
            Seis_moduls sm = new Seis_moduls();
            Trass t = SegyHelper.MakeTrace(0, 1000, 2000);
            Array.Clear(t.tr, 0, t.tr.Length);
            t.tr[300] = 1;
            t.Header["Distance"] = 1000;
            // A spike at sample 300 is 0.6 s. With offset 1000 and velocity 2000, t0 = sqrt(0.36 -
            // 0.25) ≈ 0.332 s, which is sample 166. Only samples 164 to 168 may be non-zero.
            Trass o = sm.NmoTrass(t, 0, 1000, 2000);
            Assert.Equal(1, o.tr[166]);
            for (int j = 0; j < 1000; j++)
                if (o.tr[j] != 0) Assert.InRange(j, 164, 168);

            Trass vel = SegyHelper.MakeTrace(0, 1000, 2000);
            for (int j = 0; j < 1000; j++) vel.tr[j] = 2000;
            // A velocity trace holding 2000 at every sample must give exactly the same samples as
            // the constant-velocity call.
            Assert.Equal(o.tr, sm.Nmo(t, vel).tr);
        }

        [Fact]
        public void MuteRampsAndCountMuteFindsStretch()
        {
            Seis_moduls sm = new Seis_moduls();
            Trass t = SegyHelper.MakeTrace(0, 300, 2000);
            for (int j = 0; j < 300; j++) t.tr[j] = 1;
            t.Header["MuteStart"] = (short)40;
            sm.Mute1(ref t);
            // These expectations describe a ramp: zeros up to sample 10, a linear rise that is 0.5
            // at sample 25, and 1 from sample 40.
            Assert.Equal(0, t.tr[9]);
            Assert.Equal(0, t.tr[10]);
            Assert.Equal(0.5f, t.tr[25], 4);
            Assert.Equal(1, t.tr[40]);

            t.Header["Distance"] = 1000;
            int k = sm.CountMute(t, 2000);
            Assert.InRange(k, 143, 146);
            t.Header["Distance"] = 0;
            // At zero offset the expected result is the last sample index, 299 of 300.
            Assert.Equal(299, sm.CountMute(t, 2000));
        }

        [Fact]
        public void NormAndAgcScaleTraces()
        {
            Seis_moduls sm = new Seis_moduls();
            ArrayList ar = new ArrayList();
            ar.Add(SegyHelper.MakeTrace(1, 20, 2000));
            ar.Add(SegyHelper.MakeTrace(2, 20, 2000));
            // Each trace is expected to come out with a peak absolute value of 10, whatever its
            // own scale.
            sm.NormTrasArray(ref ar, 10);
            foreach (Trass t in ar)
            {
                float max = 0;
                foreach (float v in t.tr) max = Math.Max(max, Math.Abs(v));
                Assert.Equal(10, max, 4);
            }

            Trass a = SegyHelper.MakeTrace(0, 50, 2000);
            for (int j = 0; j < 50; j++) a.tr[j] = j < 25 ? 2 : -8;
            Assert.True(a.Agc(10, 1));
            // The raw samples differ fourfold, 2 against -8. After AGC the two ends are expected
            // to have the same magnitude, 10/11, with their signs kept.
            Assert.Equal(10f / 11, a.v1[0], 4);
            Assert.Equal(-10f / 11, a.v1[49], 4);
        }
    }
}
