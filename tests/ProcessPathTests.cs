using System.IO;
using JallaNix.API;
using Xunit;

namespace JallaNix.Tests
{
    /// <summary>
    /// The process software's folder, read from the key that it registers (Mono keeps a registry of
    /// its own on Linux).
    /// </summary>
    public class ProcessPathTests
    {
        [Fact]
        public void GetProcessPathFindsTheRegisteredFolderWithTheManager()
        {
            Assert.Equal("", ProcessAPI.GetProcessPath());
            using (TestEnv.ProcessFolder(out string dir))
            {
                Assert.Equal("", ProcessAPI.GetProcessPath());
                File.WriteAllText(Path.Combine(dir, "ryProcessManager.exe"), "");
                Assert.Equal(dir.Replace("/", "\\"), ProcessAPI.GetProcessPath());
            }
        }
    }
}
