using System.Linq;
using Solnerel.Types;

namespace KVMClient
{
    /// <summary>
    /// Validation on device secrets
    /// </summary>
    public static class DeviceSecretValidation
    {
        /// <summary>
        /// Validate whether a device secret follows the secret type rules.
        /// </summary>
        /// <param name="deviceSecret">The secret to validate the type of</param>
        /// <param name="secretType">The type of secret to validate</param>
        /// <returns>An enumeration indicating the result of validation</returns>
        public static DeviceSecretValididy Validate(string deviceSecret, DeviceSecretType secretType)
        {
            // The secret type is checked before the string, so an uninitialized type is reported
            // even for an empty secret.
            if (secretType == DeviceSecretType.Uninitialized)
            {
                return DeviceSecretValididy.Uninitialized;
            }
            else if (string.IsNullOrEmpty(deviceSecret))
            {
                return DeviceSecretValididy.StringIsEmpty;
            }

            // Any non letter-or-digit fails here, so the whitespace check below can never match;
            // spaces and tabs report InvalidCharacter.
            var invalidIndex = deviceSecret.Any(c => !char.IsLetterOrDigit(c));
            if (invalidIndex)
            {
                return DeviceSecretValididy.InvalidCharacter;
            }
            else if (deviceSecret.IndexOfAny(new[] {' ', '\t'}) != -1)
            {
                return DeviceSecretValididy.Whitespace;
            }
            else if (deviceSecret.Length < 3 || deviceSecret.Length > 95)
            {
                return DeviceSecretValididy.Length;
            }

            return DeviceSecretValididy.NoError;
        }
    }
}
