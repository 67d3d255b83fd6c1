using System.Linq;
using Utilities.Internal.Shared;

namespace AppAndDevice
{
    public static class Sv2CredentialValidation
    {
        public const string DefaultAdmin = "defaultadmin";
        public const string PointToPointAdmin = "mtxp2padmin";
        /// <summary>
        /// These are the only punctuation characters allowed in a name; two in a row are rejected,
        /// and @ and \ may not start or end a name.
        /// </summary>
        public static readonly char[] AcceptedUsernameSpecialCharacters = "-_.\\@".ToCharArray();

        public static CredentialValidity ValidateUserName(string userNameToValidate, ref bool isDomainUser, string loggedInUserName = null)
        {
            if (string.IsNullOrWhiteSpace(userNameToValidate))
            {
                return CredentialValidity.StringIsEmpty;
            }

            // Both reserved admin names are refused in any letter case.
            if (userNameToValidate.ToLowerInvariant() == DefaultAdmin.ToLowerInvariant() ||
                userNameToValidate.ToLowerInvariant() == PointToPointAdmin.ToLowerInvariant())
            {
                return CredentialValidity.UsernameError_DefaultAdmin;
            }

            // isDomainUser is only ever raised to true, so a caller that passes true keeps the
            // domain limits even for a name that looks local.
            isDomainUser = isDomainUser || ADUtils.IsDomainUser(userNameToValidate);

            var i = 0;
            foreach (var c in userNameToValidate)
            {
                if (!(char.IsLetterOrDigit(c) || AcceptedUsernameSpecialCharacters.Contains(c)))
                {
                    return CredentialValidity.UsernameError_InvalidCharacter;
                }

                // Checks each character against the previous one, so "a..b" and "a.@b" fail here,
                // before any check on the ends.
                if (i > 0 && AcceptedUsernameSpecialCharacters.Contains(userNameToValidate[i - 1]) && AcceptedUsernameSpecialCharacters.Contains(c))
                {
                    return CredentialValidity.UsernameError_Punctuation;
                }

                ++i;
            }

            // @ and \ at either end get their own code. Other punctuation at the ends falls
            // through to the checks below, so ".abc" gives InvalidFirstCharacter.
            if (userNameToValidate.StartsWith("@") || userNameToValidate.StartsWith("\\")
                                                  || userNameToValidate.EndsWith("@") || userNameToValidate.EndsWith("\\"))
            {
                return CredentialValidity.UsernameError_ReservedSpecialCharacter;
            }

            if (!char.IsLetterOrDigit(userNameToValidate[0]))
            {
                return CredentialValidity.UsernameError_InvalidFirstCharacter;
            }

            if (!char.IsLetterOrDigit(userNameToValidate[userNameToValidate.Length - 1]))
            {
                return CredentialValidity.UsernameError_InvalidLastCharacter;
            }

            // Domain names allow 3 to 256 characters and local names 3 to 50, so "ab" for a local
            // user gives UsernameError_Length.
            if (isDomainUser && (userNameToValidate.Length < 3 || userNameToValidate.Length > 256))
            {
                return CredentialValidity.UsernameError_DomainUserLength;
            }

            return !isDomainUser && (userNameToValidate.Length < 3 || userNameToValidate.Length > 50) ?
                CredentialValidity.UsernameError_Length : CredentialValidity.NoError;
        }

        public static CredentialValidity ValidatePassword(string user, string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return CredentialValidity.StringIsEmpty;
            }

            if (ADUtils.IsDomainUser(user))
            {
                return CredentialValidity.NoError;
            }

            // Only spaces and tabs count as whitespace here; other whitespace characters pass.
            if (password.IndexOfAny(new[] { ' ', '\t' }) != -1)
            {
                return CredentialValidity.PasswordError_Whitespace;
            }

            // The match ignores case, and a null user never matches.
            if (password.ToLowerInvariant() == user?.ToLowerInvariant())
            {
                return CredentialValidity.PasswordError_SameAsUserName;
            }

            // Passwords of 6 to 64 characters inclusive pass.
            return password.Length < 6 || password.Length > 64 ? CredentialValidity.PasswordError_Length : CredentialValidity.NoError;
        }
    }
}
