/*
 * AddStep and DoubleAll are module classes compiled into the test assembly. ConfWithModules copies
 * that assembly into a temporary UpdateFolder, where MyConfid finds the modules by class name. The
 * tests check listing, filling default parameters, creating and running an instance, and reading
 * the limit. They also check that Exec_Job passes data through a two-module chain once. A final
 * test compares the Hartley transform with a direct sum over the input zero-padded to a power of
 * two.
 */
using System;
using System.Collections;
using System.IO;
using LanveRa;
using Xunit;

namespace Tests
{
    // Processing modules as the caller puts them beside the executable: found by class name,
    // GetDefaultParam, Initt, InitParam and Execut.
    public class AddStep
    {
        /// <summary>
        /// Set from the first parameter by InitParam. While it is still 0, Execut returns null on
        /// any input.
        /// </summary>
        int limit;
        /// <summary>
        /// Static and shared by every AddStep instance, so the chain test clears it before running.
        /// </summary>
        public static ArrayList Seen = new ArrayList();
        public ArrayList GetDefaultParam(ArrayList a)
        {
            FormParam2 p = new FormParam2();
            p.ModuleName = "AddStep";
            p.ParamName = "c_Limit";
            p.ParamValue = "3";
            a.Add(p);
            return a;
        }
        public void Initt(string workDir, string project, string job, string n, string id) { }
        public void InitParam(ArrayList par) { limit = Convert.ToInt32(((FormParam2)par[0]).ParamValue); }
        public ArrayList Execut(ArrayList data)
        {
            Seen.Add(data.Count);
            // Null ends the chain, and DoubleAll passes the null on unchanged.
            if (data.Count >= limit) return null;
            // Appends count + 1, so [] becomes [1].
            data.Add(data.Count + 1);
            return data;
        }
    }

    public class DoubleAll
    {
        public ArrayList GetDefaultParam(ArrayList a) { return a; }
        public void Initt(string workDir, string project, string job, string n, string id) { }
        public void InitParam(ArrayList par) { }
        public ArrayList Execut(ArrayList data)
        {
            if (data == null) return null;
            ArrayList r = new ArrayList();
            foreach (int v in data) r.Add(v * 2);
            return r;
        }
    }

    public class ModuleTests
    {
        static MyConfid ConfWithModules()
        {
            string dir = SegyHelper.TempDir();
            // Copied under the name Tests.dll, which is why FillParamForTree reports LibName
            // "Tests".
            File.Copy(typeof(AddStep).Assembly.Location, Path.Combine(dir, "Tests.dll"));
            MyConfid c = new MyConfid();
            c.UpdateFolder = dir;
            return c;
        }

        static JobStru Job(string name)
        {
            JobStru j = new JobStru();
            j.Name = name;
            return j;
        }

        [Fact]
        public void ModuleIsListedFilledAndRun()
        {
            MyConfid c = ConfWithModules();
            ArrayList names = c.GetModuleNames();
            Assert.Contains("AddStep", names.ToArray());
            Assert.Contains("DoubleAll", names.ToArray());

            JobStru j = Job("AddStep");
            Assert.True(c.FillParamForTree(ref j));
            Assert.Equal("Tests", j.LibName);
            Assert.Equal("3", ((FormParam2)j.par[0]).ParamValue);

            // Clearing obj makes FillJobStruc create the instance itself.
            j.obj = null;
            Assert.True(c.FillJobStruc(ref j));
            Assert.NotNull(j.obj);
            // [1] comes back only if InitParam has set the limit to 3. With limit 0 the call would
            // return null.
            ArrayList r = c.ExecMetod(j, new ArrayList());
            Assert.Equal(new object[] { 1 }, r.ToArray());

            WorkData w = new WorkData();
            w.jobs = new ArrayList();
            w.jobs.Add(Job("FromBase"));
            w.jobs.Add(j);
            // The limit is taken from the AddStep job even though a FromBase job comes first.
            Assert.Equal("3", c.GetLimitFromParam(w));
        }

        [Fact]
        public void JobChainRunsOnceOverTheData()
        {
            Exec_Job e = new Exec_Job();
            e.cgs = ConfWithModules();
            JobStru a = Job("AddStep");
            e.cgs.FillParamForTree(ref a);
            a.obj = null;
            WorkData w = new WorkData();
            w.ID = 7;
            w.data = new ArrayList();
            w.jobs = new ArrayList();
            JobStru d = Job("DoubleAll");
            e.cgs.FillParamForTree(ref d);   // no parameters: an empty list
            d.obj = null;
            w.jobs.Add(a);
            w.jobs.Add(d);
            AddStep.Seen.Clear();
            MessageBoxes mb = new MessageBoxes();
            ArrayList r = e.Exec(w);
            mb.Dispose();
            Assert.Empty(mb.Texts);
            // AddStep: [] -> [1]; DoubleAll -> [2]
            Assert.Equal(new object[] { 2 }, r.ToArray());
            // A Seen of [0] shows AddStep ran once, on the empty list, and was not repeated.
            Assert.Equal(new object[] { 0 }, AddStep.Seen.ToArray());
        }

        [Fact]
        public void HartleyTransformEqualsDirectSum()
        {
            Harley hr = new Harley();   // one transform, a longer input after a shorter one
            foreach (int n in new int[] { 4, 16 })
            {
                float[] a = new float[n];
                for (int i = 0; i < n; i++) a[i] = (float)Math.Sin(i * 0.7) * 10 + i;
                float[] x = (float[])a.Clone();
                hr.BPH_Forward(ref a);
                // s is the smallest power of two strictly above n: n = 4 gives 8 and n = 16 gives
                // 32.
                int s = 1;
                while (s <= n) s *= 2;
                Assert.Equal(s, a.Length);
                for (int k = 0; k < s; k++)
                {
                    double h = 0;
                    for (int i = 0; i < n; i++)
                        h += x[i] * (Math.Cos(2 * Math.PI * i * k / s) + Math.Sin(2 * Math.PI * i * k / s));
                    Assert.Equal(h, a[k], 2);
                }
            }
        }
    }
}
