/*
 * Plain holder of five integer progress and percentage values, with no calculation or range
 * checking.
 */
namespace BelnoBex.Utils
{
    class StateDataOverallProgress
    {
        public int ActionPercentage { get; set; }
        public int CustomMessagesPercentage { get; set; }
        public int ActionResultsPercentage { get; set; }
        public int OverallResultPercentage { get; set; }
        public int OverallProgress { get; set; }
    }
}
