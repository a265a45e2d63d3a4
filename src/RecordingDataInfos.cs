/*
 * Keeps an in-memory table of recordings keyed by recording ID, each holding its well ID, a data
 * list and a voltage list. A recording must be registered by one of the Add methods before any
 * other call uses its ID, because the remaining methods index the dictionary directly and throw
 * KeyNotFoundException for unknown IDs.
 */
using System.Collections.Generic;

namespace Robo2Analyzer
{
    // Maintains a dictionary of recording IDs as keys. Each recording contains a tie to the well and a list for data.
    class RecordingDataInfos
    {
        // ID - list of information ( Well Number, Data)
        private Dictionary<int, RecordingDataInfo> RecordingsData;

        internal RecordingDataInfos()
        {
            RecordingsData = new Dictionary<int, RecordingDataInfo>();

        }

        internal void Clear()
        {
            RecordingsData.Clear();
        }

        internal void AddNewRecording(int recordingID, int wellID)
        {
            // Dictionary.Add throws ArgumentException for an ID already present. AddEmptyRecording
            // behaves the same way.
            RecordingsData.Add(recordingID, new RecordingDataInfo(recordingID, wellID));

        }

        internal void AddRecordingIfNeeded(int recordingID, int wellID)
        {
            // The safe way to register an ID that may exist already: an existing entry keeps its
            // well ID and data.
            if (RecordingsData.ContainsKey(recordingID))
                return;
            RecordingsData.Add(recordingID, new RecordingDataInfo(recordingID, wellID));

        }

        internal void AddEmptyRecording(int recordingID, int wellID)
        {
            RecordingsData.Add(recordingID, new RecordingDataInfo(recordingID, wellID));
        }

        internal bool ContainsRecording(int recordingID)
        {
            return (RecordingsData.ContainsKey(recordingID));
        }

        internal void ClearRecording(int recordingID)
        {
            // Empties both lists but keeps the recording and its well ID.
            RecordingsData[recordingID].RecordingData.Clear();
            RecordingsData[recordingID].VoltageData.Clear();
        }

        internal void AddRange(int recordingID, int[] data)
        {
            RecordingsData[recordingID].RecordingData.AddRange(data);
        }

        internal void ReplaceRecordingData(int recordingID, int[] data)
        {
            RecordingsData[recordingID].RecordingData.Clear();
            RecordingsData[recordingID].RecordingData.AddRange(data);
        }

        internal void AddVoltageDataRange(int recordingID, int[] data)
        {
            RecordingsData[recordingID].VoltageData.AddRange(data);
        }

        internal int GetCount(int recordingID)
        {
            return RecordingsData[recordingID].RecordingData.Count;
        }

        internal List<int> GetData(int recordingID)
        {
            // Returns the stored list itself, so changes by the caller alter the recording. Use
            // GetACopyOfData for an independent list.
            return RecordingsData[recordingID].RecordingData;
        }

        internal List<int> GetVoltageData(int recordingID)
        {
            return RecordingsData[recordingID].VoltageData;
        }

        internal List<int> GetACopyOfData(int recID)
        {
            return new List<int>(RecordingsData[recID].RecordingData);
        }

        internal int GetDataValue(int recordingID, int dataIndex)
        {
            return RecordingsData[recordingID].RecordingData[dataIndex];
        }

    }
}
