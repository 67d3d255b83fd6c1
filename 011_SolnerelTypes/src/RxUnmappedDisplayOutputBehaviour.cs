/*
 * Behaviour for unmapped display outputs; Uninitialized is 0, the default value.
 */
namespace Solnerel.Types
{
    public enum RxUnmappedDisplayOutputBehaviour
    {
        Uninitialized,
        Deactivate,
        Activate
    }
}
