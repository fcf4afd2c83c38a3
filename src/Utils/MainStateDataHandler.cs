/*
 * Extends the base state-data handler so that each post is followed by a pause, giving posted data
 * time to pass through before the next post. The pause length comes from BelnoBexSettings and
 * applies only when EnableStateData was set on the command line.
 */
using System.Security;
using System.Security.Permissions;
using System.Threading;
using HP.OCF.StateData;
using HP.SupportFramework.Common.Utilities;
using Microsoft.Win32;

namespace BelnoBex.Utils
{
    public class StateDataHandler : HP.OCF.StateData.StateDataHandler
    {
        /// <summary>
        /// Each handler reads the posting interval from its own settings instance.
        /// </summary>
        BelnoBexSettings Settings = new BelnoBexSettings();

        public StateDataHandler(string SessionId,
                       bool EnableStateData,
                       bool VerboseMode,
                       string Source,
                       string CountryCode,
                       string LanguageCode,
                       string Version,
                       string Context) : base(SessionId,
                                              EnableStateData,
                                              VerboseMode,
                                              Source,
                                              CountryCode,
                                              LanguageCode,
                                              Version,
                                              Context)
        {

        }

        public void PostCondensedActionResults(int ActionId,
                                               StateData_StatusResult ResultId,
                                               string CustomResultDescription,
                                               int OverallProgress)
        {
            base.PostCondensedActionResults(ActionId, ResultId, CustomResultDescription, OverallProgress);
            // Runs after the base post and blocks the calling thread for the interval.
            WaitPostingIntervalTime();
        }

        public void PostUpdateActionStatus(int ActionId,
                                           StateData_ActionStatus StatusId,
                                           string CustomStatusDescription,
                                           int ActionProgress,
                                           int OverallProgress)
        {
            base.PostUpdateActionStatus(ActionId, StatusId, CustomStatusDescription, ActionProgress, OverallProgress);
            WaitPostingIntervalTime();
        }

        public void PostVerboseActionResults(int ActionId, int OverallProgress)
        {
            base.PostVerboseActionResults(ActionId, OverallProgress);
            WaitPostingIntervalTime();
        }

        /// <summary>
        /// Wait the interval time to make sure file copy and through to SupportAssist AppManager
        /// </summary>
        private void WaitPostingIntervalTime()
        {
            if (CommandLineParser.IsStateDataEnabled)
            {
                var waitTime = (int)Settings.StateDataPostingInterval;
                // An interval of 3 sleeps 3000 ms; an interval of 20 exceeds 15 and falls back to
                // 5000 ms rather than to the 15-second ceiling.
                if (waitTime <= 15)
                {
                    Thread.Sleep(waitTime * 1000);
                }
                else
                {
                    Thread.Sleep(5000);
                }
            }
        }
    }

    class StateDataHelper
    {
        /// <summary>
        /// Shared handler instance; it stays null until other code assigns it.
        /// </summary>
        public static StateDataHandler StateDataHandlerObject;

        public enum ActionsIDs
        {
            ResetPrintSpooler = 0,
            /// <summary>
            /// Because enum values count up from zero, this equals the number of actions above it,
            /// currently 1.
            /// </summary>
            NumActions  // Must be last item in this enum
        }
    }
}
