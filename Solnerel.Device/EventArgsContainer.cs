/*
 * Wraps an EventArgs so it can be matched as an IMatchProperty. The string, integer and
 * keep-reference values are read from the wrapped object when it implements that interface, and
 * NotImplementedException is thrown when it does not or is null.
 */
using System;

namespace Solnerel.Device
{
   public class EventArgsContainer : IMatchProperty
   {
      public EventArgs EventArgs { get; set; }

      public string StringValue => (this.EventArgs as IMatchProperty)?.StringValue ?? throw new NotImplementedException();
      public int IntValue => (this.EventArgs as IMatchProperty)?.IntValue ?? throw new NotImplementedException();

      public bool KeepSpecificReferenceAfterMatch
      {
         get => (this.EventArgs as IMatchProperty)?.KeepSpecificReferenceAfterMatch ?? throw new NotImplementedException();
         set => throw new NotImplementedException();
      }

      public object SpecificReference
      {
         get => throw new NotImplementedException();
         set => throw new NotImplementedException();
      }

      public override string ToString()
      {
         // A null EventArgs gives an empty string, not null.
         return this.EventArgs?.ToString() ?? string.Empty;
      }
   }
}
