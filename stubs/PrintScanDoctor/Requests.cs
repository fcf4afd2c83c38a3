// Stand-in for the PrintScanDoctor library's requests and responses, with the members the spooler reset uses.
using Hp.PrintScanDoctor.Enums;
using System;
using System.Collections.Generic;

namespace Hp.PrintScanDoctor
{
    public class PsdrTestRequest
    {
        public TestId Id { get; set; }
    }

    public class PsdrGroupTestRequest
    {
        public GroupTestId Id { get; set; }
        public List<TestId> IdList { get; set; }
        public string PrintQueueName { get; set; }
    }

    public class DetectedProblem
    {
        public string ProblemStr { get; set; }
    }

    public class AttemptedFixAction
    {
        public int ActionId { get; set; }
        public string ActionStr { get; set; }
        public FixActionStatus Status { get; set; }
    }

    public class DiagnoseInfo
    {
        public DiagnoseResult Result { get; set; }
        public string Message { get; set; }
        public List<DetectedProblem> DetectedProblemList { get; } = new List<DetectedProblem>();
    }

    public class FixInfo
    {
        public FixResult Result { get; set; }
        public string Message { get; set; }
        public List<AttemptedFixAction> AttemptedFixActionList { get; } = new List<AttemptedFixAction>();
    }

    public class PsdrTestResponse
    {
        public TestId Id { get; set; }
        public TimeSpan TimeElapsed { get; set; }
        public DiagnoseInfo DiagnoseInfo { get; } = new DiagnoseInfo();
        public FixInfo FixInfo { get; } = new FixInfo();
    }
}
