/*
 * Computes quality figures for a set of seismic traces held in tArr over a time window. Init2
 * fixes the window, frequency band and transform sizes in cm and allocates sinn and coss. sigan_
 * then stacks the traces and correlates the stack with itself and with each trace. It aligns and
 * sums the cross-correlations, takes amplitude spectra of both results, and lets siganpar turn
 * them into the public figures such as MiddFreq and Cleanness. SaveQual appends those figures to a
 * text file, and Sredn_Spetr averages per-trace spectra over the same window. par and tArr must be
 * set, and Init2 called, before the others.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace LanveRa
{
    public partial class Kachestvo : UserControl
    {

        /// <summary>
        /// Source of the band edges Spec_f1 and Spec_f2; Init2 reads it outside its try block, so a
        /// null here throws out of Init2.
        /// </summary>
        public ParamView par;

        /// <summary>
        /// Work arrays sized to cm[8] by Init2 and passed by ref to mat.nlogn22 on every spectrum
        /// call.
        /// </summary>
        double[] sinn, coss;
        public int w1, w2;
        /// <summary>
        /// Sample interval in milliseconds, set by siganpar from the first trace header as
        /// SampleInterv times 0.001.
        /// </summary>
        public float dt;

        float Max_Val;
        /// <summary>
        /// Shared parameter block: 0 and 1 are the first and end sample of the window, 2 the trace
        /// count, 4 the window length, 8 and 9 the sizes from tr2n_NOPT, 10 and 11 the band edges
        /// in Hz.
        /// </summary>
        public float[] cm = new float[25];
        /// <summary>
        /// Traces analysed; every reader indexes their tr arrays from cm[0] up to cm[1], so each
        /// trace must hold that many samples.
        /// </summary>
        public ArrayList tArr = new ArrayList();
        
        /// <summary>
        /// Figures written together at the end of siganpar; they keep their previous values if it
        /// throws.
        /// </summary>
        public float MiddFreq, SignalRes, SignalResLimit, SignalNois, Cleanness, Resolution, LimitResolution, SpectrWidht;

        Math1 mat = new Math1();
        public MyConfid cgs = new MyConfid();

        int SpecTime1 = 0, SpecTime2 = 0;
        int DT = 0, TraceLen = 0;
        
        private bool FullTime = false;

        int Spec_f1 = 2, Spec_f2 = 150;

        public Kachestvo()
        {
            InitializeComponent();
        }

        private void Count(ArrayList ar)
        { 

        
        }

        public void Init2(int Time1, int Time2, int SpecDT, int len, bool ft ,int f1 ,int f2)
        {
            FullTime = ft;
            TraceLen = len;

            SpecTime1 = Time1;
            SpecTime2 = Time2;
            DT = SpecDT;

            // Integer division turns the times into sample indexes: Time1 100 and SpecDT 2 give
            // cm[0] 50. A SpecDT of 0 throws DivideByZeroException here, outside the try.
            cm[0] = SpecTime1 / DT;
            cm[1] = SpecTime2 / DT;

            // With ft set, the window spans the whole trace and Time1 and Time2 are ignored.
            if (FullTime == true)
            {
                cm[0] = 0;
                cm[1] = TraceLen;
            }

            if(cm[1]>TraceLen)
                cm[1]=TraceLen;


            cm[2] = tArr.Count;
            cm[4] = cm[1] - cm[0];

            cm[10] = par.Spec_f1;
            cm[11] = par.Spec_f2; 

            Max_Val = 0.0f;
            try
            {
                for (int i = 0; i < tArr.Count; i++)
                {
                    int z = 0;
                    float t = mat.maxx(((Trass)tArr[i]).tr, ref z);
                    if (Max_Val < t)
                        Max_Val = t;
                    
                }
                int N, Nn, Nnf;
                // N is twice the window length because the correlations built later have 2*cm[4]
                // points. tr2n_NOPT updates Nn and Nnf through ref, starting from the previous
                // cm[8] and cm[9], and the results become the transform length and the size passed
                // to nlogn22.
                N = 2 * (int)cm[4];
                Nn = (int)cm[8];
                Nnf = (int)cm[9];
                mat.tr2n_NOPT(ref N, ref Nnf, ref Nn);
                // The tables are reallocated on every call, so earlier contents are discarded.
                sinn = new double[Nn];
                coss = new double[Nn];
                cm[8] = Nn;
                cm[9] = Nnf;
            }
            catch (Exception e) 
            {
                string s = "Kachestvo::Init2-> " + e.ToString() + e.StackTrace;
                cgs.LogSave(s);
            }

        }

        /// <summary>
        /// t is the spectrum of the stack autocorrelation and s that of the summed
        /// cross-correlation, as passed by sigan_; both must reach bin k2-1.
        /// </summary>
        private void siganpar(float[] t, float[] s)
        {
            // Unboxing as Int16 needs the header value stored as Int16; an empty tArr throws here,
            // outside the try.
            dt = 0.001f * (System.Int16)((Trass)tArr[0]).Header["SampleInterv"];
            try
            {


                float df;
                // Bin width in Hz: SampleInterv 2000 gives dt 2 ms and 500 Hz, and with cm[8]
                // 1024, df is about 0.488 Hz.
                df = 1000.0f / dt;
                df /= cm[8];

                float f1, f2;
                int k1, k2;

                f1 = cm[10];
                f2 = cm[11];

                // Band edges round to the nearest bin: with df 0.488, 2 Hz gives k1 4 and 150 Hz
                // gives k2 307; bins k1 to k2-1 are used.
                k1 = (int)(f1 / df + 0.5);
                k2 = (int)(f2 / df + 0.5);
                // When the top edge lies past the spectrum, k2 is cut to s.Length and cm[11] is
                // scaled by the same ratio, so later calls keep the narrowed band.
                if (k2 > s.Length)
                { 
                    int lf2;
                    lf2 = (int)(cm[11] * s.Length / k2);
                    f2 = lf2;
                    cm[11] = lf2;

                    k2 = s.Length;
                }

                
                int j;

                j = k1;

                // f starts one step below f1 and is advanced before use, so bin k1 is weighted
                // with f1 itself rather than k1*df.
                double f = f1 - df;

                double st = 0.0;
                double s1 = 0.0;
                for (j = k1; j < k2; j++)
                {
                    f += df;
                    st += s[j];
                    s1 += s[j] * (f);
                }

                double fs = (float)(s1 / st);

                j = k1;
                s1 = 0.0;
                for (j = k1; j < k2; j++)
                {
                    s1 += s[j] * s[j];
                }
                // r is (sum s) squared over sum of s squared: two equal bins give 4/2 = 2, so r
                // counts bins of similar amplitude.
                double r = (float)(st * st / s1);

                double re = 1.0 / r;


                j = k1;
                double mx = 0.0;

                for (j = k1; j < k2; j++)
                {
                    if (mx < s[j])
                        mx = s[j];
                }

                // Sum over peak: the width in bins of a flat spectrum with the same peak and area.
                double rv = (float)(st / mx);


                j = k1;
                st = 0.0;
                for (j = k1; j < k2; j++)
                {
                    // The squared difference between the two spectra serves as noise energy.
                    double y5 = (t[j] - s[j]);
                    y5 *= y5;
                    st += y5;
                }


                double sn;
                // When the spectra are equal, st is 0 and sn is set to 0; cl below then evaluates
                // to 0 because 1/0.0 is infinity in double arithmetic.
                if (st != 0)
                {
                    sn = (float)(s1 / st);
                }
                else
                {
                    sn = 0;
                }





                // Equals sn/(sn+1): sn 4 gives 0.8, and cl approaches 1 as sn grows.
                double cl = 1.0 / (1.0 + 1.0 / sn);

                double rc = r * cl;

                double rdt = 1.0 / rc;

                MiddFreq = (float)(fs);
                SignalRes = (float)(r);
                SignalResLimit = (float)(re);
                SignalNois = (float)(sn);
                Cleanness = (float)(cl);
                Resolution = (float)(rc);
                LimitResolution = (float)(rdt);
                SpectrWidht = (float)(rv);
            }
            catch (Exception e)
            {
                string err = "Kachestvo::siganpar-> " + e.ToString() + e.StackTrace;
                cgs.LogSave(err);
            }
        }

        /// <summary>
        /// Adds the first l values of a into b, shifted so the largest absolute value lands at
        /// index l/2; values shifted past either end are dropped. Example: l 8 and peak at 2 give
        /// jbs 2 and six copies, a[0..5] into b[2..7], so a[2] reaches b[4].
        /// </summary>
        private void putzero(double[] a, ref double[] b, int l)
        {
            int i, j;
            double et, et1;
            int jas, jbs;
            try
            {

                et = a[0];
                if (et < 0) et = -et;
                for (i = 0, j = 0; i < l; i++)
                {
                    et1 = a[i];
                    if (et1 < 0) et1 = -et1;
                    // Strict comparison keeps the first index when several values share the peak.
                    if (et < et1)
                    {
                        et = et1;
                        j = i;
                    }
                }
                i = l / 2;
                if (j <= i)
                {
                    jas = 0;
                    jbs = i - j;
                    j = l - jbs;
                }
                else
                {

                    jbs = 0;
                    jas = j - i;
                    j = l - jas;
                }

                for (i = 0; i < j; i++)
                {
                    b[jbs++] += a[jas++];
                }
            }
            catch (Exception e)
            {
                string s = "Kachestvo::putzero-> " + e.ToString();
                System.Windows.Forms.MessageBox.Show(s);
            }
        }


        /// <summary>
        /// Sliding dot product b[i] = pp * sum a[i+j]*f[j] for i below lenout; a needs at least
        /// lenout + f.Length - 1 elements, otherwise the loop throws and null is returned after the
        /// message box.
        /// </summary>
        private double[] corrig(double[] a, double[] f, int lenout)
        {
            double t;

            float pp = 10.0f / 7.0f;


            int lena = a.Length;
            int lenf = f.Length;

            int lenOutPut = lena + lenf - 1;




            double[] b = new double[lenout];
            try
            {
                for (int i = 0; i < lenout; i++)
                {
                    t = 0;
                    for (int j = 0; j < lenf; j++)
                        t += a[i + j] * f[j];
                    b[i] = t * pp;
                }
            }
            catch (Exception e)
            {
                string s = "Kachestvo::corrig-> " + e.ToString();
                System.Windows.Forms.MessageBox.Show(s);
                return null;
            }
            return b;

        }

        /// <summary>
        /// Stacks all traces over the window into Pog and into the middle third of Og, whose outer
        /// thirds stay zero. corrig then yields 2*Samples lags of the stack autocorrelation: output
        /// i is lag i - Samples, so zero lag sits at index Samples.
        /// </summary>
        private double[] GetAutoCorr()
        {
            int Samples = (int)cm[4];

            double[] Og = new double[3 * Samples];
            double[] Pog = new double[Samples];
            double[] Out_Corr = null;

            try
            {
                for (int i = 0; i < Samples; i++)
                {
                    for (int j = 0; j < tArr.Count; j++)
                    {
                        // k offsets into the trace by the window start; a trace shorter than cm[0]
                        // + Samples throws, and null is returned.
                        int k = (int)(i + cm[0]);

                        Og[i + Samples] += ((Trass)tArr[j]).tr[k];
                        Pog[i] += ((Trass)tArr[j]).tr[k];
                    }
                }
                Out_Corr = corrig(Og, Pog, 2 * Samples);
                Og = null;
                Pog = null;
            }
            catch (Exception e)
            {
                string s = "Kachestvo::GetAutoCorr-> " + e.ToString();
                System.Windows.Forms.MessageBox.Show(s);
                return null;
            }

            return Out_Corr;
        }

        private double[] GetCrossCorr()
        {

            int Samples = (int)cm[4];
            // One 2*Samples block per trace, laid end to end in trace order.
            double[] Full_Out_Corr = new double[2 * Samples * tArr.Count];

            double[] Vx, Sx, Nx;


            try
            {
                Vx = new double[3 * Samples];
                Sx = new double[Samples];

                for (int i = 0; i < Samples; i++)
                {
                    for (int j = 0; j < tArr.Count; j++)
                    {
                        int k = (int)(i + cm[0]);
                        Sx[i] += ((Trass)tArr[j]).tr[k];
                    }
                }


                for (int tr = 0; tr < tArr.Count; tr++)
                {

                    // Only the middle third of Vx is rewritten for each trace; the outer thirds
                    // keep their zeros from allocation, so the padding holds across traces.
                    for (int i = 0; i < Samples; i++)
                    {
                        int k = (int)(i + cm[0]);
                        Vx[i + Samples] = ((Trass)tArr[tr]).tr[k];
                    }

                    // Correlation of this trace with the stack, zero lag at index Samples; a null
                    // from corrig makes CopyTo throw and the method return null.
                    Nx = corrig(Vx, Sx, 2 * Samples);

                    Nx.CopyTo(Full_Out_Corr, tr * 2 * Samples);
                    Nx = null;
                }
                Vx = null;
                Sx = null;
            }
            catch (Exception e)
            {
                string s = "Kachestvo::GetCrossCorr-> " + e.ToString();
                System.Windows.Forms.MessageBox.Show(s);
                return null;
            }


            return Full_Out_Corr;

        }


        /// <summary>
        /// Adds each trace block from GetCrossCorr into out1, with its peak moved to the centre by
        /// putzero, so traces with different time shifts reinforce. A null input throws in
        /// Array.Copy and null is returned; an empty tArr gives all zeros.
        /// </summary>
        private double[] GetSummCrossCorr(double[] Crosscorr)
        {

            int Samples = (int)(2.0 * cm[4]);
            double[] Nx = new double[Samples];
            double[] out1 = new double[Samples];

            try
            {
                for (int j = 0; j < tArr.Count; j++)
                {

                    Array.Copy(Crosscorr, j * Samples, Nx, 0, Samples);
                    putzero(Nx, ref out1, Samples);
                }
                Nx = null;
            }
            catch (Exception e)
            {
                string s = "Kachestvo::GetSummCrossCorr-> " + e.ToString();
                System.Windows.Forms.MessageBox.Show(s);
                return null;
            }
            return out1;
        
        }

        public void sigan_()
        {
            try
            {
                double[] Daut = GetAutoCorr();
                double[] Dcross = GetCrossCorr();
                double[] Dsumcross = GetSummCrossCorr(Dcross);
                // nn is passed by ref and rewritten by spectrWin: the starting 3 makes the first
                // call hand isw 1 to nlogn22, and the second hands 0 unless nn is 3 again.
                int nn = 3;
                int Num_Os = (int)cm[8];
                float[] s1 = new float[Num_Os];
                float[] s2 = new float[Num_Os];

                // Return codes are not checked, so a correlation that spectrWin rejects leaves its
                // spectrum array all zero.
                spectrWin(Daut, ref s1, cm, ref sinn, ref coss, ref nn);
                spectrWin(Dsumcross, ref s2, cm, ref sinn, ref coss, ref nn);

                siganpar(s1, s2);
                s2 = null;
                s1 = null;
                Daut = null;
                Dcross = null;
                Dsumcross = null;
            }
            catch(Exception e)
            {
                cgs.LogSave("Kachestvo::sigan: " + e.ToString() + e.StackTrace);
            }

        }

        /// <summary>
        /// Averages amplitude spectra of traces n1 to n2-1; a trace with zero mean adds nothing.
        /// Only the first half of each spectrum is kept.
        /// </summary>
        public float[] Sredn_Spetr(int n1, int n2)
        {

            // Each window is zero-padded to cm[8] inside spectrWin_Float; with n2 <= n1 the loop
            // is skipped and zeros are returned.
            int Samples = (int)cm[8];
            int nn = (n2 - n1);
            float[] S = new float[Samples];
            float[] S1 = new float[Samples / 2];
            int Samples2 = (int)cm[4];

            float[] tra = new float[Samples2];

            int nn1 = 3;

            for (int i = n1; i < n2; i++)
            {
                Trass Tr = ((Trass)tArr[i]);

                for (int j = 0, k = (int)cm[0]; k < (int)cm[1]; j++, k++)
                {
                    tra[j] = Tr.tr[k];
                }

                // S is reused across traces, so clearing it on a rejected trace stops the previous
                // spectrum from being added twice.
                if (spectrWin_Float(tra, ref S, cm, ref sinn, ref coss, ref nn1) != 0) Array.Clear(S, 0, S.Length);


                for (int k = 0; k < S.Length / 2; k++)
                {
                    // Dividing each term by nn builds the mean as it goes: three traces each add a
                    // third of their amplitude.
                    S1[k] += (S[k] / nn);
                }

            }

            S = null;
            tra = null;

            return S1;
        
        }


        /// <summary>
        /// Scales so the largest value becomes 1000: [2, 5, -1] gives [400, 1000, -200]. The
        /// maximum is signed, not absolute, and an empty array throws at ar[0].
        /// </summary>
        private float[] DoubleArrayToFloat(double[] ar)
        {
            int Len = ar.Length;
            float[] temp = new float[Len];
            double Max = ar[0];
            for (int j = 0; j < Len; j++)
            {
                if (Max < ar[j])
                    Max = ar[j];
            }

            for (int j = 0; j < Len; j++)
            {
                temp[j] = (float)(1000 * ar[j] / Max);
            }

            return temp;
        
        }
        /// <summary>
        /// Appends one line of the current figures to the file, writing the column header first
        /// only when the file is empty; exceptions are caught and their text is kept in s1 only.
        /// </summary>
        public void SaveQual(string name, int vel, int t1, int t2)
        {
            StreamWriter sw;
            string s,s1;
            try
            {
                sw = new StreamWriter(name, true);

                if (sw.BaseStream.Length == 0)
                {
                    s = "MiddFreq SignalRes   SignalResLimit  SignalNois  Cleanness   Resolution  LimitResolution SpectrWidht\n\n";
                    sw.Write(s);
                }
                // Arguments 9 and 10 are t1 and t2, right-aligned in 4 columns, and 0 is vel; 1 to
                // 8 are the figures with two decimals in 6 columns. t1 100, t2 500 and vel 2000
                // start the line as " 100- 500-2000==".
                s = "{9,4:D}-{10,4:D}-{0}== {1,6:F2} {2,6:F2} {3,6:F2} {4,6:F2} {5,6:F2} {6,6:F2} {7,6:F2} {8,6:F2} \n";

                s = String.Format(s, vel,MiddFreq, SignalRes, SignalResLimit, SignalNois,  Cleanness,  Resolution, LimitResolution, SpectrWidht, t1, t2);

            sw.Write(s);
            sw.Close();



            }
            catch (Exception e)
            { s1 = e.ToString(); }

        }

        /// <summary>
        /// Returns -1 without touching out3 when mat.sredn_double(inn) is exactly 0. Otherwise it
        /// zero-pads inn to cm[8] points, transforms it with nlogn22 using cm[9], writes sqrt(re^2
        /// + im^2) of the two arrays into out3[0..cm[8]-1], and returns 0.
        /// </summary>
        public int spectrWin(double[] inn, ref float[] out3, float[] cm, ref double[] sinn, ref double[] coss, ref int isw)
        {

            // isw 3 becomes 1 and any other value 0 before it reaches nlogn22.
            if (isw == 3)
            {
                isw = 1;
            }
            else
            {
                isw = 0;
            }

            double xx = mat.sredn_double(inn);

            if (xx == 0)
            {
                return -1;
            }


            int Samples = (int)cm[8];


            double[] Temp = new double[Samples];
            // Throws if inn is longer than cm[8]; out3 must also hold cm[8] values.
            inn.CopyTo(Temp, 0);
            int j = inn.Length;
            double[] out2 = new double[Temp.Length];
            Samples = (int)cm[9];
            mat.nlogn22(ref Temp, ref out2, Samples, ref sinn, ref coss, ref isw);

            for (j = 0; j < (int)cm[8]; j++)
            {
                double z = Temp[j] * Temp[j] + out2[j] * out2[j];
                out3[j] = (float)Math.Sqrt(z);
            }

            out2 = null;
            Temp = null;

            return 0;
        } //spectrWin(double[] inn, ref float[] out3, float[] cm, ref double[] sinn, ref double[] coss, ref int isw)

        /// <summary>
        /// Same steps as spectrWin for float input, with mat.srednFl deciding the -1 return.
        /// </summary>
        public int spectrWin_Float(float[] inn, ref float[] out3, float[] cm, ref double[] sinn, ref double[] coss, ref int isw)
        {

            if (isw == 3)
            {
                isw = 1;
            }
            else
            {
                isw = 0;
            }

            double xx = mat.srednFl(inn);

            if (xx == 0)
            {
                return -1;
            }


            int Samples = (int)cm[8];


            double[] Temp = new double[Samples];
            inn.CopyTo(Temp, 0);
            int j = inn.Length;
            double[] out2 = new double[Temp.Length];
            Samples = (int)cm[9];
            mat.nlogn22(ref Temp, ref out2, Samples, ref sinn, ref coss, ref isw);

            for (j = 0; j < (int)cm[8]; j++)
            {
                double z = Temp[j] * Temp[j] + out2[j] * out2[j];
                out3[j] = (float)Math.Sqrt(z);
            }

            out2 = null;
            Temp = null;

            return 0;
        }

    }
}
