using System;
using System.Collections;
using LanveRa;

namespace SegyInfo
{
    // Prints the sample format, trace count, sample interval and the first trace's header of a SEG-Y file.
    class Program
    {
        static void Main(string[] args)
        {
            SegyFile sf = new SegyFile();
            sf.GetFormat(args[0]);
            Console.WriteLine("format: {0}", sf.format);
            Console.WriteLine("traces: {0}", sf.NtrasInFile);
            Console.WriteLine("samples: {0}", sf.TrasLen);
            Console.WriteLine("interval, ms: {0}", sf.DT);
            Trass t = sf.GetOneTraceByNum(args[0], 0);
            foreach (OneSegyTraceStruct f in sf.arrSegyStruct)
                Console.WriteLine("{0} = {1}", f.name, t.Header[f.name]);
        }
    }
}
