/*
 * Drives the main window's state and runs the print spooler reset. The constructor chooses the
 * start path. In silent mode it hides the window and starts the reset at once. Otherwise it shows
 * the welcome overlay or goes to the serial number matching page. ResetPrintSpooler starts
 * ExecuteReset on a new thread, which posts state data, resets the spooler and switches the result
 * panels on the UI thread. OnResetPrintSpoolerCompleted then reads the XML log to choose a success
 * or failed result, writes it to the registry and posts it. Navigator events replace AppContent
 * and toggle IsOverlayVisible, and CommonUtils.MainVMInstance lets other view models start the
 * reset.
 */
using HP.SupportFramework.Common.Utilities;
using HP.SupportFramework.UI.Navigation;
using HP.SupportFramework.UI.ViewModel;
using BelnoBex.Model;
using BelnoBex.Utils;
using BelnoBex.View;
using BelnoBex.View.Overlays;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace BelnoBex.ViewModel
{
    /// <summary>
    /// The viewmodel class for mainwindow, sets the visibility of View and holds the application level common properties
    /// </summary>
    /// <remarks></remarks>
    public class MainWindowVM : ViewModelBase
    {
        #region Properties

        // ---------------------------------------------------- Commanding Support ----------------------------------------------
        /// <summary>
        /// Common properties
        /// </summary>
        /// <remarks></remarks>
        public BelnoBexSettings Settings = new BelnoBexSettings();
         /// <summary>
         /// Static, so one writer is shared by every instance; ResetPrintSpooler writes an
         /// execution counter banner to it on each run.
         /// </summary>
         private static LogWriter LogWrite = new LogWriter();

        /// <summary>
        /// HandleAppExit function calls when window is closed
        /// </summary>
        public ICommand CloseApp
        {
            get; set;
        }
        /// <summary>
        /// HandleAboutCommand function calls when About is clicked
        /// </summary>
        public ICommand DispAboutCommand
        {
            get; set;
        }


        private ICommand m_FeedbackCommand;
        public ICommand FeedbackCommand
        {
            get { return m_FeedbackCommand; }
            set { m_FeedbackCommand = value; }
        }
        /// <summary>
        /// Boolean value set while all the spooler files are reset
        /// </summary>
        private bool _isMainWindowEnabled = true;
        /// <summary>
        /// Property used to set whether mainwindow should be disabled while all the spooler files are reset
        /// </summary>
        public bool IsMainWindowEnabled
        {
            get
            {
                return _isMainWindowEnabled;
            }
            set
            {
                // Returning early on an equal value avoids raising PropertyChanged when nothing
                // changed; the constructor sets this to false in silent mode so the window can't
                // be used during the reset.
                if (_isMainWindowEnabled == value)
                {
                    return;
                }
                _isMainWindowEnabled = value;
                OnPropertyChanged("IsMainWindowEnabled");
            }
        }
        private string _mainwindowtitle;
        /// <summary>
        /// Property used to set mainwindow title
        /// </summary>
        public string MainWindowTitle
        {
            get
            {
                // Falls back to a fixed default whenever the field is null or empty, so assigning
                // an empty title brings the default back on the next read.
                if (string.IsNullOrEmpty(_mainwindowtitle))
                {
                    _mainwindowtitle = "IXVEVO  Print Job Stuck in Queue Check";
                }
                return _mainwindowtitle;
            }
            set
            {
                _mainwindowtitle = value;
                OnPropertyChanged("MainWindowTitle");
            }
        }
        /// <summary>
        /// Neither field is initialised, so both start as Visibility.Visible, the enum's zero
        /// value, until the constructor assigns them.
        /// </summary>
        private Visibility _overlayvisible;
        private Visibility _isMainwindowVisible;

        /// <summary>
        /// Property used to set mainwindow visibility
        /// </summary>
        public Visibility IsMainWindowVisible
        {
            get
            {
                return _isMainwindowVisible;
            }
            set
            {
                _isMainwindowVisible = value;
                OnPropertyChanged("IsMainWindowVisible");
            }
        }
        /// <summary>
        /// Starts fully opaque.
        /// </summary>
        private double _mainContentOpacity = 1;
        public double MainContentOpacity
        {
            get
            {
                return _mainContentOpacity;
            }
            set
            {
                _mainContentOpacity = value;
                OnPropertyChanged("MainContentOpacity");
            }
        }
        #endregion
        #region Overlay
        /// <summary>
        /// Property used to set Overlay visibility
        /// </summary>
        public Visibility IsOverlayVisible
        {
            get
            {
                return _overlayvisible;
            }
            set
            {
                // After storing, the setter reassigns WebBrowserOverlayVisibility its own stored
                // value; the value stays the same, but its change notice is raised, which matters
                // because that getter depends on IsOverlayVisible.
                _overlayvisible = value;
                OnPropertyChanged("IsOverlayVisible");

                //Disable/Enable WebBrowser Control when an Overlay is show/hide
                WebBrowserOverlayVisibility = _webBrowserVisibility;
            }
        }

        /// <summary>
        /// One of three result panels, all hidden at first: this one is shown while the reset runs,
        /// then ExecuteReset collapses it and shows either IsPrintSpoolerReset, when jobs were
        /// queued, or IsPrintSpoolerWithoutJobs.
        /// </summary>
        private Visibility _isPrintSpoolerRunning = Visibility.Hidden;
        public Visibility IsPrintSpoolerRunning
        {
            get
            {
                return _isPrintSpoolerRunning;
            }
            set
            {
                _isPrintSpoolerRunning = value;
                OnPropertyChanged("IsPrintSpoolerRunning");
            }
        }

        private Visibility _isPrintSpoolerReset = Visibility.Hidden;
        public Visibility IsPrintSpoolerReset
        {
            get
            {
                return _isPrintSpoolerReset;
            }
            set
            {
                _isPrintSpoolerReset = value;
                OnPropertyChanged("IsPrintSpoolerReset");

            }
        }

        private Visibility _isPrintSpoolerWithoutJobs = Visibility.Hidden;
        public Visibility IsPrintSpoolerWithoutJobs
        {
            get
            {
                return _isPrintSpoolerWithoutJobs;
            }
            set
            {
                _isPrintSpoolerWithoutJobs = value;
                OnPropertyChanged("IsPrintSpoolerWithoutJobs");
            }
        }
        public string ApplicationName
        {
            get
            {
                return CommonUtils.AppName;
            }
        }

        public string Language
        {
            get
            {
                return CommonUtils.CurrentLocale;
            }
        }

        public string Country
        {
            get
            {
                // Looked up through the framework's common helper on every read rather than
                // cached.
                return CommonUtils.InvokeHPFrameworkCommon<string>("AppProperties.SupportAssistantCommon", "HPSFCountry", null, null);
            }
        }

        public string CurrentDeviceSerialNumber
        {
            get
            {
                // Yields null when no printer device was matched, since MatchSerialNumber can
                // leave CurrentPrinterDevice null.
                return CommonUtils.CurrentPrinterDevice?.SerialNumber;
            }
        }
        /// <summary>
        /// Static run counter shared by all instances, incremented once per ResetPrintSpooler call;
        /// it tags the tracking entry and log banner and is passed to ReadXML when the result is
        /// read.
        /// </summary>
        private static int _executionTimes = 0;

        /// <summary>
        /// Starts Collapsed, so the web browser stays hidden until something sets this to Visible.
        /// </summary>
        private Visibility _webBrowserVisibility = Visibility.Collapsed;

        /// <summary>
        /// Property used to set WebBrowser Control visibility. This property depends on the visibility of an Overlay
        /// </summary>
        public Visibility WebBrowserOverlayVisibility
        {
            get
            {
                // Visible only when both hold: the stored value is Visible and no overlay is
                // showing. For example, a stored Visible with the overlay Visible yields
                // Collapsed.
                if ((_webBrowserVisibility == Visibility.Visible) &&
                    (IsOverlayVisible == Visibility.Collapsed))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            set
            {
                _webBrowserVisibility = value;
                OnPropertyChanged("WebBrowserOverlayVisibility");
            }
        }
        /// <summary>
        /// Property sets as error detail in HTML report
        /// </summary>
        private string _errorDetail = "";
        public string ErrorDetail
        {
            get
            {
                return _errorDetail;
            }
            set
            {
                _errorDetail = value;
                OnPropertyChanged("ErrorDetail");
            }
        }
        private MainWindow _mainWindow;
        /// <summary>
        /// Property of the MainWindow
        /// </summary>
        public MainWindow MainWindow
        {
            get
            {
                return _mainWindow;
            }
            set
            {
                _mainWindow = value;
                OnPropertyChanged("MainWindow");
            }
        }
        private UserControl _currentoverlaycontrol;
        public UserControl OverlayContent
        {
            get
            {
                // Created lazily on first read with this view model, so the welcome overlay is the
                // default content.
                if (_currentoverlaycontrol == null)
                {
                    _currentoverlaycontrol = new WelcomeOvelay(this);
                }
                return _currentoverlaycontrol;
            }
            set
            {
                _currentoverlaycontrol = value;
                OnPropertyChanged("OverlayContent");
            }
        }

        #endregion
        #region Constructor

        /// <summary>
        /// Intializing all the commands to UI elements
        /// </summary>
        /// <remarks></remarks>
        public MainWindowVM()
        {

            // Created first because later steps in the constructor, Add_B_Property and the
            // silent-mode reset, use the reporting agent.
            CommonUtils.ReportingAgent = new DataReporting();

            // A temporary WelcomeVM is built only to read the saved hide-welcome flag from the
            // registry: when it is set, the overlay starts collapsed.
            IsOverlayVisible = (new WelcomeVM()).IsHideWelcome ? Visibility.Collapsed : Visibility.Visible;

            IsMainWindowVisible = Visibility.Visible;

            CloseApp = new RelayCommand(HandleAppExit);
            DispAboutCommand = new RelayCommand(HandleAboutCommand);
            FeedbackCommand = new RelayCommand(HandleFeedbackCommand);
            // Subscribed before the navigation below, so that navigation reaches
            // HandleNavigationEvent and sets AppContent.
            Navigator.NavigationUpdated += HandleNavigationEvent;
            Navigator.OverlayVisibilityChanged += HandleOverlayVisibilityChanged;
            // MatchSerialNumberPageVM reaches this instance through this reference to start the
            // reset once matching finishes.
            CommonUtils.MainVMInstance = this;
            // Silent mode skips the welcome overlay and the serial number page: the window is
            // hidden and disabled, and the reset starts straight away.
            if (CommandLineParser.IsSilentMode)
            {
                IsOverlayVisible = Visibility.Collapsed;
                IsMainWindowVisible = Visibility.Hidden;
                IsMainWindowEnabled = false;
                ResetPrintSpooler();
            }
            else
            {
                // Interactive starts record reporting property 1; the About command records 2.
                CommonUtils.ReportingAgent.Add_B_Property(1);
                // When the overlay is showing, navigation is left to the welcome overlay's save
                // command, which goes to the same page.
                if (IsOverlayVisible == Visibility.Collapsed)
                    Navigator.NavigateToUserControl(CommonUtils.GetMatchSerialNumberPage());
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Function is used to exit the application
        /// </summary>
        private void HandleAppExit(object sender)
        {
            try
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("============End session============\r\n");

                // The banner unload is handed to a pool thread without waiting for it; the report
                // is then sent before Environment.Exit(0) ends the process.
                Task.Run(() =>
                {
                    CommonUtils.WindowsFormsHostOverlay.UnloadAdsBanner();
                });

                CommonUtils.ReportingAgent.SendReportData("BelnoBex", "0");

                Environment.Exit(0);
            }
            catch (Exception)
            {
                //Intended do nothing
            }

        }

        /// <summary>
        /// func to call when clicking About
        /// </summary>
        public void HandleAboutCommand(object sender)
        {
            string exename = HPSACommon.HPSFViewerPath;

            string language = CommonUtils.UILanguage();
            // For example, with language "en" the viewer receives: BelnoBex_FAQ
            // "<AppPath>\Resources\HTML\en" ResourceName=<AppName> version=<AppVersion>.
            string path = "BelnoBex_FAQ \"" + CommonUtils.AppPath + "\\Resources\\HTML\\" + language + "\" ResourceName=" + CommonUtils.AppName + " version=" + CommonUtils.AppVersion;
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("Launching xml viewer: " + exename + " " + path);

            try
            {
                // Recorded before the launch, so the About click is counted even when the viewer
                // fails to start.
                CommonUtils.ReportingAgent.Add_B_Property(2);
                // A failure to start the viewer, such as a missing executable, is caught below and
                // only logged when debug logging is on.
                System.Diagnostics.Process.Start(exename, path);
            }
            catch(Exception ex)
            {
                if (DebugLog.IsDebug)
                  DebugLog.LogDebugMessage("Exception when click About :" + Environment.NewLine + ex.ToString());
            }           
        }

        #endregion
        #region Standalone support

        public void HandleFeedbackCommand(object sender)
        {
        }

        /// <summary>
        /// Plain notifying property; nothing in this class reads it.
        /// </summary>
        private int m_FeedbackContext;
        public int FeedbackContext
        {
            get
            {
                return m_FeedbackContext;
            }
            set
            {
                m_FeedbackContext = value;
                OnPropertyChanged("FeedbackContext");
            }
        }
        
        #endregion
        private void HandleOverlayVisibilityChanged(object sender, EventArgs args)
        {
            if (sender is bool)
            {
                if (Convert.ToBoolean(sender))
                {
                    IsOverlayVisible = Visibility.Visible;
                }
                else
                {
                    IsOverlayVisible = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Returns at once: the counter, tracking entry and log banner are updated, the running
        /// panel is shown, and the work itself runs in ExecuteReset on a new thread. That thread is
        /// a foreground thread by default, so it keeps the process alive until it finishes.
        /// </summary>
        public void ResetPrintSpooler()
        {
            _executionTimes++;
            CommonUtils.ReportingAgent.AddTracking(_executionTimes, DataReporting.InternalReportAttribute.p0, "");
            LogWrite.AddEntry("===================EXECUTION_COUNTER = " + _executionTimes + "===================");

            // Deleting and then creating the log gives each run an empty XML log, which
            // OnResetPrintSpoolerCompleted later reads to decide the result.
            HPPTUXMLLogging.DeleteXMLLog();
            HPPTUXMLLogging.CreateXMLLog();
            IsPrintSpoolerRunning = Visibility.Visible;
            tStart = () =>
            {
                ExecuteReset();
            };
            // tStart and thread are overwritten on every call, so they always refer to the most
            // recent run.
            thread = new Thread(tStart);
            thread.Start();
        }
        public ThreadStart tStart;
        public Thread thread;

        public void ExecuteReset()
        {
            // For example, a locale of "en-US" splits into language "en" and country "US" for the
            // state data handler.
            var locale = CommonUtils.CurrentLocale.Split('-');
            var language = locale[0];
            var country = locale[1];
            StateDataHelper.StateDataHandlerObject = new StateDataHandler(SessionId: CommandLineParser.SessionId, EnableStateData: CommandLineParser.IsStateDataEnabled, VerboseMode: CommandLineParser.IsVerboseMode, Source: CommandLineParser.Source, CountryCode: country, LanguageCode: language, Version: CommonUtils.AppVersion, Context: CommandLineParser.Context);
            // In silent mode with a non-blank session id, the agreement dialog is shown first. If
            // it returns false, the run is recorded as Cancel in the registry and the process
            // exits before any reset.
            if (CommandLineParser.IsSilentMode && (!string.IsNullOrEmpty(CommandLineParser.SessionId) && !string.IsNullOrWhiteSpace(CommandLineParser.SessionId)) && !StateDataHelper.StateDataHandlerObject.ShowAgreementDialog(Settings.getResourceTranslation("PTU_Title")))
            {
                RegisterLastRun(HP.OCF.StateData.StateData_StatusResult.Cancel);
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Security dialog cancelled by the user. ");
                    DebugLog.LogDebugMessage("============End session============");
                }
                System.Environment.Exit(0);
            }
            // The action and the initial state data are posted before the reset, and the same
            // handler is passed to the reset so it can report against them.
            StateDataHelper.StateDataHandlerObject.AddAction((int)StateDataHelper.ActionsIDs.ResetPrintSpooler, Settings.getResourceTranslation("TaskName1"), HP.OCF.StateData.StateData_ActionType.other, null);
            StateDataHelper.StateDataHandlerObject.PostInitialStateData();
            bool hadJobs = false;
            // The job count is taken before the reset: queued jobs add a five second wait and set
            // hadJobs, which later chooses which result panel is shown.
            if (PrintSpoolerPSDR.GetPrintJobsCount() > 0)
            {
                System.Threading.Thread.Sleep(5000);
                hadJobs = true;
            }
            PrintSpoolerPSDR.ResetPrintSpooler(this, StateDataHelper.StateDataHandlerObject);
            // This runs on the reset thread, so the result panels are switched on the UI thread.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
            new Action(
            () =>
            {
                IsPrintSpoolerRunning = Visibility.Collapsed;
                if (hadJobs)
                    IsPrintSpoolerReset = Visibility.Visible;
                else
                    IsPrintSpoolerWithoutJobs = Visibility.Visible;
            }));
            // Runs on the reset thread after Invoke returns; Invoke is synchronous, so the result
            // panels have already switched by then.
            OnResetPrintSpoolerCompleted();
        }

        private void OnResetPrintSpoolerCompleted()
        {

            // An empty string from ReadXML means no error was logged for this run; any text
            // becomes the error detail shown in the report.
            ErrorDetail = HPPTUXMLLogging.ReadXML(_executionTimes,StateDataHelper.StateDataHandlerObject);
            HP.OCF.StateData.StateData_StatusResult resultId;
            // For example, an empty ErrorDetail gives Success and any text gives Failed; the
            // result goes both to the registry and, when enabled, to state data.
            if (ErrorDetail.Equals(string.Empty))
            {
                resultId = HP.OCF.StateData.StateData_StatusResult.Success;
            }
            else
            {
                resultId = HP.OCF.StateData.StateData_StatusResult.Failed;
            }
            RegisterLastRun(resultId);

            // State data is posted only when enabled on the command line, and the null-conditional
            // calls skip posting if no handler exists.
            if (CommandLineParser.IsStateDataEnabled)
            {
                StateDataHelper.StateDataHandlerObject?.PostCustomMessages((int)HP.OCF.StateData.StateData_ErrorValue.GENERAL_SUCCESS_RESULT);
                StateDataHelper.StateDataHandlerObject?.PostOverallStatusResult(resultId, Settings.getResourceTranslation("Completed"), 100);
            }            

            // indicating close application if session id is available
            if (CommandLineParser.IsSilentMode)
            {
                // Silent runs end here by going through HandleAppExit, so the report is sent
                // before the process exits.
                HandleAppExit(null);
            }

        }

        private void HandleOverlayContentChanged(object sender, EventArgs args)
        {

            // Senders that are not a UserControl are ignored, leaving the current overlay content
            // unchanged.
            if (sender is UserControl)
            {
                OverlayContent = (UserControl)sender;
            }
        }
        /// <summary>
        /// Register last run data to the registry
        /// </summary>
        private void RegisterLastRun(HP.OCF.StateData.StateData_StatusResult resultId)
        {
            try
            {
                // this is really a 32-bit path, check to see if we are 64-bit
                String hpsfFolder = HP.SupportFramework.Common.Utilities.HPSACommon.Set64BitPath() + CommonUtils.GetHPPath();

                // Folder search path. 
                String astrRegPath = @"SOFTWARE\" + hpsfFolder + "\\HPActiveSupport\\Resources\\BelnoBex";

                // The key is opened for writing under HKEY_LOCAL_MACHINE and created when missing;
                // any exception on the way, such as lacking write access, is caught below and only
                // logged.
                RegistryKey rkLastRun = Registry.LocalMachine.OpenSubKey(astrRegPath, true);
                if (rkLastRun == null)
                {
                    rkLastRun = Registry.LocalMachine.CreateSubKey(astrRegPath);
                }

                // Disposes whichever key was obtained, opened or created.
                using (rkLastRun)
                {
                    // The time is converted to UTC, so the literal Z at the end of the format
                    // string correctly marks it as UTC; OverallResult stores the enum's integer
                    // value.
                    DateTime now = DateTime.Now.ToUniversalTime();
                    string lastRunValue = now.ToString("yyyy-MM-ddTHH:mm:ssZ");
                    rkLastRun.SetValue("LastRun", lastRunValue);
                    rkLastRun.SetValue("OverallResult", (int)resultId);
                }
            }
            catch (Exception ex)
            {
                if (HP.SupportFramework.Common.Utilities.DebugLog.IsDebug)
                    HP.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in RegisterLastRun(): " + ex.Message, HP.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
            }
        }
        internal void HandleNavigationEvent(object sender, EventArgs args)
        {
            // The sender is the new page sent by the Navigator; it becomes the main content.
            AppContent = (UserControl)sender;
        }

        private UserControl _currentusercontrol;
        public UserControl AppContent
        {
            get
            {
                return _currentusercontrol;
            }
            // The setter also raises notifications for DockPanelVisibility and
            // WebBrowserOverlayVisibility so bindings that depend on the current page are re-read.
            set
            {
                _currentusercontrol = value;
                OnPropertyChanged("AppContent");
                OnPropertyChanged("DockPanelVisibility");
                OnPropertyChanged("WebBrowserOverlayVisibility");
            }
        }
    }
}
