/*
 * Exercises RoiAnalyzer together with a PropAnalyzer. It covers how staged ROI edits reach the
 * applied set, how recordings and their segments are stored, how leak subtraction combines sweeps,
 * and what Analyze measures with each correction. Most tests share one 200-sample trace at 10 kHz,
 * where a sample lasts 100 µs and a position in µs maps to index position × 10000 / 1000000. SetUp
 * stores that trace as recording 1 and stages and applies the ROIs. Analyze hands the applied set
 * to RoiAnalyzer.Analyze with the chosen corrections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PropRobo2Analyzer;
using Robo2Analyzer;
using RoboPropDll;
using Xunit;

namespace Robo2Analyzer.Tests
{
    public class RoiAnalyzerTests
    {
        private const int SampleRate = 10000;

        // 200 samples at 10 kHz: 50 + i (a drift of 1 per sample), a dip of 30 at 120..124
        // and a peak of 20 at 160.
        private static int[] Trace()
        {
            int[] data = new int[200];
            for (int i = 0; i < data.Length; i++)
                data[i] = 50 + i;
            for (int i = 120; i < 125; i++)
                data[i] -= 30;
            // Sample 160 is 50 + 160 + 20 = 230.
            data[160] += 20;
            return (data);
        }

        private static RoiAnalyzer SetUp(PropAnalyzer prop)
        {
            RoiAnalyzer analyzer = new RoiAnalyzer(prop);
            analyzer.AddNewRecording(1, 7, 0);
            analyzer.AddRawDataSegment(0, 1, Trace(), null);
            // The baseline covers samples 0..9, whose raw values are 50..59.
            analyzer.SetBaselineROI(0, 900);
            // The drift cursors sit at samples 10 and 190, which read 60 and 240.
            analyzer.SetDriftCursors(1000, 19000);
            // The main ROI covers samples 100..149, which contain the whole dip.
            analyzer.SetAnalysisROI(10000, 14900);
            // The additional ROI covers samples 150..199, which contain the peak at 160.
            analyzer.AddAdditionalAnalysisROI(15000, 19900);
            analyzer.ApplyROIs();
            return (analyzer);
        }

        private static AnalyzerResult Analyze(RoiAnalyzer analyzer, PropAnalyzer prop, int recordingID, bool baselineOn, bool driftOn, bool leakSubtraction = false)
        {
            AnalysisROIs rois = prop.AllROIs;
            AnalyzerResult result = new AnalyzerResult();
            result.BaselineCorrectionOn = baselineOn;
            result.DriftCorrectionOn = driftOn;
            result.LeakSubtraction = leakSubtraction;
            // Every ROI passed in comes from the applied set, not from the staged one.
            analyzer.Analyze(recordingID, 0, SampleRate, rois.AllAnalysisRegions.AllAnalysisROIList[0], rois.GetBaselineROI(), rois.DriftCursorLeft, rois.DriftCursorRight, result);
            return (result);
        }

        [Fact]
        public void StagedRoisReachTheAppliedSetOnlyThroughApply()
        {
            PropAnalyzer prop = new PropAnalyzer();
            RoiAnalyzer analyzer = new RoiAnalyzer(prop);
            analyzer.SetBaselineROI(0, 900);
            analyzer.SetDriftCursors(1000, 19000);
            analyzer.SetAnalysisROI(10000, 14900);
            int index = analyzer.AddAdditionalAnalysisROI(15000, 19900);
            Assert.Equal(1, index);
            Assert.True(analyzer.SetAdditionalAnalysisROI(index, 15100, 19000));
            // Staging alone leaves the applied baseline at its constructor value of 0.
            Assert.Equal(0, prop.AllROIs.GetBaselineROI().Right);

            analyzer.ApplyROIs();
            List<ROI> applied = prop.AllROIs.AllAnalysisRegions.AllAnalysisROIList;
            Assert.Equal(900, prop.AllROIs.GetBaselineROI().Right);
            Assert.Equal(19000, prop.AllROIs.DriftCursorRight.Position);
            Assert.Equal(10000, applied[0].Left);
            // The value that is applied is the one set through SetAdditionalAnalysisROI, not the
            // one first added.
            Assert.Equal(15100, applied[1].Left);
            analyzer.SetAnalysisROI(1, 2);
            // Staged edits made after ApplyROIs don't reach the applied set until it is called
            // again.
            Assert.Equal(10000, prop.AllROIs.AllAnalysisRegions.AllAnalysisROIList[0].Left);
            Assert.Equal(1, analyzer.GetNumberOfAdditionalAnalysisROIs());

            analyzer.ResetToStandardROIs();
            Assert.Equal(0, analyzer.GetNumberOfAdditionalAnalysisROIs());

            analyzer.AddAdditionalAnalysisROI(15000, 19900);
            // Unlike the Set methods, ClearROIs also zeroes the applied set without an ApplyROIs
            // call, as the checks that follow show.
            analyzer.ClearROIs();
            Assert.Equal(0, analyzer.GetNumberOfAdditionalAnalysisROIs());
            Assert.Equal(0, analyzer.GetDriftCursorRight());
            Assert.Equal(0, prop.AllROIs.GetBaselineROI().Right);
            Assert.Equal(0, prop.AllROIs.AllAnalysisRegions.AllAnalysisROIList[0].Right);
        }

        [Fact]
        public void AdditionalRoiEditsRefuseWhatIsNoAdditionalRoi()
        {
            RoiAnalyzer analyzer = new RoiAnalyzer(new PropAnalyzer());
            Assert.False(analyzer.RemoveAdditionalAnalysisROI());
            int index = analyzer.AddAdditionalAnalysisROI(100, 200);
            // Index 0 is the main ROI, and index + 1 is past the end, so both edits are refused.
            Assert.False(analyzer.SetAdditionalAnalysisROI(0, 100, 200));
            Assert.False(analyzer.SetAdditionalAnalysisROI(index + 1, 100, 200));
            Assert.True(analyzer.RemoveAdditionalAnalysisROI());
            Assert.Equal(0, analyzer.GetNumberOfAdditionalAnalysisROIs());
        }

        [Fact]
        public void RecordingStoreAppendsSegmentsAndReplacesAResentDuplicate()
        {
            RoiAnalyzer analyzer = new RoiAnalyzer(new PropAnalyzer());
            analyzer.AddNewRecording(1, 3, 0);
            analyzer.AddRawDataSegment(0, 1, new int[] { 1, 2 }, new int[] { -70, -70 });
            // A second segment is appended to the data, and null leaves the voltage data
            // unchanged.
            analyzer.AddRawDataSegment(0, 1, new int[] { 3 }, null);
            List<int> copy = analyzer.GetACopyOfData(1);
            Assert.Equal(new List<int> { 1, 2, 3 }, copy);
            Assert.Equal(new List<int> { -70, -70 }, analyzer.GetVoltageData(1));
            copy[0] = 99;
            // GetACopyOfData hands out a copy, so the edit made through it doesn't reach the
            // stored data.
            Assert.Equal(1, analyzer.GetACopyOfData(1)[0]);

            // Segment 0 sent again replaces the recording's data rather than being appended, and
            // the null argument leaves the voltage data empty.
            analyzer.AddRawDataIfNeeded(0, 1, new int[] { 9, 9 }, null);
            Assert.Equal(new List<int> { 9, 9 }, analyzer.GetACopyOfData(1));
            Assert.Empty(analyzer.GetVoltageData(1));

            Assert.Throws<ArgumentException>(() => analyzer.AddNewRecording(1, 3, 0));
            analyzer.ClearRecordingData();
            // Once the recordings are cleared, a lookup by ID throws instead of returning empty
            // data.
            Assert.Throws<KeyNotFoundException>(() => analyzer.GetACopyOfData(1));
        }

        [Theory]
        [InlineData(enLeakType.BINARY, 92, 95)]
        [InlineData(enLeakType.PN_BINARY, 102, 105)]
        [InlineData(enLeakType.SUBTRACTIVE, 108, 105)]
        public void LeakSubtractionCombinesSweepsByTypeAndAnalyzeReadsTheResult(enLeakType type, int first, int last)
        {
            PropAnalyzer prop = new PropAnalyzer();
            RoiAnalyzer analyzer = new RoiAnalyzer(prop);
            analyzer.AddNewRecording(1, 1, 0);
            analyzer.AddNewRecording(2, 1, 0);
            analyzer.AddNewRecording(3, 1, 0);
            analyzer.AddRawDataSegment(0, 1, new int[] { 100, 100, 100, 100 }, null);
            analyzer.AddRawDataSegment(0, 2, new int[] { 5, 5, 5, 5 }, null);
            analyzer.AddRawDataSegment(0, 3, new int[] { 3, 3 }, null);
            LeakSubtractionInfo leakInfo = new LeakSubtractionInfo();
            leakInfo.LeakSweeps = 2;
            leakInfo.Type = type;

            analyzer.CalcLeakSubtraction(1, 2, leakInfo);

            // The expected values are plain arithmetic on the sweeps. BINARY gives 100 - 5 - 3 =
            // 92, and 100 - 5 = 95 where the two-sample recording 3 has run out. PN_BINARY gives
            // 100 + 5 - 3 = 102 and 105. SUBTRACTIVE gives 100 + 5 + 3 = 108 and 105.
            Assert.Equal(new List<int> { first, first, last, last }, analyzer.GetLeakSubtractionData(1));
            // The raw data of recording 1 are kept, and the combined result is stored separately.
            Assert.Equal(new List<int> { 100, 100, 100, 100 }, analyzer.GetACopyOfData(1));
            analyzer.SetAnalysisROI(0, 1000);
            analyzer.ApplyROIs();
            // With LeakSubtraction on, Analyze reads the combined data, which is why the extremes
            // match first and last.
            AnalyzerResult result = Analyze(analyzer, prop, 1, false, false, true);
            Assert.Equal(Math.Min(first, last), result.AnalysisResult.Minimum);
            Assert.Equal(Math.Max(first, last), result.AnalysisResult.Maximum);
        }

        [Fact]
        public void AnalyzeMeasuresAnalysisAndAdditionalRoisWithBaselineAndDriftCorrection()
        {
            PropAnalyzer prop = new PropAnalyzer();
            RoiAnalyzer analyzer = SetUp(prop);

            AnalyzerResult result = Analyze(analyzer, prop, 1, true, true);

            // Drift 1.0 is (240 - 60) / (190 - 10). After drift removal every baseline sample
            // reads 50, so both YOffset and BaselineAverage are 50.
            Assert.Equal(60, result.DriftCorrectionAverageLeft);
            Assert.Equal(240, result.DriftCorrectionAverageRight);
            Assert.Equal(1.0, result.Drift);
            Assert.Equal(50, result.YOffset);
            Assert.Equal(50, result.BaselineAverage);
            ROIResult main = result.AnalysisResult;
            // The dip sample reads 50 + 120 - 30 = 140. Removing 120 of drift and 50 of baseline
            // gives -30.
            Assert.Equal(-30, main.Minimum);
            Assert.Equal(120, main.PosMinimumIndex);
            Assert.Equal(12000, main.PosMinimum);
            Assert.Equal(0, main.Maximum);
            Assert.Equal(100, main.PosMaximumIndex);
            Assert.Equal(10000, main.PosMaximum);
            // Five samples of -30 over 50 samples give an average of -150 / 50 = -3.
            Assert.Equal(-3, main.Average);
            // The area is the sum times the 0.1 ms sample interval: -150 × 0.1 = -15. For the
            // additional ROI, 20 × 0.1 = 2.
            Assert.Equal(-15.0, main.Area, 9);
            ROIResult additional = Assert.Single(result.RoiResults);
            Assert.Equal(0, additional.Minimum);
            Assert.Equal(15000, additional.PosMinimum);
            Assert.Equal(20, additional.Maximum);
            Assert.Equal(16000, additional.PosMaximum);
            Assert.Equal(2.0, additional.Area, 9);
        }

        [Theory]
        [InlineData(false, false, 140)]
        [InlineData(true, false, 86)]
        [InlineData(false, true, 20)]
        public void AnalyzeAppliesOnlyTheCorrectionsSwitchedOn(bool baselineOn, bool driftOn, int minimum)
        {
            PropAnalyzer prop = new PropAnalyzer();
            RoiAnalyzer analyzer = SetUp(prop);

            Assert.Equal(minimum, Analyze(analyzer, prop, 1, baselineOn, driftOn).AnalysisResult.Minimum);
        }

        [Fact]
        public void AnalyzeClampsRoisToTheDataAndScalesTheAreaBelowOneKilohertz()
        {
            PropAnalyzer prop = new PropAnalyzer();
            RoiAnalyzer analyzer = SetUp(prop);
            // A baseline before the recording starts is clamped to its first sample.
            analyzer.SetBaselineROI(-200, -100);
            analyzer.ApplyROIs();
            // With drift removal sample 0 reads 50, so the clamped baseline average is 50.
            Assert.Equal(50, Analyze(analyzer, prop, 1, true, true).BaselineAverage);
            // A drift cursor past the end of the data turns drift correction off.
            analyzer.SetDriftCursors(1000, 30000);
            analyzer.ApplyROIs();
            Assert.Equal(0.0, Analyze(analyzer, prop, 1, true, true).Drift);

            analyzer.AddNewRecording(2, 7, 0);
            AnalyzerResult untouched = Analyze(analyzer, prop, 2, false, false);
            // A recording that holds no data yet gets no main ROI result.
            Assert.Null(untouched.AnalysisResult);

            analyzer.AddRawDataSegment(0, 2, new int[] { 10, 10, 10, 10 }, null);
            AnalyzerResult result = new AnalyzerResult();
            ROI wholeTrace = new ROI(0, 0, 1000000000);
            ROI pastTheEnd = new ROI(1, 1000000000, 1000000000);
            // At 500 Hz a sample lasts 2 ms, and 1e9 µs maps to index 500000, so both ROIs are
            // clamped: the analysis ROI to the 4 samples, and the baseline to beyond them.
            analyzer.Analyze(2, 0, 500, wholeTrace, pastTheEnd, prop.AllROIs.DriftCursorLeft, prop.AllROIs.DriftCursorRight, result);
            Assert.Equal(10, result.AnalysisResult.Average);
            // The area is 4 samples × 10 × 2 ms = 80. The baseline lies past the data, so its
            // average is reported as int.MinValue.
            Assert.Equal(80.0, result.AnalysisResult.Area, 9);
            Assert.Equal(int.MinValue, result.BaselineAverage);
        }

        [Theory]
        [InlineData(0, 200, 20)]
        [InlineData(100, 100000, 30)]
        [InlineData(-200, -100, 10)]
        [InlineData(500, 600, int.MinValue)]
        public void CalcAverageForBaselineROIAveragesTheClampedBaselineOfATrace(long left, long right, int average)
        {
            RoiAnalyzer analyzer = new RoiAnalyzer(new PropAnalyzer());
            AnalysisROIs rois = new AnalysisROIs();
            rois.SetBaselineROI(left, right);

            // Indices are inclusive and clamped to the data. 0..200 µs covers samples 0..2,
            // averaging 20. 100..100000 µs is clamped to samples 1..3, averaging 30. Positions
            // before the start give the first sample, 10. Samples 5..6 lie past the end and give
            // int.MinValue.
            Assert.Equal(average, analyzer.CalcAverageForBaselineROI(new List<int> { 10, 20, 30, 40 }, SampleRate, rois));
        }

        [Fact]
        public void DebugMessagesAreWrittenOnlyWhenSwitchedOn()
        {
            PropAnalyzer prop = new PropAnalyzer();
            RoiAnalyzer analyzer = SetUp(prop);
            StringWriter output = new StringWriter();
            TextWriter original = Console.Out;
            Console.SetOut(output);
            try
            {
                Analyze(analyzer, prop, 1, true, true);
                // With PrintDebugMessages off, Analyze writes nothing to the console.
                Assert.Equal("", output.ToString());
                analyzer.PrintDebugMessages = true;
                Analyze(analyzer, prop, 1, true, true);
            }
            finally
            {
                // Restoring Console.Out in finally keeps a failed assertion from leaving the
                // console redirected for later tests.
                Console.SetOut(original);
            }
            Assert.Contains("Analyzing: #data: 200, recording: 1", output.ToString());
            Assert.Contains("number of additional ROIs: 1", output.ToString());
        }
    }
}
