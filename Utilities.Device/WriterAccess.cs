/*
 * Holds a shared VitalSignsWriter, null until CreateInstance runs; later calls keep the first
 * writer and its settings.
 */
using Matrox.VitalSigns;
using System;

namespace Utilities.Device
{
  public static class WriterAccess
  {
    public static VitalSignsWriter Instance { get; private set; }

    public static void CreateInstance(string filename, TimeSpan exportInterval)
    {
      if (Instance == null)
        Instance = new VitalSignsWriter(filename, exportInterval);
    }
  }

}
