using System.Runtime.CompilerServices;

// The Rx tests build Program.Receiver and UIManager as Program.Main does.
[assembly: InternalsVisibleTo("Rx.Tests")]
