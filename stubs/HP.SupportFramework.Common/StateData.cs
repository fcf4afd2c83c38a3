// Stand-in for the support framework's HP.OCF.StateData: the state data a launched program reports to the
// host. The host reads state data from files, so each post is written as one numbered XML document into
// the session's folder under the common application data folder.
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;

namespace HP.OCF.StateData
{
    public enum StateData_ActionStatus { Mitigating, Completed }

    public enum StateData_StatusResult { Success, Failed, Cancel, Pass, Fail }

    public enum StateData_ResultId { NoProblemFound, Repaired, Fail }

    public enum StateData_ActionType { other }

    public enum StateData_ErrorValue { GENERAL_SUCCESS_RESULT }

    public class StateDataHandler
    {
        private readonly string sessionId, source, countryCode, languageCode, version, context;
        private readonly bool enableStateData, verboseMode;
        private readonly XElement actions = new XElement("Actions");
        private readonly XElement actionResults = new XElement("ActionResults");
        private int postNumber;

        public StateDataHandler(string SessionId, bool EnableStateData, bool VerboseMode, string Source, string CountryCode, string LanguageCode, string Version, string Context)
        {
            sessionId = SessionId;
            enableStateData = EnableStateData;
            verboseMode = VerboseMode;
            source = Source;
            countryCode = CountryCode;
            languageCode = LanguageCode;
            version = Version;
            context = Context;
        }

        public void AddAction(int ActionId, string ActionName, StateData_ActionType ActionType, string CustomActionDescription)
        {
            actions.Add(new XElement("Action", new XAttribute("Id", ActionId), new XAttribute("Name", ActionName ?? ""),
                new XAttribute("Type", ActionType), new XAttribute("Description", CustomActionDescription ?? "")));
        }

        public void AddActionResult(int ActionId, string ResultCode, string ActionName, StateData_ResultId ResultId)
        {
            actionResults.Add(new XElement("ActionResult", new XAttribute("Id", ActionId), new XAttribute("Code", ResultCode ?? ""),
                new XAttribute("Name", ActionName ?? ""), new XAttribute("Result", ResultId)));
        }

        public void PostInitialStateData()
        {
            Post("InitialStateData");
        }

        public void PostUpdateActionStatus(int ActionId, StateData_ActionStatus StatusId, string CustomStatusDescription, int ActionProgress, int OverallProgress)
        {
            Post("UpdateActionStatus", new XAttribute("ActionId", ActionId), new XAttribute("Status", StatusId),
                new XAttribute("Description", CustomStatusDescription ?? ""), new XAttribute("ActionProgress", ActionProgress), new XAttribute("OverallProgress", OverallProgress));
        }

        public void PostCondensedActionResults(int ActionId, StateData_StatusResult ResultId, string CustomResultDescription, int OverallProgress)
        {
            Post("CondensedActionResults", new XAttribute("ActionId", ActionId), new XAttribute("Result", ResultId),
                new XAttribute("Description", CustomResultDescription ?? ""), new XAttribute("OverallProgress", OverallProgress));
        }

        /// <summary>
        /// Verbose results are posted only in verbose mode.
        /// </summary>
        public void PostVerboseActionResults(int ActionId, int OverallProgress)
        {
            if (verboseMode)
                Post("VerboseActionResults", new XAttribute("ActionId", ActionId), new XAttribute("OverallProgress", OverallProgress));
        }

        public void PostCustomMessages(int MessageId)
        {
            Post("CustomMessages", new XAttribute("MessageId", MessageId));
        }

        public void PostOverallStatusResult(StateData_StatusResult ResultId, string Description, int OverallProgress)
        {
            Post("OverallStatusResult", new XAttribute("Result", ResultId), new XAttribute("Description", Description ?? ""), new XAttribute("OverallProgress", OverallProgress));
        }

        /// <summary>
        /// Asks the user whether the program may run; true on Yes.
        /// </summary>
        public bool ShowAgreementDialog(string title)
        {
            return MessageBox.Show("A support program asks to check the print queues of this computer and clear the print jobs stuck in them. Do you agree?",
                title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        private void Post(string post, params XAttribute[] values)
        {
            if (!enableStateData)
                return;
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "HP", "StateData", sessionId);
            Directory.CreateDirectory(folder);
            postNumber++;
            new XElement("StateData",
                new XAttribute("Post", post), new XAttribute("Number", postNumber), new XAttribute("SessionId", sessionId),
                new XAttribute("Source", source ?? ""), new XAttribute("Context", context ?? ""), new XAttribute("Country", countryCode ?? ""),
                new XAttribute("Language", languageCode ?? ""), new XAttribute("Version", version ?? ""), new XAttribute("Time", DateTime.UtcNow.ToString("o")),
                new XElement("Values", values), new XElement(actions), new XElement(actionResults))
                .Save(Path.Combine(folder, postNumber.ToString("D4") + "_" + post + ".xml"));
        }
    }
}
