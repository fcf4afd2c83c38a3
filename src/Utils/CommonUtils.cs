using HP.SupportFramework.Common.Utilities;
using HP.SupportFramework.Localization;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BelnoBex.View;
using BelnoBex.View.Controls;
using System.Windows;
using BelnoBex.View.Overlays;
using HP.OCF.Common.Factory;
using BelnoBex.Model;
using BelnoBex.ViewModel;
using System.Threading;

namespace BelnoBex.Utils
{
    class CommonUtils
    {
        /// <summary>
        /// Currently selected printer device
        /// </summary>
        internal static PrinterDevice CurrentPrinterDevice { get; set; }
        /// <summary>
        /// Image to use when no printer is selected
        /// </summary>
        internal static string NoPrinterImage { get { return "/Resources/Images/NoPrinterImage.png"; } }
        /// <summary>
        /// Current match serial number page
        /// </summary>
        internal static BelnoBex.View.Controls.MatchSerialNumberPage MatchSerialNumberPage;

        /// <summary>
        /// Hold the app name
        /// </summary>
        public static string AppName = "BelnoBex";
        /// <summary>
        /// Hold the app version
        /// </summary>
        public static string AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        /// <summary>
        /// Protocol that is called to launch this app from an integrated website
        /// </summary>
        public const string UrlProtocol = "belnobex";
        /// <summary>
        /// Current Directory of the EXE
        /// </summary>
        public static string AppPath = Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf("\\"));
        /// <summary>
        /// Gets the current culture from the framework
        /// </summary>
        public static string CurrentLocale = UILanguage();
        /// <summary>
        /// path to html help files
        /// </summary>
        public static string HelpPath = AppPath + "\\Resources\\HTML\\" + CurrentLocale + "\\";
        /// <summary>
        /// get the primary vmInstance
        /// </summary>
        public static MainWindowVM MainVMInstance;
        /// <summary>
        /// Windows Forms helper class
        /// </summary>
        public static WindowsFormsHostOverlay WindowsFormsHostOverlay = null;
        /// <summary>
        /// Reporting Agent to use from everywhere to report on action taken, as well as usage
        /// </summary>
        public static DataReporting ReportingAgent;
        /// <summary>
        /// hp support assistant reference
        /// </summary>
        public static Translations HPSATrans = new Translations();
        /// <summary>
        /// The "Previous" page
        /// </summary>
        public static UserControl PreviousPage = null;

        /// <summary>
        /// HP Company Name that we use regardless HP or MellaDor
        /// </summary>
        public static readonly string HPCompanyName = "MellaDor";

        /// <summary>
        /// get BitmapImage object from a path
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static BitmapImage GetBitMapImageFrom(string src)
        {
            BitmapImage bitmapImage = new BitmapImage();

            bitmapImage.BeginInit();
            bitmapImage.UriSource = new Uri(src, UriKind.RelativeOrAbsolute);
            bitmapImage.EndInit();
            return bitmapImage;
        }
        /// <summary>
        /// Get a bitmap Image object from a src
        /// </summary>
        /// <param name="src">as a path or a resource name</param>
        /// <param name="width">img width</param>
        /// <param name="topMargin">margin</param>
        /// <param name="height">img height</param>
        /// <param name="bottomMargin">margin</param>
        /// <returns></returns>
        public static Image GetImageFrom(string src, int width = 0, int height = 0, int topMargin = 0, int bottomMargin = 0)
        {
            Image img = new Image();
            img.Stretch = System.Windows.Media.Stretch.UniformToFill;
            // A value containing '/' is treated as a pack or file URI; anything else is looked up
            // as a resource key, so resource keys must not contain '/'.
            if (src.Contains("/"))
            {
                img.Source = GetBitMapImageFrom(src);
            }
            else
            {
                img.SetResourceReference(Image.SourceProperty, src);
            }

            // Zero means "leave unset", so a width, height or margin of exactly 0 cannot be
            // requested.
            if (width != 0)
            {
                img.Width = width;
            }

            if (height != 0)
            {
                img.Height = height;
            }

            if (topMargin != 0 || bottomMargin != 0)
            {
                img.Margin = new Thickness(0, topMargin, 0, bottomMargin);
            }

            return img;
        }


        /// <summary>
        /// Gets the Previous Page
        /// </summary>
        /// <returns></returns>
        public static UserControl GetPreviousPage()
        {
            // Hands the page out once; a second call returns null until PreviousPage is set again.
            UserControl userControl = PreviousPage;

            //set it back to null once taken from here
            PreviousPage = null;
            return userControl;
        }
        /// <summary>
        /// get the command line argument passed from the website trigger
        /// </summary>
        /// <returns></returns>
        public static string GetUrlFromProtocolLaunch()
        {
            string url = "";

            string[] args = Environment.GetCommandLineArgs();

            if (args.Length > 1)
            {

                // Only the first argument is examined; "belnobex:launch?url=X" yields "X", and any
                // other shape yields an empty string.
                var schemeParts = args[1].Split(new char[] { ':' }, 2);

                if (schemeParts[0].Trim().ToUpper() == UrlProtocol.ToUpper() && schemeParts.Length > 1)
                {
                    var launchParts = schemeParts[1].Split(new char[] { '?' }, 2);

                    if (launchParts.Length > 1 && launchParts[0].Trim().ToLower() == "launch")
                    {
                        var parameterParts = launchParts[1].Split(new char[] { '=' }, 2);
                        // Everything after "url=" is kept, including any later '&' parameters.
                        if (parameterParts.Length > 1 && parameterParts[0].ToLower() == "url")
                            url = parameterParts[1].Trim();
                    }
                }
            }

            return url;
        }

