// Stand-in for the PrintScanDoctor library's test runner (Hp.PrintScanDoctor.PrintScanDoctor): the print
// spooler test restarts the spooler service; the queue tests delete the jobs of one print queue through WMI.
using Hp.PrintScanDoctor.Enums;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.ServiceProcess;

namespace Hp.PrintScanDoctor
{
    public class PrintScanDoctor
    {
        /// <summary>
        /// Win32_PrintJob StatusMask bits of a job in an error state: Error, Offline, Paper Out, Blocked, User Intervention Required.
        /// </summary>
        private const uint ErrorStatusMask = 0x2 | 0x20 | 0x40 | 0x200 | 0x400;
        private static readonly TimeSpan ServiceTimeout = TimeSpan.FromSeconds(60);

        /// <summary>
        /// The names of the installed printers.
        /// </summary>
        public static List<string> GetInstalledPrintQueues()
        {
            using (var printers = new ManagementObjectSearcher("SELECT * FROM Win32_Printer"))
            {
                return printers.Get().Cast<ManagementObject>().Select(printer => (string)printer["Name"]).ToList();
            }
        }

        public PsdrTestResponse RunSingleTest(PsdrTestRequest request)
        {
            return RunTest(request.Id, null);
        }

        /// <summary>
        /// One response for each test of the list, run on the request's print queue.
        /// </summary>
        public List<PsdrTestResponse> RunMultipleTests(PsdrGroupTestRequest request)
        {
            return request.IdList.Select(id => RunTest(id, request.PrintQueueName)).ToList();
        }

        private static PsdrTestResponse RunTest(TestId id, string printQueueName)
        {
            var watch = Stopwatch.StartNew();
            var response = new PsdrTestResponse { Id = id };
            if (id == TestId.PrintSpooler)
                RestartSpooler(response);
            else
                DeleteJobs(response, printQueueName, id == TestId.QueueHealth);
            response.TimeElapsed = watch.Elapsed;
            return response;
        }

        private static void RestartSpooler(PsdrTestResponse response)
        {
            using (var spooler = new ServiceController("Spooler"))
            {
                response.DiagnoseInfo.Message = "The print spooler service is " + spooler.Status + ".";
                if (spooler.Status != ServiceControllerStatus.Running)
                {
                    response.DiagnoseInfo.Result = DiagnoseResult.FoundProblem;
                    response.DiagnoseInfo.DetectedProblemList.Add(new DetectedProblem { ProblemStr = response.DiagnoseInfo.Message });
                }
                var action = new AttemptedFixAction { ActionId = 1, ActionStr = "Restart the print spooler service" };
                try
                {
                    if (spooler.Status != ServiceControllerStatus.Stopped)
                    {
                        if (spooler.Status != ServiceControllerStatus.StopPending)
                            spooler.Stop();
                        spooler.WaitForStatus(ServiceControllerStatus.Stopped, ServiceTimeout);
                    }
                    spooler.Start();
                    spooler.WaitForStatus(ServiceControllerStatus.Running, ServiceTimeout);
                    action.Status = FixActionStatus.Succeeded;
                }
                catch (Exception ex) when (ex is InvalidOperationException || ex is System.ServiceProcess.TimeoutException)
                {
                    action.Status = FixActionStatus.Failed;
                    response.FixInfo.Message = ex.Message;
                }
                response.FixInfo.AttemptedFixActionList.Add(action);
                response.FixInfo.Result = action.Status == FixActionStatus.Succeeded ? FixResult.Fixed : FixResult.NotFixed;
            }
        }

        /// <summary>
        /// Deletes the jobs of the queue, only those in an error state when errorJobsOnly: one problem and
        /// one attempted action a job.
        /// </summary>
        private static void DeleteJobs(PsdrTestResponse response, string printQueueName, bool errorJobsOnly)
        {
            using (var printJobs = new ManagementObjectSearcher("SELECT * FROM Win32_PrintJob"))
            {
                foreach (ManagementObject job in printJobs.Get())
                {
                    // Name is "<printer>, <job id>".
                    string name = (string)job["Name"];
                    string printer = name.Substring(0, Math.Max(0, name.LastIndexOf(',')));
                    if (!string.Equals(printer, printQueueName, StringComparison.OrdinalIgnoreCase)
                        || (errorJobsOnly && (Convert.ToUInt32(job["StatusMask"]) & ErrorStatusMask) == 0))
                        continue;

                    string description = "Job " + job["JobId"] + " (" + job["Document"] + ") on " + printer + ", status " + job["JobStatus"];
                    response.DiagnoseInfo.DetectedProblemList.Add(new DetectedProblem { ProblemStr = description });
                    var action = new AttemptedFixAction { ActionId = Convert.ToInt32(job["JobId"]), ActionStr = "Delete " + description };
                    try
                    {
                        job.Delete();
                        action.Status = FixActionStatus.Succeeded;
                    }
                    catch (ManagementException ex)
                    {
                        action.Status = FixActionStatus.Failed;
                        response.FixInfo.Message = ex.Message;
                    }
                    response.FixInfo.AttemptedFixActionList.Add(action);
                }
            }
            int jobs = response.FixInfo.AttemptedFixActionList.Count;
            response.DiagnoseInfo.Result = jobs == 0 ? DiagnoseResult.NoProblem : DiagnoseResult.FoundProblem;
            response.DiagnoseInfo.Message = jobs + (errorJobsOnly ? " job(s) in an error state" : " job(s) left") + " in print queue " + printQueueName + ".";
            response.FixInfo.Result = jobs == 0 ? FixResult.NotRequired
                : response.FixInfo.AttemptedFixActionList.All(action => action.Status == FixActionStatus.Succeeded) ? FixResult.Fixed : FixResult.NotFixed;
        }
    }
}
