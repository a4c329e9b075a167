using System;
using System.IO;
using System.Linq;
using System.Reflection;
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

        [Fact]
        public void TheResolverAnswersNullForADllThatNoFolderHolds()
        {
            Assert.True(ProcessAPI.DllInitialization(false, "JallaNix.Tests"));
            // Mono keeps the event's handlers in the AppDomain's field of the same name; the last is DllInitialization's.
            var handlers = (ResolveEventHandler)typeof(AppDomain).GetField("AssemblyResolve", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AppDomain.CurrentDomain);
            var resolve = (ResolveEventHandler)handlers.GetInvocationList().Last();
            Assert.Null(resolve(AppDomain.CurrentDomain, new ResolveEventArgs("JallaNix.resources, Culture=fr", typeof(ProcessAPI).Assembly)));
        }
    }
}
