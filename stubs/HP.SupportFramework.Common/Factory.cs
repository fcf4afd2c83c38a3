// Stand-in for the support framework's HP.OCF.Common.Factory.PsdrCheckFactory: marks PrintScanDoctor as
// present on this machine for the host.
using HP.SupportFramework.Common.Utilities;
using Microsoft.Win32;
using System;

namespace HP.OCF.Common.Factory
{
    public class PsdrCheckFactory
    {
        private const string PresentValueName = "PSDRPresent";
        private readonly Version version;

        private PsdrCheckFactory(Version version)
        {
            this.version = version;
        }

        private static string KeyName
        {
            get { return "SOFTWARE\\" + HPSACommon.Set64BitPath() + "HP"; }
        }

        public static PsdrCheckFactory GetInstance(Version version)
        {
            return new PsdrCheckFactory(version);
        }

        public void SetPSDRPresentKey()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KeyName))
                key.SetValue(PresentValueName, version.ToString());
        }

        public void RemovePSDRPresentKey()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(KeyName, true))
                key?.DeleteValue(PresentValueName, false);
        }
    }
}
