/*
 * Combines an integer view and a string view of a value with a flag and an optional object for a
 * specific reference.
 */
namespace Solnerel.Device
{
    internal interface IMatchProperty : IMatchIntProperty, IMatchStringProperty
    {
        public bool SpecificReferenceUsed { get; set; }

        public object? SpecificReference { get; set; }
    }

    internal interface IMatchIntProperty
    {
        int IntValue { get; }
    }

    internal interface IMatchStringProperty
    {
        public string StringValue { get; }
    }
}
