/*
 * The three flags are set by the caller before the analysis, and the remaining fields are filled
 * in by it. RoiResults starts empty and takes one entry per additional ROI. AnalysisResult stays
 * null until SetAnalysisResult runs, which the tests see for a recording without data.
 */
using System.Collections.Generic;

namespace RoboPropDll
{
    // Inputs (which corrections to apply) and outputs of one RoiAnalyzer.Analyze run.
    public class AnalyzerResult
    {
        public bool LeakSubtraction;
        public bool BaselineCorrectionOn;
        public bool DriftCorrectionOn;

        public int BaselineAverage;
        public int DriftCorrectionAverageLeft;
        public int DriftCorrectionAverageRight;
        public int YOffset;
        public double Drift;

        public ROIResult AnalysisResult;
        public List<ROIResult> RoiResults;

        public AnalyzerResult()
        {
            RoiResults = new List<ROIResult>();
        }

        public void SetAnalysisResult(ROIResult roiResult)
        {
            AnalysisResult = roiResult;
        }

        public void AddRoiResult(ROIResult roiResult)
        {
            RoiResults.Add(roiResult);
        }
    }
}
