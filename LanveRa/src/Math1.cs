using System;
using System.IO;

namespace LanveRa
{
    /// <summary>
    /// Byte order and sample format conversions of SEG-Y words, and the small numeric routines
    /// (FFT, mean, median, peak) used by the trace and quality classes.
    /// </summary>
    public class Math1
    {
        /// <summary>
        /// Переставляет четыре байта слова (big-endian файла в little-endian машины)
        /// </summary>
        public int BITUP(int z)
        {
            byte[] b = BitConverter.GetBytes(z);
            Array.Reverse(b);
            return BitConverter.ToInt32(b, 0);
        }

        /// <summary>
        /// IBM 360 float (as read by ReadInt32 from the big-endian file) to IEEE float
        /// </summary>
        public void Ibm2Ieee(float[] to, int[] from, int n)
        {
            for (int i = 0; i < n; i++)
            {
                uint v = (uint)BITUP(from[i]);
                uint frac = v & 0x00ffffff;
                int exp = (int)((v >> 24) & 0x7f) - 64;
                double d = frac / 16777216.0 * Math.Pow(16, exp);
                if ((v & 0x80000000) != 0) d = -d;
                to[i] = (float)d;
            }
        }

        /// <summary>
        /// IEEE float to IBM 360 float, byte-swapped so that BinaryWriter.Write(uint) puts the
        /// big-endian IBM word on disk
        /// </summary>
        public void Ieee2Ibm(uint[] to, float[] from, int n)
        {
            for (int i = 0; i < n; i++)
            {
                double d = Math.Abs((double)from[i]);
                if (d == 0)
                {
                    to[i] = 0;
                    continue;
                }
                int exp = 64;
                while (d >= 1.0) { d /= 16.0; exp++; }
                while (d < 0.0625) { d *= 16.0; exp--; }
                uint frac = (uint)Math.Round(d * 16777216.0);
                if (frac > 0x00ffffff) { frac >>= 4; exp++; }
                uint v = ((uint)(exp & 0x7f) << 24) | frac;
                if (from[i] < 0) v |= 0x80000000;
                to[i] = (uint)BITUP((int)v);
            }
        }

        /// <summary>
        /// big-endian IEEE float (format 5) to float
        /// </summary>
        public bool Bitup_int_float(int[] from, float[] to, int n)
        {
            if (n > from.Length || n > to.Length) return false;
            for (int i = 0; i < n; i++)
            {
                to[i] = BitConverter.ToSingle(BitConverter.GetBytes(BITUP(from[i])), 0);
            }
            return true;
        }

        /// <summary>
        /// float to big-endian IEEE float (format 5), for BinaryWriter.Write(uint)
        /// </summary>
        public bool Bitup_float_uint(float[] from, uint[] to, int n)
        {
            if (n > from.Length || n > to.Length) return false;
            for (int i = 0; i < n; i++)
            {
                to[i] = (uint)BITUP(BitConverter.ToInt32(BitConverter.GetBytes(from[i]), 0));
            }
            return true;
        }

        /// <summary>
        /// n big-endian 16-bit samples (format 3) from the bytes the ints hold, in file order
        /// </summary>
        public bool Bitup_int_short(int[] from, short[] to, int n)
        {
            if (n * 2 > from.Length * 4 || n > to.Length) return false;
            byte[] b = new byte[from.Length * 4];
            Buffer.BlockCopy(from, 0, b, 0, b.Length);
            for (int i = 0; i < n; i++)
            {
                to[i] = (short)((b[2 * i] << 8) | b[2 * i + 1]);
            }
            return true;
        }

        /// <summary>
        /// Сумма модулей a[n1]..a[n2]
        /// </summary>
        public double abs_summa(float[] a, int n1, int n2)
        {
            double sum = 0;
            for (int i = n1; i <= n2; i++)
            {
                sum += Math.Abs(a[i]);
            }
            return sum;
        }

        /// <summary>
        /// Максимальная по модулю амплитуда, z - ее индекс
        /// </summary>
        public float maxx(float[] a, ref int z)
        {
            float max = 0;
            for (int i = 0; i < a.Length; i++)
            {
                if (Math.Abs(a[i]) > max)
                {
                    max = Math.Abs(a[i]);
                    z = i;
                }
            }
            return max;
        }

        /// <summary>
        /// Nn - ближайшая степень двойки не меньше N, Nnf - ее показатель
        /// </summary>
        public void tr2n_NOPT(ref int N, ref int Nnf, ref int Nn)
        {
            Nn = 1;
            Nnf = 0;
            while (Nn < N)
            {
                Nn *= 2;
                Nnf++;
            }
        }

        /// <summary>
        /// БПФ длины 2^m на месте; isw == 1 - сначала заполнить таблицы синусов и косинусов
        /// </summary>
        public void nlogn22(ref double[] re, ref double[] im, int m, ref double[] sinn, ref double[] coss, ref int isw)
        {
            int n = 1 << m;
            if (isw == 1)
            {
                for (int k = 0; k < n; k++)
                {
                    sinn[k] = Math.Sin(2 * Math.PI * k / n);
                    coss[k] = Math.Cos(2 * Math.PI * k / n);
                }
            }
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1) j ^= bit;
                j ^= bit;
                if (i < j)
                {
                    double t = re[i]; re[i] = re[j]; re[j] = t;
                    t = im[i]; im[i] = im[j]; im[j] = t;
                }
            }
            for (int len = 2; len <= n; len <<= 1)
            {
                int step = n / len;
                for (int i = 0; i < n; i += len)
                {
                    for (int k = 0; k < len / 2; k++)
                    {
                        double wr = coss[k * step], wi = -sinn[k * step];
                        int a = i + k, b = i + k + len / 2;
                        double tr = re[b] * wr - im[b] * wi;
                        double ti = re[b] * wi + im[b] * wr;
                        re[b] = re[a] - tr; im[b] = im[a] - ti;
                        re[a] += tr; im[a] += ti;
                    }
                }
            }
        }

        public double sredn_double(double[] a)
        {
            double sum = 0;
            for (int i = 0; i < a.Length; i++) sum += a[i];
            return sum / a.Length;
        }

        public double srednFl(float[] a)
        {
            double sum = 0;
            for (int i = 0; i < a.Length; i++) sum += a[i];
            return sum / a.Length;
        }

        public float median(float[] a)
        {
            float[] b = (float[])a.Clone();
            Array.Sort(b);
            if (b.Length % 2 == 1) return b[b.Length / 2];
            return (b[b.Length / 2 - 1] + b[b.Length / 2]) / 2;
        }

        /// <summary>
        /// запись ошибки в лог
        /// </summary>
        public void WriteErrorLog(string str)
        {
            lock (this)
            {
                string fname = Directory.GetCurrentDirectory() + "\\_ErrorLog.txt";
                StreamWriter sw = new StreamWriter(fname, true);
                sw.WriteLine(DateTime.Now.ToString() + " " + str);
                sw.Close();
            }
        }
    }
}
