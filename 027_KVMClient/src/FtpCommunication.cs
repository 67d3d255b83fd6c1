/*
 * Transfers files over FTP with FtpWebRequest, running the blocking calls inside a thread-pool
 * task so callers can await them, and reports the outcome as a Boolean rather than throwing. A
 * download is a single request whose response stream is copied into a newly created local file. An
 * upload reads the local file in fixed-size chunks and writes them to one request stream. When a
 * write fails, the upload asks the server how many bytes it holds, rewinds the local file to
 * match, and continues through an append request. Connection and resume attempts are each capped
 * and separated by a fixed pause, and upload progress is reported as a percentage.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace KVMClient
{
    public static class FtpCommunication
    {
        private static readonly ILogger Log = LoggerManager.GetLogger(typeof(FtpCommunication));

        /// <summary>
        /// Any exception from the request, the response or the file creation is logged and becomes
        /// false. File.Create overwrites an existing local file.
        /// </summary>
        public static async Task<Boolean> ReceiveFileAsync(String remoteSourceFile, String localDestinationFile)
        {
            return await Task.Run(() =>
            {
                Log.Debug("ReceiveFileAsync started with remoteSourceFile=" + remoteSourceFile + " and localDestinationFile=" + localDestinationFile, "ReceiveFileAsync");
                Boolean completed = false;

                try
                {
                    FtpWebRequest request = (FtpWebRequest)WebRequest.Create(remoteSourceFile);
                    request.Method = WebRequestMethods.Ftp.DownloadFile;
                    // Both methods log in with the same fixed anonymous credentials.
                    request.Credentials = new NetworkCredential("anonymous", "janeDoe@contoso.com");
                    FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                    Stream responseStream = response.GetResponseStream();
                    using (Stream localFile = File.Create(localDestinationFile))
                    {
                        responseStream.CopyTo(localFile);
                    }
                    response.Close();
                    completed = true;
                }
                catch (Exception ex)
                {
                    Log.Error("ReceiveFileAsync threw exception", ex, "ReceiveFileAsync");
                }

                Log.Debug("ReceiveFileAsync completed.", "ReceiveFileAsync");
                return completed;
            }
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns true only when every chunk was written and the server's final response was read.
        /// Returns false when the local file is missing or cannot be opened, or when connecting or
        /// resuming fails five times in a row. progress may be null.
        /// </summary>
        public static async Task<Boolean> SendFileAsync(String localSourceFile, String remoteDestinationFile, IProgress<Double> progress)
        {
            Boolean sent = await Task.Run(() =>
            {
                Log.Debug("SendFileAsync started with localSourceFile=" + localSourceFile + " and remoteDestinationFile=" + remoteDestinationFile, "SendFileAsync");
                Boolean completed = false;
                Boolean uploaded = false;
                NetworkCredential credentials = new NetworkCredential("anonymous", "janeDoe@contoso.com");
                FtpWebRequest request = null;
                FileStream localFileStream = null;
                Int64 remoteFileSize = 0;
                Stream requestStream = null;
                Boolean isRequestStreamOpen = false;
                const Int32 maxAttempts = 5;
                const Int32 retryDelayInMs = 2000;
                Int32 connectAttempts = 0;

                // A missing file leaves localFileStream null, and the next check turns that into
                // false. Only IOException and SecurityException from opening the file are caught
                // here.
                if (File.Exists(localSourceFile))
                {
                    try
                    {
                        localFileStream = new FileStream(localSourceFile, FileMode.Open, FileAccess.Read);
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

                if (localFileStream == null)
                {
                    return false;
                }

                // The chunk size is one twentieth of the file, clamped to 4–64 MiB. A 200 MiB file
                // gives 10 MiB chunks. A 40 MiB file gives 2 MiB, which is raised to 4 MiB. A 2
                // GiB file is capped at 64 MiB. An empty file gives 4 MiB and sends no chunks.
                Int64 divisor = localFileStream.Length / 20;
                Int64 bufferSize = Math.Min(1024 * 1024 * 64, Math.Max(1024 * 1024 * 4, divisor));
                Byte[] bytesToSend = new Byte[bufferSize];

                // Repeats only while the first upload stream cannot be opened. Once the stream
                // opens, the whole transfer runs and completed ends the loop, whatever the outcome
                // of cleanup.
                while (!completed)
                {
                    try
                    {
                        remoteFileSize = localFileStream.Length;
                        request = (FtpWebRequest)WebRequest.Create(remoteDestinationFile);
                        request.Method = WebRequestMethods.Ftp.UploadFile;
                        request.Credentials = credentials;
                        // The upload request announces the full local file length.
                        request.ContentLength = remoteFileSize;
                        requestStream = request.GetRequestStream();
                        isRequestStreamOpen = true;
                    }
                    catch (Exception e)
                    {
                        Log.Error("SendFileAsync request.GetRequestStream() threw exception", e, "SendFileAsync");
                        // connectAttempts counts only failures to open the first stream. After the
                        // fifth failure the file is closed and false is returned; otherwise the
                        // thread sleeps 2 s and the outer loop tries again.
                        if (++connectAttempts >= maxAttempts)
                        {
                            localFileStream.Close();
                            return false;
                        }

                        System.Threading.Thread.Sleep(retryDelayInMs);
                    }

                    // Skipped after a failed connect, which leaves completed false so the outer
                    // loop retries.
                    if (isRequestStreamOpen)
                    {
                        Int64 offset = 0;
                        Int64 totalBytes = 0;

                        // offset is the file position where the current chunk starts. Each pass
                        // reads one chunk into bytesToSend and then writes it.
                        while (offset < remoteFileSize)
                        {
                            Int64 maxByteCountToSend = Math.Min(remoteFileSize - offset, bufferSize);
                            localFileStream.Read(bytesToSend, 0, (Int32)maxByteCountToSend);
                            Int32 bytes = 0;
                            bool sendSucceeded = false;
                            // bytes and bytesAfterException describe the slice still to write:
                            // starting at buffer index bytes, bytesAfterException bytes long. They
                            // start as the whole chunk and change only after a resume.
                            Int64 bytesAfterException = maxByteCountToSend;
                            // reconnectAttempts is reset for every chunk, so five failed resumes
                            // within any one chunk end the upload.
                            Int32 reconnectAttempts = 0;

                            while (!sendSucceeded)
                            {
                                try
                                {
                                    requestStream.Write(bytesToSend, bytes, (Int32)bytesAfterException);
                                    sendSucceeded = true;
                                    // Resetting bytes makes the next chunk write from the start of
                                    // the buffer again.
                                    bytes = 0;
                                    totalBytes = totalBytes + bytesAfterException;

                                    if (progress != null)
                                    {
                                        // The percentage of the file written so far, from 0 to
                                        // 100. remoteFileSize is non-zero here because the chunk
                                        // loop runs only while offset is below it.
                                        progress.Report((Double)totalBytes / (Double)remoteFileSize * 100);
                                    }
                                }
                                catch (Exception e)
                                {
                                    Log.Error("SendFileAsync requestStream.Write() threw exception", e, "SendFileAsync");
                                    // Marks the stream as broken so the resume loop below runs.
                                    // sendSucceeded stays false, so the write is repeated with the
                                    // recomputed slice.
                                    isRequestStreamOpen = false;
                                }

                                // Retries, up to maxAttempts times with a delay between tries,
                                // until the server answers the size query and opens an append
                                // stream; then the upload ends with false.
                                while (!isRequestStreamOpen)
                                {
                                    try
                                    {
                                        FtpWebRequest getFileSizeRequest = (FtpWebRequest)WebRequest.Create(remoteDestinationFile);
                                        getFileSizeRequest.Credentials = credentials;
                                        getFileSizeRequest.Method = WebRequestMethods.Ftp.GetFileSize;
                                        FtpWebResponse getFileSizeResponse = (FtpWebResponse)getFileSizeRequest.GetResponse();
                                        Int64 sizeOfPartialWrite = getFileSizeResponse.ContentLength;
                                        getFileSizeResponse.Close();
                                        // The buffer is refilled from the start of the chunk that
                                        // holds the server's partial size, and the write resumes at
                                        // that size. With a 4 MiB buffer and 10 MiB stored, the
                                        // third chunk resumes at its byte 2 MiB.
                                        bytes = (Int32)(sizeOfPartialWrite % bufferSize);
                                        offset = sizeOfPartialWrite - bytes;
                                        totalBytes = sizeOfPartialWrite;
                                        maxByteCountToSend = Math.Min(remoteFileSize - offset, bufferSize);
                                        // Rewinding keeps the file stream in step with offset:
                                        // after this read it sits at the chunk end, where the next
                                        // chunk's read expects it.
                                        localFileStream.Position = offset;
                                        localFileStream.Read(bytesToSend, 0, (Int32)maxByteCountToSend);
                                        // In the 4 MiB / 10 MiB example, the chunk is 4 MiB and
                                        // bytes is 2 MiB, so the remaining 2 MiB is written from
                                        // buffer index 2 MiB.
                                        bytesAfterException = maxByteCountToSend - bytes;
                                        request = (FtpWebRequest)WebRequest.Create(remoteDestinationFile);
                                        request.Method = WebRequestMethods.Ftp.AppendFile;
                                        request.Credentials = credentials;
                                        // The append request announces only the bytes the server
                                        // still lacks.
                                        request.ContentLength = remoteFileSize - sizeOfPartialWrite;
                                        requestStream = request.GetRequestStream();
                                        isRequestStreamOpen = true;
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Error("SendFileAsync access retry threw exception", e, "SendFileAsync");
                                        if (++reconnectAttempts >= maxAttempts)
                                        {
                                            localFileStream.Close();
                                            return false;
                                        }

                                        System.Threading.Thread.Sleep(retryDelayInMs);
                                    }
                                }
                            }

                            // After a resume, offset was reset to the chunk start and
                            // maxByteCountToSend was recomputed, so this still advances to the
                            // chunk end.
                            offset = offset + maxByteCountToSend;
                        }

                        try
                        {
                            // Closing the request stream and reading the response finishes the FTP
                            // transfer. A failure here is logged and leaves uploaded false.
                            localFileStream.Close();
                            requestStream.Close();
                            FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                            response.Close();
                            uploaded = true;
                        }
                        catch (Exception e)
                        {
                            Log.Error("SendFileAsync cleanup threw exception", e, "SendFileAsync");
                        }

                        // Ends the outer loop even when cleanup failed, so the method then returns
                        // false.
                        completed = true;
                    }
                }

                Log.Debug("FtpCommunication.SendFile completed.", "SendFileAsync");
                return uploaded;
            }
            ).ConfigureAwait(false);

            return sent;
        }
    }
}
