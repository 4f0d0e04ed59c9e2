/*
 * Tests the IniFile reader and writer, the livery save and restore in AircraftConfig, and the P3D
 * add-on lookups in SimUtils. The lookups go from an add-ons.cfg package entry to that package's
 * add-on.xml. The INI tests check case-insensitive lookup, fallbacks to defaults, in-place
 * rewriting that keeps every other line, and a 255-character read limit. The livery tests check
 * that liveries lost by an update come back at free fltsim indexes, and that restoring fails when
 * none is free.
 */
using System;
using System.IO;
using AircraftCfgLib;
using IniFiles;
using JalveNor;
using Xunit;

namespace AlviTra.Tests
{
    public class IniTests : TestHome
    {
        [Fact]
        public void ValuesWrittenAreReadBack()
        {
            IniFile ini = new IniFile(Path.Combine(Home, "settings.ini"));
            ini.SetValue("Main", "Name", "Alpha");
            ini.SetValue("Main", "Count", 42);
            ini.SetValue("Other", "Name", "Beta");

            // Section and key names match regardless of case.
            Assert.Equal("Alpha", ini.GetStringValue("main", "NAME", "x"));
            Assert.Equal(42, ini.GetIntValue("Main", "Count", 0));
            // A value that is not a number gives the default instead of an error.
            Assert.Equal(7, ini.GetIntValue("Main", "Name", 7));
            Assert.Equal(7, ini.GetIntValue("Main", "Missing", 7));
            Assert.Equal("x", ini.GetStringValue("Nowhere", "Name", "x"));
            // GetSection returns the section's key=value lines in file order.
            Assert.Equal(new[] { "Name=Alpha", "Count=42" }, ini.GetSection("Main"));
            Assert.Empty(ini.GetSection("Nowhere"));
            // With a key argument, SectionExists checks for that key inside the section: Name is
            // in Other, Count is not.
            Assert.True(ini.SectionExists("Other", "Name"));
            Assert.False(ini.SectionExists("Other", "Count"));
        }

        [Fact]
        public void WritingKeepsEveryOtherLine()
        {
            // The input has a comment line, a key with spaces and an inline comment, a blank line
            // and a second section.
            string path = Write("keep.ini", "; comment\r\n[A]\r\n  key = old ; text\r\nz=1\r\n\r\n[B]\r\nb=2\r\n");
            IniFile ini = new IniFile(path);
            ini.SetValue("a", "KEY", "new");
            ini.SetValue("A", "added", "3");
            ini.SetValue("C", "c", "4");

            // The matched line keeps its indent but becomes KEY=new, in the caller's spelling and
            // without the inline comment. The new key goes after the section's last key and before
            // the blank line. The new section is appended at the end, and every other line is
            // unchanged.
            Assert.Equal("; comment\r\n[A]\r\n  KEY=new\r\nz=1\r\nadded=3\r\n\r\n[B]\r\nb=2\r\n[C]\r\nc=4\r\n", File.ReadAllText(path));
        }

        [Fact]
        public void LongValuesComeBackCut()
        {
            IniFile ini = new IniFile(Path.Combine(Home, "long.ini"));
            ini.SetValue("S", "K", new string('v', 300));
            // 300 characters are written, but the read comes back cut to 255.
            Assert.Equal(new string('v', 255), ini.GetStringValue("S", "K", ""));
        }

        private static string Livery(int index, string title)
        {
            // One fltsim section with title and texture, followed by a blank line.
            return "[fltsim." + index + "]\r\ntitle=" + title + "\r\ntexture=" + title + "\r\n\r\n";
        }

        [Fact]
        public void LiveriesLostByAnUpdateAreRestored()
        {
            // The base livery sits at fltsim.0 and the user's livery at fltsim.1.
            string cfg = Write("Plane/aircraft.cfg", "[General]\r\natc_type=X\r\n\r\n" + Livery(0, "Base") + Livery(1, "Custom"));
            string bak = Path.Combine(Home, "Plane/aircraft.bak");
            Assert.True(AircraftConfig.SaveLiveries(cfg, bak));
            // The backup holds the user's livery under its old section name.
            Assert.Equal(new[] { "title=Custom", "texture=Custom" }, new IniFile(bak).GetSection("fltsim.1"));

            // the update brings its own aircraft.cfg, without the user's livery
            File.WriteAllText(cfg, "[General]\r\natc_type=Y\r\n\r\n" + Livery(0, "Base") + Livery(1, "New"));
            // The update's own fltsim.1 keeps its place, so Custom is appended at the next free
            // index, fltsim.2. Base is already present and is not added again, so fltsim.3 stays
            // empty.
            Assert.True(AircraftConfig.RestoreLiveries(cfg, bak));

            IniFile ini = new IniFile(cfg);
            Assert.Equal(new[] { "title=Custom", "texture=Custom" }, ini.GetSection("fltsim.2"));
            Assert.Empty(ini.GetSection("fltsim.3"));
            Assert.Equal("New", ini.GetStringValue("fltsim.1", "title", ""));
        }

