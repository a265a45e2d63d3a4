using RoboPropDll;

namespace PropRobo2Analyzer
{
    // Holds the applied ROI set that RoiAnalyzer.Analyze reads.
    public class PropAnalyzer
    {
        public AnalysisROIs AllROIs;

        public PropAnalyzer()
        {
            AllROIs = new AnalysisROIs();
        }
    }
}
