/*
 * Keeps one XML file of error entries in the program's log folder. DeleteXMLLog and CreateXMLLog
 * reset it, and CreateXMLLog leaves an empty BelnoBexLog root. AddErrorLog loads the whole file,
 * appends one entry and saves it again. ReadXML joins the messages of the Error entries.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace BelnoBex.Utils
{
    /// <summary>
    /// The XML log of one spooler reset: the errors it met, which decide its result.
    /// </summary>
    public static class HPPTUXMLLogging
    {
        public enum LogXMLElementName { PrintSpooler }

        public enum LogType { Error }

        public enum LogXMLInternalCode { A0, A3 }

        private static readonly string xmlLogPath = Path.Combine(LogWriter.LogFolder, "BelnoBex_Log.xml");

        /// <summary>
        /// A missing file is skipped, so a second call does nothing.
        /// </summary>
        public static void DeleteXMLLog()
        {
            if (File.Exists(xmlLogPath))
                File.Delete(xmlLogPath);
        }

        public static void CreateXMLLog()
        {
            Directory.CreateDirectory(LogWriter.LogFolder);
            // Saving overwrites any earlier log with an empty root.
            new XElement("BelnoBexLog").Save(xmlLogPath);
        }

        public static void AddErrorLog(LogXMLElementName element, LogType type, string message, string detail, LogXMLInternalCode code)
        {
            // With no file a new root is started, so adding works even when CreateXMLLog was not
            // called first.
            XElement log = File.Exists(xmlLogPath) ? XElement.Load(xmlLogPath) : new XElement("BelnoBexLog");
            // The entry's element name is the enum name, such as PrintSpooler, and Time is local
            // time in the sortable "s" form without a zone.
            log.Add(new XElement(element.ToString(), new XAttribute("Type", type), new XAttribute("Code", code), new XAttribute("Time", DateTime.Now.ToString("s")),
                new XElement("Message", message), new XElement("Detail", detail)));
            log.Save(xmlLogPath);
        }

        /// <summary>
        /// The messages of the log's Error entries, one a line; "" when it holds none.
        /// </summary>
        public static string ReadXML(int executionTimes, StateDataHandler sdHandler)
        {
            if (!File.Exists(xmlLogPath))
                return string.Empty;
            // Entries are matched by their Type text "Error"; an entry lacking Message gives null,
            // which Join writes as an empty line.
            return string.Join(Environment.NewLine, XElement.Load(xmlLogPath).Elements()
                .Where(entry => (string)entry.Attribute("Type") == LogType.Error.ToString())
                .Select(entry => (string)entry.Element("Message")));
        }
    }
}
