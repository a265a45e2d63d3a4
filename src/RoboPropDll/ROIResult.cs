namespace RoboPropDll
{
    // What RoiAnalyzer measures in one ROI; positions in µs and as sample indices.
    public class ROIResult
    {
        public int Minimum;
        public int Maximum;
        public int Average;
        public int PosMinimumIndex;
        public int PosMaximumIndex;
        public long PosMinimum;
        public long PosMaximum;
        public double Area;
    }
}
