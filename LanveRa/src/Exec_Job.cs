/*
 * Runs an ordered chain of jobs over one work item, as a MarshalByRefObject so callers in another
 * application domain use it by reference. Exec reads the working directory, then RunJob stamps and
 * fills each job and passes the data through every job in turn. GetProcNumber reports a processor
 * count, from a user setting or from cgs.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;


namespace LanveRa
{
    public class Exec_Job: MarshalByRefObject, IExec_Job
    {
        public MyConfid cgs = new MyConfid();
        public System.Threading.ThreadPriority prior = System.Threading.ThreadPriority.AboveNormal;
        //==========================================
        public int GetProcNumber()
        {
            int ProcCount = 0;
            //-----------------------------------------
            string szProcCount = Environment.GetEnvironmentVariable("Sv_Max_Processors", EnvironmentVariableTarget.User);
            // A missing or empty variable falls back to the cgs count; text that is not a number
            // makes Convert.ToInt32 throw, and nothing here catches that.
            if (szProcCount == null)
                ProcCount = cgs.GetProcessorNumber();
            else if (szProcCount.Length > 0)
                ProcCount = Convert.ToInt32(szProcCount);
            else
                ProcCount = cgs.GetProcessorNumber();
            //-----------------------------------------
            return ProcCount;
        }
        //==========================================
        public ArrayList Exec(WorkData wData)
        {
            try
            {
                cgs.WorkDir = Environment.GetEnvironmentVariable("Sv_WorkDir", EnvironmentVariableTarget.User);
                return RunJob(wData);
            }
            catch (Exception e)
            {
                // Any failure in the chain is logged and turns into a null result, so callers must
                // check for null.
                cgs.LogSave("Sv_Client::Exec_Job: " + e.ToString());
                return null;
            }
        }
        //==========================================
        private ArrayList RunJob(WorkData wData)
        {
            // With no jobs, the result is this empty list, not the input data.
            ArrayList res = new ArrayList();
            //---------------
            ArrayList data = wData.data;
            // Insert and RemoveAt write the filled copy back into slot j, keeping the list length
            // and order unchanged.
            for (int j = 0; j < wData.jobs.Count; j++)
            {
                JobStru oJobStru = (JobStru)wData.jobs[j];
                // The work item's ID is set before FillJobStruc, which takes the job by ref and
                // may change it.
                oJobStru.ID = wData.ID;
                cgs.FillJobStruc(ref oJobStru);
                wData.jobs.Insert(j, oJobStru);
                wData.jobs.RemoveAt(j + 1);
            }
            //---------------
            // One pass through the chain: each module takes the result of the one before it.
            if (res != null)
            {
                for (int j = 0; j < wData.jobs.Count; j++)
                {
                    JobStru oJobStru = (JobStru)wData.jobs[j];
                    data = cgs.ExecMetod(oJobStru, data);
                    // After the loop, res holds the output of the last job.
                    res = data;
                    wData.jobs.Insert(j, oJobStru);
                    wData.jobs.RemoveAt(j + 1);
                }
            }
            return res;
        }
        //==========================================
    }
}
