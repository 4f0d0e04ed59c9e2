/*
 * Tests the simulator scan. GetFSPaths finds P3D v5 through its registry key, XP11 through the
 * install list below HOME, and MSFS through the InstalledPackagesPath line of UserCfg.opt. The
 * test checks each path, the version read from the executable, and that every other platform stays
 * unavailable. A second scan with CRLF line ends checks that the carriage return is trimmed from
 * the MSFS path and that the trim is logged.
 */
using System;
using System.IO;
using JalveNor;
using Xunit;

namespace AlviTra.Tests
{
    public class SimulatorTests : TestHome
    {
        [Fact]
        public void InstalledSimulatorsAreFound()
        {
            // any managed .exe with a file version stands in for a simulator's executable
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AlviTraUpdater.exe");
            string p3d5 = InstallP3D5("P3D5");
            File.Copy(exe, Path.Combine(p3d5, "Prepar3D.exe"));
            string xp11 = Path.Combine(Home, "X-Plane 11");
            Directory.CreateDirectory(xp11);
            File.Copy(exe, Path.Combine(xp11, "X-Plane.exe"));
            // The XP11 install list holds one folder per line, with a trailing slash.
            Write(".local/share/x-plane_install_11.txt", xp11 + "/\n");
            string msfs = Path.Combine(Home, "MSFS", "Packages");
            Directory.CreateDirectory(msfs);
            // The packages path is given in quotes on its own line.
            Write(".local/share/Packages/Microsoft.FlightSimulator_8wekyb3d8bbwe/LocalCache/UserCfg.opt",
                "Version 1\nInstalledPackagesPath \"" + msfs + "\"\nGraphics {\n}\n");

            SimUtils.GetFSPaths();

            string path;
            Assert.True(SimUtils.IsPlatformAvailable(EPlatform.P3D5));
            Assert.True(UpdaterUtils.PlatFormPath(EPlatform.P3D5, 0, 0, out path));
            Assert.Equal(p3d5 + "/", path);
            Assert.Equal("1.0.0.0", SimUtils.P3D5Version);
            Assert.True(SimUtils.IsPlatformAvailable(EPlatform.XP11));
            Assert.True(UpdaterUtils.PlatFormPath(EPlatform.XP11, 0, 0, out path));
            Assert.Equal(xp11 + "/", path);
            // XP11Version is a list; the last entry belongs to the install found here.
            Assert.Equal("1.0.0.0", SimUtils.XP11Version[SimUtils.XP11Version.Count - 1]);
            Assert.True(SimUtils.IsPlatformAvailable(EPlatform.MSFS));
            Assert.True(UpdaterUtils.PlatFormPath(EPlatform.MSFS, 0, 0, out path));
            // The MSFS path comes back as written, without the trailing slash the other platforms
            // get.
            Assert.Equal(msfs, path);
            // The install was found through the non-Steam package folder.
            Assert.False(SimUtils.MSFSSteam);
            foreach (EPlatform other in new[] { EPlatform.P3D4, EPlatform.P3D3, EPlatform.FSXSE, EPlatform.FSXSP2, EPlatform.XP10, EPlatform.AFS2 })
            {
                Assert.False(SimUtils.IsPlatformAvailable(other));
                Assert.False(UpdaterUtils.PlatFormPath(other, 0, 0, out path));
            }

            // UserCfg.opt with Windows line ends
            Write(".local/share/Packages/Microsoft.FlightSimulator_8wekyb3d8bbwe/LocalCache/UserCfg.opt",
                "Version 1\r\nInstalledPackagesPath \"" + msfs + "\"\r\nGraphics {\r\n}\r\n");
            // Rescanning after the CRLF rewrite still gives the bare path, and the log shows that
            // trimming took place.
            SimUtils.GetFSPaths();
            Assert.True(UpdaterUtils.PlatFormPath(EPlatform.MSFS, 0, 0, out path));
            Assert.Equal(msfs, path);
            Assert.Contains("After trimming paths", File.ReadAllText(Path.Combine(Home, "Telrebex", "AlviTra", "Logs", "AlviTra_App_Log.txt")));
        }
    }
}
