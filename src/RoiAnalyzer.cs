/*
 * Stores sampled traces per recording ID and measures them. Raw samples, and optional voltage
 * samples, are kept in one store; a leak-subtracted copy, built by CalcLeakSubtraction, is kept in
 * a second store. Analyze runs in a fixed order: drift slope first, then the baseline average
 * (which may use the slope), then min/max/average/area for the main analysis ROI and each
 * additional ROI (which use both). ROI edits go into a pending set that reaches the analyzer's
 * shared AllROIs only through ApplyROIs, except that adding and removing additional ROIs touches
 * both sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RoboPropDll;

using PropRobo2Analyzer;

using RoboTools;


// RoiAnalyzer

// for analyzing PROP recordings

namespace Robo2Analyzer
{
    public class RoiAnalyzer
    {
        /// <summary>
        /// Its AllROIs is the live ROI set: Analyze reads the additional ROIs from it, and several
        /// ROI methods below write to it as well as to tmpROIs.
        /// </summary>
        private PropAnalyzer propAnalyzer;

        /// <summary>
        /// Raw samples keyed by recording ID; Analyze reads from here unless result.LeakSubtraction
        /// is set.
        /// </summary>
        private RecordingDataInfos RecordingDataInfos;
        /// <summary>
        /// Leak-subtracted samples keyed by recording ID, filled by CalcLeakSubtraction and read
        /// instead of the raw store when result.LeakSubtraction is set.
        /// </summary>
        private RecordingDataInfos LeakSubtractionDataInfos;

        /// <summary>
        /// Pending ROI set: baseline, drift cursor, analysis ROI and SetAdditionalAnalysisROI edits
        /// stay here until ApplyROIs copies them into the live set.
        /// </summary>
        private AnalysisROIs tmpROIs;

        /// <summary>
        /// Gates DebugPrint's console output; the constructor starts it off.
        /// </summary>
        public bool PrintDebugMessages;

        // ***** constructor ****************************************************

        public RoiAnalyzer(PropAnalyzer propAnalyzer)
        {
            this.propAnalyzer = propAnalyzer;

            RecordingDataInfos = new RecordingDataInfos();
            LeakSubtractionDataInfos = new RecordingDataInfos();

            // initialize tmpROIs
            tmpROIs = new AnalysisROIs();

            this.PrintDebugMessages = false;
        }

        // ***** ROI functionality **********************************************

        public void ApplyROIs()
        {
            // Publishes every pending edit at once by copying the pending set over the live set.
            tmpROIs.CopyTo(propAnalyzer.AllROIs);
        }


        /// <summary>
        /// Empties both the pending and the live sets so they stay in step.
        /// </summary>
        public void ClearROIs()
        {
            tmpROIs.Clear();
            propAnalyzer.AllROIs.Clear();
        }


        /// <summary>
        /// Additional ROIs are added to and removed from both sets together, so the live set's
        /// count is read here.
        /// </summary>
        public int GetNumberOfAdditionalAnalysisROIs()
        {
            // could be either in tmpROIs or propAnalyzer.AllROIs
            return propAnalyzer.AllROIs.GetNumberOfAdditionalAnalysisROIs();
        }

        /// <summary>
        /// Both sets are trimmed back to the standard ROIs, up to LAST_INDEX_OF_STANDARD_ROIS, so a
        /// later ApplyROIs cannot bring extra ROIs back.
        /// </summary>
        public void ResetToStandardROIs()
        {
            tmpROIs.ResetToStandardROIs(AnalysisROIs.LAST_INDEX_OF_STANDARD_ROIS);
            propAnalyzer.AllROIs.ResetToStandardROIs(AnalysisROIs.LAST_INDEX_OF_STANDARD_ROIS);
        }


        /// <summary>
        /// Changes only the pending set; the live set sees it after ApplyROIs.
        /// </summary>
        public void SetBaselineROI(long left, long right)
        {
            tmpROIs.SetBaselineROI(left, right);
        }


        /// <summary>
        /// Reads the pending set, so the value includes edits not yet applied.
        /// </summary>
        public long GetDriftCursorLeft()
        {
            return tmpROIs.DriftCursorLeft.Position;
        }

        public long GetDriftCursorRight()
        {
            return tmpROIs.DriftCursorRight.Position;
        }

        /// <summary>
        /// Pending only, like the other drift cursor setters below.
        /// </summary>
        public void SetDriftCursorLeft(long pos)
        {
            tmpROIs.SetDriftCursorLeft(pos);
        }

        public void SetDriftCursorRight(long pos)
        {
            tmpROIs.SetDriftCursorRight(pos);
        }


        public void SetDriftCursors(long posLeft, long posRight)
        {
            tmpROIs.SetDriftCursors(posLeft, posRight);
        }


        /// <summary>
        /// Pending only; Analyze takes the main analysis ROI as a parameter rather than from this
        /// class.
        /// </summary>
        public void SetAnalysisROI(long left, long right)
        {
            tmpROIs.SetAnalysisROI(left, right);
        }


        /// <summary>
        /// The two add calls must stay paired so that both sets hold the same additional ROIs; the
        /// returned value comes from the live set.
        /// </summary>
        public int AddAdditionalAnalysisROI(long left, long right)
        {
            tmpROIs.AddAdditionalAnalysisROI(left, right);

            return propAnalyzer.AllROIs.AddAdditionalAnalysisROI(left, right);
        }


        /// <summary>
        /// Removes from both sets; only the live set's result is returned.
        /// </summary>
        public bool RemoveAdditionalAnalysisROI()
        {
            tmpROIs.RemoveAdditionalAnalysisROI();

            return propAnalyzer.AllROIs.RemoveAdditionalAnalysisROI();
        }


        /// <summary>
        /// Changes an existing additional ROI in the pending set only; the bool comes from tmpROIs.
        /// </summary>
        public bool SetAdditionalAnalysisROI(int index, long left, long right)
        {
            return tmpROIs.SetAdditionalAnalysisROI(index, left, right);
        }


        // ***************
        // * data
        // ***************

        public void ClearRecordingData()
        {
            // Clears raw and leak-subtracted data together so no stale leak trace outlives its
            // recording.
            this.RecordingDataInfos.Clear();
            this.LeakSubtractionDataInfos.Clear();
        }


        /// <summary>
        /// Registers the recording in both stores, so it has a leak-subtracted entry as well as a
        /// raw one.
        /// </summary>
        public void AddNewRecording(int recordingID, int wellID, long timeStamp)
        {
            this.RecordingDataInfos.AddNewRecording(recordingID, wellID);
            this.LeakSubtractionDataInfos.AddNewRecording(recordingID, wellID);
        }


        /// <summary>
        /// Touches only the raw store.
        /// </summary>
        public void AddRecordingIfNeeded(int recordingID, int wellID, long timeStamp)
        {
            this.RecordingDataInfos.AddRecordingIfNeeded(recordingID, wellID);
        }

        public void AddEmptyRecording(int recordingID, int wellID, long timeStamp)
        {
            this.RecordingDataInfos.AddEmptyRecording(recordingID, wellID);
        }


        /// <summary>
        /// Resets the raw store to this single recording; the leak store is left as it is.
        /// </summary>
        public void SetNewRecording(int recordingID, int wellID, long timeStamp)
        {
            this.RecordingDataInfos.Clear();
            this.RecordingDataInfos.AddNewRecording(recordingID, wellID);
        }


        public void AddRawDataIfNeeded(int chID, int recordingID, int[] data, int[] voltageData)
        {
            if (this.RecordingDataInfos.ContainsRecording(recordingID))
            {
                // got a duplicate, must have been resent after timout; it might have had changes, so clear all data from that recording first
                this.RecordingDataInfos.ClearRecording(recordingID);

                // After the old samples are cleared, the resent segment is appended to an empty
                // entry, so it replaces the earlier data instead of doubling it.
                AddRawDataSegment(chID, recordingID, data, voltageData);
                return;
            }

            // First arrival: the segment is simply appended.
            AddRawDataSegment(chID, recordingID, data, voltageData);
        }


        public void AddRawDataSegment(int chID, int recordingID, int[] data, int[] voltageData)
        {
            // Samples are appended to what the recording already holds; voltage samples are
            // optional and are added only when given.
            this.RecordingDataInfos.AddRange(recordingID, data);
            if (voltageData != null)
            {
                this.RecordingDataInfos.AddVoltageDataRange(recordingID, voltageData);
            }
        }


        public List<int> GetACopyOfData(int recID)
        {
            return this.RecordingDataInfos.GetACopyOfData(recID);
        }

        public List<int> GetVoltageData(int recID)
        {
            return this.RecordingDataInfos.GetVoltageData(recID);
        }


        /// <summary>
        /// Builds a leak trace from LeakSweeps consecutive recordings starting at
        /// firstLeakRecordingID and stores original minus leak under recordingID in the leak store.
        /// Example at one point with original 20 and leak traces 3 and 5: BINARY gives leak 8 and
        /// result 12; PN_BINARY gives -3+5=2 and result 18; SUBTRACTIVE gives -8 and result 28.
        /// </summary>
        public void CalcLeakSubtraction(int recordingID, int firstLeakRecordingID, LeakSubtractionInfo leakInfo)
        {
            List<int> originalData = this.RecordingDataInfos.GetData(recordingID);

            List<List<int>> leakDataList = new List<List<int>>();
            // With LeakSweeps of zero the list stays empty, every leak value is 0, and the stored
            // trace equals the original.
            for (int i = firstLeakRecordingID; i < firstLeakRecordingID + leakInfo.LeakSweeps; i++)
            {
                leakDataList.Add(this.RecordingDataInfos.GetData(i));
            }

            List<int> leakSubtractedData = new List<int>();
            // The leak trace has exactly one entry per original sample, so the Zip below keeps the
            // original length.
            for (int pointNo = 0; pointNo < originalData.Count; pointNo++)
            {
                int leakValue = 0;
                int leakTraceNo = 0;
                foreach (List<int> leakData in leakDataList)
                {
                    try
                    {
                        // A leak sweep shorter than the original adds nothing past its end; its
                        // trace number still advances, which keeps the PN_BINARY sign alternation
                        // aligned.
                        if (pointNo < leakData.Count)
                        {
                            switch (leakInfo.Type)
                            {
                                case enLeakType.BINARY:
                                    leakValue = checked(leakValue + leakData[pointNo]);
                                    break;
                                case enLeakType.PN_BINARY:
                                    // Trace numbers 0, 2, 4 … are negated and 1, 3, 5 … are added.
                                    int binaryFactor = (leakTraceNo % 2 == 0) ? -1 : 1;
                                    leakValue = checked(leakValue + binaryFactor * leakData[pointNo]);
                                    break;
                                case enLeakType.SUBTRACTIVE:
                                    leakValue = checked(leakValue - leakData[pointNo]);
                                    break;
                                default:
                                    leakValue = checked(leakValue + leakData[pointNo]);
                                    break;
                            }
                        }
                    }
                    catch (OverflowException)
                    {
                        // On overflow the running sum becomes int.MaxValue, and later traces keep
                        // adding to it under checked arithmetic.
                        leakValue = int.MaxValue;
                    }
                    leakTraceNo++;
                }
                leakSubtractedData.Add(leakValue);
            }

            var newData = originalData
                             .Zip(leakSubtractedData, (a, b) => a - b).ToArray();

            // The result goes only to the leak store; the raw recording is left unchanged.
            this.LeakSubtractionDataInfos.ReplaceRecordingData(recordingID, newData);
        }

        public List<int> GetLeakSubtractionData(int recordingID)
        {
            return this.LeakSubtractionDataInfos.GetData(recordingID);
        }


        /// <summary>
        /// Fills result for one recording. If the recording has no raw samples, it returns at once
        /// and leaves result untouched. Drift and baseline are stored on result before any ROI is
        /// measured, because CalcROIParams reads them from there.
        /// </summary>
        public void Analyze(
            int recordingID,
            int chID,
            int sampleRate,
            ROI analysisRoi,
            ROI baselineRoi,
            LineCursor dLeft,
            LineCursor dRight,
            AnalyzerResult result
        )
        {
            int dataCount = this.RecordingDataInfos.GetCount(recordingID);

            if (dataCount == 0)
            {
                DebugPrint("RecordingDataInfos count is 0, recID: {0}", recordingID);
                return;
            }

            DebugPrint("Analyzing: #data: {0}, recording: {1}",
                this.RecordingDataInfos.GetCount(recordingID),
                recordingID);

            DebugPrint("number of additional ROIs: {0}",
                propAnalyzer.AllROIs.GetNumberOfAdditionalAnalysisROIs());


            // Must run first: CalcBaselineAverage corrects with result.Drift when drift correction
            // is on.
            CalcDriftCorrection(recordingID, sampleRate, dLeft, dRight, result, dataCount);

            // Must precede the ROI measurements, which subtract result.BaselineAverage when
            // baseline correction is on.
            CalcBaselineAverage(recordingID, sampleRate, baselineRoi, result, dataCount);


            // The main analysis ROI comes from the parameter and is stored with SetAnalysisResult,
            // separate from the additional ROI results.
            ROIResult analysisROIResult = new ROIResult();
            CalcROIParams(recordingID, analysisRoi, sampleRate, analysisROIResult, result);
            result.SetAnalysisResult(analysisROIResult);


            int index = 0;
            foreach (ROI roi in propAnalyzer.AllROIs.AllAnalysisRegions.AllAnalysisROIList)
            {
                // The list's first entry is skipped; only the later entries produce additional ROI
                // results, and their order in the list sets their order in result.
                if (index > 0)
                {
                    analysisROIResult = new ROIResult();

                    CalcROIParams(
                        recordingID,
                        roi,
                        sampleRate,
                        analysisROIResult,
                        result
                    );

                    result.AddRoiResult(analysisROIResult);
                }

                index++;
            }
        }


        /// <summary>
        /// Averages the given list over the baseline ROI of the given ROI set, with no drift or
        /// baseline correction; the result is int.MinValue if the ROI starts past the data.
        /// </summary>
        public int CalcAverageForBaselineROI(List<int> data, int sampleRate, AnalysisROIs rois)
        {
            ROI baselineRoi = rois.GetBaselineROI();

            int baselineIndexLeft = baselineRoi.GetLeftIndex(sampleRate);
            int baselineIndexRight = baselineRoi.GetRightIndex(sampleRate);

            DebugPrint("Baseline from {0} to {1}", baselineIndexLeft, baselineIndexRight);

            return CalcAverage(data, baselineIndexLeft, baselineIndexRight);
        }


        /// <summary>
        /// Averages the baseline ROI with baseline correction off, so the baseline is never
        /// subtracted from itself; drift correction follows result.DriftCorrectionOn.
        /// </summary>
        private void CalcBaselineAverage(int recordingID, int sampleRate, ROI baselineRoi, AnalyzerResult result, int dataCount)
        {
            int baselineIndexLeft = baselineRoi.GetLeftIndex(sampleRate);
            int baselineIndexRight = baselineRoi.GetRightIndex(sampleRate);

            DebugPrint("Baseline from {0} to {1}", baselineIndexLeft, baselineIndexRight);

            result.BaselineAverage = CalcAverage(
                recordingID,
                dataCount,
                baselineIndexLeft,
                baselineIndexRight,
                result,
                false,
                result.DriftCorrectionOn
            );
        }


        /// <summary>
        /// Averages a window of SamplesForAverage on each side of each drift cursor and takes the
        /// slope between the two averages. Example: cursors at index 100 and 600, with 5 samples
        /// each side, average 95..105 to 200 and 595..605 to 100. Distance becomes 500 and delta
        /// becomes -100, so Drift is -0.2 per sample and YOffset is the raw sample at 100 plus 20.
        /// </summary>
        private void CalcDriftCorrection(int recordingID, int sampleRate, LineCursor driftCursorLeft, LineCursor driftCursorRight, AnalyzerResult result, int dataCount)
        {
            int driftCorrectionLeftIndex = driftCursorLeft.GetIndex(sampleRate);
            int driftCorrectionRightIndex = driftCursorRight.GetIndex(sampleRate);

            DebugPrint("Drift correction from {0} to {1}", driftCorrectionLeftIndex, driftCorrectionRightIndex);

            // With no data the two cursor averages keep whatever values result already held.
            if (dataCount > 0)
            {
                // Averages are taken uncorrected; with result.LeakSubtraction set they read the
                // leak store, while dataCount comes from the caller.
                result.DriftCorrectionAverageLeft = CalcAverage(
                    recordingID,
                    dataCount,
                    Math.Max(0, driftCorrectionLeftIndex - driftCursorLeft.SamplesForAverage),
                    driftCorrectionLeftIndex + driftCursorLeft.SamplesForAverage,
                    result,
                    false,
                    false);

                result.DriftCorrectionAverageRight = CalcAverage(
                    recordingID,
                    dataCount,
                    Math.Max(0, driftCorrectionRightIndex - driftCursorRight.SamplesForAverage),
                    driftCorrectionRightIndex + driftCursorRight.SamplesForAverage,
                    result,
                    false,
                    false
                );
            }


            // Slope is delta over distance either way; flipping both signs only keeps the distance
            // positive and leaves the quotient unchanged.
            long driftDistance = (driftCorrectionLeftIndex - driftCorrectionRightIndex);
            int driftDelta = result.DriftCorrectionAverageLeft - result.DriftCorrectionAverageRight;


            if (driftDistance < 0)
            {
                driftDistance = -driftDistance;
                driftDelta = -driftDelta;
            }

            // If either cursor lies beyond the data, or both are at the same index, drift and
            // offset are set to 0, so drift correction becomes a no-op.
            if (driftCorrectionLeftIndex < dataCount && driftCorrectionRightIndex < dataCount && driftDistance != 0)
            {
                result.Drift = (double)(driftDelta) / driftDistance;
                // The offset is anchored on the single raw sample at the left cursor, not on the
                // windowed average, and it reads the raw store even when leak subtraction is on.
                result.YOffset = this.RecordingDataInfos.GetDataValue(recordingID, driftCorrectionLeftIndex) - (int)(driftCorrectionLeftIndex * result.Drift);
            }
            else
            {
                result.Drift = 0;
                result.YOffset = 0;
            }
        }


        /// <summary>
        /// Clamps both ends into the list and returns the truncated integer mean of the inclusive
        /// range. Example: indexes -3..10 on 5 samples become 0..4, and the sum is divided by 5. An
        /// empty list, or a left index at or past the end, gives int.MinValue.
        /// </summary>
        private int CalcAverage(List<int> data, int roiIndexLeft, int roiIndexRight)
        {
            long average = 0;
            int result = int.MinValue;

            int rightIndex = roiIndexRight;
            if (roiIndexRight >= data.Count)
            {
                rightIndex = data.Count - 1;
            }
            else if (roiIndexRight < 0)
            {
                rightIndex = 0;
            }

            if (roiIndexLeft < 0)
            {
                roiIndexLeft = 0;
            }

            if (roiIndexLeft < data.Count)
            {
                for (int i = roiIndexLeft; i <= rightIndex; i++)
                {
                    average = average + data[i];
                }
                // Summing in a long keeps large ranges of int samples from overflowing before the
                // division.
                result = (int)(average / (rightIndex - roiIndexLeft + 1));
            }

            return result;
        }


        /// <summary>
        /// Same clamping and truncated mean as the list version, but bounded by dataCount. Each
        /// sample comes from the leak store or the raw store according to result.LeakSubtraction
        /// and passes through CorrectDataValue with the given flags.
        /// </summary>
        private int CalcAverage(
            int recordingID,
            int dataCount,
            int roiIndexLeft,
            int roiIndexRight,
            AnalyzerResult result,
            bool withBaselineCorrection,
            bool withDriftCorrection
        )
        {
            long average = 0;
            int averageResult = int.MinValue;

            int rightIndex = roiIndexRight;
            if (roiIndexRight >= dataCount)
            {
                rightIndex = dataCount - 1;
            }
            else if (roiIndexRight < 0)
            {
                rightIndex = 0;
            }

            if (roiIndexLeft < 0)
            {
                roiIndexLeft = 0;
            }

            if (roiIndexLeft < dataCount)
            {
                if (result.LeakSubtraction)
                {
                    for (int i = roiIndexLeft; i <= rightIndex; i++)
                    {
                        int corrData = CorrectDataValue(
                            withBaselineCorrection,
                            result.BaselineAverage,
                            withDriftCorrection,
                            result.Drift,
                            LeakSubtractionDataInfos.GetDataValue(recordingID, i),
                            i
                        );

                        average = average + corrData;
                    }
                }
                else
                {
                    for (int i = roiIndexLeft; i <= rightIndex; i++)
                    {
                        int corrData = CorrectDataValue(
                            withBaselineCorrection,
                            result.BaselineAverage,
                            withDriftCorrection,
                            result.Drift,
                            this.RecordingDataInfos.GetDataValue(recordingID, i),
                            i
                        );

                        average = average + corrData;
                    }
                }
                // An unchanged int.MinValue signals that the range started at or past dataCount.
                averageResult = (int)(average / (rightIndex - roiIndexLeft + 1));
            }

            return averageResult;
        }


        /// <summary>
        /// Returns the corrected mean and an area computed from the same sum. The area is the sum
        /// scaled by Conv.GetTick(sampleRate) over 1000000; the branch divides in the direction
        /// whose quotient is at least 1. Example: a tick of 2000000 gives sum*2, and a tick of
        /// 500000 gives sum/2.
        /// </summary>
        private Tuple<int, double> CalcAverageAndArea(
            int recordingID,
            int dataCount,
            int roiIndexLeft,
            int roiIndexRight,
            int sampleRate,
            AnalyzerResult result,
            bool withBaselineCorrection,
            bool withDriftCorrection
        )
        {
            long average = 0;
            int averageResult = int.MinValue;
            double areaResult = 0;

            int rightIndex = roiIndexRight;
            if (roiIndexRight >= dataCount)
            {
                rightIndex = dataCount - 1;
            }
            else if (roiIndexRight < 0)
            {
                rightIndex = 0;
            }

            if (roiIndexLeft < 0)
            {
                roiIndexLeft = 0;
            }

            if (roiIndexLeft < dataCount)
            {
                if (result.LeakSubtraction)
                {
                    for (int i = roiIndexLeft; i <= rightIndex; i++)
                    {
                        int corrData = CorrectDataValue(
                            withBaselineCorrection,
                            result.BaselineAverage,
                            withDriftCorrection,
                            result.Drift,
                            LeakSubtractionDataInfos.GetDataValue(recordingID, i),
                            i
                        );

                        average = average + corrData;
                    }
                }
                else
                {
                    for (int i = roiIndexLeft; i <= rightIndex; i++)
                    {
                        int corrData = CorrectDataValue(
                            withBaselineCorrection,
                            result.BaselineAverage,
                            withDriftCorrection,
                            result.Drift,
                            this.RecordingDataInfos.GetDataValue(recordingID, i),
                            i
                        );

                        average = average + corrData;
                    }
                }

                // Same truncated mean as CalcAverage; the sum is kept for the area below.
                averageResult = (int)(average / (rightIndex - roiIndexLeft + 1));

                if (Conv.GetTick(sampleRate) > 1000000)
                {
                    areaResult = average * (Conv.GetTick(sampleRate) / 1000000);
                }
                else
                {
                    areaResult = average / (1000000 / Conv.GetTick(sampleRate));
                }
            }

            return new Tuple<int, double>(averageResult, areaResult);
        }


        /// <summary>
        /// Measures one ROI on corrected samples: the minimum and maximum with their index and time
        /// positions, then the average and area. The baseline and drift flags come from result, so
        /// the two must already be set.
        /// </summary>
        private void CalcROIParams(
            int recordingID,
            ROI roi,
            int sampleRate,
            ROIResult roiResult,
            AnalyzerResult result
        )
        {
            // The bound comes from whichever store the samples are read from, so the leak store's
            // length applies when leak subtraction is on.
            int dataCount = (result.LeakSubtraction) ? this.LeakSubtractionDataInfos.GetCount(recordingID) : this.RecordingDataInfos.GetCount(recordingID);

            int roiIndexLeft = roi.GetLeftIndex(sampleRate);
            int roiIndexRight = roi.GetRightIndex(sampleRate);

            if (roiIndexRight >= dataCount)
            {
                roiIndexRight = dataCount - 1;
            }
            else if (roiIndexRight < 0)
            {
                roiIndexRight = 0;
            }

            if (roiIndexLeft < 0)
            {
                roiIndexLeft = 0;
            }

            DebugPrint("CalcROIParams, roi {0}, from {1} to {2}", roi.Index, roiIndexLeft, roiIndexRight);

            int minimum = int.MaxValue;
            int maximum = int.MinValue;

            int minimumPos = -1;
            long minimumNs = -1;
            int maximumPos = -1;
            long maximumNs = -1;


            // If the ROI starts past the data, nothing is scanned: Minimum stays int.MaxValue,
            // Maximum stays int.MinValue and every position stays -1.
            if (roiIndexLeft < dataCount)
            {
                if (result.LeakSubtraction)
                {
                    for (int i = roiIndexLeft; i <= roiIndexRight; i++)
                    {
                        int corrDataValue = CorrectDataValue(
                            result.BaselineCorrectionOn,
                            result.BaselineAverage,
                            result.DriftCorrectionOn,
                            result.Drift,
                            this.LeakSubtractionDataInfos.GetDataValue(recordingID, i),
                            i
                        );

                        // Strict comparisons keep the first index on ties. Positions are stored as
                        // index and as i*1000000/sampleRate, so index 250 at a rate of 50000 gives
                        // 5000.
                        if (corrDataValue < minimum)
                        {
                            minimum = corrDataValue;
                            minimumNs = i * (1000000L) / sampleRate;

                            minimumPos = i;
                        }
                        if (corrDataValue > maximum)
                        {
                            maximum = corrDataValue;
                            maximumNs = i * (1000000L) / sampleRate;
                            maximumPos = i;
                        }
                    }
                }
                else
                {
                    for (int i = roiIndexLeft; i <= roiIndexRight; i++)
                    {
                        int corrDataValue = CorrectDataValue(
                            result.BaselineCorrectionOn,
                            result.BaselineAverage,
                            result.DriftCorrectionOn,
                            result.Drift,
                            this.RecordingDataInfos.GetDataValue(recordingID, i),
                            i
                        );

                        if (corrDataValue < minimum)
                        {
                            minimum = corrDataValue;
                            minimumNs = i * (1000000L) / sampleRate;

                            minimumPos = i;
                        }
                        if (corrDataValue > maximum)
                        {
                            maximum = corrDataValue;
                            maximumNs = i * (1000000L) / sampleRate;
                            maximumPos = i;
                        }
                    }
                }
            }

            roiResult.Minimum = minimum;
            roiResult.PosMinimum = minimumNs;
            roiResult.PosMinimumIndex = minimumPos;

            roiResult.Maximum = maximum;
            roiResult.PosMaximum = maximumNs;
            roiResult.PosMaximumIndex = maximumPos;

            // The indexes are already clamped here; CalcAverageAndArea clamps them again against
            // the same dataCount.
            Tuple<int, double> averageAndArea = CalcAverageAndArea(
                recordingID,
                dataCount,
                roiIndexLeft,
                roiIndexRight,
                sampleRate,
                result,
                result.BaselineCorrectionOn,
                result.DriftCorrectionOn
            );
            roiResult.Average = averageAndArea.Item1;

            roiResult.Area = averageAndArea.Item2;
        }

        // ********************
        // ***** helpers ******
        // ********************

        public int CorrectDataValue(
            bool baselineCorrectionOn,
            int baselineAverage,
            bool driftCorrectionOn,
            double driftSlope,
            int dataValue,
            int dataIndex
        )
        {
            int corrData = dataValue;

            if (driftCorrectionOn && !baselineCorrectionOn)
            {
                // The range check runs in double arithmetic before the int subtraction, so an
                // out-of-range result is clamped.
                if ((corrData - driftSlope * dataIndex) >= int.MaxValue)
                {
                    corrData = int.MaxValue;
                }
                else if ((corrData - driftSlope * dataIndex) <= int.MinValue)
                {
                    corrData = int.MinValue;
                }
                else
                {
                    corrData -= (int)(driftSlope * dataIndex);
                }
            }
            else if (!driftCorrectionOn && baselineCorrectionOn)
            {
                // The long cast keeps the difference from wrapping before it is compared with the
                // int limits.
                if (((long)corrData - baselineAverage) >= int.MaxValue)
                {
                    corrData = int.MaxValue;
                }
                else if (((long)corrData - baselineAverage) <= int.MinValue)
                {
                    corrData = int.MinValue;
                }
                else
                {
                    corrData -= baselineAverage;
                }
            }
            else if (driftCorrectionOn)
            {
                if (baselineCorrectionOn)
                {
                    if (((long)corrData - baselineAverage - driftSlope * dataIndex) >= int.MaxValue)
                    {
                        corrData = int.MaxValue;
                    }
                    else if (((long)corrData - baselineAverage - driftSlope * dataIndex) <= int.MinValue)
                    {
                        corrData = int.MinValue;
                    }
                    else
                    {
                        corrData -= baselineAverage + (int)(driftSlope * dataIndex);
                    }
                }
            }

            return corrData;
        }

        /// <summary>
        /// Forwards to Console.WriteLine only when PrintDebugMessages is set, so callers can log
        /// freely at no output cost.
        /// </summary>
        private void DebugPrint(string format, params object[] args)
        {
            if (PrintDebugMessages)
                Console.WriteLine(format, args);
        }

    }
}
