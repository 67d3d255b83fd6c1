/*
 * On each get, License reads the text of a file named servicestack_license beside the executing
 * assembly, and returns null when that file is missing or reading it throws an IO or security
 * exception.
 */
namespace Utilities.Device;

using System;

public static class ServiceStackLicense
{
    public static string License
    {
        get
        {
            string license = null;
            var factsLocation = System.IO.Path.Combine(
                System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                "servicestack_license");
            if (System.IO.File.Exists(factsLocation))
            {
                try
                {
                    license = System.IO.File.ReadAllText(factsLocation);
                }
                catch (Exception ex) when (ex is System.IO.IOException or System.Security.SecurityException)
                {
                    // ignore
                }
            }

            return license;
        }
    }
}
