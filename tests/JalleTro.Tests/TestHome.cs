using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalleTro.Tests
{
    // Gives each test its own HOME, so QRContext's database (HOME/Documents) is a new file.
    public static class TestHome
    {
        public static string Create()
        {
            var home = Path.Combine(Path.GetTempPath(), "jalletro-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);
            return home;
        }
    }
}
