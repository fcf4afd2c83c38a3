/*
 * Tests three BelnoBex helpers through their public calls alone. The XML error log must read as
 * empty after a delete-and-create reset and then list the messages added since, one per line. The
 * report collector must write the entries in the order they were added and start empty again after
 * each send. The settings must return text for two resource keys.
 */
using BelnoBex.Utils;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace BelnoBex.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void XmlLogReadsErrorsOfTheCurrentRunOnly()
        {
            HPPTUXMLLogging.DeleteXMLLog();
            HPPTUXMLLogging.CreateXMLLog();
            // An empty string is expected here, not null.
            Assert.Equal("", HPPTUXMLLogging.ReadXML(1, null));

            HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.PrintSpooler, HPPTUXMLLogging.LogType.Error, "Access denied", "detail", HPPTUXMLLogging.LogXMLInternalCode.A0);
            HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.PrintSpooler, HPPTUXMLLogging.LogType.Error, "RPC server unavailable", "detail", HPPTUXMLLogging.LogXMLInternalCode.A0);
            // Each message is expected on its own line, in the order added; Trim removes
            // whitespace around each line, such as a carriage return, before comparing.
            Assert.Equal(new[] { "Access denied", "RPC server unavailable" }, HPPTUXMLLogging.ReadXML(1, null).Split('\n').Select(line => line.Trim()));

            // The next reset starts a fresh log, so the errors of the last run no longer count.
            HPPTUXMLLogging.DeleteXMLLog();
            HPPTUXMLLogging.CreateXMLLog();
            Assert.Equal("", HPPTUXMLLogging.ReadXML(2, null));
        }

        [Fact]
        public void ReportHoldsWhatWasCollectedSinceTheLastReport()
        {
            var reporting = new DataReporting();
            reporting.AddTracking(7, DataReporting.InternalReportAttribute.p0, "");
            reporting.Add_B_Property(2);
            reporting.AddTracking(0, DataReporting.InternalReportAttribute.p3, "Succeeded");

            // XElement.Load takes a file path or URI, so SendReportData is expected to return
            // where it wrote the report, with its two arguments stored as AppName and Result.
            XElement report = XElement.Load(reporting.SendReportData("BelnoBex", "0"));
            Assert.Equal("BelnoBex", (string)report.Attribute("AppName"));
            Assert.Equal("0", (string)report.Attribute("Result"));
            // Each entry is flattened as its name, Attribute, Value and Detail joined by spaces,
            // and an absent or empty attribute adds nothing; that is why "B_Property  2 " has two
            // spaces and the p0 entry ends with a space.
            Assert.Equal(new[] { "Tracking p0 7 ", "B_Property  2 ", "Tracking p3 0 Succeeded" },
                report.Elements().Select(entry => entry.Name + " " + (string)entry.Attribute("Attribute") + " " + (string)entry.Attribute("Value") + " " + (string)entry.Attribute("Detail")));

            // A second send with nothing collected in between must hold no entries, so each send
            // clears what was gathered before it.
            Assert.Empty(XElement.Load(reporting.SendReportData("BelnoBex", "0")).Elements());
        }

        [Fact]
        public void ResourceTextsAreFoundByKey()
        {
            var settings = new BelnoBexSettings();
            // Only non-emptiness is checked, so any translation text passes.
            Assert.False(string.IsNullOrEmpty(settings.getResourceTranslation("TaskName1")));
            Assert.False(string.IsNullOrEmpty(settings.getResourceTranslation("PTU_Title")));
        }
    }
}
