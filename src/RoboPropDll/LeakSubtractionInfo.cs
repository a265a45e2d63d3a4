namespace RoboPropDll
{
    public enum enLeakType { BINARY, PN_BINARY, SUBTRACTIVE }

    // How the leak sweeps of a recording are combined before they are subtracted.
    public class LeakSubtractionInfo
    {
        public int LeakSweeps;
        public enLeakType Type;
    }
}
