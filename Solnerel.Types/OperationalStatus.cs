/*
 * Link status: Unknown 0, Up 1, Down 2; default is Unknown.
 */
namespace Solnerel.Types
{
    public enum OperationalStatus
    {
        Unknown,
        Up,
        Down
    }
}
