using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Utilities.Tests")]
