using JallaNix.API;
using Xunit;

// Tests share static settings (Static_Config, DidAPI), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JallaNix.Tests
{
    /// <summary>
    /// Points the library's database and server hosts at this machine; the defaults are fixed
    /// 192.168.x addresses that are never contacted.
    /// </summary>
    public static class TestEnv
    {
        public static void Local()
        {
            Static_Config.MsSQL_Host = "127.0.0.1";
            Static_Config.MySQL_Host = "127.0.0.1";
            Static_Config.Server_Host = "127.0.0.1";
        }
    }
}
