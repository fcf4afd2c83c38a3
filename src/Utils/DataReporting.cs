using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace BelnoBex.Utils
{
    /// <summary>
    /// Collects what a run did and how the program was used, and writes it as a report file that the host uploads.
    /// </summary>
    public class DataReporting
    {
        /// <summary>
        /// p0: run count, p1: failed run, p3: status of a job or of a fix action.
        /// </summary>
        public enum InternalReportAttribute { p0, p1, p3 }

        private readonly object collectionLock = new object();
        private List<XElement> collected = new List<XElement>();

        /// <summary>
        /// Called from the reset thread as well as the UI thread.
        /// </summary>
        public void AddTracking(int value, InternalReportAttribute attribute, string detail)
        {
            Collect(new XElement("Tracking", new XAttribute("Attribute", attribute), new XAttribute("Value", value), new XAttribute("Detail", detail ?? "")));
        }

        /// <summary>
        /// 1: shown with a window, 2: About clicked.
        /// </summary>
        public void Add_B_Property(int value)
        {
            Collect(new XElement("B_Property", new XAttribute("Value", value)));
        }

        /// <summary>
        /// Writes what was collected as one report file in the reports folder, starts a new collection, and returns the file's path.
        /// </summary>
        public string SendReportData(string appName, string result)
        {
            List<XElement> entries;
            lock (collectionLock)
            {
                entries = collected;
                collected = new List<XElement>();
            }
            string reportFolder = Path.Combine(LogWriter.LogFolder, "Reports");
            string reportPath = Path.Combine(reportFolder, appName + "_" + DateTime.UtcNow.ToString("yyyyMMddHHmmss") + "_" + Guid.NewGuid().ToString("N") + ".xml");
            Directory.CreateDirectory(reportFolder);
            new XElement("Report", new XAttribute("AppName", appName), new XAttribute("Version", Assembly.GetExecutingAssembly().GetName().Version),
                new XAttribute("Result", result), new XAttribute("Time", DateTime.UtcNow.ToString("o")), entries).Save(reportPath);
            return reportPath;
        }

        private void Collect(XElement entry)
        {
            lock (collectionLock)
            {
                collected.Add(entry);
            }
        }
    }
}
