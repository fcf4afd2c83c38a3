/*
 * Resets printing through the PrintScanDoctor library instead of WMI. ResetPrintSpooler first runs
 * the spooler-service test, then runs the queue-health and job-recovery tests on every installed
 * print queue, folds each response into one outcome, and posts progress and results through the
 * state-data handler. CancelPrintJob and ResetPrintSpoolerService run the tests, write each
 * response to the debug log through ParseResponse, and send each attempted fix action's status to
 * the tracking agent. PSDRAssemblyLoader preloads four library files from the probing folder named
 * in the application config. It then registers a resolver that answers later load requests for
 * those assemblies by simple name.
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
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;
    using System.Xml.Linq;

    public class PrintSpoolerPSDR
    {
        private static LogWriter LogWrite = new LogWriter();

        /// <summary>
        /// Follows the same reporting contract as PrintSpooler.ResetPrintSpooler, but progress
        /// moves per print queue and the outcome comes from the test responses rather than from a
        /// job count. The spooler-service response is logged but does not feed the outcome.
        /// </summary>
        public static void ResetPrintSpooler(ViewModel.MainWindowVM mainWindowVM, BelnoBex.Utils.StateDataHandler sdHandler)
        {
            try
            {
                // Blocks the calling thread for three seconds before any work.
                Thread.Sleep(3000);
                LogWrite.AddEntry(">>>>>>>>>>>>>>>>PrintSpooler Reset START<<<<<<<<<<<<<<<<<");

                // The queue names come from PrintScanDoctor rather than WMI. An empty list skips
                // the loop and leaves the outcome at NoProblemFound.
                var printerNamesColl = PrintScanDoctor.GetInstalledPrintQueues();
                LogWrite.AddEntry("Printers detected: " + printerNamesColl.Count.ToString() + ".");

                var printerCount = printerNamesColl.Count;
                // Uses integer division. 3 queues give steps of 33 and a last loop post of 99. 7
                // queues give 14 and 98. More than 100 queues give 0, so progress stays at 0 until
                // the Completed post sets 100.
                var progressBarPercentageIncrementPerPrinter = (printerCount > 0 ? (100 / printerCount) : 100);
                var runningPercentage = 0;
                // Starts as NoProblemFound and can move to Repaired or Fail, and from Repaired to
                // Fail; it never moves back for the rest of the run.
                var StatusResult = StateData_ResultId.NoProblemFound;
                DebugLog.LogDebugMessage("============================================================ PSDR CLEAN UP START ============================================================ ", DebugLog.IndentType.None);

                // restart spooler service first!
                ResetPrintSpoolerService();

                DebugLog.LogDebugMessage("/////////////////////////// PSDR Printers detected: " + printerNamesColl.Count.ToString() + "\n", DebugLog.IndentType.None);
                // Numbers the queues only for the debug log.
                var count = 0;
                foreach (var printerName in printerNamesColl)
                {
                    DebugLog.LogDebugMessage($"+++++++++++++++++++++++++++++++++ PSDR Printer {count} : " + printerName + "+++++++++++++++++++++++++++++++++", DebugLog.IndentType.None);
          
                    // Both tests run for this queue alone, selected by its name, and their
                    // responses come back as one list.
                    var responseItemsList = PrintSpoolerPSDR.CancelPrintJob(new List<TestId>() { TestId.QueueHealth, TestId.PrintJobRecoveryService }, printerName);
                    runningPercentage = runningPercentage + progressBarPercentageIncrementPerPrinter;
                    // Progress is posted once the queue's tests have returned, before their
                    // responses are read.
                    sdHandler?.PostUpdateActionStatus((int)StateDataHelper.ActionsIDs.ResetPrintSpooler, StateData_ActionStatus.Mitigating, null, runningPercentage, 0);
                    foreach (PsdrTestResponse tr in responseItemsList)
                    {
                        // A fix that failed marks the whole run Fail and logs its error. Otherwise any
                        // response that is null or not NoProblem marks the run Repaired, including
                        // diagnose results other than FoundProblem.
                        if (tr != null && tr.FixInfo.Result == FixResult.NotFixed)
                        {
                            StatusResult = StateData_ResultId.Fail;
                            // One error entry is written per unfixed response, so a single queue
                            // can add several. Each entry holds the diagnose and fix messages
                            // joined by a space, plus the full ParseResponse text.
                            HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.PrintSpooler, HPPTUXMLLogging.LogType.Error, tr.DiagnoseInfo.Message + " " + tr.FixInfo.Message, PrintSpoolerPSDR.ParseResponse(tr), HPPTUXMLLogging.LogXMLInternalCode.A0);
                        }
                        else if (tr != null && tr.DiagnoseInfo.Result == DiagnoseResult.NoProblem && StatusResult == StateData_ResultId.NoProblemFound)
                        {
                            StatusResult = StateData_ResultId.NoProblemFound;
                        }
                        else if (StatusResult != StateData_ResultId.Fail)
                        {
                            // For example, a queue that answers NoProblem and then FoundProblem
                            // with a fix result other than NotFixed ends as Repaired. Any later
                            // NotFixed, on any queue, turns the run to Fail.
                            StatusResult = StateData_ResultId.Repaired;
                        }
                        
                    }
                    DebugLog.LogDebugMessage($"+++++++++++++++++++++++++++++++++ END PSDR Printer {count} : " + printerName + "+++++++++++++++++++++++++++++++++ \n", DebugLog.IndentType.None);
                    count = count + 1;
                }
                DebugLog.LogDebugMessage("============================================================ PSDR CLEAN UP END ============================================================ ", DebugLog.IndentType.None);
                // A Pass result is posted unless a queue test failed to fix what it found.
                sdHandler?.PostUpdateActionStatus((int)StateDataHelper.ActionsIDs.ResetPrintSpooler, StateData_ActionStatus.Completed, null, 100, 98);
                // Only the condensed result reflects Fail; the status post above says Completed at
                // 100 either way. The detailed result carries StatusResult as is, so it stays
                // NoProblemFound when every response was NoProblem or no queue was found.
                sdHandler?.PostCondensedActionResults((int)StateDataHelper.ActionsIDs.ResetPrintSpooler, StatusResult == StateData_ResultId.Fail ? StateData_StatusResult.Fail : StateData_StatusResult.Pass, null, 98);
                sdHandler?.AddActionResult((int)StateDataHelper.ActionsIDs.ResetPrintSpooler, HPPTUXMLLogging.LogXMLInternalCode.A3.ToString(), mainWindowVM.Settings.getResourceTranslation("TaskName1"), StatusResult);
                sdHandler?.PostVerboseActionResults((int)StateDataHelper.ActionsIDs.ResetPrintSpooler, 98);
                LogWrite.AddEntry(">>>>>>>>>>>>>>>>PrintSpooler Reset END<<<<<<<<<<<<<<<<<");
            }
            catch (Exception ex)
            {
                // Any exception, including one from the spooler-service test, ends here. It is
                // logged in the same places as in PrintSpooler, and a Fail result is posted
                // whatever StatusResult held.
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
        /// Runs the tests in idList as one group request for a single queue and returns
        /// PrintScanDoctor's response list unchanged. Here the list is only logged and tracked. The
        /// queue name is passed through as given, empty by default.
        /// </summary>
        public static List<PsdrTestResponse> CancelPrintJob(List<TestId> idList, string printQueueName = "", string serialNumber = "")
        {
            PsdrGroupTestRequest request = new PsdrGroupTestRequest()
            {
                Id = GroupTestId.AvailabilityAndPquallyDriver,
                IdList = idList,
                PrintQueueName = printQueueName,
            };
            PrintScanDoctor psdr = new PrintScanDoctor();
            var responseList = psdr.RunMultipleTests(request);
            
            // Reads Count directly, so a null list from RunMultipleTests throws here.
            DebugLog.LogDebugMessage("--- Item responseList count: " + responseList.Count.ToString() + " ", DebugLog.IndentType.None);
            var responseIndex = 0;
            foreach (var singleResponse in responseList)
            {
                string singleResponseString = PrintSpoolerPSDR.ParseResponse(singleResponse);
                DebugLog.LogDebugMessage("---------------------------Begin Response Item " + responseIndex.ToString() + "-----------------------------------", DebugLog.IndentType.None);
                DebugLog.LogDebugMessage("--- Single Response Item: " + singleResponseString + " ", DebugLog.IndentType.None);
                DebugLog.LogDebugMessage("--- Single Response FixInfo: " + singleResponse.FixInfo.Result.ToString(), DebugLog.IndentType.None);
                // Only responses that record at least one attempted fix action get the detail
                // block and tracking entries. Other responses are logged by their summary text
                // alone.
                if (singleResponse != null && singleResponse.FixInfo.AttemptedFixActionList != null && singleResponse.FixInfo.AttemptedFixActionList.Count > 0)
                {
                    DebugLog.LogDebugMessage("-----BEGIN Execution detail for printQueueName : "+printQueueName+"-------", DebugLog.IndentType.None);
                    DebugLog.LogDebugMessage("----------singleResponse.id : " + singleResponse.Id.ToString(), DebugLog.IndentType.None);
                    DebugLog.LogDebugMessage("----------singleResponse.FixInfo.Message : " + singleResponse.FixInfo.Message, DebugLog.IndentType.None);
                    DebugLog.LogDebugMessage("----------singleResponse.FixInfo.Result : " + singleResponse.FixInfo.Result.ToString(), DebugLog.IndentType.None);
                    foreach (var jobListItem in singleResponse.FixInfo.AttemptedFixActionList)
                    {
                        // Adds one tracking entry per attempted action, carrying the name of that
                        // action's status.
                        CommonUtils.ReportingAgent.AddTracking(0, DataReporting.InternalReportAttribute.p3, jobListItem.Status.ToString());
                        DebugLog.LogDebugMessage("----------jobListItem.ActionId : " + jobListItem.ActionId.ToString(), DebugLog.IndentType.None);
                        DebugLog.LogDebugMessage("----------jobListItem.ActionStr : " + jobListItem.ActionStr, DebugLog.IndentType.None);
                        DebugLog.LogDebugMessage("----------jobListItem.Status : " + jobListItem.Status.ToString(), DebugLog.IndentType.None);
                    }
                    DebugLog.LogDebugMessage("-----END Execution detail for printQueueName : " + printQueueName + "------- \n", DebugLog.IndentType.None);
                }
                DebugLog.LogDebugMessage("---------------------------End Response Item " + responseIndex.ToString() + "----------------------------------- \n", DebugLog.IndentType.None);
                responseIndex = responseIndex + 1;
            }
            return responseList;
        }

        /// <summary>
        /// Runs the single spooler test and returns its response, after logging it and tracking
        /// each attempted fix action the same way CancelPrintJob does. ResetPrintSpooler calls it
        /// before any queue test.
        /// </summary>
        public static PsdrTestResponse ResetPrintSpoolerService()
        {
            PsdrTestRequest request = new PsdrTestRequest()
            {
                Id = TestId.PrintSpooler
            };

            PrintScanDoctor psdr = new PrintScanDoctor();
            PsdrTestResponse singleResponse = psdr.RunSingleTest(request);
            var singleResponseString = PrintSpoolerPSDR.ParseResponse(singleResponse);
            DebugLog.LogDebugMessage("---------------------------BEGIN PrintSpooler Service restart-----------------------------------", DebugLog.IndentType.None);
            DebugLog.LogDebugMessage("--- Single Response Item: " + singleResponseString + " ", DebugLog.IndentType.None);
            DebugLog.LogDebugMessage("--- Single Response FixInfo: " + singleResponse.FixInfo.Result.ToString(), DebugLog.IndentType.None);
            if (singleResponse != null && singleResponse.FixInfo.AttemptedFixActionList != null && singleResponse.FixInfo.AttemptedFixActionList.Count > 0)
            {
                DebugLog.LogDebugMessage("----------singleResponse.id : " + singleResponse.Id.ToString(), DebugLog.IndentType.None);
                DebugLog.LogDebugMessage("----------singleResponse.FixInfo.Message : " + singleResponse.FixInfo.Message, DebugLog.IndentType.None);
                DebugLog.LogDebugMessage("----------singleResponse.FixInfo.Result : " + singleResponse.FixInfo.Result.ToString(), DebugLog.IndentType.None);
                foreach (var jobListItem in singleResponse.FixInfo.AttemptedFixActionList)
                {
                    CommonUtils.ReportingAgent.AddTracking(0, DataReporting.InternalReportAttribute.p3, jobListItem.Status.ToString());
                    DebugLog.LogDebugMessage("----------jobListItem.ActionId : " + jobListItem.ActionId.ToString(), DebugLog.IndentType.None);
                    DebugLog.LogDebugMessage("----------jobListItem.ActionStr : " + jobListItem.ActionStr, DebugLog.IndentType.None);
                    DebugLog.LogDebugMessage("----------jobListItem.Status : " + jobListItem.Status.ToString(), DebugLog.IndentType.None);
                }
            }
            DebugLog.LogDebugMessage("---------------------------End PrintSpooler Service restart----------------------------------- \n", DebugLog.IndentType.None);

            return singleResponse;
        }

        /// <summary>
        /// Turns a response into labelled multi-line text in a fixed order: test id, time elapsed,
        /// diagnose code, diagnose message, detected problems, fix code, attempted actions, fix
        /// message. The text serves both the debug log and the XML error log.
        /// </summary>
        private static string ParseResponse(PsdrTestResponse response)
        {
            string problemList = "";
            // Problems are listed only when the diagnosis is FoundProblem and a list exists. Each
            // problem becomes a line such as " =====> text".
            if (response.DiagnoseInfo.Result == DiagnoseResult.FoundProblem && response.DiagnoseInfo.DetectedProblemList != null)
            {
                problemList += "LIST OF PROBLEMS DETECTED:" + Environment.NewLine;
                foreach (var item in response.DiagnoseInfo.DetectedProblemList)
                {
                    problemList += " =====> " + item.ProblemStr + Environment.NewLine;
                }
                problemList += Environment.NewLine;
            }
            string AttemptedFixActionList = "";
            // An action list that exists but is empty still prints its header, followed by a blank
            // line.
            if (response.FixInfo.AttemptedFixActionList != null)
            {
                AttemptedFixActionList += "LIST OF AUTO FIX ACTIONS PERFORMED:" + Environment.NewLine;
                foreach (var item in response.FixInfo.AttemptedFixActionList)
                {
                    AttemptedFixActionList += "  ====> [" + item.ActionStr + "][" + item.Status.ToString() + "]" + Environment.NewLine;
                }
                AttemptedFixActionList += Environment.NewLine;
            }
            string DiagnoseResultMessage = "";
            if (!string.IsNullOrEmpty(response.DiagnoseInfo.Message))
            {
                DiagnoseResultMessage = "DIAGNOSE RESULT MESSAGE:" + Environment.NewLine + response.DiagnoseInfo.Message + Environment.NewLine + Environment.NewLine;
            }
            string FixResultMessage = "";
            if (!string.IsNullOrEmpty(response.FixInfo.Message))
            {
                FixResultMessage = "FIX RESULT MESSAGE:" + Environment.NewLine + response.FixInfo.Message + Environment.NewLine + Environment.NewLine;
            }
            // Empty sections add nothing, so a NoProblem response with no messages and no action
            // list reduces to the id, the time and the two result codes.
            return "TEST ID: " + response.Id.ToString() + Environment.NewLine + Environment.NewLine
              + "TIME ELAPSED: " + response.TimeElapsed + Environment.NewLine + Environment.NewLine
              + "DIAGNOSE RESULT CODE: " + response.DiagnoseInfo.Result.ToString() + Environment.NewLine + Environment.NewLine
              + DiagnoseResultMessage + problemList
              + "FIX RESULT CODE: " + response.FixInfo.Result.ToString() + Environment.NewLine + Environment.NewLine
              + AttemptedFixActionList + FixResultMessage;
        }



        /// <summary>
        /// Counts queued jobs across all printers through WMI, separately from the PrintScanDoctor
        /// tests.
        /// </summary>
        public static int GetPrintJobsCount()
        {
            using (ManagementObjectSearcher printjobs = new ManagementObjectSearcher("SELECT * FROM Win32_PrintJob"))
            using (ManagementObjectCollection printjobsCollection = printjobs.Get())
            {
                return printjobsCollection.Count;
            }
        }
    }

    /// <summary>
    /// Makes the PrintScanDoctor library files reachable by simple name for the life of the
    /// AppDomain once Load has run.
    /// </summary>
    public static class PSDRAssemblyLoader
    {
        /// <summary>
        /// A failure on any file stops the loop, so no resolver is registered, although assemblies
        /// loaded before the failure stay loaded. The exception only reaches the debug log. Each
        /// call to Load registers one more handler.
        /// </summary>
        public static void Load()
        {
            try
            {
                List<string> psdrDllNames = new List<string>();
                psdrDllNames.Add("Logging.dll");
                psdrDllNames.Add("Newtonsoft.Json.dll");
                psdrDllNames.Add("PrintScanDoctor.dll");
                psdrDllNames.Add("RpcClient.dll");

                IDictionary<string, Assembly> psdrAssemblies = new Dictionary<string, Assembly>();

                // Changes the current directory for the whole process and does not restore it.
                // This makes a relative or empty probing path resolve against the app folder in
                // LoadFrom. With an empty path, Path.Combine yields the bare file name.
                Directory.SetCurrentDirectory(CommonUtils.AppPath);
                string psdrAssembliesPath = GetPSDRAssembliesPath();
                foreach (var psdrItem in psdrDllNames)
                {
                    Assembly psdrAssembly = Assembly.LoadFrom(Path.Combine(psdrAssembliesPath, psdrItem));
                    // Keys each assembly on the text before the first comma of its full name, so
                    // "Name, Version=..., Culture=..., PublicKeyToken=..." gives "Name". A
                    // repeated name keeps the first assembly.
                    string psdrAssemblyName = psdrAssembly.FullName.Substring(0, psdrAssembly.FullName.IndexOf(","));
                    if (psdrAssemblies != null && !psdrAssemblies.ContainsKey(psdrAssemblyName))
                    {
                        psdrAssemblies.Add(psdrAssemblyName, psdrAssembly);
                    }                
                }
                // The handler answers only requests whose simple name is in the dictionary,
                // ignoring version, culture and key. For any other name, TryGetValue leaves null,
                // which tells the runtime that this handler did not resolve it.
                AppDomain.CurrentDomain.AssemblyResolve +=
                    new ResolveEventHandler((sender, resolveEventArgs) =>
                    {
                        var requestedAssemblyName = new AssemblyName(resolveEventArgs.Name);
                        Assembly requestedAssembly;
                        psdrAssemblies.TryGetValue(requestedAssemblyName.Name, out requestedAssembly);
                        return requestedAssembly;
                    });
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in PSDRAssemblyLoader.Load(): " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }

        /// <summary>
        /// Returns the value of the first attribute on the first runtime/assemblyBinding/probing
        /// element, with exactly one trailing backslash: libs and libs\\ both become libs\. With no
        /// config file, no probing element or any error, it returns an empty string.
        /// </summary>
        private static string GetPSDRAssembliesPath()
        {
            string psdrAssembliesPath = string.Empty;
            try
            {
                // Uses the config file of the current AppDomain, which is the same file that holds
                // the runtime's own probing setting.
                string filePath = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                {
                    XElement xmlDoc = XElement.Load(filePath);
                    if (xmlDoc != null)
                    {
                        XNamespace asmNamespace = "urn:schemas-microsoft-com:asm.v1";
                        // The probing and assemblyBinding elements are matched in the asm.v1
                        // namespace, while runtime is matched without a namespace.
                        var ele = xmlDoc.Descendants("runtime").Descendants(asmNamespace + "assemblyBinding").Descendants(asmNamespace + "probing");
                        if (ele != null && ele.Count() > 0)
                        {
                            psdrAssembliesPath = ele.FirstOrDefault()?.FirstAttribute.Value;
                            psdrAssembliesPath = psdrAssembliesPath.TrimEnd(new[] { '\\' }) + @"\";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetPSDRAssembliesPath(): " + ex.Message, DebugLog.IndentType.None);
                }
            }

            return psdrAssembliesPath;
        }
    }
}
