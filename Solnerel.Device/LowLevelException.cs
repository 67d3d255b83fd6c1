/*
 * Exception that carries a LowLevelReturnCode next to its message and optional inner exception. It
 * defaults to DISCONNECTED when built without arguments and adds the code to serialization data
 * under the key "ReturnCode".
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Solnerel.Types;

namespace Solnerel.Device
{
    public class LowLevelException : Exception
    {
        public LowLevelException()
        {
            this.ReturnCode = LowLevelReturnCode.DISCONNECTED;
        }

        public LowLevelException(string message, LowLevelReturnCode returnCode)
            : base(message)
        {
            this.ReturnCode = returnCode;
        }

        public LowLevelException(string message, LowLevelReturnCode returnCode, Exception innerException)
            : base(message, innerException)
        {
            this.ReturnCode = returnCode;
        }

        /// <summary>
        /// Has a public setter, so code that catches the exception can change the code before
        /// rethrowing or inspecting it.
        /// </summary>
        public LowLevelReturnCode ReturnCode
        {
            get;
            set;
        }

        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ReturnCode", ReturnCode);
        }
    }
}
