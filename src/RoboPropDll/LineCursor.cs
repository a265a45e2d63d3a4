namespace RoboPropDll
{
    // A vertical cursor at a position in µs; SamplesForAverage widens the average around it.
    public class LineCursor
    {
        public long Position;
        public int SamplesForAverage;

        public LineCursor(long position)
        {
            Position = position;
            SamplesForAverage = 0;
        }

        public int GetIndex(int sampleRate)
        {
            return ((int)(Position * sampleRate / 1000000L));
        }
    }
}
