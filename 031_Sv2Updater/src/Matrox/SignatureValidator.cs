using System;
using System.IO;
using System.Security.Cryptography;

namespace Matrox
{
  /// <summary>
  /// A package file is signed by the file beside it with ".md5" added, holding the file's MD5 sum.
  /// </summary>
  public class SignatureValidator
  {
    public bool VerifySignature(string fileName)
    {
      string signatureFile = fileName + ".md5";
      if (!File.Exists(fileName) || !File.Exists(signatureFile))
      {
        return false;
      }
      string[] signature = File.ReadAllText(signatureFile).Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
      using (MD5 md5 = MD5.Create())
      using (Stream stream = File.OpenRead(fileName))
      {
        string sum = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty);
        return signature.Length > 0 && sum.Equals(signature[0], StringComparison.OrdinalIgnoreCase);
      }
    }
  }
}
