/*
 * Finds the printer to work on and then starts the spooler reset. The constructor starts a
 * one-shot 1 ms DispatcherTimer, outside design mode, so the search begins after construction on a
 * BackgroundWorker. MatchSerialNumber widens the lookup step by step: first by serial number, then
 * from the Windows queue, then after a three second wait, then through WSD and ARP discovery run
 * in parallel. If nothing matches, CurrentPrinterDevice stays null. On completion it shows the ads
 * banner, clears the page, starts MainVMInstance.ResetPrintSpooler and hides the overlay.
 */
using HP.SupportFramework.Common.Utilities;
using HP.SupportFramework.UI.ViewModel;
using BelnoBex.Utils;
using BelnoBex.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Controls;

namespace BelnoBex.ViewModel
{
    /// <summary>
    /// View that informs the user serial number takes too long to match specific printer
    /// </summary>
    internal class MatchSerialNumberPageVM : ViewModelBase
    {
        /// <summary>
        /// The timer is used to delay execution of the specific operations, using its timeout as the delay duration
        /// </summary>
        DispatcherTimer startTimer = new DispatcherTimer();

        /// <summary>
        /// The page shown to the user to indicate reset in progress
        /// </summary>
        /// <remarks></remarks>
        internal MatchSerialNumberPageVM()
        {
            try
            {
                // A 1 ms interval makes the tick fire as soon as the dispatcher is free, which is
                // after the constructor has returned.
                startTimer.Interval = new TimeSpan(0, 0, 0, 0, 1);
                startTimer.Tick += OnStartTimer;

                // Keeps the designer from running printer discovery.
                if (!DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                {
                    startTimer.Start();
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in MatchSerialNumberPageVM(): " + ex.Message);
            }
        }


        private void OnStartTimer(object sender, EventArgs e)
        {
            try
            {
                // Stopping on the first tick makes the timer one-shot.
                startTimer.Stop();

                var bw = new BackgroundWorker
                {
                    WorkerSupportsCancellation = true,
                };
                bw.DoWork += RunMatchSerialNumber;
                bw.WorkerReportsProgress = true;
                bw.RunWorkerCompleted += RunMatchSerialNumber_RunWorkerCompleted;
                bw.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in OnStartTimer(): " + ex.Message);
            }
        }


        private void RunMatchSerialNumber(object sender, DoWorkEventArgs e)
        {
            MatchSerialNumber();
        }

        /// <summary>
        /// Static and self-contained: it reads the serial number from the command line and leaves
        /// its result only in CommonUtils.CurrentPrinterDevice; exceptions are logged and leave
        /// whatever value was last assigned.
        /// </summary>
        public static void MatchSerialNumber()
        {
            try
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("runMatchSerialNumber");

                string serialNumber = CommandLineParser.PrinterSerialNumber?.Trim();
                // Clearing the device and creating a new handler keeps results from an earlier
                // call from carrying over.
                CommonUtils.CurrentPrinterDevice = null;
                CommonUtils.PrinterDeviceHandler = new PrinterDeviceHandler();

                // With no serial number this first lookup is skipped, but the later lookups still
                // run with that null or empty value.
                if (!string.IsNullOrEmpty(serialNumber))
                {
                    CommonUtils.CurrentPrinterDevice = CommonUtils.PrinterDeviceHandler.MatchPrinterDevice(serialNumber);
                }

                if (CommonUtils.CurrentPrinterDevice == null)
                {
                    // The handler is filled from the Windows print queue before matching again.
                    CommonUtils.PrinterDeviceHandler.GetHPPrintersFromWindowsQueue();
                    CommonUtils.CurrentPrinterDevice = CommonUtils.PrinterDeviceHandler.MatchPrinterDevice(serialNumber);
                    if (CommonUtils.CurrentPrinterDevice == null)
                    {
                        // After a three second wait, GetPrinterDevice is tried instead of
                        // MatchPrinterDevice.
                        System.Threading.Thread.Sleep(3000);
                        CommonUtils.CurrentPrinterDevice = CommonUtils.PrinterDeviceHandler.GetPrinterDevice(serialNumber);

                        if (CommonUtils.CurrentPrinterDevice == null)
                        {
                            // Both discovery tasks are created with the shared cancellation token
                            // and started together, so WSD and ARP discovery run in parallel.
                            var taskList = new List<Task>
                                {
                                    new Task(() => CommonUtils.PrinterDeviceHandler.GetHPPrintersFromWSDDiscovery().Wait(), CommonUtils.CancellationToken),
                                    new Task(() => CommonUtils.PrinterDeviceHandler.GetHPPrintersFromARP(), CommonUtils.CancellationToken)
                                };
                            taskList.ForEach(task => task.Start());
                            // If either task is cancelled or throws, WaitAll throws here; it is
                            // logged, and the final lookup still uses what the other task found.
                            try
                            {
                                Task.WaitAll(taskList.ToArray());
                            }
                            catch (AggregateException ex)
                            {
                                if (DebugLog.IsDebug)
                                    DebugLog.LogDebugMessage("runMatchSerialNumber discovery exception: " + ex.Message);
                            }

                            // A last lookup over everything the discovery tasks gathered; it may
                            // still leave the device null.
                            CommonUtils.CurrentPrinterDevice = CommonUtils.PrinterDeviceHandler.GetPrinterDevice(serialNumber);
                        }
                    }
                }         
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("runMatchSerialNumber exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Raised on the UI thread, because RunWorkerAsync was called from the timer tick;
        /// Dispatcher.CurrentDispatcher is therefore the UI dispatcher and the Invoke runs inline.
        /// </summary>
        private void RunMatchSerialNumber_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Dispatcher.CurrentDispatcher.Invoke(() =>
                {
                    CommonUtils.WindowsFormsHostOverlay.ShowAdsBanner();
                });

                // Navigating to an empty UserControl clears the matching page from the main
                // content.
                HP.SupportFramework.UI.Navigation.Navigator.NavigateToUserControl(new UserControl());
                CommonUtils.MainVMInstance.IsPrintSpoolerRunning = Visibility.Visible;
                // The reset starts whether or not a printer was matched.
                CommonUtils.MainVMInstance.ResetPrintSpooler();
                HP.SupportFramework.UI.Navigation.Navigator.SetOverlayVisibility(false);
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("runMatchSerialNumber_RunWorkerCompleted");
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in runMatchSerialNumber_RunWorkerCompleted(): " + ex.Message);
            }
        }
    }
}
