/*
 * Makes unique temp folders, zero-filled header tables and traces whose every sample is a known
 * function of trace and sample index. It writes them to SEG-Y files so the readers can be checked
 * value by value. Formats 1 and 5 go through SegyFile.SaveTraces. Format 3 reuses the library's
 * binary and trace headers but writes the samples itself.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using LanveRa;

namespace Tests
{
    // Builds SEG-Y files for the tests through the library's own writer.
    static class SegyHelper
    {
        public static string TempDir()
        {
            // Each call gets a fresh GUID-named folder, so tests do not share files. The folder is
            // never removed.
            string d = Path.Combine(Path.GetTempPath(), "lanvera_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }

        public static Hashtable Header(short len, short dt)
        {
            Hashtable h = new Hashtable();
            // Each SegyStruct field starts as a zero of its own type, int or else short. The later
            // unboxing casts such as (int)Header["Num"] need the boxed type to match exactly.
            foreach (FieldInfo f in typeof(SegyStruct).GetFields())
                h[f.Name] = f.FieldType == typeof(int) ? (object)0 : (object)(short)0;
            h["TraceLength"] = len;
            h["SampleInterv"] = dt;
            return h;
        }

        // trace i: header field Num = i + 1, CDP = 100 + i, Xbin = 10 + i / 2, samples i * 10 + j * 0.25
        public static Trass MakeTrace(int i, short len, short dt)
        {
            Trass t = new Trass();
            t.Init(Header(len, dt));
            t.Header["Num"] = i + 1;
            t.Header["CDP"] = 100 + i;
            t.Header["Xbin"] = (short)(10 + i / 2);
            t.Header["Ybin"] = (short)(20 + i % 2);
            // The samples also carry a -3 offset, so trace 2, sample 4 holds 20 + 1 - 3 = 18. Ybin
            // alternates between 20 and 21.
            for (int j = 0; j < len; j++) t.tr[j] = i * 10 + j * 0.25f - 3;
            return t;
        }

        // format 1 (IBM) or 5 (IEEE): SaveTraces; format 3 written by hand as big-endian shorts
        public static string Write(string dir, string name, int format, int ntras, short len = 50, short dt = 2000)
        {
            string fn = Path.Combine(dir, name);
            SegyFile sf = new SegyFile();
            sf.TrasList = new ArrayList();
            for (int i = 0; i < ntras; i++) sf.TrasList.Add(MakeTrace(i, len, dt));
            // For format 3 the header is built as format 1. Then index 3225 is overwritten with 3;
            // this is the low byte of the big-endian format code at SEG-Y binary-header bytes
            // 3225-3226 (counted from 1).
            sf.format = format == 3 ? 1 : format;
            if (format != 3)
            {
                sf.SaveTraces(fn);
                return fn;
            }
            sf.MakeBinaryHeader((Trass)sf.TrasList[0]);
            sf.FileHeaderBytes[3225] = 3;
            using (BinaryWriter bw = new BinaryWriter(File.Create(fn)))
            {
                bw.Write(sf.FileHeaderBytes);
                foreach (Trass t in sf.TrasList)
                {
                    bw.Write(t.SegyStructToByte(t.Header));
                    foreach (float v in t.tr)
                    {
                        // Math.Round rounds halves to even, so -2.5 becomes -2. Each short is
                        // written high byte first, as SEG-Y is big-endian.
                        short s = (short)Math.Round(v);
                        bw.Write((byte)(s >> 8));
                        bw.Write((byte)s);
                    }
                }
            }
            return fn;
        }
    }
}
