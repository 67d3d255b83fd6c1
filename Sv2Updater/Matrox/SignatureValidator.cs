// Stand-in for the maker's package signature check: the maker's signing key is not in the code, and none is made.
// A package file passes when its MD5 sum is the one in "<file>.md5" beside it (its first word, as md5sum writes it).
using System;
using System.IO;
using System.Security.Cryptography;

namespace Matrox
{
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
