/*
 * Carries one immutable snapshot of a multi-file download's progress: the paths of the current
 * file, its own byte counts and percentage, the running totals across the whole batch, and the
 * current file's Index among Count files.
 */
namespace KVMClient
{
    public class DownloadFileProgressInfo
    {
        /// <summary>
        /// Stores every argument as given with no validation, so the percentages, byte counts and
        /// Index agree with each other only if the caller computed them together at the same
        /// moment.
        /// </summary>
        public DownloadFileProgressInfo(string localFilePath, string remoteFilePath, long fileTotalBytesToReceive, long fileBytesReceived, int fileProgressPercentage, long totalBytesToReceive, long totalBytesReceived, int totalProgressPercentage, int index, int count)
        {
            LocalFilePath = localFilePath;
            RemoteFilePath = remoteFilePath;
            FileTotalBytesToReceive = fileTotalBytesToReceive;
            FileBytesReceived = fileBytesReceived;
            FileProgressPercentage = fileProgressPercentage;
            TotalBytesToReceive = totalBytesToReceive;
            TotalBytesReceived = totalBytesReceived;
            TotalProgressPercentage = totalProgressPercentage;
            Index = index;
            Count = count;
        }

        public string LocalFilePath { get; }
        public string RemoteFilePath { get; }
        public long FileTotalBytesToReceive { get; }
        public long FileBytesReceived { get; }
        public int FileProgressPercentage { get; }
        public long TotalBytesToReceive { get; }
        public long TotalBytesReceived { get; }
        public int TotalProgressPercentage { get; }
        public int Index { get; }
        public int Count { get; }
    }
}
