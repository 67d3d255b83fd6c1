using System;

namespace KVMClient
{
   /// <summary>
   /// Uninitialized is listed first, so it is the default value of a fresh field.
   /// </summary>
   public enum DeviceSecretValididy
   {
      /// <summary>
      /// Undefined state, value hasn't been set.
      /// </summary>
      Uninitialized,

      /// <summary>
      /// Valididy check completed, no errors.
      /// </summary>
      NoError,

      /// <summary>
      /// Secret has invalid length, needs to be exactly: <see cref="KVMClient.Device.MinPasswordLength" />.
      /// </summary>
      Length,

      /// <summary>
      /// Secret contains invalid characters.
      /// </summary>
      InvalidCharacter,

      /// <summary>
      /// Secret only contains whitespace.
      /// </summary>
      Whitespace,

      /// <summary>
      /// Secret string is null or empty string. See <seealso cref="String.Empty"/>
      /// </summary>
      StringIsEmpty
   }

}
