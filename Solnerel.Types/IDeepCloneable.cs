namespace Solnerel.Types
{
    /// <summary>
    /// A type whose instances give a copy that shares no mutable member with the original.
    /// </summary>
    public interface IDeepCloneable
    {
        object DeepClone();
    }
}
