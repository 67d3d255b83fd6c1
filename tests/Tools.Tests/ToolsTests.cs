/*
 * Exercises two command-line tools. ImportEncryptedData runs in-process through its non-public
 * Main, while Migration.exe is started under mono. Each must leave a file that the shared
 * Protector, with keys in /rw/ and its purpose string, can decrypt and that ReadBack deserializes
 * from JSON; bad input must give -1, which shows as 255 for a process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Json;
using Microsoft.AspNetCore.DataProtection;
using Xunit;

namespace Tools.Tests
{
    public class ToolsTests
    {
        /// <summary>
        /// ReadBack can decrypt a file only if it was protected with keys from this directory and
        /// this same purpose string.
        /// </summary>
        private static readonly IDataProtector Protector =
            DataProtectionProvider.Create(new DirectoryInfo("/rw/")).CreateProtector("Utilities.Device.ProtectedFile");

        // Built by the ProjectReference; net48, run with mono where DPAPI works.
        private static readonly string MigrationExe = Path.Combine(AppContext.BaseDirectory,
            "../../../../../Migration/bin", new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net48/Migration.exe");

        /// <summary>
        /// Main is non-public, so reflection calls it; an exception it throws arrives wrapped in
        /// TargetInvocationException.
        /// </summary>
        private static int ImportMain(params string[] args) =>
            (int) typeof(ImportEncryptedData.Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { args });

        /// <summary>
        /// DataContractJsonSerializer reads a dictionary as an array of Key/Value objects, the
        /// shape every test input uses.
        /// </summary>
        private static T ReadBack<T>(string path)
        {
            using var ms = new MemoryStream(Protector.Unprotect(File.ReadAllBytes(path)));
            return (T) new DataContractJsonSerializer(typeof(T)).ReadObject(ms);
        }

        private static int Run(string file, params string[] args)
        {
            // Each argument is passed separately, so the csharp script with its spaces and quotes
            // needs no escaping.
            var psi = new ProcessStartInfo(file, args);
            using var p = Process.Start(psi);
            p.WaitForExit();
            return p.ExitCode;
        }

        [Fact]
        public void ImportEncryptedData_WritesProtectedDictionary()
        {
            string path = Path.GetTempFileName();

            // Mode "1" takes list values: key "k" must read back as ["a","b"].
            Assert.Equal(0, ImportMain("1", path, "[{\"Key\":\"k\",\"Value\":[\"a\",\"b\"]}]"));

            Assert.Equal(new[] { "a", "b" }, ReadBack<Dictionary<string, List<string>>>(path)["k"]);
        }

        [Theory]
        [InlineData("2", null)]
        [InlineData("3", "[{\"Key\":\"k\",\"Value\":\"v\"}]")]
        [InlineData("2", "not json")]
        [InlineData("2", "[{\"Key\":\"k\",\"Value\":[\"a\"]}]")]
        public void ImportEncryptedData_RejectsBadInput(string mode, string json)
        {
            // A fresh name, not GetTempFileName, so the test can check that nothing was created.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

            // The last case shows mode "2" refusing the list-valued JSON that mode "1" accepts.
            Assert.Equal(-1, ImportMain(json == null ? new[] { mode, path } : new[] { mode, path, json }));
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void Migration_ResavesDpapiFileUnderDataProtection()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "[{\"Key\":\"k\",\"Value\":\"v\"}]");
            // DPAPI with the zero salt and LocalMachine scope, as Migration restores it.
            Run("csharp", "-r:System.Security", "-e", "System.IO.File.WriteAllBytes(\"" + path + "\", " +
                "System.Security.Cryptography.ProtectedData.Protect(System.IO.File.ReadAllBytes(\"" + path + "\"), " +
                "new byte[10], System.Security.Cryptography.DataProtectionScope.LocalMachine));");

            // Mode "2" must rewrite the DPAPI file in place, so that ReadBack on the same path
            // yields the original pair.
            Assert.Equal(0, Run("mono", MigrationExe, "2", path));

            Assert.Equal("v", ReadBack<Dictionary<string, string>>(path)["k"]);
        }

        [Theory]
        [InlineData("2", false)]
        [InlineData("3", true)]
        [InlineData("2", true)]
        public void Migration_RejectsBadInput(string mode, bool withFile)
        {
            // Plain text, not DPAPI data; Main's -1 shows as exit code 255.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "[]");

            Assert.Equal(255, withFile ? Run("mono", MigrationExe, mode, path) : Run("mono", MigrationExe, mode));
        }
    }
}
