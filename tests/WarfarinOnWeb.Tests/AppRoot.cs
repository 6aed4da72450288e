using System;
using System.IO;

namespace WarfarinOnWeb.Tests
{
    /* The console runner starts each test in its assembly's folder: the tests run in src/, where App_Data is */
    public abstract class AppRoot
    {
        static AppRoot()
        {
            // Runs once per process, before the first test; every relative path in the derived
            // tests depends on it.
            Directory.SetCurrentDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../src"));
        }
    }
}
