/*
 * Serves transmitter thumbnails by input port, either as full image content or, when the caller
 * asks to minimize data, with each non-RGB thumbnail replaced by a shared placeholder. The static
 * constructor fills a lookup of placeholders, one per non-image state, before any request is
 * handled. Both Get handlers read the current thumbnails from ServicesHelper and apply the same
 * mapping: the first over all ports, the second for one port. Any exception is logged as a web
 * call failure, and the handler then returns null instead of a response.
 */
using System;
using System.Collections.Generic;

using AppAndDevice;
using Solnerel.Types;
using Solnerel.WebServiceModel;

using NLog;

using ServiceStack;

namespace Solnerel.ServiceInterface.Services
{
    /// <summary>
    /// A service for retrieving tx thumbnail
    /// </summary>
    public class ThumbnailService : Service
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Only read after static construction. The same placeholder instances are reused in every
        /// response, so callers must not mutate them.
        /// </summary>
        private static readonly Dictionary<ThumbnailType, ImageFileContent> ReducedThumbnailByType = new Dictionary<ThumbnailType, ImageFileContent>(5);

        /// <summary>
        /// Runs once before first use. Unknown must be registered because both handlers fall back
        /// to it for unlisted types.
        /// </summary>
        static ThumbnailService()
        {
            Add(ThumbnailType.Unknown);
            Add(ThumbnailType.NoSignal);
            Add(ThumbnailType.Invalid);
            Add(ThumbnailType.GeneratedError);
            Add(ThumbnailType.WaitForHDCPKey);
        }

        internal static void Add(ThumbnailType type)
        {
            // The placeholder has no pixel data and stores the state in its size as the negated
            // enum value, so a type whose value is 2 gets Size(-2, -2).
            var content = new ImageFileContent(null, new Size(-(int)type, -(int)type), PixelFormat.Unknown, ImageFileFormat.None);
            // Dictionary.Add throws ArgumentException for a type already present, so each type can
            // be registered only once.
            ReducedThumbnailByType.Add(type, content);
        }

        /// <summary>
        /// retrieve thumbnails
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [Authenticate]
        public object Get(RetrieveAllThumbnailsRequest request)
        {
            try
            {

                // Holds one entry per source port index; 5 is only the initial capacity.
                var thumbnailByPortIndex = new Dictionary<int, ImageFileContent>(5);
                var original = ServicesHelper.Instance.GetTxThumbnails();

                if (request.MinimizeData)
                {
                    foreach (var item in original)
                    {
                        if (item.Value.ThumbnailType == ThumbnailType.Rgb)
                        {
                            thumbnailByPortIndex.Add(item.Key, item.Value.ThumbnailContent);
                            continue;
                        }

                        // A state without its own placeholder is reported as Unknown rather than
                        // dropped, so every source port appears in the result.
                        if (ReducedThumbnailByType.TryGetValue(item.Value.ThumbnailType, out var reducedThumbnail))
                        {
                            thumbnailByPortIndex.Add(item.Key, reducedThumbnail);
                        }
                        else
                        {
                            thumbnailByPortIndex.Add(item.Key, ReducedThumbnailByType[ThumbnailType.Unknown]);
                        }
                    }
                }
                else
                {
                    foreach (var item in original)
                    {
                        thumbnailByPortIndex.Add(item.Key, item.Value.ThumbnailContent);
                    }
                }

                return new RetrieveAllThumbnailsResponse
                {
                    ThumbnailsByPortIndex = thumbnailByPortIndex,
                };
            }
            catch (Exception ex)
            {
                Log.Warn($"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}", ex);
                return null;
            }
        }

        [Authenticate]
        /// <summary>
        /// retrieve thumbnail
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object Get(RetrieveThumbnailRequest request)
        {
            try
            {
                var thumbnailForPort = ServicesHelper.Instance.GetTxThumbnail(request.PortIndex);
                ImageFileContent reducedContent = null;

                if (request.MinimizeData)
                {
                    if (thumbnailForPort.ThumbnailType == ThumbnailType.Rgb)
                    {
                        reducedContent = thumbnailForPort.ThumbnailContent;
                    }
                    else
                    {
                        if (ReducedThumbnailByType.TryGetValue(thumbnailForPort.ThumbnailType, out var reduced))
                        {
                            reducedContent = reduced;
                        }
                        else
                        {
                            reducedContent = ReducedThumbnailByType[ThumbnailType.Unknown];
                        }
                    }
                }
                else
                {
                    reducedContent = thumbnailForPort.ThumbnailContent;
                }

                return new RetrieveThumbnailResponse
                {
                    Thumbnail = reducedContent,
                };
            }
            catch (Exception ex)
            {
                Log.Warn($"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}", ex);
                return null;
            }
        }
    }
}
