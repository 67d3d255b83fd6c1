/*
 * Public pipeline switch between the generic and the capture-based thumbnail.
 */
namespace Solnerel.Tx
{
    internal interface ITxPipelinePublic
    {
        void UseGenericThumbnail();
        void UseCaptureThumbnail();
    }
}
