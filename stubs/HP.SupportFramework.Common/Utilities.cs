// Stand-in for the support framework's HP.SupportFramework.Common.Utilities: the host's debug log,
// host checks, reflection helper and URL protocol registration, as BelnoBex calls them.
using Microsoft.Win32;
using System;
using System.Configuration;
using System.IO;
using System.Reflection;

namespace HP.SupportFramework.Common.Utilities
{
    /// <summary>
    /// Debug log of the running program, switched on by the appSettings key "DebugLog" of its config.
    /// </summary>
    public static class DebugLog
    {
        public enum IndentType { None }

        private static readonly object fileLock = new object();

        public static bool IsDebug { get; } = string.Equals(ConfigurationManager.AppSettings["DebugLog"], "true", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Appends a timestamped line to the debug log file in the temp folder when IsDebug.
        /// </summary>
        public static void LogDebugMessage(string message, IndentType indent = IndentType.None)
        {
            if (!IsDebug)
                return;
            lock (fileLock)
            {
                File.AppendAllText(Path.Combine(Path.GetTempPath(), "HPSF_Debug.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + message + Environment.NewLine);
            }
        }
    }

    public static class HPSACommon
    {
        /// <summary>
        /// The registry folder that a 32-bit program sees on a 64-bit Windows; callers append the company name.
        /// </summary>
        public static string Set64BitPath()
        {
            return Environment.Is64BitOperatingSystem ? "Wow6432Node\\" : "";
        }

        /// <summary>
        /// True when the installed host's version (value Version of its HPActiveSupport key) is 9 or more.
        /// </summary>
        public static bool IsHPSA9OrHigher
        {
            get
            {
                Version version;
                string installed = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\" + Set64BitPath() + "HP\\HPActiveSupport", "Version", null) as string;
                return Version.TryParse(installed, out version) && version.Major >= 9;
            }
        }

        /// <summary>
        /// The host's page viewer, beside the running program.
        /// </summary>
        public static string HPSFViewerPath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HPSFViewer.exe"); }
        }
    }

    public static class DynamicInvoke
    {
        /// <summary>
        /// Calls method methodName (or reads the property of that name) of type className in the assembly
        /// named nameSpace, on classObject, or statically when it is null, and returns what it gave.
        /// </summary>
        public static object Invoke(string nameSpace, string className, string methodName, object arguments, object classObject)
        {
            Type type = Assembly.Load(nameSpace).GetType(className, true);
            BindingFlags flags = BindingFlags.Public | (classObject == null ? BindingFlags.Static : BindingFlags.Instance);
            MethodInfo method = type.GetMethod(methodName, flags);
            if (method != null)
                return method.Invoke(classObject, (object[])arguments);
            return type.GetProperty(methodName, flags).GetValue(classObject, null);
        }
    }

    public static class CustomProtocol
    {
        /// <summary>
        /// What the last call did.
        /// </summary>
        public static string DebugLog { get; private set; } = string.Empty;

        public static void RegisterUrlProtocol(string protocol, string exePath)
        {
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(protocol))
            using (RegistryKey command = key.CreateSubKey("shell\\open\\command"))
            {
                key.SetValue("", "URL:" + protocol + " Protocol");
                key.SetValue("URL Protocol", "");
                command.SetValue("", "\"" + exePath + "\" \"%1\"");
            }
            DebugLog = "URL protocol " + protocol + " registered for " + exePath;
        }

        public static void UnregisterUrlProtocol(string protocol, string exePath)
        {
            Registry.ClassesRoot.DeleteSubKeyTree(protocol, false);
            DebugLog = "URL protocol " + protocol + " of " + exePath + " unregistered";
        }
    }
}
