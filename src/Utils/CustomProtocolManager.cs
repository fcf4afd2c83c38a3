/*
 * Parses the command line once on construction, then registers or removes the app's URL protocol
 * when the matching switch was given. The constructor records failure in ParsingError instead of
 * throwing, and it captures the executable's full path, file name and folder. Callers check
 * ParsingError, then call RegisteringActionRequested or UnregisteringActionRequested, each of
 * which reads flags set by CommandLineParser. Registering writes the protocol, two state-data
 * values under the app's Resources registry key and a presence key; unregistering removes them.
 * Each step catches and logs its own exceptions, so a failed later step never undoes an earlier
 * one.
 */
using HP.OCF.Common.Factory;
using HP.SupportFramework.Common.Utilities;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace BelnoBex.Utils
{
    class CustomProtocolManager
    {
        /// <summary>
        /// Combines the 64-bit path segment from HPSACommon.Set64BitPath with the folder name
        /// chosen by CommonUtils.GetHPPath. It is computed once, when the type is first used.
        /// </summary>
        private static string _hpPath = HPSACommon.Set64BitPath() + CommonUtils.GetHPPath();
        /// <summary>
        /// Names the app's own subkey; CreateRegistryEntry rebuilds the parent Resources path on
        /// its own rather than reusing this string.
        /// </summary>
        private static string _keyName = "SOFTWARE\\" + _hpPath + "\\HPActiveSupport\\Resources\\" + CommonUtils.AppName;
        private string appProcessFile;
        private string appProcess;
        private string appPath;
        /// <summary>
        /// Set to true on parse failure or on any exception in the constructor; it stays false only
        /// when parsing succeeded.
        /// </summary>
        public bool ParsingError { get; set; } = false;

        public CustomProtocolManager()
        {
            try
            {
                // Receives the full argument list, including the executable path at index 0, which
                // ParseCommandLine skips or matches as described there.
                if (!CommandLineParser.ParseCommandLine(Environment.GetCommandLineArgs()))
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Parse command line failed. Exit.");
                    ParsingError = true;
                    // Returning here leaves the path fields null.
                    return;
                }

                appProcessFile = Assembly.GetExecutingAssembly().Location;
                // Splits the full path into file name and folder: for "C:\\Tools\\BelnoBex.exe"
                // this gives "BelnoBex.exe" and "C:\\Tools\\".
                appProcess = appProcessFile.Substring(appProcessFile.LastIndexOf("\\") + 1);
                appPath = appProcessFile.Substring(0, appProcessFile.Length - appProcess.Length);
                // Drops a four-character extension such as ".exe", leaving "BelnoBex".
                appProcess = appProcess.Substring(0, appProcess.Length - 4);

                ParsingError = false;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception on CustomProtocolManager() => " + ex.Message);
                ParsingError = true;
            }
        }

        public bool RegisteringActionRequested()
        {
            bool registered = false;

            try
            {
                // Acts only when /register was on the command line; otherwise it returns false
                // without touching the registry.
                if (CommandLineParser.Register)
                {
                    CustomProtocol.RegisterUrlProtocol(CommandLineParser.AppProtocolPrefix, appProcessFile);
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage(CustomProtocol.DebugLog);
                    // Set once the protocol step succeeds; the state-data and presence steps
                    // swallow their own exceptions, so the result stays true even if they fail.
                    registered = true;
                    RegisterStateDataSupport();
                    RegisterPSDRPresent();
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception caught on RegisteringActionRequested() => " + ex.Message);
            }
            return registered;
        }

        public bool UnregisteringActionRequested()
        {
            bool unregistered = false;

            try
            {
                if (CommandLineParser.Unregister)
                {
                    CustomProtocol.UnregisterUrlProtocol(CommandLineParser.AppProtocolPrefix, appProcessFile);
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage(CustomProtocol.DebugLog);
                    unregistered = true;
                    UnregisterStateDataSupport();
                    UnregisterPSDRPresent();
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception caught on UnregisteringActionRequested() => " + ex.Message);
            }

            return unregistered;
        }

        /// <summary>
        /// This enables the current program as a StateData supporting
        /// program and registers it with the Support Manager controller app.
        /// </summary>
        private void RegisterStateDataSupport()
        {
            try
            {
                // Makes sure the parent Resources key exists before the app's subkey is opened
                // below it.
                CreateRegistryEntry();

                // CreateSubKey opens the app subkey or creates it. Without write access to
                // HKEY_LOCAL_MACHINE it throws, and the exception is logged with nothing written.
                using (var lmKey = Registry.LocalMachine.CreateSubKey(_keyName, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    // A bool passed to SetValue is stored as the string "True", not as a number.
                    lmKey.SetValue("StateDataSupport", true);
                    lmKey.SetValue("StateDataSupportVersion", "1.0.0.0");
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in RegisterStateDataSupport(): " + ex.Message);
            }
        }

        /// <summary>
        /// This removes the current program from being a StateData supporting
        /// program and unregisters it with the Support Manager controller app.
        /// </summary>
        private void UnregisterStateDataSupport()
        {
            try
            {
                // OpenSubKey returns null when the key is missing, which makes the next call
                // throw. DeleteValue throws for a missing value, so if the first value is absent
                // the second is not removed; both cases end in the log.
                using (RegistryKey lmKey = Registry.LocalMachine.OpenSubKey(_keyName, true))
                {
                    lmKey.DeleteValue("StateDataSupport");
                    lmKey.DeleteValue("StateDataSupportVersion");
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in UnregisterStateDataSupport(): " + ex.Message);
            }
        }

        /// <summary>
        /// Creates the registry entry for this program if it does not exist.
        /// </summary>
        private void CreateRegistryEntry()
        {
            try
            {
                string keyName = "SOFTWARE\\" + HPSACommon.Set64BitPath() + CommonUtils.GetHPPath() + "\\HPActiveSupport\\Resources";
                using (RegistryKey resourcesKey = Registry.LocalMachine.OpenSubKey(keyName, true))
                {
                    // Creates the key only when opening returned null, and disposes the new key at
                    // once since nothing is written to it.
                    if (resourcesKey == null)
                        Registry.LocalMachine.CreateSubKey(keyName)?.Dispose();
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in CreateRegistryEntry(): " + ex.Message);
            }
        }

        /// <summary>
        /// Sets HP PSDR to be present on this machine.
        /// </summary>
        private void RegisterPSDRPresent()
        {
            try
            {
                // Delegates setting the presence key to the instance PsdrCheckFactory returns for
                // the given version.
                PsdrCheckFactory.GetInstance(new Version("3.2.0.0")).SetPSDRPresentKey();
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in RegisterPSDRPresent(): " + ex.Message);
            }
        }

        /// <summary>
        /// Sets HP PSDR to be not present on this machine.
        /// </summary>
        private void UnregisterPSDRPresent()
        {
            try
            {
                // Removes the key set during registration, using the same versioned factory
                // instance.
                PsdrCheckFactory.GetInstance(new Version("3.2.0.0")).RemovePSDRPresentKey();
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in UnregisterPSDRPresent(): " + ex.Message);
            }
        }
    }
}