        /// <summary>
        /// Get HP or MellaDor depending on the SupportAssist version
        /// </summary>
        /// <returns></returns>
        public static string GetHPPath()
        {
            // Must match the company segment expected in registry paths; _keyName in
            // CustomProtocolManager is built from this.
            if (HPSACommon.IsHPSA9OrHigher)
                return "HP";
            return HPCompanyName;
        }

        /// <summary>
        /// InvokeHPFrameworkCommon
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="className"></param>
        /// <param name="methodName"></param>
        /// <param name="arguments"></param>
        /// <param name="classObject"></param>
        /// <returns></returns>
        internal static T InvokeHPFrameworkCommon<T>(string className, string methodName, object arguments = null, object classObject = null)
        {
            object result = null;
            string currentDirectory = null;

            try
            {
                string nameSpace = "HP.SupportFramework.Common";
                className = nameSpace + "." + className;

                if (HPSACommon.IsHPSA9OrHigher)
                {
                    currentDirectory = Directory.GetCurrentDirectory();
                    // With HPSA 9 or later the framework assemblies are loaded relative to the
                    // parent folder, so the working directory is moved there for the call and
                    // restored in finally.
                    Directory.SetCurrentDirectory(@"..");
                }

                result = DynamicInvoke.Invoke(nameSpace, className, methodName, arguments, classObject);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in InvokeHPFrameworkCommon(): " + ex.Message);
            }
            finally
            {
                if (HPSACommon.IsHPSA9OrHigher)
                {
                    // Restoring in finally keeps the working directory unchanged even when the
                    // invoke throws.
                    if (!String.IsNullOrEmpty(currentDirectory))
                        Directory.SetCurrentDirectory(currentDirectory);
                }
            }

            // Failures leave result null; this is fine for reference or nullable T but throws for
            // a non-nullable value type.
            return (T)result;
        }

        /// <summary>
        /// Just get the current UI language from the framework build
        /// </summary>
        /// <returns></returns>
        public static string UILanguage()
        {
            return InvokeHPFrameworkCommon<string>("AppProperties.SupportAssistantCommon", "UILanguage");
        }
        /// <summary>
        /// gets the current culture
        /// </summary>
        /// <returns></returns>
        public static string UILanguageFromThread()
        {
            return InvokeHPFrameworkCommon<string>("AppProperties.SupportAssistantCommon", "UILanguageFromThread");
        }

        /// <summary>
        /// Invokes a method of the framework service interface
        /// </summary>
        /// <param name="methodName"></param>
        /// <param name="arguments"></param>
        /// <param name="classObject"></param>
        public static T InvokeHPFrameworkServiceInterface<T>(string methodName, object arguments = null, object classObject = null)
        {
            object result = null;
            string currentDirectory = string.Empty;

            try
            {
                string nameSpace = "HP.SupportFramework.ServiceManager";
                string className = nameSpace + "." + "Interfaces.ServiceInterface";

                if (HPSACommon.IsHPSA9OrHigher)
                {
                    currentDirectory = Directory.GetCurrentDirectory();
                    Directory.SetCurrentDirectory(@"..");
                }

                result = DynamicInvoke.Invoke(nameSpace, className, methodName, arguments, classObject);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in InvokeHPFrameworkServiceInterface(): " + ex.Message);
            }
            finally
            {
                if (HPSACommon.IsHPSA9OrHigher && !String.IsNullOrEmpty(currentDirectory))
                    Directory.SetCurrentDirectory(currentDirectory);
            }

            return (T)result;
        }
        /// <summary>
        /// getting the current Theme from user settings
        /// </summary>
        /// <returns></returns>
        public static string GetTheme()
        {
            // GetValue returns null when the Themes key is missing, in which case ToString throws;
            // for "C:\\...\\aero.theme" the result is "aero".
            var themeFull = Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Themes", "CurrentTheme", string.Empty).ToString();
            var pathParts = themeFull.Split('\\');
            var fileNameParts = pathParts.Last().Split('.');
            var theme = fileNameParts.First();

            return theme;
        }

        /// <summary>
        /// Get match serial number screen
        /// </summary>
        internal static MatchSerialNumberPage GetMatchSerialNumberPage()
        {
            MainVMInstance.FeedbackContext = (int)BelnoBex.Model.UserFeedbackContext.FeedBackContextEnum.MatchSerialNumberView;

            MatchSerialNumberPage = new MatchSerialNumberPage();
            return MatchSerialNumberPage;
        }

        /// <summary>
        /// Sets the FlowDirection to RightToLeft of any content control
        /// </summary>
        /// <param name="contentControl"></param>
        internal static void SetFlowDirection(ContentControl contentControl)
        {
            if (IsBidirectionalLanguage())
                contentControl.FlowDirection = FlowDirection.RightToLeft;
        }

        /// <summary>
        /// Determines if the language is supported as RightToLeft
        /// </summary>
        /// <returns></returns>
        public static bool IsBidirectionalLanguage()
        {
            bool? result = InvokeHPFrameworkCommon<bool?>("AppProperties.SupportAssistantCommon", "IsBidirectionalLanguage");
            // A null result from a failed invoke counts as left-to-right.
            if (result != null && result == true)
                return true;
            return false;
        }

        /// <summary>
        /// Shared cancellation source and token for running operations.
        /// </summary>
        internal static CancellationTokenSource CancellationTokenSource = null;
        /// <summary>
        /// Creating the source inside the initializer ensures the token always belongs to this
        /// source; replacing CancellationTokenSource later does not update this token.
        /// </summary>
        internal static CancellationToken CancellationToken = (CancellationTokenSource = new CancellationTokenSource()).Token;
        internal static PrinterDeviceHandler PrinterDeviceHandler = null;
    }
}
