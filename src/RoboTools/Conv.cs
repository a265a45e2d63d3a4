namespace RoboTools
{
    public static class Conv
    {
        /// <summary>
        /// The sample interval in ns, e.g. 100,000 at 10 kHz.
        /// </summary>
        public static double GetTick(int sampleRate)
        {
            return (1e9 / sampleRate);
        }
    }
}
