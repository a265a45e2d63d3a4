/*
 * Makes nine concentrations, evenly spaced in log10 from 0.01 to 100, and samples a known logistic
 * curve at them. Each sampled amplitude becomes the depth of a dip in a 1000-sample trace, and
 * each trace is stored as its own recording. One ROI set is staged and applied, and each recording
 * is then analysed through the applied set in propAnalyzer.AllROIs. The negated minimums are
 * fitted against concentration, and the fitted parameters and curve samples are printed unless the
 * fit fails.
 */
using System;
using System.Collections.Generic;
using PropRobo2Analyzer;
using Robo2Analyzer;
using RoboPropDll;

namespace Example
{
    // Analyses one synthetic recording per concentration of a made-up compound and fits the
    // dose-response curve of the responses.
    class Program
    {
        static void Main()
        {
            const int sampleRate = 10000;
            // The parameters the amplitudes are sampled from, printed beside the fitted ones for
            // comparison.
            List<double> madeWith = new List<double> { 0, 500, 3, 1.2 };
            // Both ends are included, so neighbours differ by a factor of 10^(4/8), about 3.16:
            // 0.01, 0.0316, 0.1 and so on up to 100.
            List<double> concentrations = DataFit.GetIntervalPointsOfLog10Range(0.01, 100, 9);
            List<double> amplitudes = LogisticFit4P.sampleLogisticCurve(concentrations, madeWith);

            PropAnalyzer propAnalyzer = new PropAnalyzer();
            RoiAnalyzer analyzer = new RoiAnalyzer(propAnalyzer);
            for (int recordingID = 0; recordingID < concentrations.Count; recordingID++)
            {
                // 100 ms: a baseline of 20 drifting by 1 every 50 samples, and an inward response
                // from 30 to 60 ms.
                int[] trace = new int[1000];
                for (int i = 0; i < trace.Length; i++)
                    trace[i] = 20 + i / 50 - ((i >= 300 && i <= 600) ? (int)Math.Round(amplitudes[recordingID]) : 0);
                analyzer.AddNewRecording(recordingID, recordingID, 0);
                analyzer.AddRawDataSegment(0, recordingID, trace, null);
            }

            // Positions in µs.
            analyzer.SetBaselineROI(0, 20000);
            // At 10 kHz, 30000..60000 µs maps to samples 300..600, which is exactly the dip.
            analyzer.SetAnalysisROI(30000, 60000);
            analyzer.SetDriftCursors(10000, 90000);
            analyzer.AddAdditionalAnalysisROI(70000, 90000);
            // Until this call the applied set keeps its constructor zeros, and the loop below
            // reads only the applied set.
            analyzer.ApplyROIs();

            AnalysisROIs rois = propAnalyzer.AllROIs;
            List<double> responses = new List<double>();
            for (int recordingID = 0; recordingID < concentrations.Count; recordingID++)
            {
                AnalyzerResult result = new AnalyzerResult();
                result.BaselineCorrectionOn = true;
                result.DriftCorrectionOn = true;
                analyzer.Analyze(recordingID, 0, sampleRate, rois.AllAnalysisRegions.AllAnalysisROIList[0], rois.GetBaselineROI(), rois.DriftCursorLeft, rois.DriftCursorRight, result);
                ROIResult roi = result.AnalysisResult;
                Console.WriteLine("{0,8:G3} uM: minimum {1,5} at {2} us, area {3,8:F1}", concentrations[recordingID], roi.Minimum, roi.PosMinimum, roi.Area);
                // The dip is inward, so its minimum is negative; negating it makes deeper dips
                // larger responses.
                responses.Add(-roi.Minimum);
            }

            LogisticFit4P fit = new LogisticFit4P();
            fit.InitialParameterSet = fit.EstimateInitialParameters(concentrations, responses);
            // FitToData also returns false for start values it judges invalid, not only for a fit
            // that fails to converge.
            if (!fit.FitToData(concentrations, responses))
            {
                Console.WriteLine("The fit did not converge.");
                return;
            }
            Console.WriteLine("Fitted {0}: {1} (made with {2}), chi-square {3:G3}", string.Join(", ", fit.ParameterNames()), string.Join(", ", fit.RoundedFittedParameterSet()), string.Join(", ", madeWith), fit.ChiSquare);
            List<double> points = DataFit.GetIntervalPointsOfLog10Range(0.01, 100, 5);
            List<double> curve = fit.GetSamplesOfFittedCurve(points);
            for (int i = 0; i < points.Count; i++)
                Console.WriteLine("curve at {0,8:G3} uM: {1:F1}", points[i], curve[i]);
        }
    }
}
