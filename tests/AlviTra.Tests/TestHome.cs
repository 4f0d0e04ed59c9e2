using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlviTra.Tests
{
    /// <summary>
    /// Base of every test: empties the test host's own HOME (set by test.runsettings) before each test.
    /// </summary>
    public abstract class TestHome
    {
        protected static readonly string Home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        protected TestHome()
        {
            if (Path.GetFileName(Home.TrimEnd('/')) != "alvitra-test-home")
                throw new InvalidOperationException("Tests run only with the HOME of test.runsettings, not " + Home);
            Registry.CurrentUser.DeleteSubKeyTree("Software", false);
            if (Directory.Exists(Home))
                Directory.Delete(Home, true);
            Directory.CreateDirectory(Home);
        }

        /// <summary>Writes a file below HOME, with its folders, and gives its full path.</summary>
        protected static string Write(string relativePath, string text)
        {
            string path = Path.Combine(Home, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>Gives P3D v5 the folder HOME/name through its registry key, as its installer does.</summary>
        protected static string InstallP3D5(string name)
        {
            string folder = Path.Combine(Home, name);
            Directory.CreateDirectory(folder);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Lockheed Martin\Prepar3d v5"))
                key.SetValue("AppPath", folder);
            return folder;
        }

        /// <summary>The update server stand-in: a folder below HOME, reached through a file:// URL.</summary>
        protected static string Server
        {
            get { return new Uri(Path.Combine(Home, "server") + "/").AbsoluteUri; }
        }
    }
}
