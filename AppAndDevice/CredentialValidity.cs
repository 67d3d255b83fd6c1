namespace AppAndDevice
{
    /// <summary>
    /// Outcome of Sv2CredentialValidation: NoError, or the first rule the user name or password breaks.
    /// </summary>
    public enum CredentialValidity
    {
        NoError = 0,
        Valid = NoError,
        Ok = NoError,
        StringIsEmpty,
        UsernameError_DefaultAdmin,
        UsernameError_InvalidCharacter,
        UsernameError_Punctuation,
        UsernameError_ReservedSpecialCharacter,
        UsernameError_InvalidFirstCharacter,
        UsernameError_InvalidLastCharacter,
        UsernameError_DomainUserLength,
        UsernameError_Length,
        PasswordError_Whitespace,
        PasswordError_SameAsUserName,
        PasswordError_Length,
    }
}
