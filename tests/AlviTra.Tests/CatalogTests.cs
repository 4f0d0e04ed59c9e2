/*
 * Tests the update catalog. They check how CFileInfo turns Dest names into folders, what
 * LoadUpdateData fills in (versions, liveries, files and fonts), and how the Experimental and
 * Private settings choose the latest version. Each test starts with an empty HOME. The server is a
 * folder below HOME reached through a file URL, so the catalog's display file is written to
 * server/PLANE1/news.txt to match the product's AUID.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using JalveNor;
using Xunit;

namespace AlviTra.Tests
{
    public class CatalogTests : TestHome
    {
        private static readonly string Catalog = "<?xml version=\"1.0\"?>\r\n<AlviTra>" +
            "<PreservedLiveries><Livery Source=\"SimObjects\\Airplanes\\Plane\\aircraft.cfg\"/></PreservedLiveries><Versions>" +
            "<Version Release=\"1.0.0.0\"/>" +
            "<Version Release=\"1.1.0.0\" NewInstaller=\"1\" RequireReboot=\"1\" MinVersion=\"1.0\">" +
            "<Description Text=\"Fixes\" DisplayFile=\"news.txt\"/><Files>" +
            "<File Source=\"manual.pdf\" Dest=\"Docs\"/>" +
            "<File Source=\"plane.zip\" Dest=\"SimSimObjects\" CancelOnFail=\"1\"/>" +
            "<File Source=\"setup.exe\" Dest=\"Temp\" Action=\"Execute\" ActionParams=\"/q\" WaitCompletion=\"30\"/>" +
            "<File Source=\"old.cfg\" Dest=\"" + Path.Combine(Home, "old.cfg") + "\" CustomDest=\"1\" Action=\"Delete\" Obsolete=\"1\"/>" +
            "<File Source=\"x.dll\" Dest=\"Nowhere\"/><File Dest=\"Docs\"/>" +
            "<Fonts Source=\"plane.ttf\"/></Files></Version>" +
            "<Version Release=\"1.2.0.0\" Experimental=\"1\"/>" +
            "<Version Release=\"1.3.0.0\" Private=\"1\" NewInstaller=\"1\"/>" +
            "</Versions></AlviTra>";

        private static XmlNode Element(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        /// <summary>A P3D v5 product installed at 'installed', with its catalog loaded from the server folder.</summary>
        private static CProductInfo LoadProduct(string installed, CConfiguration config)
        {
            XmlDocument doc = new XmlDocument();
            // Installed side: platform P3D5, AUID PLANE1, and the installed version spliced in
            // from the argument.
            doc.LoadXml("<?xml version=\"1.0\"?>\r\n<AlviTra><ProductData Name=\"Plane\" Platform=\"P3D5\" AUID=\"PLANE1\">" +
                "<Version Installed=\"" + installed + "\"/></ProductData></AlviTra>");
            CProductInfo product = new CProductInfo("Plane.xml", config);
            Assert.True(product.LoadInstalledData(doc));
            // DisplayFile news.txt is read from the server folder named by the AUID, and its text
            // becomes the version's DispText.
            Write("server/PLANE1/news.txt", "What is new");
            doc.LoadXml(Catalog);
            Assert.True(product.LoadUpdateData(doc, Server, 0, 0));
            return product;
        }

        [Fact]
        public void FileEntryWithUnknownDestIsRejected()
        {
            CFileInfo info = new CFileInfo();
            // A Dest name that matches no known destination makes LoadFromXml return false with
            // this exact message.
            Assert.False(info.LoadFromXml(Element("<File Source=\"a.txt\" Dest=\"Nowhere\"/>"), EPlatform.P3D5, false, "", 0, 0));
            Assert.Equal("Invalid destination folder in field 'Dest'", info.ErrorMsg);
        }

        [Fact]
        public void UpdateCatalogIsLoaded()
        {
            // The registry entry is written before GetFSPaths scans, so the SimSimObjects
            // destination can resolve below the P3D5 folder.
            string sim = InstallP3D5("P3D5");
            SimUtils.GetFSPaths();
            string oldFile = Write("old.cfg", "");
            CProductInfo product = LoadProduct("1.0.0.0", new CConfiguration());

            // All four versions are kept whatever their flags; the flags only affect which one
            // becomes the latest.
            Assert.Equal(4, product.Versions.Count);
            Assert.Equal("SimObjects\\Airplanes\\Plane\\aircraft.cfg", product.Liveries.Single().Path);
            CVersionInfo version = product.Versions[1];
            Assert.True(version.NewInstaller && version.RequireReboot && !version.Experimental && !version.Private);
            Assert.True(product.Versions[2].Experimental && product.Versions[3].Private);
            Assert.Equal(new Version(1, 0), version.MinVersion);
            Assert.Equal("Fixes", version.DescText);
            Assert.Equal("What is new", version.DispText);

            // Six entries in the catalog, four valid: Docs, SimSimObjects, Temp and the custom
            // one.
            Assert.Equal(4, version.Files.Count);
            // Resolved folders end in "/", so Docs becomes HOME plus a slash.
            Assert.Equal(Home + "/", version.Files[0].Dest);
            // The destination is the simulator folder plus "/" combined with SimObjects.
            Assert.Equal(Path.Combine(sim + "/", "SimObjects"), version.Files[1].Dest);
            Assert.True(version.Files[1].CancelOnFail);
            CFileInfo setup = version.Files[2];
            // The temp path is normalised to end in exactly one slash.
            Assert.Equal(Path.GetTempPath().TrimEnd('/') + "/", setup.Dest);
            Assert.Equal(EFileAction.Execute, setup.Action);
            Assert.Equal("/q", setup.ActionParams);
            Assert.Equal(30, setup.WaitCompletion);
            CFileInfo custom = version.Files[3];
            Assert.True(custom.CustomDest && custom.Obsolete);
            // The XML says Action="Delete", which is read as EFileAction.Remove.
            Assert.Equal(EFileAction.Remove, custom.Action);
            // With CustomDest set, Dest is taken as the absolute path written in the catalog.
            Assert.Equal(oldFile, custom.Dest);
            Assert.Equal("plane.ttf", version.Fonts.Single().Source);
        }

        [Fact]
        public void LatestVersionFollowsTheExperimentalAndPrivateSettings()
        {
            CProductInfo product = LoadProduct("1.0.0.0", new CConfiguration());
            Assert.Equal(1, product.LatestVersionIndex);
            Assert.Equal(new Version(1, 1, 0, 0), product.AvailVersion);
            Assert.True(product.NewInstaller);

            product = LoadProduct("1.0.0.0", new CConfiguration { Experimental = true });
            Assert.Equal(2, product.LatestVersionIndex);
            // 1.1 still has NewInstaller and lies between 1.0 and 1.2, yet the result is false, so
            // the product reports only the latest version's flag.
            Assert.False(product.NewInstaller);

            // Private comes from the saved settings, as the program reads them
            Directory.CreateDirectory(Path.Combine(Home, "Telrebex", "AlviTra"));
            // SaveConfig writes into the settings folder created just above; LoadConfig then reads
            // Private back.
            Assert.True(new CConfiguration { Private = true }.SaveConfig());
            CConfiguration config = new CConfiguration();
            Assert.True(config.LoadConfig());
            product = LoadProduct("1.0.0.0", config);
            Assert.Equal(3, product.LatestVersionIndex);
            Assert.Equal(new Version(1, 3, 0, 0), product.AvailVersion);

            product = LoadProduct("1.3.0.0", config);
            // The installed version equals the newest one, so the index is -1 and AvailVersion
            // drops to 0.0.0.0.
            Assert.Equal(-1, product.LatestVersionIndex);
            Assert.Equal(new Version(0, 0, 0, 0), product.AvailVersion);
            Assert.False(product.NewInstaller);
        }

        [Fact]
        public void DestinationFoldersDependOnThePlatform()
        {
            string folder;
            // DocsTelrebex resolves to a fixed folder below HOME on any platform, here XP11.
            Assert.True(UpdaterUtils.GetDestFolder(EDestination.DocsTelrebex, EPlatform.XP11, "", 0, 0, out folder));
            Assert.Equal(Path.Combine(Home, "Telrebex") + "/", folder);
            Assert.True(UpdaterUtils.GetDestFolder(EDestination.DocsSimAddons, EPlatform.P3D5, "", 0, 0, out folder));
            Assert.Equal(Path.Combine(Home, "Prepar3D v5 Add-ons") + "/", folder);
            // FSXSE has no add-ons documents folder and Undefined never resolves, so both return
            // false.
            Assert.False(UpdaterUtils.GetDestFolder(EDestination.DocsSimAddons, EPlatform.FSXSE, "", 0, 0, out folder));
            Assert.False(UpdaterUtils.GetDestFolder(EDestination.Undefined, EPlatform.P3D5, "", 0, 0, out folder));

            Write("XP11a/X-Plane.exe", "");
            Write("XP11b/X-Plane.exe", "");
            // The install list names two XP11 folders, one per line, each with a trailing slash.
            Write(".local/share/x-plane_install_11.txt", Path.Combine(Home, "XP11a") + "/\n" + Path.Combine(Home, "XP11b") + "/\n");
            SimUtils.GetFSPaths();
            // The fourth argument selects the XP11 install, counted from 0.
            Assert.True(UpdaterUtils.PlatFormPath(EPlatform.XP11, 0, 1, out folder));
            Assert.Equal(Path.Combine(Home, "XP11b") + "/", folder);
            Assert.True(UpdaterUtils.GetDestFolder(EDestination.SimMain, EPlatform.XP11, "", 0, 1, out folder));
            Assert.Equal(Path.Combine(Home, "XP11b") + "/", folder);
            Assert.True(UpdaterUtils.IsXP(EPlatform.XP11) && !UpdaterUtils.IsP3DorFSX(EPlatform.XP11));

            // the caller creates the temp folder itself
            string temp = UpdaterUtils.GetTempFolder();
            Directory.CreateDirectory(temp);
            Directory.Delete(temp);
        }
    }
}
