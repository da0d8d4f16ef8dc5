/*
 * Holds one trace: a 240-byte binary header parsed into a Hashtable keyed by field name, plus its
 * samples as floats in tr. Read, ReadHard and ReadHeadersOnly take the header from the current
 * stream position through ByteToSegyStruct, which needs arrSegyStruct filled first. They then
 * convert or skip the sample bytes according to the format code, and BlockRead and BlockReadHard
 * wrap them with a 4-byte word before and after. Write and ToByte go the other way, building the
 * header bytes with SegyStructToByte. Header values are boxed Int16 or Int32, and each (Int16)
 * cast on a key needs that key stored as a 2-byte field.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LanveRa;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using System.Reflection;

namespace LanveRa
{
    /// <summary>
    /// Длина трасы + заголовок
    /// </summary>
    public class Trass
    {
        /// <summary>
        /// Амплитуды
        /// </summary>
        public float[] tr;
        /// <summary>
        /// Шаг дискретизации
        /// </summary>
        public short h_dt;
        /// <summary>
        /// Длина трасы в отсчетах
        /// </summary>
        public short h_len;
        /// <summary>
        /// Carried over by InitFromTrass together with the header and samples.
        /// </summary>
        public bool MainTras = false;
        /// <summary>
        /// Stream offset at which the last trace's 240-byte header began, set by Read, ReadHard and
        /// ReadHeadersOnly before any bytes are consumed.
        /// </summary>
        public ulong POS;
        /// <summary>
        /// Output of Agc: the gain-balanced copy of tr, TraceLength long; tr itself is left
        /// unchanged.
        /// </summary>
        public float[] v1;
        public float[] v2;
        public float[] v3;
        public double[] d;
        public long ID;
        public short type;
        /// <summary>
        /// ByteToSegyStruct stores 4-byte fields as boxed int and the others as boxed Int16, so
        /// reading a value must use the matching cast or it throws InvalidCastException.
        /// </summary>
        public Hashtable Header = new Hashtable();
        /// <summary>
        /// Helper for the sample conversions, the block words and error logging.
        /// </summary>
        Math1 mat = new Math1();
        /// <summary>
        /// Field layout used by ByteToSegyStruct, one entry per field with name, len and StartByte;
        /// it starts empty and must be filled before any header is parsed.
        /// </summary>
        public ArrayList arrSegyStruct = new ArrayList();

        public Trass()
        {

        }

        /// <summary>
        /// Bytes a sample takes in the file: 2 in format 3, 4 otherwise
        /// </summary>
        public static int SampleSize(int format)
        {
            return format == 3 ? 2 : 4;
        }


        /// <summary>
        /// Reads one trace at the current position: 240 header bytes, then TraceLength samples of
        /// SampleSize(format) bytes each. Returns false on a short header, short data, a failed
        /// conversion or an IOException, which is logged; the stream is then left wherever reading
        /// stopped.
        /// </summary>
        public bool Read(Stream fs, int format, ArrayList Sarr)
        {
            byte[] h2 = new byte[240];
            BinaryReader br = new BinaryReader(fs);
            POS = (ulong)fs.Seek(0, SeekOrigin.Current);
            try
            {
                // Fewer than 240 bytes means the stream ended inside or before the header.
                bool ret = br.Read(h2, 0, 240) < 240;
                if (ret) return false;
                Header = ByteToSegyStruct(h2);
            }
            catch (IOException e)
            {
                mat.WriteErrorLog(e.Message);
                return false;
            }
            // A zero or negative length or interval in the file falls back to h_len or h_dt, so a
            // header with TraceLength 0 and h_len 1500 reads 1500 samples. Both are short, so the
            // fallback is boxed as Int16 and later casts still work.
            if ((Int16)Header["TraceLength"] <= 0) Header["TraceLength"] = h_len;
            if ((Int16)Header["SampleInterv"] <= 0) Header["SampleInterv"] = h_dt;
            // A sample takes 2 bytes in format 3 and 4 bytes otherwise, so a trace of 1000
            // samples takes 4000 bytes after the header (2000 in format 3).
            int[] data1 = new int[(Int16)Header["TraceLength"]];
            tr = new float[(Int16)Header["TraceLength"]];
            try
            {
                int nb = (Int16)Header["TraceLength"] * SampleSize(format);
                byte[] b1 = br.ReadBytes(nb);
                // ReadBytes returns a shorter array at end of stream instead of throwing, so this
                // length check is what catches a truncated trace.
                if (b1.Length < nb) return false;
                // The raw bytes go into the int array unchanged; for format 3 they fill only its
                // first half, since nb is TraceLength * 2.
                Buffer.BlockCopy(b1, 0, data1, 0, nb);
                // Format 1 goes through Ibm2Ieee and format 5 through Bitup_int_float; a code
                // other than 1, 3 or 5 still consumes four bytes per sample but leaves tr as
                // zeros.
                if (format == 1)
                {
                    mat.Ibm2Ieee(tr, data1, (Int16)Header["TraceLength"]);
                }
                if (format == 5)
                {
                    bool ret = mat.Bitup_int_float(data1, tr, (Int16)Header["TraceLength"]);
                    if (!ret)
                    {
                        return false;
                    }
                }
                // For format 3 the bytes the ints hold go to Bitup_int_short with the full sample
                // count, and the shorts it fills become the float amplitudes.
                if (format == 3)
                {
                    short[] data2 = new short[(Int16)Header["TraceLength"]];
                    short len = (Int16)Header["TraceLength"];
                    bool ret = mat.Bitup_int_short(data1, data2, len);
                    if (!ret)
                    {
                        return false;
                    }
                    for (int i = 0; i < (Int16)Header["TraceLength"];i += 1)
                    {
                        tr[i] = data2[i];
                    }
                    data1 = null;
                }
            }
            catch (IOException e)
            {
                mat.WriteErrorLog(e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Takes the given table by reference, so later changes to it show in this trace, and
        /// allocates a zero-filled sample array of its TraceLength.
        /// </summary>
        public void Init(Hashtable head)
        {
            Header = head;
            tr = new float[(Int16)Header["TraceLength"]];
        }
        /// <summary>
        /// Does exactly what Init does.
        /// </summary>
        public void InitNoConvert(Hashtable head)
        {
            Header = head;
            tr = new float[(Int16)Header["TraceLength"]];
        }
        /// <summary>
        /// The header table is shared by reference with the source trace while the samples get a
        /// fresh array; CopyTo throws if the source tr is longer than TraceLength.
        /// </summary>
        public void InitFromTrass(Trass trassa)
        {
            Header = trassa.Header;

            tr = new float[(Int16)Header["TraceLength"]];
            trassa.tr.CopyTo(tr, 0);
            MainTras = trassa.MainTras;
        }
        /// <summary>
        /// Returns z_int with one of its two 16-bit halves replaced by z_short in BitConverter's
        /// machine byte order: IndexShort 0 replaces bytes 0–1, any other value bytes 2–3. On a
        /// little-endian machine z_int 0x00020001 with IndexShort 0 and z_short 5 gives 0x00020005.
        /// </summary>
        public int oneShort(int z_int, int IndexShort, Int16 z_short)
        {
            Int16 v1, v2;
            byte[] b1 = System.BitConverter.GetBytes(z_int);
            v1 = System.BitConverter.ToInt16(b1, 0);
            v2 = System.BitConverter.ToInt16(b1, 2);
            if (IndexShort == 0)
            {
                v1 = z_short;
            }
            else
            {
                v2 = z_short;
            }
            byte[] c1 = BitConverter.GetBytes(v1);
            byte[] c2 = BitConverter.GetBytes(v2);
            c1.CopyTo(b1, 0);
            c2.CopyTo(b1, 2);
            int ret = System.BitConverter.ToInt32(b1, 0);
            return ret;
        }

        /// <summary>
        /// Writes the header bytes and then the samples; returns false on any exception, and since
        /// the exception text only goes into a local, the false return is the only report.
        /// </summary>
        public bool Write(Stream fs, int format)
        {
            byte[] h2 = null;
            try
            {

                BinaryWriter fs1 = new BinaryWriter(fs);

                h2 = SegyStructToByte(Header);
                fs1.Write(h2);
                // With NoConvert above zero the floats are written as they are, four little-endian
                // IEEE bytes each as BinaryWriter writes them; the key must exist as a 2-byte
                // field or the cast throws and Write returns false.
                if ((Int16)Header["NoConvert"] > 0)
                {
                    for (int i = 0; i < (Int16)Header["TraceLength"]; i++)
                    {
                        fs1.Write(tr[i]);
                    }
                    return true;

                }

                // Every format code other than 5, including 3, is written as format 1, four bytes
                // per sample from Ieee2Ibm.
                if (format != 5) format = 1;
                if (format == 1)
                {
                    uint[] data1 = new uint[(Int16)Header["TraceLength"]];


                    mat.Ieee2Ibm(data1, tr, (Int16)Header["TraceLength"]);
                    for (int i = 0; i < (Int16)Header["TraceLength"]; i++)
                    {
                        // BinaryWriter writes each uint in little-endian order.
                        fs1.Write(data1[i]);
                    }
                }
                if (format == 5)
                {
                    uint[] data1 = new uint[(Int16)Header["TraceLength"]];
                    mat.Bitup_float_uint(tr, data1, (Int16)Header["TraceLength"]);
                    for (int i = 0; i < (Int16)Header["TraceLength"]; i++)
                    {
                        fs1.Write(data1[i]);
                    }
                }
                return true;

            }
            catch (Exception ex)
            {
                string str = ex.ToString();
                return false;
            }

        }

        /// <summary>
        /// Like Read, but it reads four bytes per sample with ReadInt32 whatever the format, and
        /// has no fallback for a non-positive TraceLength; len2 and dt2 are not used. A stream
        /// ending early raises EndOfStreamException, an IOException, so it is logged and gives
        /// false.
        /// </summary>
        bool ReadHard(Stream fs, int format, int len2, int dt2)
        {
            // POS keeps the stream offset where this trace's header begins, as in Read.
            POS = (ulong)fs.Seek(0, SeekOrigin.Current);
            BinaryReader br = new BinaryReader(fs);
            byte[] h2 = new byte[240];
            try
            {
                if (br.Read(h2, 0, 240) < 240) return false;
                Header = ByteToSegyStruct(h2);
                int[] data1 = new int[(Int16)Header["TraceLength"]];
                tr = new float[(Int16)Header["TraceLength"]];
                for (int i = 0; i < (Int16)Header["TraceLength"]; i++)
                {
                    data1[i] = br.ReadInt32();
                }
                if (format == 1)
                {
                    mat.Ibm2Ieee(tr, data1, (Int16)Header["TraceLength"]);
                }
                if (format == 5)
                {
                    bool ret = mat.Bitup_int_float(data1, tr, (Int16)Header["TraceLength"]);
                    if (!ret)
                    {
                        return false;
                    }
                }
                if (format == 3)
                {
                    short[] data2 = new short[(Int16)Header["TraceLength"]];
                    // Only half the sample count goes to Bitup_int_short here: with TraceLength
                    // 1000, 4000 bytes are read and n is 500.
                    int n = (Int16)Header["TraceLength"] / 2;
                    bool ret = mat.Bitup_int_short(data1, data2, n);
                    if (!ret)
                    {
                        return false;
                    }
                    for (int i = 0; i < (Int16)Header["TraceLength"]; i += 1)
                    {
                        tr[i] = data2[i];
                    }
                }
            }
            catch (IOException e)
            {
                mat.WriteErrorLog(e.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Reads a trace framed by a 4-byte word before and after it and accepts it only when the
        /// two words, each passed through mat.BITUP, match. Those two ReadInt32 calls are outside
        /// any try, so an end of stream there throws to the caller.
        /// </summary>
        bool BlockRead(Stream fs, int format, ArrayList Sarr)
        {
            int block_a, block_b, itemp;
            BinaryReader br = new BinaryReader(fs);
            itemp = br.ReadInt32();
            block_a = mat.BITUP(itemp);
            bool ret = Read(fs, format, Sarr);
            if (!ret)
            {
                return false;
            }
            itemp = br.ReadInt32();
            block_b = mat.BITUP(itemp);
            ret = block_a != block_b;
            if (ret) return false;
            return true;
        }
        /// <summary>
        /// Same framing check as BlockRead, around ReadHard.
        /// </summary>
        bool BlockReadHard(Stream fs, int format, int len2, int dt2)
        {
            int block_a, block_b, itemp;
            BinaryReader br = new BinaryReader(fs);
            itemp = br.ReadInt32();
            block_a = mat.BITUP(itemp);
            if (!ReadHard(fs, format, len2, dt2)) return false;
            itemp = br.ReadInt32();
            block_b = mat.BITUP(itemp);
            if (block_a != block_b) return false;
            return true;
        }
        /// <summary>
        /// Gain balancing: each output sample is tr times level divided by the mean absolute
        /// amplitude of a window around it, stored in v1. Returns false only when TraceLength is
        /// zero or negative. With TraceLength 1000 and win 100 (win2 50), samples 0–50 use the
        /// first window, 51–949 the sliding ones and 950–999 the last.
        /// </summary>
        public bool Agc(int win, float level)
        {
            int ii;
            double sum, k2;
            if ((Int16)Header["TraceLength"] <= 0) return false;
            // The window is clamped to four less than the trace length, so win 2000 on a
            // 1000-sample trace becomes 996.
            if (win > (Int16)Header["TraceLength"] - 4) win = (Int16)Header["TraceLength"] - 4;
            int win2 = win / 2;
            v1 = new float[(Int16)Header["TraceLength"]];
            sum = mat.abs_summa(tr, 0, win);
            k2 = sum / win;
            // The first win2 + 1 samples share the first window's mean, since no window is centred
            // on them.
            for (ii = 0; ii < win2 + 1; ii++)
            {
                if (sum != 0)
                {
                    v1[ii] = (float)(tr[ii] * level / k2);
                }
                else
                {
                    v1[ii] = 0;
                }
            }
            for (ii = 1; ii < (Int16)Header["TraceLength"] - win; ii++)
            {
                // The running sum drops the sample leaving the window and adds the one entering,
                // so each step costs two updates instead of a full resum.
                sum = sum - (float)Math.Abs(tr[ii - 1]) + (float)Math.Abs(tr[ii + win]);
                k2 = sum / (float)win;
                // A zero mean, as in a silent stretch, gives zero output instead of a division by
                // zero.
                if (k2 != 0)
                {
                    v1[ii + win2] = (float)(tr[ii + win2] * level / k2);
                }
                else
                {
                    v1[ii + win2] = 0;
                }
            }
            // The tail samples, from the one after the last window centre, reuse the last k2 from
            // the sliding loop.
            for (ii = (Int16)Header["TraceLength"] - win + win2; ii < (Int16)Header["TraceLength"]; ii++)
            {
                if (k2 != 0)
                {
                    v1[ii] = (float)(tr[ii] * level / k2);
                }
                else
                {
                    v1[ii] = 0;
                }
            }
            return true;
        }
        /// <summary>
        /// Returns false and logs on any exception, including a TraceLength key that is missing or
        /// not Int16.
        /// </summary>
        public bool ReadHeadersOnly(Stream fs, int format)
        {
            byte[] h2 = new byte[240];
            BinaryReader br = new BinaryReader(fs);
            POS = (ulong)fs.Seek(0, SeekOrigin.Current);
            try
            {
                br.Read(h2, 0, 240);
                Header = ByteToSegyStruct(h2);
                Int16 len = (Int16)Header["TraceLength"];
                // Data is skipped as 2 (format 3) or 4 bytes per sample, so only the header is
                // parsed and the stream lands on the next trace.
                fs.Seek(len * SampleSize(format), SeekOrigin.Current);
            }
            catch (Exception e)
            {
                string str = "Trass::ReadHeadersOnly: " + e.ToString();
                mat.WriteErrorLog(str);
                return false;
            }
            return true;
        }
        public byte[] ToByte()
        {
            // Size is 240 plus 4 bytes per TraceLength sample: 1000 samples give 4240 bytes.
            int nAll = 240 + ((Int16)Header["TraceLength"]) * 4;
            byte[] ret = new byte[nAll];
            // If SegyStructToByte fails it returns null, and the CopyTo below then throws
            // NullReferenceException.
            byte[] rx = SegyStructToByte(Header);

            rx.CopyTo(ret, 0);
            int nx = 240;
            // Samples go in as IEEE floats in BitConverter byte order, with no format conversion;
            // the loop runs over tr.Length, so tr must not be longer than TraceLength.
            for (int ii = 0; ii < tr.Length; ii += 1)
            {
                byte[] rx2 = BitConverter.GetBytes(tr[ii]);
                rx2.CopyTo(ret, nx + ii * 4);
            }
            return ret;
        }



        /// <summary>
        /// Drops only the sample array; the header and v1 stay referenced.
        /// </summary>
        public void FreeArrs()
        {
            tr = null;
        }
        /// <summary>
        /// Reads a big-endian 4-byte integer at Nstart by reversing the bytes before BitConverter,
        /// which gives the right value on a little-endian machine: bytes 00 00 05 DC give 1500.
        /// </summary>
        public int ByteToInt(byte[] head, int Nstart)
        {
            int ret = 0;
            byte[] r2 = new byte[4];
            Array.Copy(head, Nstart, r2, 0, 4);
            Array.Reverse(r2);
            ret = BitConverter.ToInt32(r2, 0);
            return ret;
        }

        /// <summary>
        /// Two-byte form of ByteToInt: bytes 05 DC give 1500.
        /// </summary>
        public Int16 ByteToShort(byte[] head, int Nstart)
        {
            Int16 ret = 0;
            byte[] r2 = new byte[2];
            Array.Copy(head, Nstart, r2, 0, 2);
            Array.Reverse(r2);
            ret = BitConverter.ToInt16(r2, 0);
            return ret;
        }

        /// <summary>
        /// Inverse of ByteToShort: 1500 is written as 05 DC at Nstart.
        /// </summary>
        public void ShortToByte(byte[] head, int Nstart, Int16 z)
        {
            byte[] r2 = BitConverter.GetBytes(z);
            Array.Reverse(r2);
            Array.Copy(r2, 0, head, Nstart, r2.Length);
        }
        /// <summary>
        /// Inverse of ByteToInt, writing the four bytes most significant first.
        /// </summary>
        public void IntToByte(byte[] head, int Nstart, int z)
        {
            byte[] r2 = BitConverter.GetBytes(z);
            Array.Reverse(r2);
            Array.Copy(r2, 0, head, Nstart, r2.Length);
        }
        /// <summary>
        /// Each layout entry with len 4 becomes a boxed int and any other length a boxed Int16,
        /// read at its StartByte; duplicate names make Hashtable.Add throw ArgumentException.
        /// </summary>
        public Hashtable ByteToSegyStruct(byte[] he)
        {
            Hashtable ret = new Hashtable();
            // Application.Exit only asks the message loops to close, so the empty table is still
            // returned to the caller.
            if (arrSegyStruct.Count == 0)
            {
                MessageBox.Show("arrSegyStruct.Count ==0");
                Application.Exit();
                return ret;
            }
            for (int i = 0; i < arrSegyStruct.Count; i++)
            {
                OneSegyTraceStruct oe = (OneSegyTraceStruct)arrSegyStruct[i];
                string s1 = oe.name;

                if (oe.len == 4)
                {
                    int iv1 = ByteToInt(he, oe.StartByte);
                    ret.Add(oe.name, iv1);
                }
                else
                {
                    Int16 iv1 = ByteToShort(he, oe.StartByte);
                    ret.Add(oe.name, iv1);
                }
            }
            // SampleInterv must be in the layout as a 2-byte field; values below 10 are scaled by
            // 1000, so 4 becomes 4000.
            if ((Int16)ret["SampleInterv"] < 10) ret["SampleInterv"] = (Int16)((Int16)ret["SampleInterv"] * 1000); // Исправление дефекта в Petrel
            return ret;
        }
        /// <summary>
        /// Packs the table into 240 bytes by walking the public fields of SegyStruct through
        /// reflection, back to back from offset 0: 4 big-endian bytes for Int32 fields and 2 for
        /// the rest. Offsets follow that field order, not arrSegyStruct's StartByte; bytes past the
        /// last field stay zero, and a layout over 240 bytes makes Array.Copy throw.
        /// </summary>
        public byte[] SegyStructToByte(Hashtable head)
        {
            string s1 = "";
            byte[] ret = new byte[240];
            int n1 = 0;
            try
            {
                n1 = 0;
                FieldInfo[] fi = typeof(SegyStruct).GetFields();
                for (int i = 0; i < fi.Length; i++)
                {
                    FieldInfo oe2 = fi[i];
                    s1 = oe2.Name;
                    if (oe2.FieldType.Name == "Int32")
                    {
                        // Each SegyStruct field name must be a key in head whose value has the
                        // matching boxed type.
                        int v1 = (int)head[oe2.Name];
                        IntToByte(ret, n1, v1);
                        n1 += 4;
                    }
                    else
                    {
                        Int16 v1 = (Int16)head[s1];
                        ShortToByte(ret, n1, v1);
                        n1 += 2;
                    }
                }
            }
            catch(Exception e)
            {
                // On any failure, such as a missing key or a wrong boxed type, the reason is logged
                // and null is returned, and Write would then fail on writing a null array.
                string str = "Trass_1::SegyStructToByte: " + s1 + " " + e.ToString();
                mat.WriteErrorLog(str);
                return null;
            }
            return ret;
        }

    }
}
