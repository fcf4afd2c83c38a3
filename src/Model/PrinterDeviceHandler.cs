namespace BelnoBex.Model
{
    using HP.SupportFramework.Common.Utilities;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Management;
    using System.Net;
    using System.ServiceModel.Discovery;
    using System.Threading.Tasks;
    using System.Xml.Linq;

    /// <summary>
    /// Finds the HP printers of this computer and its network: the Windows print queues, WS-Discovery and
    /// the ARP table. Each source reads a printer's identity from its web page.
    /// </summary>
    internal class PrinterDeviceHandler
    {
        private static readonly TimeSpan DiscoveryDuration = TimeSpan.FromSeconds(5);
        private const int IdentityTimeoutMilliseconds = 2000;

        /// <summary>
        /// The printers found so far; WSD discovery and ARP add to it at the same time.
        /// </summary>
        private readonly List<PrinterDevice> devices = new List<PrinterDevice>();

        /// <summary>
        /// The device found so far with this serial number, ignoring case; null when there is none.
        /// </summary>
        internal PrinterDevice MatchPrinterDevice(string serialNumber)
        {
            if (string.IsNullOrWhiteSpace(serialNumber))
                return null;
            lock (devices)
            {
                return devices.FirstOrDefault(device => string.Equals(device.SerialNumber, serialNumber, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// The match of the serial number or, when none was given, the first device found, with its
        /// missing details filled from the product information service.
        /// </summary>
        internal PrinterDevice GetPrinterDevice(string serialNumber)
        {
            PrinterDevice device;
            if (string.IsNullOrWhiteSpace(serialNumber))
            {
                lock (devices)
                {
                    device = devices.FirstOrDefault();
                }
            }
            else
            {
                device = MatchPrinterDevice(serialNumber);
            }
            if (device != null)
                ProductWebService.GetProductImageFileFromPIDS(ref device);
            return device;
        }

        /// <summary>
        /// Adds the HP printers installed in Windows whose queue is on a standard TCP/IP port.
        /// </summary>
        internal void GetHPPrintersFromWindowsQueue()
        {
            using (var printers = new ManagementObjectSearcher("SELECT * FROM Win32_Printer"))
            using (var ports = new ManagementObjectSearcher("SELECT * FROM Win32_TCPIPPrinterPort"))
            {
                var hostAddresses = ports.Get().Cast<ManagementObject>().ToDictionary(port => (string)port["Name"], port => (string)port["HostAddress"], StringComparer.OrdinalIgnoreCase);
                foreach (ManagementObject printer in printers.Get())
                {
                    string driverName = printer["DriverName"] as string ?? "";
                    string hostAddress;
                    if (driverName.IndexOf("HP", StringComparison.OrdinalIgnoreCase) >= 0
                        && hostAddresses.TryGetValue(printer["PortName"] as string ?? "", out hostAddress))
                        AddPrinterFromHost(hostAddress);
                }
            }
        }

        /// <summary>
        /// Probes the local network with WS-Discovery, as printers answer it, and adds each answering printer.
        /// </summary>
        internal Task GetHPPrintersFromWSDDiscovery()
        {
            return Task.Run(() =>
            {
                using (var discoveryClient = new DiscoveryClient(new UdpDiscoveryEndpoint(DiscoveryVersion.WSDiscoveryApril2005)))
                {
                    FindResponse response = discoveryClient.Find(new FindCriteria { Duration = DiscoveryDuration });
                    var hosts = response.Endpoints.SelectMany(endpoint => endpoint.ListenUris).Select(uri => uri.Host).Distinct();
                    Parallel.ForEach(hosts, AddPrinterFromHost);
                }
            });
        }

        /// <summary>
        /// Adds the printers among the hosts of the ARP table.
        /// </summary>
        internal void GetHPPrintersFromARP()
        {
            var arpStartInfo = new ProcessStartInfo("arp", "-a") { UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true };
            string arpTable;
            using (Process arp = Process.Start(arpStartInfo))
            {
                arpTable = arp.StandardOutput.ReadToEnd();
                arp.WaitForExit();
            }
            // A line of the table: "  <address>   <physical address>   dynamic"
            var hosts = arpTable.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(fields => fields.Length == 3 && fields[2].Equals("dynamic", StringComparison.OrdinalIgnoreCase))
                .Select(fields => fields[0]);
            Parallel.ForEach(hosts, AddPrinterFromHost);
        }

        /// <summary>
        /// Reads the identity of the printer at the host from its product configuration page and adds it;
        /// a host that does not answer that page is skipped.
        /// </summary>
        private void AddPrinterFromHost(string host)
        {
            XDocument productConfig;
            try
            {
                var request = WebRequest.Create("http://" + host + "/DevMgmt/ProductConfigDyn.xml");
                request.Timeout = IdentityTimeoutMilliseconds;
                using (WebResponse response = request.GetResponse())
                using (var stream = response.GetResponseStream())
                {
                    productConfig = XDocument.Load(stream);
                }
            }
            catch (Exception ex) when (ex is WebException || ex is System.Xml.XmlException || ex is UriFormatException)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("No printer identity at " + host + ": " + ex.Message);
                return;
            }

            Func<string, string> element = localName => productConfig.Descendants().FirstOrDefault(e => e.Name.LocalName == localName)?.Value.Trim();
            var device = new PrinterDevice
            {
                SerialNumber = element("SerialNumber"),
                ProductNumber = element("ProductNumber"),
                Name = element("MakeAndModel"),
                Manufacturer = "HP",
            };
            lock (devices)
            {
                if (MatchPrinterDevice(device.SerialNumber) == null)
                    devices.Add(device);
            }
        }
    }
}
