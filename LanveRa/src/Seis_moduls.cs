/*
 * Processing steps on single Trass traces read through their Header fields: moveout correction
 * with per-sample or constant velocity, muting with a linear ramp, finding where moveout stretch
 * grows large, amplitude normalisation and writing samples to a text table. Sample times are in
 * seconds, from SampleInterv in microseconds. Offsets are Distance scaled by 10 to the power
 * ScaleCoord. Moveout times come back in milliseconds.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;

namespace LanveRa
{
    public partial class Seis_moduls : UserControl
    {
        Math1 mat = new Math1();

        public Seis_moduls()
        {
            InitializeComponent();
        }




        /// <summary>
        /// Hyperbolic time sqrt(tt^2 + (ds/vel)^2) in ms, rounded: tt 0.5 s, ds 1000 and vel 2000
        /// give sqrt(0.5) s, so 707 ms.
        /// </summary>
        private int GetTimeToWithVel(float tt, float vel, float ds)
        {
            try
            {

                return (int)(0.5 + 1000 * Math.Sqrt(tt * tt + ds * ds / vel / vel));
            }
            catch (Exception)
            {
                return -1;
            }
 
        }

        /// <summary>
        /// Same time unrounded but with 0.5 ms added, so the offset cancels in differences of two
        /// results.
        /// </summary>
        private float GetTimeToWithVel_Float(float tt, float vel, float ds)
        {
            try
            {
                return (float)(0.5 + 1000 * Math.Sqrt(tt * tt + ds * ds / vel / vel));
            }
            catch (Exception)
            {
                return -1.0F;
            }

        }
        /// <summary>
        /// The velocity trace gives one velocity per sample. The computed millisecond time is turned
        /// into a source sample index with the sample interval; indexes out of range give 0.
        /// </summary>
        public Trass Nmo(Trass tra, Trass VV)
        {
            Trass tra2 = new Trass();
            try
            {

                tra2.InitFromTrass(tra);

                int c = (System.Int16)tra.Header["ScaleCoord"];

                // A ScaleCoord of -2 multiplies Distance by 0.01 before truncation to int.
                int Off = (int)((int)tra.Header["Distance"] * Math.Pow(10, c));
                int len = (System.Int16)tra.Header["TraceLength"];
                for (int i = 0; i < len; i++)
                {
                    float tt = (float)(0.001 * (System.Int16)tra.Header["SampleInterv"] * i * 1E-3f);

                    // Integer division turns ms back into a sample: 707 ms with SampleInterv 2000
                    // gives 707000/2000 = 353.
                    int x = GetTimeToWithVel(tt, VV.tr[i], Off) * 1000 / (System.Int16)tra.Header["SampleInterv"];

                    if ((x > 0) && (x < len))
                    {
                        tra2.tr[i] = tra.tr[x];
                    }
                    else
                        tra2.tr[i] = 0.0f;
                }

                return tra2;
            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Uses constant velocity v and rewrites only samples t1 to t2-1; the others keep what
        /// InitFromTrass left in tra2.
        /// </summary>
        public Trass NmoTrass(Trass tra, int t1, int t2, float v)
        {
            Trass tra2 = new Trass();
            try
            {

                tra2.InitFromTrass(tra);

                int c = (System.Int16)tra.Header["ScaleCoord"];
                int Off = (int)((int)tra.Header["Distance"] * Math.Pow(10, c));
                int len = (System.Int16)tra.Header["TraceLength"];
                for (int i = t1; i < t2; i++)
                {
                    float tt = (float)(0.001 * (System.Int16)tra.Header["SampleInterv"] * i * 1E-3f);

                    int x = GetTimeToWithVel(tt, v, Off) * 1000 / (System.Int16)tra.Header["SampleInterv"];

                    if ((x > 0) && (x < len))
                    {
                        tra2.tr[i] = tra.tr[x];
                    }
                    else
                        tra2.tr[i] = 0.0f;
                }

                return tra2;
            }
            catch (Exception)
            {
                return null;
            }

        }


        /// <summary>
        /// Zeroes samples before MuteStart - 30 and multiplies the next 30 by 0, 1/30 up to 29/30;
        /// samples from MuteStart on are kept. MuteStart 100 zeroes 0 to 69 and ramps 70 to 99.
        /// Below 30, the ramp shrinks to MuteStart samples and nothing is zeroed; errors are
        /// swallowed.
        /// </summary>
        public void Mute1(ref Trass tra)
        {
            try
            {
                int muteStart = (System.Int16)tra.Header["MuteStart"];
                if (muteStart == 0) return;
                


                int SizeGradient = 30;
                if (SizeGradient > muteStart)
                    SizeGradient = muteStart;
                float[] gradient = new float[SizeGradient];

                float dt = 1.0f/(SizeGradient);
                for (int i = 0; i < SizeGradient; i++)
                    gradient[i] = i * dt;

                int rampStart = muteStart - SizeGradient;
                if (rampStart > 0)
                {
                    for (int i = 0; i < rampStart; i++)
                    {
                        tra.tr[i] = 0.0f;

                    }

                }

                for (int i = rampStart; i < muteStart; i++)
                    tra.tr[i] *= gradient[i - rampStart];


                gradient = null;
            }
            catch (Exception)
            {
            }
        
        
        }


        /// <summary>
        /// Returns the first sample where one more sample of zero-offset time moves the moveout
        /// time by at least half a sample interval. A result of 0, whether found there or not found
        /// at all, is replaced by len-1.
        /// </summary>
        public int CountMute(Trass tra, float vel)
        {
            int k = 0;
            float dt = (float)(1E-6 * ((System.Int16)tra.Header["SampleInterv"]));
            float Delta_K = 0.5f * dt * 1000.0f;
            int s = (System.Int16)tra.Header["ScaleCoord"];

            float Off = (float)((int)tra.Header["Distance"] * Math.Pow(10, s));
            int len = (System.Int16)tra.Header["TraceLength"];
            for (int i = 0; i < len; i++)
            {
                float tt = i * dt;
                float tt1 = tt + dt;
                float t2 = GetTimeToWithVel_Float(tt, vel, Off);
                float t22 = GetTimeToWithVel_Float(tt1, vel, Off);

                if ((t22 - t2) >= Delta_K)
                {
                    k = i;
                    break;
                }
            }
            if (k == 0) k = len - 1;
            return k;
        }

        public void NormTrasArray(ref ArrayList ar, float ur)
        {

            // Trass is a reference type, since methods here return null for it, so NormTras
            // changes reach the traces in ar.
            for (int i = 0; i < ar.Count; i++)
            {
                Trass tra = (Trass)ar[i];
                NormTras(ref tra, ur);
            }

        }


        public void NormTras(ref Trass tra, float ur)
        {
            int len = (System.Int16)tra.Header["TraceLength"];
            int z = 0;
            // Each sample is multiplied by ur/max, so the value mat.maxx reports becomes ur; a max
            // of 0 gives infinities or NaN.
            float max = mat.maxx(tra.tr, ref z);
            for (int i = 0; i < len; i++)
            {
                tra.tr[i] = ur * tra.tr[i] / max;
            }
        }

        /// <summary>
        /// Writes one line per sample and one column per trace, each value 8 wide with three
        /// decimals and a trailing comma, so 1.5 becomes "   1.500,"; the file is overwritten.
        /// </summary>
        private void ListeSampes(ArrayList ar, int Start_tras, int nTras, int StartSample, int nSampl, string name)
        {

            StreamWriter sw = new StreamWriter(name, false);

            for (int i = StartSample; i < StartSample + nSampl; i++)
            {
                string s = "";
                for (int j = Start_tras; j < Start_tras + nTras; j++)
                {
                    float r = ((Trass)ar[j]).tr[i];
                    s += String.Format("{0,8:F3},", r);
                    
                }
                sw.WriteLine(s);
            }
            sw.Close();
        }

    }
}
