using System.Runtime.CompilerServices;

// The programs built on the device layer use its internal members (SharedResources.Images,
// ReactiveQueueEntry setters, Extio3Device.FileManager).
[assembly: InternalsVisibleTo("Solnerel.Rx")]
[assembly: InternalsVisibleTo("Solnerel.Tx")]
