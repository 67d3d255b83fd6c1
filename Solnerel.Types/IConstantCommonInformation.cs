namespace Solnerel.Types
{
    /// <summary>
    /// Common information of a unit that does not change while it runs.
    /// </summary>
    public interface IConstantCommonInformation
    {
    }
}
