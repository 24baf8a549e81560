using System;
using Xunit;

namespace CylaLio.Tests
{
    /// <summary>
    /// A test that runs only under stubs/netns.sh, inside the project's own network namespace with the
    /// device and win32 stand-ins; elsewhere it is skipped, so no broadcast reaches this machine's network.
    /// </summary>
    public sealed class NetnsFactAttribute : FactAttribute
    {
        public NetnsFactAttribute()
        {
            if (Environment.GetEnvironmentVariable("CYLALIO_NETNS") != "1")
            {
                Skip = "runs only under stubs/netns.sh";
            }
        }
    }
}
