using ServiceStack;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Solnerel.Types
{
   /// <summary>
   /// Exception thrown when an external process invocation fails.
   /// </summary>
   [Serializable]
   [DataContract]
   [Api(Description = "Exception thrown when an external process invocation fails.")]
   public class ExternalProcessException : Exception
   {
      #region Constructor

      /// <summary>
      /// Default constructor
      /// </summary>
      public ExternalProcessException() : base()
      {
         // These constructors default ExternalProcessCommandLine to empty rather than null.
         // ErrorMessage, however, stays null unless the three-argument constructor sets it.
         ExternalProcessCommandLine = string.Empty;
      }

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="message"></param>
      public ExternalProcessException(string message) : base(message)
      {
         ExternalProcessCommandLine = string.Empty;
      }

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="message"></param>
      /// <param name="innerException"></param>
      public ExternalProcessException(string message, Exception innerException) : base(message, innerException)
      {
         ExternalProcessCommandLine = string.Empty;
      }

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="message"></param>
      /// <param name="externalProcessCommandLine"></param>
      public ExternalProcessException(string message, string externalProcessCommandLine) : base(message)
      {
         ExternalProcessCommandLine = externalProcessCommandLine;
      }

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="message">Message with failure details</param>
      /// <param name="externalProcessCommandLine">External process invocation command</param>
      /// <param name="errorMessage">External process error message</param>
      public ExternalProcessException(string message, string externalProcessCommandLine, string errorMessage) : base(message)
      {
         ExternalProcessCommandLine = externalProcessCommandLine;
         ErrorMessage = errorMessage;
      }

      /// <summary>
      /// Serialization constructor
      /// </summary>
      /// <param name="info"></param>
      /// <param name="context"></param>
      protected ExternalProcessException(SerializationInfo info, StreamingContext context) : base(info, context)
      {
         ExternalProcessCommandLine = info.GetString(nameof(ExternalProcessCommandLine));
         ErrorMessage = info.GetString(nameof(ErrorMessage));
      }
      #endregion

      #region Properties

      /// <summary>
      /// Command-line used to invoke the external process
      /// </summary>
      [DataMember]
      [ApiMember(Name = "ExternalProcessCommandLine", Description = "Command-line used to invoke the external process.", IsRequired = true)]
      public string ExternalProcessCommandLine { get; set; }

      /// <summary>
      /// Error message, provided by the external process, if any
      /// </summary>
      [DataMember]
      [ApiMember(Name = "ErrorMessage", Description = "Error message returned by the external process.", IsRequired = true)]
      public string ErrorMessage { get; set; }
      #endregion

      #region Methods

      /// <summary>
      /// Ensures that custom info is serialized
      /// </summary>
      /// <param name="info"></param>
      /// <param name="context"></param>
      [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
      public override void GetObjectData(SerializationInfo info, StreamingContext context)
      {
         // The base call has to run first so the standard exception state is written. The two
         // custom values are then added under their property names.
         base.GetObjectData(info, context);

         // The serialization constructor reads these keys back to restore the values.
         info.AddValue(nameof(ExternalProcessCommandLine), ExternalProcessCommandLine);
         info.AddValue(nameof(ErrorMessage), ErrorMessage);
      }
      #endregion
   }
}
