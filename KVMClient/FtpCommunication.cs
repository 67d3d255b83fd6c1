using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace KVMClient
{
    /// <summary>
    /// Static helper class providing file transfer below HTTP size limitation. Using <see cref="System.Net.WebClient">WebClient</see> service
    /// is limited to 4GB. This class reduces the overhead and can be used for large size data transfer.
    /// </summary>
    public static class FtpCommunication
    {
        /// <summary>
        /// Get the solnerel.logging logger for this class
        /// </summary>
        private static readonly ILogger2 Log = LoggerManager.GetLogger2();

        /// <summary>
        /// Receive a file from the specified remote file destination.
        /// </summary>
        /// <param name="remoteSourceFile">Complete file system path, on remote machine, to source file.</param>
        /// <param name="localDestinationFile">Complete file system path, on local machine, where file should be stored.</param>
        /// <returns>True indicating transfer success.</returns>
        public static async Task<bool> ReceiveFileAsync(string remoteSourceFile, string localDestinationFile)
        {
            // Runs the blocking FtpWebRequest calls on a pool thread so callers are not blocked;
            // any exception is logged and reported as false rather than thrown.
            return await Task.Run(() =>
            {
                Log.Debug($"ReceiveFileAsync started with {nameof(remoteSourceFile)}={remoteSourceFile} and {nameof(localDestinationFile)}={localDestinationFile}");
                var fileTransferSuccessful = false;

                try
                {
                    var request = (FtpWebRequest)WebRequest.Create(remoteSourceFile);
                    request.Method = WebRequestMethods.Ftp.DownloadFile;
                    request.Credentials = new NetworkCredential("anonymous", "janeDoe@contoso.com");

                    var response = (FtpWebResponse)request.GetResponse();
                    var responseStream = response.GetResponseStream();
                    // File.Create truncates an existing file, so a failed transfer can leave a
                    // partial or empty local file behind.
                    using (var localStream = File.Create(localDestinationFile))
                    {
                        responseStream.CopyTo(localStream);
                    }
                    // The response is closed only on the success path; after an exception it is
                    // left for the finalizer.
                    response.Close();
                    // Only set after the whole stream has been copied, so any failure above leaves
                    // the result false.
                    fileTransferSuccessful = true;
                }
                catch (Exception ex)
                {
                    Log.Error("ReceiveFileAsync threw exception", ex);
                }

                Log.Debug("ReceiveFileAsync completed.");
                return fileTransferSuccessful;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Transfers a file from the local file system to the specified remote destination.
        /// </summary>
        /// <param name="localSourceFile">Complete file system path, on local machine, to source file.</param>
        /// <param name="remoteDestinationFile">Complete file system path, on remote machine, where file should be stored.</param>
        /// <param name="progress">The progress reporter.</param>
        /// <returns>An awaitable task.</returns>
        public static async Task<bool> SendFileAsync(string localSourceFile, string remoteDestinationFile, IProgress<double> progress)
        {
            // The method returns the task result, which is false when the file is missing or
            // unreadable or the connection cannot be opened.
            var result = await Task.Run(() =>
            {
                Log.Debug($"SendFileAsync started with {nameof(localSourceFile)}={localSourceFile} and {nameof(remoteDestinationFile)}={remoteDestinationFile}");
                var fileTransferSuccessful = false;
                var credential = new NetworkCredential("anonymous", "janeDoe@contoso.com");

                FtpWebRequest request = null;
                Stream sourceFileStream = null;
                var bytesToSend = 0L;
                const int maxChunkSizeInBytes = 64 * 1024 * 1024; // 64MB
                const int minChunkSizeInBytes = 4 * 1024 * 1024; // 4MB
                const int maxAttempts = 5;
                const int retryDelayInMs = 2000;
                var connectAttempts = 0;
                Stream requestStream = null;
                var isRequestStreamOpen = false;

                // A missing file leaves sourceFileStream null and the null check below ends the
                // upload without any request.
                if (File.Exists(localSourceFile))
                {
                    try
                    {
                        sourceFileStream = new FileStream(localSourceFile, FileMode.Open, FileAccess.Read);
                    }
                    catch (IOException)
                    {
                        return false;
                    }
                    catch (System.Security.SecurityException)
                    {
                        return false;
                    }
                }

                if (sourceFileStream == null)
                {
                    return false;
                }

                // Chunk size is 5% of the file, clamped to 4MB..64MB. For example a 200MB file
                // gives 10MB chunks, a 10MB file gives 4MB and a 2GB file gives 64MB.
                var sendChunk = sourceFileStream.Length / 20; //5% chunks
                var sendByteMultiple = Math.Min(maxChunkSizeInBytes, Math.Max(minChunkSizeInBytes, sendChunk));
                // A single buffer is reused for every chunk, so its size caps each Read and Write.
                var buffer = new byte[sendByteMultiple];

                // Opens the initial connection, trying up to maxAttempts times with a delay
                // between tries; then the upload ends with false.
                while (!fileTransferSuccessful)
                {
                    try
                    {
                        bytesToSend = sourceFileStream.Length;
                        request = (FtpWebRequest)WebRequest.Create(remoteDestinationFile);
                        request.Method = WebRequestMethods.Ftp.UploadFile;
                        request.Credentials = credential;
                        // ContentLength is the full file length here; after a resume it is set to
                        // only the remaining bytes.
                        request.ContentLength = bytesToSend;
                        requestStream = request.GetRequestStream();
                        isRequestStreamOpen = true;
                    }
                    catch (Exception ex)
                    {
                        Log.Error("SendFileAsync request.GetRequestStream() threw exception", ex);
                        if (++connectAttempts >= maxAttempts)
                        {
                            sourceFileStream.Close();
                            return false;
                        }

                        System.Threading.Thread.Sleep(retryDelayInMs);
                    }

                    if (isRequestStreamOpen)
                    {
                        long totalWriteLength = 0;
                        long totalSent = 0;

                        // totalWriteLength counts bytes read from the file; it only advances once
                        // the current chunk has been fully written.
                        while (totalWriteLength < bytesToSend)
                        {
                            // The last chunk may be shorter than the buffer, for example the final
                            // 2MB of a 10MB file with 4MB chunks.
                            var writeSize = Math.Min(bytesToSend - totalWriteLength, sendByteMultiple);
                            sourceFileStream.Read(buffer, 0, (int)writeSize);
                            var bufferStart = 0;
                            var sendSucceeded = false;
                            var sendLength = writeSize;
                            var reconnectAttempts = 0;

                            while (!sendSucceeded)
                            {
                                try
                                {
                                    // bufferStart and sendLength are nonzero offsets only after a
                                    // resume, so the rest of a partly sent chunk is written.
                                    requestStream.Write(buffer, bufferStart, (int)sendLength);
                                    sendSucceeded = true;
                                    bufferStart = 0;
                                    totalSent += sendLength;
                                    // Progress is a percentage from 0 to 100 based on bytes
                                    // written so far.
                                    progress?.Report(((double)totalSent / bytesToSend) * 100);
                                }
                                catch (Exception ex)
                                {
                                    Log.Error("SendFileAsync requestStream.Write() threw exception", ex);
                                    // Marking the stream closed makes the loop below reconnect
                                    // before retrying this chunk.
                                    isRequestStreamOpen = false;
                                }

                                // try to re-establish the FTP upload
                                while (!isRequestStreamOpen)
                                {
                                    try
                                    {
                                        var lengthRequest = (FtpWebRequest)WebRequest.Create(remoteDestinationFile);
                                        lengthRequest.Credentials = credential;
                                        lengthRequest.Method = WebRequestMethods.Ftp.GetFileSize;
                                        var lengthResponse = (FtpWebResponse)lengthRequest.GetResponse();
                                        // Asks the server how many bytes it actually holds, so the
                                        // upload resumes from there and not from the local count.
                                        var bytesUploaded = lengthResponse.ContentLength;
                                        lengthResponse.Close();

                                        // The buffer is refilled from the start of the chunk that holds
                                        // the server's length, and the resume starts at that length.
                                        // For example with 4MB chunks and 9MB on the server,
                                        // the resume starts 1MB into the third chunk.
                                        bufferStart = (int)(bytesUploaded % sendByteMultiple);
                                        totalWriteLength = bytesUploaded - bufferStart;
                                        totalSent = bytesUploaded;
                                        writeSize = Math.Min(bytesToSend - totalWriteLength, sendByteMultiple);
                                        sourceFileStream.Position = totalWriteLength;
                                        sourceFileStream.Read(buffer, 0, (int)writeSize);
                                        sendLength = writeSize - bufferStart;

                                        request = (FtpWebRequest)WebRequest.Create(remoteDestinationFile);
                                        // AppendFile adds to the partly uploaded remote file
                                        // instead of overwriting it.
                                        request.Method = WebRequestMethods.Ftp.AppendFile;
                                        request.Credentials = credential;
                                        request.ContentLength = bytesToSend - bytesUploaded;
                                        requestStream = request.GetRequestStream();
                                        isRequestStreamOpen = true;
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Error("SendFileAsync access retry threw exception", ex);
                                        if (++reconnectAttempts >= maxAttempts)
                                        {
                                            sourceFileStream.Close();
                                            return false;
                                        }

                                        System.Threading.Thread.Sleep(retryDelayInMs);
                                    }
                                }
                            }

                            totalWriteLength += writeSize;
                        }

                        try
                        {
                            // Closing the request stream ends the upload, and GetResponse then
                            // reads the server's final status.
                            sourceFileStream.Close();
                            requestStream.Close();
                            var response = (FtpWebResponse)request.GetResponse();
                            response.Close();
                        }
                        catch (Exception ex)
                        {
                            Log.Error("SendFileAsync cleanup threw exception", ex);
                            return false;
                        }

                        fileTransferSuccessful = true;
                    }
                }
                Log.Debug("FtpCommunication.SendFile completed.");
                return fileTransferSuccessful;
            }).ConfigureAwait(false);
           
            return result;
        }
    }
}
