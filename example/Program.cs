/*
 * Runs the library's lookups in order from the command line. It loads the settings, scans for
 * simulators and prints each platform's path, and reads the installed product document. It then
 * fetches that product's catalog from the server and prints the newest eligible version with its
 * file and font actions. Last, it compares the updater's installed and available versions. The
 * simulator scan runs before any platform path is asked for. The product document is read before
 * the catalog because the catalog URL is built from the product's AUID. Exit code 2 means wrong
 * arguments, 1 a product or catalog error, and 0 success.
 */
using System;
using System.Xml;
using JalveNor;

namespace Example
{
    /// <summary>
    /// Shows how a caller joins the libraries: settings, simulators, an installed product, its update
    /// catalog on the server, and the updater's versions.
    /// Arguments: product document, catalog file name (below the server's AUID folder), server URL.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.WriteLine("Usage: Example.exe <product document> <catalog file> <server URL>");
                return 2;
            }
            string server = args[2];

            CConfiguration config = new CConfiguration();
            // A failed load does not stop the program; it goes on with the configuration object as
            // constructed.
            if (!config.LoadConfig())
                Console.WriteLine("Settings could not be loaded; the defaults are used.");

            SimUtils.GetFSPaths();
            foreach (EPlatform platform in Enum.GetValues(typeof(EPlatform)))
            {
                // Enum.GetValues yields every EPlatform member, so Unknown has to be skipped by
                // hand.
                if (platform == EPlatform.Unknown)
                    continue;
                string path;
                // The two zeros are indexes; in the tests, the third argument picks among several
                // listed XP11 installs, where 1 selects the second folder.
                bool available = UpdaterUtils.PlatFormPath(platform, 0, 0, out path);
                Console.WriteLine("{0,-7} {1}", platform, available ? path : "not available");
            }

            XmlDocument doc = new XmlDocument();
            doc.Load(args[0]);
            CProductInfo product = new CProductInfo(args[0], config);
            if (!product.LoadInstalledData(doc))
            {
                Console.WriteLine(product.ErrorText);
                return 1;
            }
            Console.WriteLine("Product {0} for {1}, installed version {2}", product.Productname, product.PlatformString(), product.CurrentVersion);

            doc = new XmlDocument();
            doc.Load(server + product.AUID + "/" + args[1]);
            if (!product.LoadUpdateData(doc, server, 0, 0))
            {
                Console.WriteLine(product.ErrorText);
                return 1;
            }
            // An index of -1 means no catalog version newer than the installed one got past the
            // settings' filters.
            if (product.LatestVersionIndex == -1)
            {
                Console.WriteLine("No newer version available.");
            }
            else
            {
                CVersionInfo latest = product.Versions[product.LatestVersionIndex];
                Console.WriteLine("Latest version {0}: {1}", product.AvailVersion, latest.DescText);
                Console.WriteLine(latest.DispText);
                foreach (CFileInfo file in latest.Files)
                    Console.WriteLine("  {0,-12} {1} -> {2}", file.Action, file.Source, file.Dest);
                foreach (CFontsInfo font in latest.Fonts)
                    Console.WriteLine("  {0,-12} font {1}", font.Action, font.Source);
            }

            CUpdaterInfo updater = new CUpdaterInfo();
            Console.WriteLine(updater.GetInstalledVersion() ? "Updater installed: " + updater.Installed : updater.ErrorText);
            Console.WriteLine(updater.GetAvailableVersion(server) ? "Updater available: " + updater.Available : updater.ErrorText);
            return 0;
        }
    }
}
