/*
 * Holds a set of progress figures for a download, each set once by the constructor and read-only
 * afterwards: byte counts and a percentage for one file, running totals with their own percentage,
 * and an index with a count.
 */
using System;
using System.Net.Http;
using System.Net.Sockets;
using NLog;

namespace KVMClient
{
	public class DownloadFileProgressInfo
	{
		public String LocalFilePath { get; }
		public String RemoteFilePath { get; }
		public Int64 FileTotalBytesToReceive { get; }
		public Int64 FileBytesReceived { get; }
		public Int32 FileProgressPercentage { get; }
		public Int64 TotalBytesToReceive { get; }
		public Int64 TotalBytesReceived { get; }
		public Int32 TotalProgressPercentage { get; }
		public Int32 Index { get; }
		public Int32 Count { get; }

		/// <summary>
		/// Nothing is derived here; the ten arguments are copied unchanged, so passing 50 of 200
		/// bytes with a percentage of 0 yields exactly those values.
		/// </summary>
		public DownloadFileProgressInfo(String localFilePath, String remoteFilePath, Int64 fileTotalBytesToReceive, Int64 fileBytesReceived, Int32 fileProgressPercentage, Int64 totalBytesToReceive, Int64 totalBytesReceived, Int32 totalProgressPercentage, Int32 index, Int32 count)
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
	}
}
