using System.Collections.Generic;

namespace Robo2Analyzer
{   
    // Data structure
    // Holds data, and functions to manipulate data (cannot name it RecordingsData because that is the
    // name of dictionary in previous structure.
    // Simple class that ties to a recording and well and has the list of data for that.
    class RecordingDataInfo
    {
        public int RecordingID { get; private set; }
        public int WellID { get; private set; }
        /// <summary>
        /// Both lists start empty and are filled only through RecordingDataInfos; callers get these
        /// same list objects, not copies.
        /// </summary>
        public List<int> RecordingData;
        public List<int> VoltageData;
 
        public RecordingDataInfo(int recID, int wellID)
        {
            RecordingData = new List<int>();
            VoltageData = new List<int>();
            WellID = wellID;
            RecordingID = recID;
        }
    }
}
