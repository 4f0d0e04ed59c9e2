/*
 * Tests the settings file and the installed product document. The settings file is created with
 * defaults when it is missing, and it saves and loads all four flags. The product document yields
 * its name, platform, AUID and version, and gives a prefixed error text for each kind of bad
 * document. An add-on product's install folder is found through its add-on.xml, and UpdateVersion
 * writes the new version back so that a fresh read returns it.
 */
using System;
using System.IO;
using System.Xml;
using JalveNor;
using Xunit;

namespace AlviTra.Tests
{
    public class ProductTests : TestHome
    {
        private static XmlDocument Document(string productData)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<?xml version=\"1.0\"?>\r\n<AlviTra>" + productData + "</AlviTra>");
            return doc;
        }

        [Fact]
        public void MissingSettingsFileIsCreatedWithDefaults()
        {
            // Values set before LoadConfig are overwritten: with no file, the defaults are
            // Experimental false and UseEUServer true.
            CConfiguration config = new CConfiguration { Experimental = true, UseEUServer = false };
            Assert.True(config.LoadConfig());
            Assert.True(File.Exists(Path.Combine(Home, "Telrebex", "AlviTra", "AlviTra.cfg")));
            Assert.False(config.Experimental);
            Assert.True(config.UseEUServer);
        }

        [Fact]
        public void EverySavedSettingComesBack()
        {
            // SaveConfig writes into this folder, so the test creates it first.
            Directory.CreateDirectory(Path.Combine(Home, "Telrebex", "AlviTra"));
            CConfiguration saved = new CConfiguration { Experimental = true, Private = true, UseEUServer = false, UseWorldServer = true };
            Assert.True(saved.SaveConfig());

            CConfiguration loaded = new CConfiguration();
            Assert.True(loaded.LoadConfig());
            Assert.True(loaded.Experimental);
            Assert.True(loaded.Private);
            Assert.False(loaded.UseEUServer);
            Assert.True(loaded.UseWorldServer);
        }

        [Fact]
        public void InstalledProductIsRead()
        {
            CProductInfo product = new CProductInfo("/any/where/Plane.xml", new CConfiguration());
            // The platform text is matched regardless of case, and PlatformString gives the
            // display name.
            Assert.True(product.LoadInstalledData(Document("<ProductData Name=\"Plane\" Platform=\"xp11\" AUID=\"PLANE1\"><Version Installed=\"1.2.3.4\"/></ProductData>")));
            Assert.Equal("Plane", product.Productname);
            Assert.Equal(EPlatform.XP11, product.Platform);
            Assert.Equal("X-Plane 11", product.PlatformString());
            Assert.Equal("PLANE1", product.AUID);
            Assert.Equal(new Version(1, 2, 3, 4), product.CurrentVersion);
        }

        /// <summary>
        /// Each row breaks or leaves out one field, and an empty row stands for a document without
        /// ProductData. The FSX row passes every other check and fails only because AddonName is
        /// missing.
        /// </summary>
        [Theory]
        [InlineData("", "Empty XML document!")]
        [InlineData("<ProductData Platform=\"P3D4\" AUID=\"A\"><Version Installed=\"1.0\"/></ProductData>", "Product name missing or empty!")]
        [InlineData("<ProductData Name=\"N\" Platform=\"P3D9\" AUID=\"A\"><Version Installed=\"1.0\"/></ProductData>", "Invalid platform 'P3D9'!")]
        [InlineData("<ProductData Name=\"N\" Platform=\"P3D4\"><Version Installed=\"1.0\"/></ProductData>", "Telrebex Updater ID missing or empty!")]
        [InlineData("<ProductData Name=\"N\" Platform=\"P3D4\" AUID=\"A\"><Version Installed=\"one\"/></ProductData>", "Missing or invalid current version!")]
        [InlineData("<ProductData Name=\"N\" Platform=\"FSX\" AUID=\"A\"><Version Installed=\"1.0\"/></ProductData>", "AddonName is empty or missing!")]
        public void BadProductDocumentsGiveTheirErrorText(string productData, string error)
        {
            XmlDocument doc = new XmlDocument();
            // The empty case has no ProductData element at all.
            if (productData == "")
                doc.LoadXml("<AlviTra/>");
            else
                doc = Document(productData);
            CProductInfo product = new CProductInfo("Bad.xml", new CConfiguration());
            Assert.False(product.LoadInstalledData(doc));
            // The error text is prefixed with the document name given to the constructor.
            Assert.Equal("Product Document 'Bad.xml': " + error, product.ErrorText);
        }

        [Fact]
        public void AddonProductGetsTheFolderOfItsAddonXml()
        {
            // add-on.xml placed in the P3D v5 add-ons folder below HOME, in a subfolder named
            // after AddonName.
            Write("Prepar3D v5 Add-ons/MyPlane/add-on.xml", "<?xml version=\"1.0\"?>\r\n<SimBase.Document><AddOn.Component>" +
                "<Category>SimObjects</Category><Path>SimObjects</Path></AddOn.Component></SimBase.Document>");
            CProductInfo product = new CProductInfo("Plane.xml", new CConfiguration());
            Assert.True(product.LoadInstalledData(Document("<ProductData Name=\"Plane\" Platform=\"P3D5\" AUID=\"A\" UseAddonXML=\"1\" AddonName=\"MyPlane\">" +
                "<Version Installed=\"1.0\"/></ProductData>")));
            Assert.True(product.UseAddonXML);
            // InstPath is that add-on folder, with no trailing slash.
            Assert.Equal(Path.Combine(Home, "Prepar3D v5 Add-ons", "MyPlane"), product.InstPath);
        }

        [Fact]
        public void PlatformNamesAreParsed()
        {
            CProductInfo product = new CProductInfo();
            EPlatform platform;
            // "fsx" maps to FSXSP2; a full display name is rejected and leaves Unknown in the out
            // parameter.
            Assert.True(product.TryParsePlatform("fsx", out platform));
            Assert.Equal(EPlatform.FSXSP2, platform);
            Assert.True(product.TryParsePlatform("P3d5", out platform));
            Assert.Equal(EPlatform.P3D5, platform);
            Assert.False(product.TryParsePlatform("Prepar3D v5.x", out platform));
            Assert.Equal(EPlatform.Unknown, platform);
        }

        [Fact]
        public void UpdatedVersionIsWrittenIntoTheProductDocument()
        {
            string path = Write("Telrebex/AlviTra/Products/Plane.xml", "<?xml version=\"1.0\"?>\r\n<AlviTra><ProductData Name=\"Plane\" Platform=\"XP10\" AUID=\"A\">" +
                "<Version Installed=\"1.0.0.0\"/></ProductData></AlviTra>");
            CProductInfo product = new CProductInfo(path, new CConfiguration());
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            Assert.True(product.LoadInstalledData(doc));
            // UpdateVersion writes into the file named in the constructor; the second product
            // reads it back from disk.
            product.UpdateVersion(new Version(2, 0, 1, 0));

            CProductInfo reread = new CProductInfo(path, new CConfiguration());
            doc.Load(path);
            Assert.True(reread.LoadInstalledData(doc));
            Assert.Equal(new Version(2, 0, 1, 0), reread.CurrentVersion);
        }
    }
}
