/*
 * Keeps one baseline ROI, two drift cursors and an ordered ROI list whose entry 0 is the main
 * analysis ROI, created by the constructor. Additional ROIs follow entry 0; they are appended at
 * the end and removed from the end. The Set methods change the existing objects in place, so a
 * reference already taken from GetBaselineROI, a cursor property or the list sees each edit.
 * CopyTo is the exception: it gives the target new objects.
 */
using System.Collections.Generic;

namespace RoboPropDll
{
    // The baseline ROI, the drift cursors and the analysis ROIs of one analysis.
    public class AnalysisROIs
    {
        /// <summary>
        /// The highest list index that counts as standard. With 0, only the main ROI is standard,
        /// so additional ROIs start at index 1.
        /// </summary>
        public const int LAST_INDEX_OF_STANDARD_ROIS = 0;

        private ROI baselineROI;
        public LineCursor DriftCursorLeft { get; private set; }
        public LineCursor DriftCursorRight { get; private set; }
        public AnalysisRegions AllAnalysisRegions { get; private set; }

        public AnalysisROIs()
        {
            // Index -1 keeps the baseline apart from list entries, which are numbered from 0.
            baselineROI = new ROI(-1, 0, 0);
            DriftCursorLeft = new LineCursor(0);
            DriftCursorRight = new LineCursor(0);
            AllAnalysisRegions = new AnalysisRegions();
            // SetAnalysisROI writes entry 0 directly, so this entry must exist before it is
            // called.
            AllAnalysisRegions.AllAnalysisROIList.Add(new ROI(0, 0, 0));
        }

        public void SetBaselineROI(long left, long right)
        {
            baselineROI.Left = left;
            baselineROI.Right = right;
        }

        public ROI GetBaselineROI()
        {
            return (baselineROI);
        }

        public void SetDriftCursorLeft(long pos)
        {
            DriftCursorLeft.Position = pos;
        }

        public void SetDriftCursorRight(long pos)
        {
            DriftCursorRight.Position = pos;
        }

        public void SetDriftCursors(long posLeft, long posRight)
        {
            SetDriftCursorLeft(posLeft);
            SetDriftCursorRight(posRight);
        }

        public void SetAnalysisROI(long left, long right)
        {
            AllAnalysisRegions.AllAnalysisROIList[0].Left = left;
            AllAnalysisRegions.AllAnalysisROIList[0].Right = right;
        }

        /// <summary>
        /// Returns the list index of the new ROI, which SetAdditionalAnalysisROI takes.
        /// </summary>
        public int AddAdditionalAnalysisROI(long left, long right)
        {
            List<ROI> rois = AllAnalysisRegions.AllAnalysisROIList;
            // The new ROI's Index is its list position: with only the main ROI present, Count is
            // 1, so the ROI gets index 1 and 1 is returned.
            rois.Add(new ROI(rois.Count, left, right));
            return (rois.Count - 1);
        }

        public bool SetAdditionalAnalysisROI(int index, long left, long right)
        {
            List<ROI> rois = AllAnalysisRegions.AllAnalysisROIList;
            // Index 0 is the main ROI, and indices past the end name no ROI; both return false and
            // change nothing.
            if (index <= LAST_INDEX_OF_STANDARD_ROIS || index >= rois.Count)
                return (false);
            rois[index].Left = left;
            rois[index].Right = right;
            return (true);
        }

        public bool RemoveAdditionalAnalysisROI()
        {
            // This check keeps the main ROI, because only entries after the standard ones are
            // counted.
            if (GetNumberOfAdditionalAnalysisROIs() == 0)
                return (false);
            AllAnalysisRegions.AllAnalysisROIList.RemoveAt(AllAnalysisRegions.AllAnalysisROIList.Count - 1);
            return (true);
        }

        public int GetNumberOfAdditionalAnalysisROIs()
        {
            // For example, a list of 3 entries gives 3 - 1 - 0 = 2 additional ROIs.
            return (AllAnalysisRegions.AllAnalysisROIList.Count - 1 - LAST_INDEX_OF_STANDARD_ROIS);
        }

        public void ResetToStandardROIs(int lastIndex)
        {
            List<ROI> rois = AllAnalysisRegions.AllAnalysisROIList;
            // Keeps entries 0..lastIndex. For example, lastIndex 0 with 3 entries removes 2
            // entries starting at index 1. When the list is already that short, nothing changes.
            if (rois.Count > lastIndex + 1)
                rois.RemoveRange(lastIndex + 1, rois.Count - lastIndex - 1);
        }

        /// <summary>
        /// Drops the additional ROIs and sets every position back to 0.
        /// </summary>
        public void Clear()
        {
            // Trimming comes first, so the remaining calls reset only the standard entries.
            ResetToStandardROIs(LAST_INDEX_OF_STANDARD_ROIS);
            SetBaselineROI(0, 0);
            SetDriftCursors(0, 0);
            SetAnalysisROI(0, 0);
        }

        /// <summary>
        /// Copies into new objects, so later edits of this set don't reach the target.
        /// </summary>
        public void CopyTo(AnalysisROIs target)
        {
            // Index and positions are copied as well, so each ROI keeps its number in the target.
            target.baselineROI = new ROI(baselineROI.Index, baselineROI.Left, baselineROI.Right);
            target.DriftCursorLeft = CopyCursor(DriftCursorLeft);
            target.DriftCursorRight = CopyCursor(DriftCursorRight);
            // The target's earlier list is replaced rather than merged, so any extra ROIs it held
            // are gone.
            target.AllAnalysisRegions = new AnalysisRegions();
            foreach (ROI roi in AllAnalysisRegions.AllAnalysisROIList)
                target.AllAnalysisRegions.AllAnalysisROIList.Add(new ROI(roi.Index, roi.Left, roi.Right));
        }

        private static LineCursor CopyCursor(LineCursor cursor)
        {
            LineCursor copy = new LineCursor(cursor.Position);
            // The constructor sets SamplesForAverage to 0, so it must be copied separately.
            copy.SamplesForAverage = cursor.SamplesForAverage;
            return (copy);
        }
    }
}
