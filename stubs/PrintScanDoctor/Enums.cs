// Stand-in for the PrintScanDoctor library's Hp.PrintScanDoctor.Enums: the test ids and result codes.
namespace Hp.PrintScanDoctor.Enums
{
    public enum TestId { PrintSpooler, QueueHealth, PrintJobRecoveryService }

    public enum GroupTestId { AvailabilityAndPquallyDriver }

    public enum DiagnoseResult { NoProblem, FoundProblem }

    public enum FixResult { NotRequired, Fixed, NotFixed }

    public enum FixActionStatus { Succeeded, Failed }
}
