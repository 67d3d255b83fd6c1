using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Container for an external process exception.
    /// </summary>
    [Api(Description = "Exception thrown when an external process invocation fails.")]
    [DataContract]
    // ReSharper disable once InconsistentNaming
    public class ExternalProcessException : Exception
    {
        /// <summary>
        /// Constructs an instance.
        /// </summary>
        public ExternalProcessException() : base()
        {
            // The command line is set to an empty string rather than null, so readers can use it
            // without a null check. ErrorMessage stays null in every constructor except the
            // three-argument one.
            ExternalProcessCommandLine = string.Empty;
        }

        /// <summary>
        /// Constructs and instance.
        /// </summary>
        /// <param name="message">The message string.</param>
        public ExternalProcessException(string message)
            : base(message)
        {
            ExternalProcessCommandLine = string.Empty;
        }

        /// <summary>
        /// Constructs and instance.
        /// </summary>
        /// <param name="message">The message string.</param>
        /// <param name="innerException">The inner exception.</param>
        public ExternalProcessException(string message, Exception innerException)
            : base(message, innerException)
        {
            ExternalProcessCommandLine = string.Empty;
        }

        /// <summary>
        /// Constructs an instance.
        /// </summary>
        /// <param name="message">The message string.</param>
        /// <param name="externalProcessCommandLine">The command-line of the external process.</param>
        public ExternalProcessException(string message, string externalProcessCommandLine)
            : base(message)
        {
            // The command line is stored exactly as given, with null allowed, and it is not
            // trimmed.
            ExternalProcessCommandLine = externalProcessCommandLine;
        }

        /// <summary>
        /// Constructs an instance.
        /// </summary>
        /// <param name="message">The message to associate with this exception.</param>
        /// <param name="externalProcessCommandLine">The command-line of the external process.</param>
        /// <param name="errorMessage">The error message string returned by the external process.</param>
        public ExternalProcessException(string message, string externalProcessCommandLine, string errorMessage)
            : base(message)
        {
            // Message describes the failure for the caller, and ErrorMessage holds what the
            // external process itself reported.
            ExternalProcessCommandLine = externalProcessCommandLine;
            ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Gets/Sets the command-line that was invoked when the failure occurred.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ExternalProcessCommandLine",
                   Description = "Command-line used to invoke the external process.",
                   IsRequired = true)]
        // ReSharper disable once InconsistentNaming
        public string ExternalProcessCommandLine { get; set; }

        /// <summary>
        /// Gets/Sets the error message string returned by the external process.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ErrorMessage",
                   Description = "Error message returned by the external process.",
                   IsRequired = true)]
        // ReSharper disable once InconsistentNaming
        public string ErrorMessage { get; set; }
    }
}
