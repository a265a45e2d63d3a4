using System.Collections.Generic;

namespace RoboPropDll
{
    // Entry 0 is the main analysis ROI; later entries are additional ROIs.
    public class AnalysisRegions
    {
        public List<ROI> AllAnalysisROIList;

        public AnalysisRegions()
        {
            AllAnalysisROIList = new List<ROI>();
        }
    }
}