        [Fact]
        public void RestoringIntoAFullAircraftCfgFails()
        {
            System.Text.StringBuilder full = new System.Text.StringBuilder();
            // Indexes 0 to 255 take 256 sections, and restoring one more then fails.
            for (int i = 0; i < 256; i++)
                full.Append(Livery(i, "L" + i));
            string cfg = Write("aircraft.cfg", full.ToString());
            string bak = Write("aircraft.bak", Livery(0, "Lost"));

            Assert.False(AircraftConfig.RestoreLiveries(cfg, bak));
            Assert.Equal("Aircraft.cfg full!", AircraftConfig.ErrorText);
        }

        [Fact]
        public void P3D5AddonIsFoundThroughTheUsersAddonsCfg()
        {
            string addon = Path.Combine(Home, "Addons", "MyPlane");
            Write("Addons/MyPlane/add-on.xml", "<?xml version=\"1.0\"?>\r\n<SimBase.Document Type=\"AddOnXml\"><AddOn.Name>MyPlane</AddOn.Name>" +
                "<AddOn.Component><Category>SimObjects</Category><Path>SimObjects\\Airplanes\\MyPlane</Path></AddOn.Component></SimBase.Document>");
            // Package.0 points to a folder without add-on.xml; Package.1 is the MyPlane package.
            Write(".config/Lockheed Martin/Prepar3D v5/add-ons.cfg", "[Package.0]\r\nPATH=" + Path.Combine(Home, "Addons", "Other") +
                "\r\n\r\n[Package.1]\r\nPATH=" + addon + "\r\nTITLE=MyPlane\r\nACTIVE=TRUE\r\n");

            string folder;
            // The result is the package's PATH, not the component path from add-on.xml.
            Assert.True(SimUtils.GetP3D5AddonFolder("MyPlane", out folder));
            Assert.Equal(addon, folder);
            Assert.False(SimUtils.GetP3D5AddonFolder("Missing", out folder));
        }

        [Theory]
        [InlineData(4)]
        [InlineData(5)]
        public void AddonIsFoundByItsTitleInTheMachineAddonsCfg(int version)
        {
            // Mono's CommonApplicationData is a system folder outside HOME
            string common = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Lockheed Martin", "Prepar3D v" + version);
            string addon = Path.Combine(Home, "Addons", "Plane Folder");
            string folder = "";
            // The lambda picks the v4 or v5 lookup and writes the found folder into the captured
            // variable.
            Func<bool> lookup = () => version == 4 ? SimUtils.GetP3D4AddonFolder("MyPlane", out folder) : SimUtils.GetP3D5AddonFolder("MyPlane", out folder);
            Directory.CreateDirectory(common);
            try
            {
                // The machine-wide add-ons.cfg entry has only PATH and TITLE, and no ACTIVE line.
                File.WriteAllText(Path.Combine(common, "add-ons.cfg"), "[Package.0]\r\nPATH=" + addon + "\r\nTITLE=MyPlane\r\n");
                string xml = Write("Addons/Plane Folder/add-on.xml", "<?xml version=\"1.0\"?>\r\n<SimBase.Document Type=\"AddOnXml\">" +
                    "<AddOn.Component><Category>Texture</Category><Path>Texture</Path></AddOn.Component></SimBase.Document>");
                // A component whose Category is Texture does not count, so the lookup fails and
                // ErrorText names the add-on.xml.
                Assert.False(lookup());
                Assert.Equal(xml + " has no valid add-on component!", SimUtils.ErrorText);

                // Changing only the category to SimObjects makes the same package valid.
                File.WriteAllText(xml, File.ReadAllText(xml).Replace("Texture</Category>", "SimObjects</Category>"));
                Assert.True(lookup());
                Assert.Equal(addon, folder);
            }
            finally
            {
                // The folder lies outside HOME, so TestHome does not clear it; it is removed here
                // even if an assertion fails.
                Directory.Delete(common, true);
            }
        }
    }
}
