using System;
using System.IO;
using JallaNix.API;
using Microsoft.Win32;
using Xunit;

namespace JallaNix.Tests
{
    /// <summary>
    /// The process software's folder, read from the key that it registers (Mono keeps a registry of
    /// its own on Linux).
    /// </summary>
    public class ProcessPathTests
    {
        private const string Plugins = @"SOFTWARE\ZALDATIX\ProcessPlugin";

        [Fact]
        public void GetProcessPathFindsTheRegisteredFolderWithTheManager()
        {
            string dir = Path.Combine(Path.GetTempPath(), "process-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Registered as DllInitialization registers a program: its path, with '\' separators.
            string exe = (dir + "/ryProcessManager.exe").Replace("/", "\\");
            using (var hkcu = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
            {
                try
                {
                    Assert.Equal("", ProcessAPI.GetProcessPath());
                    using (var key = hkcu.CreateSubKey(Plugins + "\\process"))
                    {
                        key.SetValue("path", exe);
                    }
                    Assert.Equal("", ProcessAPI.GetProcessPath());
                    File.WriteAllText(Path.Combine(dir, "ryProcessManager.exe"), "");
                    Assert.Equal(dir.Replace("/", "\\"), ProcessAPI.GetProcessPath());
                }
                finally
                {
                    hkcu.DeleteSubKeyTree(Plugins + "\\process", false);
                    Directory.Delete(dir, true);
                }
            }
        }
    }
}
