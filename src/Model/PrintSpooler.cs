/*
 * Clears the Windows print queues through WMI (Win32_Printer and Win32_PrintJob) by deleting
 * queued jobs, and reports progress and an outcome through the state-data handler.
 * ResetPrintSpooler drives the run. It takes a job count first. Then, for every printer, it asks
 * GetPrintJobIdsCollection for that printer's job ids and passes each id to CancelPrintJob, which
 * queries WMI again to find and delete that job. The job helpers identify a job by splitting its
 * WMI Name on commas: the first part is the printer name and the second is the job id. They match
 * the printer name without regard to case. The only shared state is one log writer.
 */
namespace BelnoBex.Model
{
    using HP.OCF.StateData;
    using HP.SupportFramework.Common.Utilities;
    using BelnoBex.Model;
    using BelnoBex.Properties;
    using BelnoBex.Utils;
    using Hp.PrintScanDoctor;
    using Hp.PrintScanDoctor.Enums;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Management;
    using System.Threading;
    using System.Windows.Forms;

    public class PrintSpooler
    {
        /// <summary>
        /// One writer is shared by every static method of the class, so entries from all calls go
        /// to the same run log.
        /// </summary>
        private static LogWriter LogWrite = new LogWriter();

        /// <summary>
        /// Resets the print spooler.
        /// </summary>
        /// <param name="mainWindowVM">The main window's view model.</param>
        /// <param name="sdHandler">The sd handler.</param>
        public static void ResetPrintSpooler(ViewModel.MainWindowVM mainWindowVM, BelnoBex.Utils.StateDataHandler sdHandler)
        {
            // Any exception from a WMI query, a job deletion or a state post ends the run in the
            // catch block, which posts a Fail result instead of rethrowing.
            try
            {
                // Blocks the calling thread for three seconds before the first query.
                Thread.Sleep(3000);
                LogWrite.AddEntry(">>>>>>>>>>>>>>>>PrintSpooler Reset START<<<<<<<<<<<<<<<<<");

                StringCollection printersColl = GetPrintersCollection();
                LogWrite.AddEntry("Printers detected: " + printersColl.Count.ToString() + ".");

                // The count covers jobs on every printer at this moment and is never taken again.
                // It sets the progress step and also decides between Repaired and NoProblemFound
                // at the end.
                int totalPrintJobs = PrintSpooler.GetPrintJobsCount();
                // Progress is spread per job across all printers: with 3 jobs each step adds a
                // third, and with 200 jobs half a percent; with 0 jobs no step is posted.
                double progressBarPercentageIncrementPerJobID = (totalPrintJobs > 0 ? (100.0 / totalPrintJobs) : 100);
                double runningPercentage = 0;

                foreach (string printerName in printersColl)
                {
                    // Job ids are read fresh for each printer, after the overall count was taken.
                    List<int> jobIdColl = PrintSpooler.GetPrintJobIdsCollection(printerName);
                    LogWrite.AddEntry("Jobs to delete for Printer: '" + printerName + "' : " + jobIdColl.Count.ToString() + ".");
                    foreach (int printJobId in jobIdColl)
                    {
                        // The returned bool is not checked, so a job that is no longer in the
                        // queue simply produces no delete and progress still advances.
                        PrintSpooler.CancelPrintJob(printerName, printJobId);
                        runningPercentage = runningPercentage + progressBarPercentageIncrementPerJobID;
                        // The cast truncates the running value: with 3 jobs the first two posts
                        // read 33 and 66.
                        sdHandler?.PostUpdateActionStatus((int)StateDataHelper.ActionsIDs.ResetPrintSpooler, StateData_ActionStatus.Mitigating, null, (int)runningPercentage, 0);
                    }
                }
                // Reached only when every job was handled without an exception, so the condensed
                // result is always Pass on this path.
                sdHandler?.PostUpdateActionStatus((int)StateDataHelper.ActionsIDs.ResetPrintSpooler, StateData_ActionStatus.Completed, null, 100, 98);
                sdHandler?.PostCondensedActionResults((int)StateDataHelper.ActionsIDs.ResetPrintSpooler, StateData_StatusResult.Pass, null, 98);
                var StatusResult = StateData_ResultId.Repaired;
                // The outcome rests on the count taken at the start: one or more jobs found means
                // Repaired, and none means NoProblemFound.
                if (totalPrintJobs == 0)
                {
                    StatusResult = StateData_ResultId.NoProblemFound;
                }
                else
                {
                    StatusResult = StateData_ResultId.Repaired;
                }
                sdHandler?.AddActionResult((int)StateDataHelper.ActionsIDs.ResetPrintSpooler, HPPTUXMLLogging.LogXMLInternalCode.A3.ToString(), mainWindowVM.Settings.getResourceTranslation("TaskName1"), StatusResult);
                sdHandler?.PostVerboseActionResults((int)StateDataHelper.ActionsIDs.ResetPrintSpooler, 98);
                LogWrite.AddEntry(">>>>>>>>>>>>>>>>PrintSpooler Reset END<<<<<<<<<<<<<<<<<");
            }
            catch (Exception ex)
            {
                // Every failure is written to the debug log (when enabled), the run log, the XML
                // error log with code A0 and the tracking agent. It is then reported as a
                // completed action with a Fail result, and the exception does not propagate.
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("exception in PrintSpooler ResetPrintSpooler(): " + Environment.NewLine + ex.ToString(), DebugLog.IndentType.None);
                }
                LogWrite.AddEntry("FATAL ERROR-" + ex.GetType().ToString() + "-Class: BelnoBex.Model.PrintSpooler: " + ex.Message);
                LogWrite.AddEntry(">>>>>>>>>>>>>>>>PrintSpooler Reset END<<<<<<<<<<<<<<<<<<<");
                HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.PrintSpooler, HPPTUXMLLogging.LogType.Error, ex.Message, ex.Message, HPPTUXMLLogging.LogXMLInternalCode.A0);
                CommonUtils.ReportingAgent.AddTracking(-1, DataReporting.InternalReportAttribute.p1, "");
                sdHandler?.PostUpdateActionStatus((int)StateDataHelper.ActionsIDs.ResetPrintSpooler, StateData_ActionStatus.Completed, null, 100, 98);
                sdHandler?.PostCondensedActionResults((int)StateDataHelper.ActionsIDs.ResetPrintSpooler, StateData_StatusResult.Fail, null, 98);
                sdHandler?.AddActionResult((int)StateDataHelper.ActionsIDs.ResetPrintSpooler, HPPTUXMLLogging.LogXMLInternalCode.A0.ToString(), mainWindowVM.Settings.getResourceTranslation("TaskName1"), StateData_ResultId.Fail);
                sdHandler?.PostVerboseActionResults((int)StateDataHelper.ActionsIDs.ResetPrintSpooler, 98);
            }
        }

        /// <summary>
        /// Returns the Name of each installed printer in WMI order, disposing each WMI object once
        /// its name is read. A printer whose Name value is null throws out of this method.
        /// </summary>
        private static StringCollection GetPrintersCollection()
        {
            StringCollection printersCollection = new StringCollection();
            using (ManagementObjectSearcher printers = new ManagementObjectSearcher("SELECT * FROM Win32_Printer"))
            using (ManagementObjectCollection printersList = printers.Get())
            {
                foreach (ManagementObject printer in printersList)
                {
                    using (printer)
                    {
                        printersCollection.Add(printer.Properties["Name"].Value.ToString());
                    }
                }
            }
            return printersCollection;
        }

        /// <summary>
        /// Returns the Document name of each job whose printer part matches printerName, ignoring
        /// case. For a job named "Office, 12" the printer part is "Office".
        /// </summary>
        public static StringCollection GetPrintJobsCollection(string printerName)
        {
            StringCollection printJobsCollection = new StringCollection();
            ManagementObjectSearcher printjobs = new ManagementObjectSearcher("SELECT * FROM Win32_PrintJob");
            foreach (ManagementObject printjob in printjobs.Get())
            {
                string jobName = printjob.Properties["Name"].Value.ToString();
                char[] splitter = { ',' };
                string theprintername = jobName.Split(splitter)[0];
                string thedocument = printjob.Properties["Document"].Value.ToString();

                if (string.Compare(theprintername, printerName, true) == 0)
                {
                    printJobsCollection.Add(thedocument);
                }

            }
            return printJobsCollection;
        }

        /// <summary>
        /// Uses the same matching as GetPrintJobsCollection but returns job ids as integers. For
        /// "Office, 12" the id part " 12" parses to 12, because Convert.ToInt32 accepts surrounding
        /// spaces. A Name with no comma makes the index 1 lookup throw.
        /// </summary>
        public static List<int> GetPrintJobIdsCollection(string printerName)
        {
            List<int> printJobIdnumsCollection = new List<int>();
            using (ManagementObjectSearcher printjobs = new ManagementObjectSearcher("SELECT * FROM Win32_PrintJob"))
            using (ManagementObjectCollection printjobsList = printjobs.Get())
            {
                foreach (ManagementObject printjob in printjobsList)
                {
                    using (printjob)
                    {
                        string jobName = printjob.Properties["Name"].Value.ToString();
                        char[] splitter = { ',' };
                        string theprintername = jobName.Split(splitter)[0];
                        string theprintjobidnum = jobName.Split(splitter)[1];
                        string thedocument = printjob.Properties["Document"].Value.ToString();

                        if (string.Compare(theprintername, printerName, true) == 0)
                        {
                            printJobIdnumsCollection.Add(System.Convert.ToInt32(theprintjobidnum));
                        }
                    }
                }
            }
            return printJobIdnumsCollection;
        }


        /// <summary>
        /// Counts jobs on all printers together, not per printer.
        /// </summary>
        public static int GetPrintJobsCount()
        {
            using (ManagementObjectSearcher printjobs = new ManagementObjectSearcher("SELECT * FROM Win32_PrintJob"))
            using (ManagementObjectCollection printjobsList = printjobs.Get())
            {
                return printjobsList.Count;
            }
        }

        /// <summary>
        /// Pauses only the first job that matches both the printer name (any case) and the id,
        /// using the WMI Pause method, and returns true. Returns false when no job matches. The id
        /// is parsed for every job examined, so one unparsable Name throws before later jobs are
        /// checked.
        /// </summary>
        public static bool PausePrintJob(string printerName, int printJobID)
        {
            bool blnSuccess = false;
            ManagementObjectSearcher printjobs = new ManagementObjectSearcher("SELECT * FROM Win32_PrintJob");
            foreach (ManagementObject printjob in printjobs.Get())
            {
                string jobName = printjob.Properties["Name"].Value.ToString();
                char[] splitter = { ',' };
                string theprintername = jobName.Split(splitter)[0];
                int theprintjobidnum = System.Convert.ToInt32(jobName.Split(splitter)[1]);
                string thedocument = printjob.Properties["Document"].Value.ToString();

                if ((string.Compare(theprintername, printerName, true) == 0) && (theprintjobidnum == printJobID))
                {
                    printjob.InvokeMethod("Pause", null);
                    blnSuccess = true;
                    break;
                }
            }
            return blnSuccess;
        }

        /// <summary>
        /// Finds the first job that matches both the printer name (any case) and the id, deletes it
        /// through WMI, reports its StatusMask to the tracking agent and returns true. Returns
        /// false if no job matches. A null Name, Document or StatusMask value throws, and
        /// ResetPrintSpooler turns that into a Fail result.
        /// </summary>
        public static bool CancelPrintJob(string printerName, int printJobID)
        {
            bool blnSuccess = false;
            using (ManagementObjectSearcher printjobs = new ManagementObjectSearcher("SELECT * FROM Win32_PrintJob"))
            using (ManagementObjectCollection printjobsList = printjobs.Get())
            {
                foreach (ManagementObject printjob in printjobsList)
                {
                    using (printjob)
                    {
                        string jobName = printjob.Properties["Name"].Value.ToString();
                        char[] splitter = { ',' };
                        string theprintername = jobName.Split(splitter)[0];
                        int theprintjobidnum = System.Convert.ToInt32(jobName.Split(splitter)[1]);
                        string thedocument = printjob.Properties["Document"].Value.ToString();
                        string statusMask = printjob.Properties["StatusMask"].Value.ToString();
                        if ((string.Compare(theprintername, printerName, true) == 0) && (theprintjobidnum == printJobID))
                        {
                            // A job whose StatusMask text is empty is not deleted, but it is still
                            // tracked and counted as a success.
                            if (!string.IsNullOrEmpty(statusMask))
                            {
                                if ((int.Parse(statusMask) != 1024) || (int.Parse(statusMask) != 32) || (int.Parse(statusMask) != 64))
                                {
                                    printjob.Delete();
                                }
                            }
                            // Tracking receives the raw StatusMask text for each matched job,
                            // whether or not it was deleted.
                            CommonUtils.ReportingAgent.AddTracking(0, DataReporting.InternalReportAttribute.p3, statusMask);
                            blnSuccess = true;
                            break;
                        }
                    }
                }
            }
            return blnSuccess;
        }


    }
}
