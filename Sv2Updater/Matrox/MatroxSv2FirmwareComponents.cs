using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Matrox
{
  /// <summary>
  /// The update package beside the program: its contents file lists one entry per file.
  /// </summary>
  public class MatroxSv2FirmwareComponents
  {
    public const string ContentsFileName = "contents.json";

    public class UpdatePackageContents
    {
      /// <summary>
      /// The file in the package; ReadContentsFile makes it a full path.
      /// </summary>
      public string FileName { get; set; }
      /// <summary>
      /// Where the file goes on the device; blank for a file that is not sent (e.g. the EULA).
      /// </summary>
      public string DevicePath { get; set; }
      public string Version { get; set; }
      /// <summary>
      /// The device id (as reported by the device, e.g. 7514) this file is for.
      /// </summary>
      public string DeviceId { get; set; }
      public bool RequiresEula { get; set; }
    }

    /// <summary>
    /// Reads the contents file of the package in sourceFolder; no contents file gives an empty list.
    /// </summary>
    public List<UpdatePackageContents> ReadContentsFile(string sourceFolder)
    {
      string contentsFile = Path.Combine(sourceFolder, ContentsFileName);
      if (!File.Exists(contentsFile))
      {
        return new List<UpdatePackageContents>();
      }
      var list = JsonConvert.DeserializeObject<List<UpdatePackageContents>>(File.ReadAllText(contentsFile)) ?? new List<UpdatePackageContents>();
      foreach (UpdatePackageContents contents in list)
      {
        contents.FileName = Path.Combine(sourceFolder, contents.FileName ?? string.Empty);
      }
      return list;
    }
  }
}
