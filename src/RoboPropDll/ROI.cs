namespace RoboPropDll
{
    // A region of interest; Left and Right are positions in µs from the start of the recording.
    public class ROI
    {
        public int Index;
        public long Left;
        public long Right;

        public ROI(int index, long left, long right)
        {
            Index = index;
            Left = left;
            Right = right;
        }

        public int GetLeftIndex(int sampleRate)
        {
            return ((int)(Left * sampleRate / 1000000L));
        }

        public int GetRightIndex(int sampleRate)
        {
            return ((int)(Right * sampleRate / 1000000L));
        }
    }
}
