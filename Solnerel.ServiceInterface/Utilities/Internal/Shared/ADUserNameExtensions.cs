namespace Utilities.Internal.Shared
{
	/// <summary>
	/// ADUtils' user name tests in the extension form the services call them in.
	/// </summary>
	internal static class ADUserNameExtensions
	{
		public static bool IsDomainUser(this string name) => ADUtils.IsDomainUser(name);
	}
}
