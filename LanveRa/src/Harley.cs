/*
 * Computes a forward discrete Hartley transform of a float array by recursive radix-2 splitting.
 * BPH_Forward zero-pads the input to a power of two. FHT_F then splits each block into halves with
 * rotating butterflies and recurses down to four points. FHTReOrder undoes the bit-reversed order
 * this leaves. Twiddle angles advance by recurrence (INIT_TRIG, NEXT_TRIG_POW) from a cached table
 * of sin(π/2^i), and the halves, the table and the running sine and cosine are instance fields
 * that every recursion level overwrites, so calls on one instance have to be serialized.
 */
using System;
using System.Windows.Forms;

namespace LanveRa
{
    public class Harley : UserControl
    {
        /// <summary>
        /// Releases the components container only when called through Dispose(), not from a
        /// finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

        #endregion

        System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Left and Right hold the lower and upper halves of the block being split at the current
        /// recursion level; SineTable[i] holds sin(π/2^i), so index 0 is sin π and index 1 is 1.
        /// </summary>
        double[] Left = null, Right = null, SineTable = null;
        /// <summary>
        /// Sin and Cos are the running twiddle sin(kθ) and cos(kθ); Sin0 is sin θ and Cos0 is cos θ
        /// − 1, the increments NEXT_TRIG_POW applies.
        /// </summary>
        double Sin = 0.0, Cos = 0.0, Sin0 = 0.0, Cos0 = 0.0;
        static double CONST_SQRT2 = Math.Sqrt(2);
        /// <summary>
        /// √2/2 is both sine and cosine of π/4, the twiddle for the quarter-point butterfly.
        /// </summary>
        static double CONST_SQRT_2 = CONST_SQRT2 / 2;
        //========================================================
        public Harley()
        {
            InitializeComponent();
        }
        //========================================================
        public bool Init2()
        {
            return true;
        }
        //========================================================
        public void BPH_Forward(ref float[] a)
        {
            // Padded length is the power of two just above the highest set bit: 8 gives 16 and 6
            // gives 8, so the output is always longer than the input.
            int N = Log2(a.Length) + 1;
            int s = (int)Math.Pow(2, N);
            double[] da = new double[s];
            for (int i = 0; i < a.Length; ++i)//real_part
                da[i] = a[i];
            // The table is built on the first call and again for a longer input than it covers.
            if (SineTable == null || SineTable.Length < Log2(a.Length << 2) + 1)
                CreateSineTable(a.Length);
            FHT_F(da);
            // The transform comes out in bit-reversed order and goes back to the caller, padded
            // length and natural order.
            FHTReOrder(da);
            // The caller's reference is replaced by a new array of the padded length.
            a = new float[s];
            for (int i = 0; i < s; ++i)
                a[i] = (float)da[i];
        }
        //========================================================
        int Log2(int Num)
        {
            // Returns floor(log2 Num) by counting halvings: 8 gives 3, 6 gives 2, 1 gives 0, and
            // zero returns 0.
            int i = -1;
            if (Num == 0)
                return 0;
            for (; Num > 0; Num /= 2)
                i++;
            return i;
        }
        //========================================================
        void INIT_TRIG(int LENGTH)
        {
            // For a half-block of LENGTH the step angle is θ = π/LENGTH, read from SineTable; the
            // next entry, sin(θ/2), gives cos θ − 1 as −2·sin²(θ/2), which keeps precision for
            // small θ. LENGTH 8 reads sin(π/8) and sin(π/16).
            int i1 = Log2(LENGTH);
            Sin0 = SineTable[i1];
            Cos0 = SineTable[i1 + 1];
            Cos0 = -2 * Cos0 * Cos0;
            Sin = Sin0;
            // Cos starts at cos θ, so the first butterfly pair (K = 1) uses angle θ.
            Cos = 1 + Cos0;
        }
        //========================================================
        void NEXT_TRIG_POW()
        {
            // Angle-addition recurrence: cos(a+θ) = cos a + cos a·(cos θ − 1) − sin a·sin θ, and
            // likewise for sine; the old cosine is kept because Cos is overwritten first. Rounding
            // error accumulates with each step.
            double dCosTmp = Cos;
            Cos = Cos * Cos0 - Sin * Sin0 + Cos;
            Sin = Sin * Cos0 + dCosTmp * Sin0 + Sin;
        }
        //========================================================
        void FHT_F2Butterfly(int N1, int N2, double C, double S)
        {
            double dTL, dTR, dT;
            int iTL, iTR;
            iTL = N1;
            iTR = N2;
            dTL = Left[iTL];
            dTR = Left[iTR];
            // The sum of the two halves stays in Left, and their difference, rotated by (C, S),
            // goes to Right, pairing index N1 with its mirror N2.
            Left[iTL] = dTL + (dT = Right[N1]);
            dTL -= dT;
            Left[iTR] = dTR + (dT = Right[N2]);
            dTR -= dT;
            Right[N1] = dTL * C + dTR * S;
            Right[N2] = dTL * S - dTR * C;
        }
        //========================================================
        void FHT_F(double[] Data)
        {
            double D01, D02, D11, D12;
            int H, Q, N, K;
            double dTL, dTR;

            // Four points are done directly, in bit-reversed order: Data[1] gets x0 − x1 + x2 − x3
            // (bin 2) and Data[2] gets x0 + x1 − x2 − x3 (bin 1). Recursion ends only here, so
            // Data.Length must be a power of two of at least 4.
            if ((N = Data.Length) == 4)
            {
                D01 = Data[0] + Data[2];
                D11 = Data[1] + Data[3];
                D02 = Data[0] - Data[2];
                D12 = Data[1] - Data[3];
                Data[0] = D01 + D11;
                Data[1] = D01 - D11;
                Data[2] = D02 + D12;
                Data[3] = D02 - D12;
            }
            else
            {
                N >>= 1;
                Left = Right = null;
                Left = new double[N];
                Array.Copy(Data, Left, N);
                Right = new double[N];
                Array.Copy(Data, N, Right, 0, N);
                // Indices 0 and N/2 need no rotation, so they get a plain sum and difference.
                dTL = Left[0];
                dTR = Right[0];
                Left[0] = dTL + dTR;
                Right[0] = dTL - dTR;
                dTL = Left[N >> 1];
                dTR = Right[N >> 1];
                Left[N >> 1] = dTL + dTR;
                Right[N >> 1] = dTL - dTR;
                INIT_TRIG(N);
                H = N >> 1;
                Q = H >> 1;
                // Angles Kθ and (H−K)θ = π/2 − Kθ share one sine/cosine pair with roles swapped,
                // so each recurrence step serves two butterfly pairs. For a 16-point block N = 8,
                // H = 4, Q = 2, and the loop runs once.
                for (K = 1; K < Q; K++)
                {
                    FHT_F2Butterfly(K, N - K, Cos, Sin);
                    FHT_F2Butterfly(H - K, H + K, Sin, Cos);
                    NEXT_TRIG_POW();
                }
                // Index Q sits at angle π/4, so both factors are √2/2.
                FHT_F2Butterfly(Q, N - Q, CONST_SQRT_2, CONST_SQRT_2);

                // The halves are kept in locals: the recursive calls replace the fields.
                double[] L = Left, R = Right;
                // Each half is transformed in place and copied back into its half of Data, sums
                // first, rotated differences second.
                Array.Copy(L, Data, N);
                FHT_F(L);
                Array.Copy(L, Data, N);

                Array.Copy(R, 0, Data, N, N);
                FHT_F(R);
                Array.Copy(R, 0, Data, N, N);
            }
        }
        //========================================================
        void FHT_T2Butterfly(int N1, int N2, double C, double S)
        {
            double dTL, dTR;
            int iTL, iTR;
            iTL = N1;
            iTR = N2;

            // The Right values at N1 and N2 are rotated by (C, S), then added to and subtracted
            // from the Left values at the same index.
            dTL = Right[iTL];
            dTR = Right[iTR];

            double save1 = dTL * C + dTR * S;
            double tempBack1 = Left[iTL];
            Left[iTL] = tempBack1 + save1;
            Right[iTL] = tempBack1 - save1;

            double save2 = dTL * S - dTR * C;
            double tempBack2 = Left[iTR];
            Left[iTR] = tempBack2 + save2;
            Right[iTR] = tempBack2 - save2;
        }
        //========================================================
        void FHT_T1Butterfly(int N1, int N2, double C, double S)
        {
            int iTL = N1;
            int iTR = N2;

            // With N1 equal to N2 this reduces to Right·(C+S); (1, 0) and (0, 1) both leave Right
            // unchanged, so the calls at 0 and LERP are a plain sum and difference.
            double save = Right[iTL] * C + Right[iTR] * S;
            double tempBack = Left[iTL];
            Left[iTL] = tempBack + save;
            Right[iTR] = tempBack - save;
        }
        //========================================================
        void FHT_T(double[] Data)
        {
            int iSample;
            double D01, D02, D13, D03, D04;
            double D05, D06, D15, D07, D08;
            int LERP, LERPQ;
            int SampleCount;

            double TMPD01, TMPD03, TMPD05, TMPD07;
            double TMPD02, TMPD04, TMPD06, TMPD08;

            double TMPD11, TMPD13, TMPD15, TMPD17;
            double TMPD12, TMPD14;

            // Eight samples are combined straight from pairwise sums and differences, with two of
            // the differences scaled by √2.
            if ((SampleCount = Data.Length) == 8)
            {
                TMPD07 = Data[0] - Data[1];
                TMPD05 = Data[0] + Data[1];
                TMPD08 = Data[2] - Data[3];
                TMPD06 = Data[2] + Data[3];
                TMPD03 = TMPD05 - TMPD06;
                TMPD01 = TMPD05 + TMPD06;
                TMPD02 = TMPD07 - TMPD08;
                TMPD04 = TMPD07 + TMPD08;

                TMPD11 = Data[4] + Data[5];
                TMPD12 = Data[6] + Data[7];
                TMPD13 = Data[4] - Data[5];
                TMPD14 = Data[6] - Data[7];
                TMPD15 = TMPD11 - TMPD12;
                TMPD17 = TMPD11 + TMPD12;

                //Order Results
                D15 = TMPD13 * CONST_SQRT2;
                D05 = TMPD01 - TMPD17;
                D13 = TMPD14 * CONST_SQRT2;
                D01 = TMPD01 + TMPD17;
                D07 = TMPD03 - TMPD15;
                D03 = TMPD03 + TMPD15;
                D06 = TMPD04 - D15;
                D02 = TMPD04 + D15;
                D08 = TMPD02 - D13;
                D04 = TMPD02 + D13;

                Data[0] = D01;
                Data[1] = D02;
                Data[2] = D03;
                Data[3] = D04;
                Data[4] = D05;
                Data[5] = D06;
                Data[6] = D07;
                Data[7] = D08;
            }
            else
            {
                SampleCount >>= 1; //half actual size ie 2048->1024

                Left = Right = null;
                Left = new double[SampleCount];
                Array.Copy(Data, Left, SampleCount);
                Right = new double[SampleCount];
                Array.Copy(Data, SampleCount, Right, 0, SampleCount);

                // Halves are transformed before they are combined, the reverse of FHT_F's order.
                FHT_T(Left);
                FHT_T(Right);

                INIT_TRIG(SampleCount);

                LERP = SampleCount >> 1; //  LERP2 = SampleCount/2
                LERPQ = LERP >> 1; //  LERPQ2 = LERP2/2

                for (iSample = 1; iSample < LERPQ; iSample++)
                {
                    FHT_T2Butterfly(iSample, SampleCount - iSample, Cos, Sin);
                    FHT_T2Butterfly(LERP - iSample, LERP + iSample, Sin, Cos);

                    NEXT_TRIG_POW();
                }

                FHT_T2Butterfly(LERPQ, SampleCount - LERPQ, CONST_SQRT_2, CONST_SQRT_2);

                FHT_T1Butterfly(0, 0, 1, 0);
                FHT_T1Butterfly(LERP, LERP, 0, 1);
            }
        }
        //========================================================
        int rev_next(int r, int n)
        {
            // Steps r to its bit-reversed successor by adding one from the top bit down: a bit
            // flipped to 0 carries into the next lower bit. For n = 8 the sequence from 0 is 4, 2,
            // 6, 1, 5, 3, 7.
            do
            {
                n >>= 1;
                r ^= n;
            }
            while ((r & n) == 0);
            return r;
        }
        //========================================================
        void FHTReOrder(double[] Data)
        {
            int swap1, reverse1;
            double tmp;
            int N;

            // Lengths up to 2 are already their own bit reversal.
            if ((N = Data.Length) <= 2)
                return;

            reverse1 = 0;
            for (swap1 = 1; swap1 < N; swap1++)
            {
                // reverse1 is the bit reversal of swap1, carried forward from the previous step;
                // each pair is swapped once, when the reversed index is the larger, and
                // self-reversed indices stay.
                reverse1 = rev_next(reverse1, N);
                if (reverse1 <= swap1)
                    continue;
                tmp = Data[swap1];
                Data[swap1] = Data[reverse1];
                Data[reverse1] = tmp;
            }
        }
        //========================================================
        void CreateSineTable(int Len)
        {
            int i = 0, N = 1;
            // One entry per power of two from 1 to 4·Len: Len 8 gives six entries, sin(π) to
            // sin(π/32), which covers INIT_TRIG's index log2(half-block) + 1 at the padded size.
            SineTable = new double[Log2(Len << 2) + 1];
            while (N <= (Len << 2))
            {
                SineTable[i] = (Math.Sin(System.Math.PI / N));
                N <<= 1;
                i++;
            }
        }
        //========================================================
    }
}
