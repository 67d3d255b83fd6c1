/*
 * Carries one flag, MaximizeMonitorCompatibility, fixed at construction and printed by ToString
 * together with the class name.
 */
namespace Solnerel.Device
{
    public class ConnectionDynamicParameters
    {
        public ConnectionDynamicParameters(bool maximizeMonitorCompatibility)
        {
            MaximizeMonitorCompatibility = maximizeMonitorCompatibility;
        }

        public bool MaximizeMonitorCompatibility { get; private set; }

        public override string ToString()
        {
            return $"{GetType().Name}:  {nameof(MaximizeMonitorCompatibility)} = {MaximizeMonitorCompatibility}";
        }
    }
}
