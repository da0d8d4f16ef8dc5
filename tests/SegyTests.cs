using System;
using System.Collections;
using System.IO;
using LanveRa;
using Xunit;

namespace Tests
{
    public class SegyTests
    {
        [Fact]
        public void ReadIbmFile()
        {
            string fn = SegyHelper.Write(SegyHelper.TempDir(), "ibm.sgy", 1, 6);
            SegyFile sf = new SegyFile();
            Assert.True(sf.GetFormat(fn));
            Assert.Equal(1, sf.format);
            Assert.Equal(6, sf.NtrasInFile);
            Assert.Equal(50, sf.TrasLen);
            Assert.Equal(2.0f, sf.DT);
            sf.OpenFile(fn, 0, false, 0);
            Assert.Equal(6, sf.TrasList.Count);
            Trass t = (Trass)sf.TrasList[3];
            Assert.Equal(4, (int)t.Header["Num"]);
            Assert.Equal(30 + 7 * 0.25f - 3, t.tr[7]);
        }
    }
}
