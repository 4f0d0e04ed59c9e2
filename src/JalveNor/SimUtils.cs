/*
 * Finds out which flight simulators are installed on this Windows machine and where they are. It
 * reads the registry, per-user config files and executable file versions, and stores the results
 * in public static fields that any caller can read. GetFSPaths is the entry point. It resets the
 * fields, then reads each simulator's source in its own try block, so one failure is only logged.
 * It then makes each path end in a directory separator, sets the Avail flags from which paths
 * survived, and reads versions from the executables. MSFS detection goes through GetMSFSPath,
 * which tries the store layout before the Steam layout. The add-on lookups turn a package name
 * into a physical folder and report failures through the shared ErrorText field.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace JalveNor
{
    #region Sim Utilities

    /// <summary>
    ///     Identifies the installed simulators, their folders and their versions.
    /// </summary>
    public static class SimUtils
    {
        #region Class properties

        #region FS and P3D paths

        /// <summary>
        ///     MicroSoft Flight Simulator packages folder.
        /// </summary>
        public static string MSFSPath;

        /// <summary>
        ///     Prepar3D v5 folder (contains Aircraft\ and Scenery\ directories, and the main files).
        /// </summary>
        public static string P3D5Path;

        /// <summary>
        ///     Prepar3D v4 folder (contains Aircraft\ and Scenery\ directories, and the main files).
        /// </summary>
        public static string P3D4Path;

        /// <summary>
        ///     Prepar3D v3 folder (contains Aircraft\ and Scenery\ directories, and the main files).
        /// </summary>
        public static string P3D3Path;

        /// <summary>
        ///     FSX-SE folder (contains Aircraft\ and SimObjects\, and main files).
        /// </summary>
        public static string FSXSEPath;

        /// <summary>
        ///     FSX Boxed/Gold edition folder (contains Aircraft\ and SimObjects\, and main files).
        /// </summary>
        public static string FSXPath;

        /// <summary>
        ///     MFSF store version.
        /// </summary>
        public static string MSFSVersion;

        /// <summary>
        ///     True if MSFS packages folder found.
        /// </summary>
        public static bool MSFSAvail;

        /// <summary>
        ///     True if P3Dv5 path found.
        /// </summary>
        public static bool P3D5Avail;

        /// <summary>
        ///     True if P3Dv4 path found.
        /// </summary>
        public static bool P3D4Avail;

        /// <summary>
        ///     True if P3Dv3 path found.
        /// </summary>
        public static bool P3D3Avail;

        /// <summary>
        ///     True if FSX-SE path found.
        /// </summary>
        public static bool FSXSEAvail;

        /// <summary>
        ///     True if FSX path found.
        /// </summary>
        public static bool FSXAvail;

        /// <summary>
        ///     True if X-Plane 10 executable found.
        /// </summary>
        public static bool XP10Avail;

        /// <summary>
        ///     True if X-Plane 11 executable found.
        /// </summary>
        public static bool XP11Avail;

        /// <summary>
        ///     List containing all X-Plane 10 paths.
        /// </summary>
        public static List<string> XP10Path = new List<string>();

        /// <summary>
        ///     List containing all X-Plane 11 paths.
        /// </summary>
        public static List<string> XP11Path = new List<string>();

        /// <summary>
        ///     Propagates information about an error while retrieving a path.
        /// </summary>
        public static string ErrorText;

        /// <summary>
        ///     Version of P3Dv5.
        /// </summary>
        public static string P3D5Version = "";

        /// <summary>
        ///     Version of P3Dv4.
        /// </summary>
        public static string P3D4Version = "";

        /// <summary>
        ///     Version of P3Dv3.
        /// </summary>
        public static string P3D3Version = "";

        /// <summary>
        ///     Version of FSX-SE.
        /// </summary>
        public static string FSXSEVersion = "";

        /// <summary>
        ///     Version of FSX.
        /// </summary>
        public static string FSXVersion = "";

        /// <summary>
        ///     Versions of X-Plane.
        /// </summary>
        public static List<string> XP10Version = new List<string>();

        /// <summary>
        ///     Versions of X-Plane 11.
        /// </summary>
        public static List<string> XP11Version = new List<string>();

        /// <summary>
        ///     True if MSFS version is Steam.
        /// </summary>
        public static bool MSFSSteam = false;

        #endregion

        #endregion


        #region Class methods

        #region Get sim folders

        /// <summary>
        ///     Retrieves path of FS simulators and versions of each.
        /// </summary>
        public static void GetFSPaths()
        {
            // initializes class properties
            FSXPath = "";
            // Paths, flags and the X-Plane version lists are reset so that a repeated call reports
            // only what is found now. The scalar version strings and MSFSVersion/MSFSSteam are not
            // cleared here; they keep earlier values until a later step overwrites them.
            FSXSEPath = "";
            P3D3Path = "";
            P3D4Path = "";
            P3D5Path = "";
            MSFSPath = "";
            XP10Path.Clear();
            XP11Path.Clear();

            FSXAvail = false;
            FSXSEAvail = false;
            P3D3Avail = false;
            P3D4Avail = false;
            P3D5Avail = false;
            XP10Avail = false;
            XP11Avail = false;
            XP10Version.Clear();
            XP11Version.Clear();

            // GetMSFSPath only assigns MSFSAvail when it finds a config file, so this reset keeps
            // a true value from an earlier call from surviving when MSFS is no longer found.
            MSFSAvail = false;

            // One key variable is reused by every registry block below; each block reassigns it
            // from a hive root before opening a subkey, so no state carries over between blocks.
            RegistryKey key;
            FileVersionInfo fileVersion;

            // get FSX boxed/gold edition path (only version with sim executable in the installation folder)
            try
            {
                // The key is opened read-only (false). Convert.ToString turns a missing AppPath
                // value into "", so a missing value still flows through the separator and length
                // checks below.
                key = Registry.CurrentUser;
                key = key.OpenSubKey(@"Software\Microsoft\Microsoft Games\Flight Simulator\10.0", false);
                if (key != null)
                {
                    // Trim removes stray whitespace around the registry value before the separator
                    // check, so a value like "C:\FSX " does not end up as "C:\FSX \".
                    FSXPath = Convert.ToString(key.GetValue("AppPath")).Trim();
                    if (!FSXPath.EndsWith(Path.DirectorySeparatorChar.ToString())) FSXPath += Path.DirectorySeparatorChar.ToString();

                    key.Close();
                }

                // Worked case: a missing AppPath gives "", the separator step turns it into "\"
                // (length 1), and this check clears it back to "". This is what later makes
                // FSXAvail false.
                if (FSXPath.Length < 2) FSXPath = "";
                // An AppPath under steamapps\common belongs to the Steam edition, so it is dropped
                // here and left to the FSX-SE block. Lowercasing first means "SteamApps\Common"
                // matches too.
                if (FSXPath.ToLower().Contains("steamapps\\common")) FSXPath = "";
            }
            catch (Exception e)
            {
                // A registry exception only logs. Detection carries on with the next simulator,
                // and FSXPath keeps whatever it held when the exception occurred.
                AddToLog("Exception while getting FSX path from registry database: " + e.ToString());
            }

            // get FSX Steam path (curent user)
            try
            {
                // FSX-SE tries up to three sources in order: the current-user AppPath, then
                // Install_Path under HKLM, then the WOW6432Node view of the same key. Each later
                // source is tried only while the path is still shorter than two characters.
                key = Registry.CurrentUser;
                key = key.OpenSubKey(@"Software\Microsoft\Microsoft Games\Flight Simulator - Steam Edition\10.0", false);
                if (key != null)
                {
                    FSXSEPath = Convert.ToString(key.GetValue("AppPath")).Trim();
                    if (!FSXSEPath.EndsWith(Path.DirectorySeparatorChar.ToString())) FSXSEPath += Path.DirectorySeparatorChar.ToString();

                    key.Close();
                }

                // Length below 2 means either nothing was read or only the appended separator is
                // present, so a separator-only result still counts as "not found".
                if (FSXSEPath.Length < 2)
                {
                    key = Registry.LocalMachine;
                    key = key.OpenSubKey(@"Software\DovetailGames\FSX", false);
                    if (key != null)
                    {
                        FSXSEPath = Convert.ToString(key.GetValue("Install_Path")).Trim();
                        if (!FSXSEPath.EndsWith(Path.DirectorySeparatorChar.ToString())) FSXSEPath += Path.DirectorySeparatorChar.ToString();

                        key.Close();
                    }
                }

                if (FSXSEPath.Length < 2)
                {
                    key = Registry.LocalMachine;
                    // WOW6432Node is the registry view where 32-bit registrations appear to a
                    // 64-bit process. Checking it last covers installers that wrote only the
                    // 32-bit key.
                    key = key.OpenSubKey(@"Software\WOW6432Node\DovetailGames\FSX", false);
                    if (key != null)
                    {
                        FSXSEPath = Convert.ToString(key.GetValue("Install_Path")).Trim();
                        if (!FSXSEPath.EndsWith(Path.DirectorySeparatorChar.ToString())) FSXSEPath += Path.DirectorySeparatorChar.ToString();

                        key.Close();
                    }
                }

                // After all three attempts, any value of length 0 or 1 is cleared, so FSXSEAvail
                // later depends only on a real path.
                if (FSXSEPath.Length < 2) FSXSEPath = "";
            }
            catch (Exception e)
            {
                AddToLog("Exception while getting FSX-SE path from registry database: " + e.ToString());
            }

            // get P3Dv3 path
            try
            {
                P3D3Path = "";
                key = Registry.CurrentUser;
                // P3Dv3 reads the current-user AppPath first, then falls back to SetupPath under
                // the same subkey name in HKLM. Note the different value names in the two hives.
                key = key.OpenSubKey(@"Software\Lockheed Martin\Prepar3d v3", false);
                if (key != null)
                {
                    P3D3Path = Convert.ToString(key.GetValue("AppPath")).Trim();
                    if (!P3D3Path.EndsWith(Path.DirectorySeparatorChar.ToString())) P3D3Path += Path.DirectorySeparatorChar.ToString();

                    key.Close();
                }
                // The fallback runs only when the current-user read gave nothing usable, so a
                // per-user registration takes precedence over the machine-wide one.
                if (P3D3Path.Length < 2)
                {
                    key = Registry.LocalMachine;
                    key = key.OpenSubKey(@"Software\Lockheed Martin\Prepar3d v3", false);
                    if (key != null)
                    {
                        P3D3Path = Convert.ToString(key.GetValue("SetupPath")).Trim();
                        if (!P3D3Path.EndsWith(Path.DirectorySeparatorChar.ToString())) P3D3Path += Path.DirectorySeparatorChar.ToString();

                        key.Close();
                    }
                }
                // The same length-below-2 rule as the FSX blocks clears a separator-only leftover.
                if (P3D3Path.Length < 2) P3D3Path = "";
            }
            catch (Exception e)
            {
                AddToLog("Exception while getting P3Dv3 path from registry database: " + e.ToString());
            }

            // get P3Dv4 path
            try
            {
                P3D4Path = "";
                key = Registry.CurrentUser;
                // The same two-hive scheme as P3Dv3, with the v4 subkey: AppPath in HKCU first,
                // then SetupPath in HKLM.
                key = key.OpenSubKey(@"Software\Lockheed Martin\Prepar3d v4", false);
                if (key != null)
                {
                    P3D4Path = Convert.ToString(key.GetValue("AppPath")).Trim();
                    if (!P3D4Path.EndsWith(Path.DirectorySeparatorChar.ToString())) P3D4Path += Path.DirectorySeparatorChar.ToString();

                    key.Close();
                }
                if (P3D4Path.Length < 2)
                {
                    key = Registry.LocalMachine;
                    key = key.OpenSubKey(@"Software\Lockheed Martin\Prepar3d v4", false);
                    if (key != null)
                    {
                        P3D4Path = Convert.ToString(key.GetValue("SetupPath")).Trim();
                        if (!P3D4Path.EndsWith(Path.DirectorySeparatorChar.ToString())) P3D4Path += Path.DirectorySeparatorChar.ToString();

                        key.Close();
                    }
                }
                // Clearing short values here keeps P3D4Avail false when only a separator was
                // produced.
                if (P3D4Path.Length < 2) P3D4Path = "";
            }
            catch (Exception e)
            {
                AddToLog("Exception while getting P3Dv4 path from registry database: " + e.ToString());
            }

            // get P3Dv5 path
            try
            {
                P3D5Path = "";
                key = Registry.CurrentUser;
                // The same two-hive scheme again, for the v5 subkey.
                key = key.OpenSubKey(@"Software\Lockheed Martin\Prepar3d v5", false);
                if (key != null)
                {
                    P3D5Path = Convert.ToString(key.GetValue("AppPath")).Trim();
                    if (!P3D5Path.EndsWith(Path.DirectorySeparatorChar.ToString())) P3D5Path += Path.DirectorySeparatorChar.ToString();

                    key.Close();
                }
                if (P3D5Path.Length < 2)
                {
                    key = Registry.LocalMachine;
                    key = key.OpenSubKey(@"Software\Lockheed Martin\Prepar3d v5", false);
                    if (key != null)
                    {
                        P3D5Path = Convert.ToString(key.GetValue("SetupPath")).Trim();
                        if (!P3D5Path.EndsWith(Path.DirectorySeparatorChar.ToString())) P3D5Path += Path.DirectorySeparatorChar.ToString();

                        key.Close();
                    }
                }
                // A v5 path of 0 or 1 characters is cleared so that P3D5Avail reflects a real
                // folder string.
                if (P3D5Path.Length < 2) P3D5Path = "";
            }
            catch (Exception e)
            {
                AddToLog("Exception while getting P3Dv5 path from registry database: " + e.ToString());
            }

            // get MSFS
            GetMSFSPath(ref MSFSPath, ref MSFSAvail, ref MSFSVersion);

            // get XP10
            try
            {
                XP10Path.Clear();
                // X-Plane 10 installs are listed one folder per line in a text file under the
                // user's LocalApplicationData folder. If the file is absent, the list stays empty
                // and XP10Avail becomes false.
                string xplaneInstalled = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                xplaneInstalled = Path.Combine(xplaneInstalled, "x-plane_install_10.txt");

                if (File.Exists(xplaneInstalled))
                {
                    using (StreamReader sr = new StreamReader(xplaneInstalled))
                    {
                        while (!sr.EndOfStream)
                        {
                            string xplane = sr.ReadLine();

                            // remove last slash
                            xplane = xplane.Trim();
                            // Only one trailing forward slash is removed. Example: "C:/X-Plane 10/
                            // " trims to "C:/X-Plane 10/", loses the slash, and gets the platform
                            // separator, giving "C:/X-Plane 10\".
                            int n = xplane.LastIndexOf("/");
                            if (n != -1 && n == xplane.Length - 1) xplane = xplane.Remove(n);

                            xplane += Path.DirectorySeparatorChar;
                            // A line is kept only if the folder exists and contains X-Plane.exe,
                            // so every entry in XP10Path is a checked install. A folder listed
                            // twice in the file is added twice.
                            if (Directory.Exists(xplane))
                            {
                                if (File.Exists(Path.Combine(xplane, "X-Plane.exe")))
                                {
                                    XP10Path.Add(xplane);
                                }
                            }
                            continue;
                        }
                    }
                }
                else
                {
                    XP10Path.Clear();
                }
            }
            catch (Exception e)
            {
                // Any read or I/O exception stops processing the remaining lines. Entries already
                // added stay in XP10Path.
                AddToLog("Exception while getting X-Plane 10 path: " + e.ToString());
            }

            // get XP11
            try
            {
                XP11Path.Clear();
                string xplaneInstalled = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // XP11 uses the same scheme as XP10 with its own list file. Its paths go only into
                // XP11Path.
                xplaneInstalled = Path.Combine(xplaneInstalled, "x-plane_install_11.txt");
                if (File.Exists(xplaneInstalled))
                {
                    using (StreamReader sr = new StreamReader(xplaneInstalled))
                    {
                        while (!sr.EndOfStream)
                        {
                            string xplane = sr.ReadLine();

                            // remove last slash
                            xplane = xplane.Trim();
                            int n = xplane.LastIndexOf("/");
                            // The same single-trailing-slash removal as for XP10, done before the
                            // platform separator is appended.
                            if (n != -1 && n == xplane.Length - 1) xplane = xplane.Remove(n);

                            xplane += Path.DirectorySeparatorChar;

                            // Only folders that exist and contain X-Plane.exe are recorded, so
                            // XP11Avail below means at least one checked install.
                            if (Directory.Exists(xplane))
                            {
                                if (File.Exists(Path.Combine(xplane, "X-Plane.exe")))
                                {
                                    XP11Path.Add(xplane);
                                }
                            }
                            continue;
                        }
                    }
                }
                else
                {
                    XP11Path.Clear();
                }
            }
            catch (Exception e)
            {
                // A failure here leaves XP11Path with whatever entries were added before the
                // exception.
                AddToLog("Exception while getting X-Plane 11 path: " + e.ToString());
            }

            // continue - FSX, FSX-SE, P3Dv3/v4, X-Plane
            AddToLog("Before trimming FSX path");
            // This second pass handles registry strings that contain an embedded null character.
            // With no null (n == -1) or a null at index 0, it only makes sure a separator ends the
            // path. Otherwise the text from the null onward is discarded and a separator appended.
            if (FSXPath.Length > 1)  // FSX path is valid
            {
                int n = FSXPath.IndexOf('\0');
                if (n <= 0) { if (!FSXPath.EndsWith(Path.DirectorySeparatorChar.ToString())) FSXPath += Path.DirectorySeparatorChar.ToString(); }
                else FSXPath = FSXPath.Substring(0, n - 1) + Path.DirectorySeparatorChar;
            }

            AddToLog("Before trimming FSX-SE path");
            // The same null handling as the FSX pass, applied to the FSX-SE path that may have
            // come from any of its three registry sources.
            if (FSXSEPath.Length > 1)  // FSX-SE path is valid
            {
                int n = FSXSEPath.IndexOf('\0');
                if (n <= 0) { if (!FSXSEPath.EndsWith(Path.DirectorySeparatorChar.ToString())) FSXSEPath += Path.DirectorySeparatorChar.ToString(); }
                else FSXSEPath = FSXSEPath.Substring(0, n - 1) + Path.DirectorySeparatorChar;
            }

            AddToLog("Before trimming P3Dv3 path");
            // The same null handling, applied to the P3Dv3 path.
            if (P3D3Path.Length > 1)  // P3Dv3 path is valid
            {
                int n = P3D3Path.IndexOf('\0');
                if (n <= 0) { if (!P3D3Path.EndsWith(Path.DirectorySeparatorChar.ToString())) P3D3Path += Path.DirectorySeparatorChar.ToString(); }
                else P3D3Path = P3D3Path.Substring(0, n - 1) + Path.DirectorySeparatorChar;
            }

            AddToLog("Before trimming P3Dv4 path");
            // The same null handling, applied to the P3Dv4 path.
            if (P3D4Path.Length > 1)  // P3Dv4 path is valid
            {
                int n = P3D4Path.IndexOf('\0');
                if (n <= 0) { if (!P3D4Path.EndsWith(Path.DirectorySeparatorChar.ToString())) P3D4Path += Path.DirectorySeparatorChar.ToString(); }
                else P3D4Path = P3D4Path.Substring(0, n - 1) + Path.DirectorySeparatorChar;
            }

            AddToLog("Before trimming P3Dv5 path");
            // The same null handling, applied to the P3Dv5 path.
            if (P3D5Path.Length > 1)  // P3Dv5 path is valid
            {
                int n = P3D5Path.IndexOf('\0');
                if (n <= 0) { if (!P3D5Path.EndsWith(Path.DirectorySeparatorChar.ToString())) P3D5Path += Path.DirectorySeparatorChar.ToString(); }
                else P3D5Path = P3D5Path.Substring(0, n - 1) + Path.DirectorySeparatorChar;
            }

            AddToLog("After trimming paths");

            // verify if simulators and add-ons are available
            P3D5Avail = !string.IsNullOrEmpty(P3D5Path);
            // For the registry-based simulators, availability only means a non-empty path string
            // survived. The folder itself is not checked here. For X-Plane, availability is a
            // non-empty list whose entries were already checked for X-Plane.exe.
            P3D4Avail = !string.IsNullOrEmpty(P3D4Path);
            P3D3Avail = !string.IsNullOrEmpty(P3D3Path);
            FSXSEAvail = !string.IsNullOrEmpty(FSXSEPath);
            FSXAvail = !string.IsNullOrEmpty(FSXPath);
            XP10Avail = (XP10Path.Count > 0);
            XP11Avail = (XP11Path.Count > 0);

            // if at least one simulator is available, get versions
            if (P3D5Avail)
            {
                AddToLog("Before retrieving P3Dv5 version");
                // The version comes from FileVersionInfo on Prepar3D.exe in the install folder. If
                // the exe is missing, the version field holds a message instead of a number. If
                // reading throws, for example because FileVersion is null, the exception is
                // swallowed and the previous value stays.
                string path = Path.Combine(P3D5Path, @"Prepar3D.exe");
                if (File.Exists(path))
                {
                    try
                    {
                        fileVersion = FileVersionInfo.GetVersionInfo(path);
                        P3D5Version = fileVersion.FileVersion.ToString();
                        AddToLog("P3Dv5 version retrieved");
                    }
                    catch (Exception) { }
                }
                else
                {
                    P3D5Version = "Prepar3D.exe not found!";
                }

                AddToLog("After retrieving P3Dv5 version");
            }

            if (P3D4Avail)
            {
                AddToLog("Before retrieving P3Dv4 version");
                // The same version read for P3Dv4. The version string is only written on success
                // or on a missing exe.
                string path = Path.Combine(P3D4Path, @"Prepar3D.exe");
                if (File.Exists(path))
                {
                    try
                    {
                        fileVersion = FileVersionInfo.GetVersionInfo(path);
                        P3D4Version = fileVersion.FileVersion.ToString();
                        AddToLog("P3Dv4 version retrieved");
                    }
                    catch (Exception) { }
                }
                else
                {
                    P3D4Version = "Prepar3D.exe not found!";
                }

                AddToLog("After retrieving P3Dv4 version");
            }

            if (P3D3Avail)
            {
                AddToLog("Before retrieving P3Dv3 version");
                // The same version read for P3Dv3, again leaving the old value if FileVersionInfo
                // or ToString throws.
                string path = Path.Combine(P3D3Path, @"Prepar3D.exe");
                if (File.Exists(path))
                {
                    try
                    {
                        fileVersion = FileVersionInfo.GetVersionInfo(path);
                        P3D3Version = fileVersion.FileVersion.ToString();
                        AddToLog("P3Dv3 version retrieved");
                    }
                    catch (Exception) { }
                }
                else
                {
                    P3D3Version = "Prepar3D.exe not found!";
                }

                AddToLog("After retrieving P3Dv3 version");
            }

            if (FSXSEAvail)
            {
                AddToLog("Before retrieving FSX-SE version");
                // FSX-SE has extra log lines between the steps, so a failure can be located in the
                // log by the last message written.
                string path = Path.Combine(FSXSEPath, "FSX.exe");
                if (File.Exists(path)) 
                {
                    try
                    {
                        AddToLog("FSX.exe exists. Getting version info");
                        fileVersion = FileVersionInfo.GetVersionInfo(path);
                        AddToLog("Version info successful. Converting version info to string");
                        FSXSEVersion = fileVersion.FileVersion.ToString();
                        AddToLog("FSX-SE version retrieved");
                    }
                    catch (Exception) { }
                }
                else
                {
                    FSXSEVersion = "FSX.exe not found!";
                }
                AddToLog("After retrieving FSX-SE version");
            }

            if (FSXAvail)
            {
                AddToLog("Before retrieving FSX version");
                // The FSX boxed path also uses FSX.exe. The FSXPath check above ensured a
                // Steam-library folder never lands here.
                string path = Path.Combine(FSXPath, @"FSX.exe");
                if (File.Exists(path))
                {
                    try
                    {
                        fileVersion = FileVersionInfo.GetVersionInfo(path);
                        FSXVersion = fileVersion.FileVersion.ToString();
                        AddToLog("FSX version retrieved");
                    }
                    catch (Exception) { }
                }
                else
                {
                    FSXVersion = "FSX.exe not found!";
                }

                AddToLog("After retrieving FSX version");
            }

            if (XP10Avail)
            {
                AddToLog("Before retrieving X-Plane 10 version");
                // Each recorded path normally adds one XP10Version entry: the file version, or a
                // message when the exe is missing. Nothing is added for a path whose version read
                // throws.
                foreach (string s in XP10Path)
                {
                    string path = Path.Combine(s, @"X-Plane.exe");
                    if (File.Exists(path))
                    {
                        try
                        {
                            fileVersion = FileVersionInfo.GetVersionInfo(path);
                            XP10Version.Add(fileVersion.FileVersion.ToString());
                            AddToLog("X-Plane 10 version retrieved");
                        }
                        catch (Exception) { }
                    }
                    else
                    {
                        XP10Version.Add("X-Plane.exe not found!");
                    }

                    // This log line is written once per path, inside the loop, unlike the single
                    // closing message used for XP11.
                    AddToLog("After retrieving X-Plane 10 version");
                }
            }

            if (XP11Avail)
            {
                AddToLog("Before retrieving X-Plane 11 version");
                // For XP11 the continue statements just end the current iteration early. A path
                // whose version read throws adds no entry to XP11Version.
                foreach (string s in XP11Path)
                {
                    string path = Path.Combine(s, @"X-Plane.exe");
                    if (File.Exists(path))
                    {
                        try
                        {
                            fileVersion = FileVersionInfo.GetVersionInfo(path);
                            XP11Version.Add(fileVersion.FileVersion.ToString());
                            AddToLog("X-Plane 11 version retrieved");
                            continue;
                        }
                        catch (Exception) { continue; }
                    }
                    else
                    {
                        XP11Version.Add("X-Plane.exe not found!");
                    }
                }

                // Written once after all XP11 paths are processed, whether or not any version was
                // read.
                AddToLog("After retrieving X-Plane 11 version");
            }
        }


        /// <summary>
        /// Maps an EPlatform value to the matching Avail flag. The flags default to false, so
        /// before GetFSPaths runs every platform reports unavailable. AFS2 and any unlisted value
        /// always return false.
        /// </summary>
        public static bool IsPlatformAvailable(EPlatform platform)
        {
            switch (platform)
            {
                case EPlatform.MSFS:
                    return MSFSAvail;
                case EPlatform.P3D5:
                    return P3D5Avail;
                case EPlatform.P3D4:
                    return P3D4Avail;
                case EPlatform.P3D3:
                    return P3D3Avail;
                case EPlatform.FSXSE:
                    return FSXSEAvail;
                case EPlatform.FSXSP2:
                    return FSXAvail;
                case EPlatform.XP11:
                    return XP11Avail;
                case EPlatform.XP10:
                    return XP10Avail;
                case EPlatform.AFS2:
                    return false;
                default:
                    return false;
            }
        }


        /// <summary>
        ///     Retrieves the actual physical add-on folder from simulator add-ons folder.
        /// </summary>
        /// <param name="addonName">Reference name of package/add-on configured in simconfig.cfg</param>
        /// <param name="folder">Actual physical folder configured in add-on.xml</param>
        /// <returns>True if add-on folder was retrieved successfully, false if not.</returns>
        public static bool GetP3D4AddonFolder(string addonName, out string folder)
        {
            // checks if folder exists in default Add-ons folder
            // if not, checks if P3Dv4 and fetches add-on actual folder
            string myAddonFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Prepar3D v4 Add-ons", addonName);
            // The out parameter must be assigned on every return path. It stays "" whenever the
            // method returns false.
            folder = "";

            // Lookup order: first the add-on's own folder under the Documents "Prepar3D v4
            // Add-ons" directory. Only if that is absent is add-ons.cfg consulted through
            // GetP3D4AddonFolderCommon.
            if (!Directory.Exists(myAddonFolder))
            {
                // get add-ons folder from add-ons.cfg
                myAddonFolder = GetP3D4AddonFolderCommon(addonName);
                // GetP3D4AddonFolderCommon may return a non-empty path that does not exist, so
                // both emptiness and existence are checked. The message then names the missing
                // folder, or is blank if nothing was found.
                if (string.IsNullOrEmpty(myAddonFolder) || !Directory.Exists(myAddonFolder))
                {
                    ErrorText = $"{myAddonFolder} folder does not exist!";
                    return false;
                }
            }

            // Whichever folder was chosen must contain add-on.xml; without it the method fails
            // with ErrorText set.
            string xmlPath = Path.Combine(myAddonFolder, "add-on.xml");

            if (!File.Exists(xmlPath))
            {
                ErrorText = $"{xmlPath} folder does not exist!";
                return false;
            }

            try
            {
                // The walk covers only top-level SimBase.Document elements, then their
                // AddOn.Component children, then each component's children in document order. It
                // takes the first Path that comes after a Category of SimObjects, Scenery or DLL
                // in the same component.
                XmlDocument reader = new XmlDocument();
                reader.Load(xmlPath);

                bool found = false;
                foreach (XmlNode item in reader.ChildNodes)
                {
                    if (item.NodeType == XmlNodeType.Element && item.Name == "SimBase.Document")
                    {
                        foreach (XmlNode comp in item.ChildNodes)
                        {
                            if (comp.NodeType == XmlNodeType.Element && comp.Name == "AddOn.Component")
                            {
                                // valid is reset per component but not per child. A Path that
                                // comes before a qualifying Category is skipped, while every Path
                                // after one qualifies. Example: Category "Scenery" then Path
                                // "Scenery\A" gives folder "Scenery\A".
                                bool valid = false;
                                foreach (XmlNode item2 in comp.ChildNodes)
                                {
                                    if (item2.NodeType == XmlNodeType.Element && item2.Name == "Category")
                                    {
                                        if (item2.InnerText == "SimObjects" || item2.InnerText == "Scenery" || item2.InnerText == "DLL")
                                        {
                                            valid = true;
                                        }
                                    }

                                    if (item2.NodeType == XmlNodeType.Element && item2.Name == "Path" && valid)
                                    {
                                        folder = item2.InnerText;
                                        found = true;
                                        break;
                                    }
                                }
                            }
                            // found is checked at each loop level, so the first qualifying Path
                            // ends all three loops and later components are ignored.
                            if (found) break;
                        }
                    }
                    if (found) break;
                }

                if (found)
                {
                    // "Flight Simulator X Steam Edition\...
                    if (folder.Contains(":"))
                    {
                        int n = folder.ToLower().IndexOf("content\\");
                        if (n != -1)
                        {
                            folder = folder.Remove(n);
                        }
                    }
                    else
                    {
                        // For a relative Path the result is the add-on folder itself, not the
                        // add-on folder combined with the relative value.
                        folder = myAddonFolder;
                    }
                }
                else
                {
                    // Reached when no component has a qualifying Category followed by a Path,
                    // including an XML file without a SimBase.Document root.
                    ErrorText = $"{xmlPath} has no valid add-on component!";
                    return false;
                }
            }
            catch (Exception)
            {
                // Load and parse exceptions are rethrown unchanged, so a malformed add-on.xml
                // reaches the caller as an exception rather than a false return, and ErrorText is
                // not set.
                throw;
            }

            return true;
        }


        /// <summary>
        ///     Retrieves the actual physical add-on folder from simulator add-ons folder.
        /// </summary>
        /// <param name="addonName">Reference name of package/add-on configured in simconfig.cfg</param>
        /// <returns>Actual physical folder configured in add-ons.cfg</returns>
        private static string GetP3D4AddonFolderCommon(string addonName)
        {
            // P3Dv4: look for C:\ProgramData\Lockheed Martin\Prepar3D v4\add-ons.cfg
            string cd = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // The first pass reads the machine-wide add-ons.cfg under CommonApplicationData and
            // matches a package by an exact, case-sensitive TITLE equal to addonName.
            string cfg = Path.Combine(cd, @"Lockheed Martin\Prepar3D v4", "add-ons.cfg");
            string folder = "";

            IniFiles.IniFile ini = new IniFiles.IniFile(cfg);
            // Sections Package.0 to Package.99 are each probed independently, so gaps in the
            // numbering are fine, but packages numbered 100 or higher are never seen.
            for (int n = 0; n < 100; n++)
            {
                string packageHeader = $"Package.{n}";
                string title = ini.GetStringValue(packageHeader, "TITLE", "");
                // On a TITLE match the loop stops only if PATH exists on disk. Otherwise folder
                // keeps that PATH and the search goes on, so the last matching non-existent PATH
                // can be returned.
                if (!string.IsNullOrEmpty(title) && title == addonName)    // match found
                {
                    folder = ini.GetStringValue(packageHeader, "PATH", "");  // find folder by name
                    if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
                    {
                        break;
                    }
                }
            }

            // Any non-empty result from the first pass is returned even if the folder is missing;
            // the caller's Directory.Exists check handles that case.
            if (!string.IsNullOrEmpty(folder)) return folder;

            // look for folder in user local config
            cd = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // The second pass reads the per-user add-ons.cfg under roaming ApplicationData. Here a
            // package matches when its PATH contains addonName anywhere. Example: "Foo" matches
            // "D:\Addons\FooBar".
            cfg = Path.Combine(cd, $@"Lockheed Martin\Prepar3D v4", "add-ons.cfg");
            ini = new IniFiles.IniFile(cfg);

            for (int n = 0; n < 100; n++)
            {
                string packageHeader = $"Package.{n}";
                string path = ini.GetStringValue(packageHeader, "PATH", "");
                // The substring test is case-sensitive. Entries whose PATH does not exist still
                // replace folder, and only an existing one stops the loop.
                if (!string.IsNullOrEmpty(path) && path.Contains(addonName))
                {
                    folder = path;

                    if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
                    {
                        break;
                    }
                }
            }

            // Returns "" when neither file has a matching package, which GetP3D4AddonFolder turns
            // into a false return.
            return folder;
        }


        /// <summary>
        ///     Retrieves the actual physical add-on folder from simulator add-ons folder.
        /// </summary>
        /// <param name="addonName">Reference name of package/add-on configured in simconfig.cfg</param>
        /// <param name="folder">Actual physical folder configured in add-on.xml</param>
        /// <returns>True if successful, false if the xml file was not found or with invalid content.</returns>
        public static bool GetP3D5AddonFolder(string addonName, out string folder)
        {
            // checks if folder exists in default Add-ons folder
            // if not, checks if P3Dv5 and fetches add-on actual folder
            string myAddonFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Prepar3D v5 Add-ons", addonName);
            // This method follows GetP3D4AddonFolder step for step with v5 folder names, so a
            // change to either usually belongs in both.
            folder = "";

            // The Documents "Prepar3D v5 Add-ons" folder is checked first; add-ons.cfg is used
            // only when it is absent.
            if (!Directory.Exists(myAddonFolder))
            {
                // get add-ons folder from add-ons.cfg
                myAddonFolder = GetP3D5AddonFolderCommon(addonName);
                // Both checks are needed because the common lookup can return a configured path
                // that has since been removed.
                if (string.IsNullOrEmpty(myAddonFolder) || !Directory.Exists(myAddonFolder))
                {
                    ErrorText = $"{myAddonFolder} folder does not exist!";
                    return false;
                }
            }

            string xmlPath = Path.Combine(myAddonFolder, "add-on.xml");

            // A missing add-on.xml fails with ErrorText set and folder left as "".
            if (!File.Exists(xmlPath))
            {
                ErrorText = $"{xmlPath} folder does not exist!";
                return false;
            }

            try
            {
                XmlDocument reader = new XmlDocument();
                reader.Load(xmlPath);

                // The same three-level walk as in the v4 method: the first Path after a qualifying
                // Category in any AddOn.Component under a top-level SimBase.Document.
                bool found = false;
                foreach (XmlNode item in reader.ChildNodes)
                {
                    if (item.NodeType == XmlNodeType.Element && item.Name == "SimBase.Document")
                    {
                        foreach (XmlNode comp in item.ChildNodes)
                        {
                            if (comp.NodeType == XmlNodeType.Element && comp.Name == "AddOn.Component")
                            {
                                bool valid = false;
                                foreach (XmlNode item2 in comp.ChildNodes)
                                {
                                    if (item2.NodeType == XmlNodeType.Element && item2.Name == "Category")
                                    {
                                        if (item2.InnerText == "SimObjects" || item2.InnerText == "Scenery" || item2.InnerText == "DLL")
                                        {
                                            valid = true;
                                        }
                                    }

                                    if (item2.NodeType == XmlNodeType.Element && item2.Name == "Path" && valid)
                                    {
                                        folder = item2.InnerText;
                                        found = true;
                                        break;
                                    }
                                }
                            }
                            if (found) break;
                        }
                    }
                    if (found) break;
                }

                if (found)
                {
                    // "Flight Simulator X Steam Edition\...
                    if (folder.Contains(":"))
                    {
                        int n = folder.ToLower().IndexOf("content\\");
                        if (n != -1)
                        {
                            folder = folder.Remove(n);
                        }
                    }
                    else
                    {
                        folder = myAddonFolder;
                    }
                }
                else
                {
                    ErrorText = $"{xmlPath} has no valid add-on component!";
                    return false;
                }
            }
            catch (Exception)
            {
                // As in the v4 method, XML load failures propagate to the caller instead of
                // setting ErrorText.
                throw;
            }

            return true;
        }


        /// <summary>
        ///     Retrieves the actual physical add-on folder from simulator add-ons folder.
        /// </summary>
        /// <param name="addonName">Reference name of package/add-on configured in simconfig.cfg</param>
        /// <returns>Actual physical folder configured in add-ons.cfg</returns>
        private static string GetP3D5AddonFolderCommon(string addonName)
        {
            // P3Dv5: look for C:\ProgramData\Lockheed Martin\Prepar3D v5\add-ons.cfg
            string cd = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // The first pass uses the machine-wide v5 add-ons.cfg, with the same Package.0 to
            // Package.99 probing and exact TITLE match.
            string cfg = Path.Combine(cd, @"Lockheed Martin\Prepar3D v5", "add-ons.cfg");
            string folder = "";

            IniFiles.IniFile ini = new IniFiles.IniFile(cfg);
            for (int n = 0; n < 100; n++)
            {
                string packageHeader = $"Package.{n}";
                string title = ini.GetStringValue(packageHeader, "TITLE", "");
                if (!string.IsNullOrEmpty(title) && title == addonName)    // match found
                {
                    folder = ini.GetStringValue(packageHeader, "PATH", "");  // find folder by name
                    if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
                    {
                        break;
                    }
                }
            }

            // A non-empty value from the first pass is returned without trying the per-user file,
            // even if that folder is missing.
            if (!string.IsNullOrEmpty(folder)) return folder;

            // look for folder in user local config
            cd = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // The per-user v5 file is matched by PATH containing addonName, as in the v4 method.
            cfg = Path.Combine(cd, $@"Lockheed Martin\Prepar3D v5", "add-ons.cfg");
            ini = new IniFiles.IniFile(cfg);

            for (int n = 0; n < 100; n++)
            {
                string packageHeader = $"Package.{n}";
                string path = ini.GetStringValue(packageHeader, "PATH", "");
                if (!string.IsNullOrEmpty(path) && path.Contains(addonName))
                {
                    folder = path;

                    if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
                    {
                        break;
                    }
                }
            }

            // "" means no package matched in either file.
            return folder;
        }

        #endregion


        #region Logging


        /// <summary>
        ///       Logs an event message in the log file.
        /// </summary>
        /// <param name="text">Message to be written in the log file.</param>
        private static void AddToLog(string text)
        {
            // The log file is opened in append mode and closed for each message, so every line is
            // on disk before the next step runs. Each call pays the cost of reopening the file.
            using (StreamWriter sw = new StreamWriter(GetDiskLogName(), true))
            {
                sw.WriteLine(text);
                sw.Flush();
            }
        }


        /// <summary>
        ///     Gets the file name for the log file.
        /// </summary>
        /// <returns>Log file name.</returns>
        private static string GetDiskLogName()
        {
            // The log folder sits under the user's Documents folder and is created on first use.
            // If creation fails, "" is returned instead of a file name.
            string logFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"Telrebex\AlviTra\Logs");
            if (!Directory.Exists(logFolder))
            {
                try
                {
                    Directory.CreateDirectory(logFolder);
                }
                catch (Exception) { return ""; }
            }

            // All messages from this class go to this single file name, appended across runs.
            return Path.Combine(logFolder, "AlviTra_App_Log.txt");
        }

        #endregion

        #region MSFS Paths

        /// <summary>
        ///     Retrieves the paths where MS Store and MSFS are installed.
        /// </summary>
        public static bool GetMSFSPath(ref string MSFSPath, ref bool MSFSAvail, ref string MSFSVersion)
        {
            // The store layout is tried first and Steam only when the store lookup returns false.
            // A store config that yields a missing content folder still returns true, so Steam is
            // not tried in that case.
            bool success = GetMSFSStorePath(ref MSFSPath, ref MSFSAvail, ref MSFSVersion);
            if (!success)
            {
                success = GetMSFSSteamPath(ref MSFSPath, ref MSFSAvail, ref MSFSVersion);
            }

            return success;
        }

        /// <summary>
        ///     Retrieves the paths where MS Store and MSFS are installed.
        /// </summary>
        public static bool GetMSFSStorePath(ref string MSFSPath, ref bool MSFSAvail, ref string MSFSVersion)
        {
            // ErrorText is cleared because GetContentFolder signals a read failure only by setting
            // it. A stale message from an earlier call would otherwise make the check below fail.
            ErrorText = "";

            // C:\Users\<user>\AppData\Local
            const Environment.SpecialFolder localAppData = Environment.SpecialFolder.LocalApplicationData;
            string folder = Environment.GetFolderPath(localAppData);

            // UserCfg.opt is looked for in two package folders under
            // LocalApplicationData\Packages, in this order. If neither has the file, the method
            // returns false and leaves the ref arguments untouched.
            string configFile = Path.Combine(folder, @"Packages", @"Microsoft.FlightSimulator_8wekyb3d8bbwe", @"LocalCache", @"UserCfg.opt");
            if (!File.Exists(configFile))
            {
                configFile = Path.Combine(folder, @"Packages", @"Microsoft.KHAlpha_8wekyb3d8bbwe", @"LocalCache", @"UserCfg.opt");
                if (!File.Exists(configFile)) return false;
            } 

            MSFSPath = GetContentFolder(configFile);
            // A read failure returns false with ErrorText set. A file that lacks
            // InstalledPackagesPath returns "" with no error, so the method continues with an
            // empty path.
            if (!string.IsNullOrEmpty(ErrorText)) return false;

            // Availability requires the parsed folder to exist. An empty path makes
            // Directory.Exists return false, so MSFSAvail is false while the method still returns
            // true.
            MSFSAvail = Directory.Exists(MSFSPath);
            MSFSVersion = "n/a";  // the store version does not expose an executable version
            MSFSSteam = false;

            return true;
        }

        /// <summary>
        ///     Retrieves the paths where MSFS Steam is installed.
        /// </summary>
        public static bool GetMSFSSteamPath(ref string MSFSPath, ref bool MSFSAvail, ref string MSFSVersion)
        {
            ErrorText = "";
            // The Steam build keeps UserCfg.opt under roaming ApplicationData rather than in a
            // package folder.
            string configFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Microsoft Flight Simulator", @"UserCfg.opt");
            if (!File.Exists(configFile)) return false;

            MSFSPath = GetContentFolder(configFile);
            if (!string.IsNullOrEmpty(ErrorText)) return false;

            MSFSAvail = Directory.Exists(MSFSPath);
            // The version comes from the executable found through the Steam libraries and is ""
            // when Steam or the exe cannot be located.
            MSFSVersion = GetMSFSSteamVersion();
            MSFSSteam = true;

            return true;
        }


        /// <summary>
        ///     Retrieves the version of MSFS Steam, if available.
        /// </summary>
        /// <returns>Version of MSFS Steam, if available.</returns>
        private static string GetMSFSSteamVersion()
        {
            string steamFolder = "";

            // get steam binary path
            RegistryKey key = Registry.LocalMachine;
            // Steam's install folder is read from the 32-bit registry view first, then the native
            // view. If neither key exists, "" is returned and no library is searched.
            key = key.OpenSubKey(@"Software\Wow6432Node\Valve\Steam", false);
            if (key != null)
            {
                // The separator is appended so the folder can serve as the first library root in
                // ParseSteamLibraries.
                steamFolder = Convert.ToString(key.GetValue("InstallPath")).Trim();
                if (!steamFolder.EndsWith(Path.DirectorySeparatorChar.ToString())) steamFolder += Path.DirectorySeparatorChar.ToString();

                key.Close();
            }
            else
            {
                key = Registry.LocalMachine;
                key = key.OpenSubKey(@"Software\Valve\Steam", false);
                if (key != null)
                {
                    steamFolder = Convert.ToString(key.GetValue("InstallPath")).Trim();
                    if (!steamFolder.EndsWith(Path.DirectorySeparatorChar.ToString())) steamFolder += Path.DirectorySeparatorChar.ToString();

                    key.Close();
                }
                else
                {
                    return "";
                }
            }

            string msfsVersion = "";
            List<string> libraryPaths = new List<string>();

            // parse library folders config to find the correct path, as there may be more than the default installation folder
            ParseSteamLibraries(steamFolder, ref libraryPaths);

            // The Steam install folder is always the first entry, so it is searched before the
            // extra libraries from libraryfolders.vdf. The first library that holds the executable
            // wins.
            if (libraryPaths.Count > 0)
            {
                foreach (string path in libraryPaths)
                {
                    string steamAppsFolder = Path.Combine(path, @"steamapps", @"common");
                    if (Directory.Exists(steamAppsFolder))
                    {
                        // Two folder names are tried under each library's steamapps\common, in
                        // order; only the first one found in a library is used.
                        string fsExe = Path.Combine(steamAppsFolder, @"Microsoft Flight Simulator", @"FlightSimulator.exe");
                        if (File.Exists(fsExe))
                        {
                            // Exceptions from reading the version are not caught in this method
                            // and reach the caller.
                            msfsVersion = FileVersionInfo.GetVersionInfo(fsExe).FileVersion.ToString();
                            break;
                        }
                        else
                        {
                            fsExe = Path.Combine(steamAppsFolder, @"Chucky", @"FlightSimulator.exe");
                            if (File.Exists(fsExe))
                            {
                                msfsVersion = FileVersionInfo.GetVersionInfo(fsExe).FileVersion.ToString();
                                msfsVersion = msfsVersion.Replace(',', '.');
                                break;
                            }
                        }
                    }
                }
            }

            // "" is returned when no library contains either executable.
            return msfsVersion;
        }


        /// <summary>
        ///     Collects the Steam library folders: the installation folder and those listed in libraryfolders.vdf.
        /// </summary>
        /// <returns>Always true.</returns>
        private static bool ParseSteamLibraries(string steamPath, ref List<string> libraries)
        {
            // The list is cleared first so the result holds only this call's libraries. An empty
            // Steam path leaves it empty.
            libraries.Clear();
            if (string.IsNullOrEmpty(steamPath)) return true;

            // add library path from installation path
            libraries.Add(steamPath);

            // and find  more library paths by parsing the library folders config file
            string libraryFile = Path.Combine(steamPath, @"steamapps\libraryfolders.vdf");
            // Only lines starting with a quote are examined. Each line's first quoted token is its
            // key, and only keys that parse as integers are treated as library entries.
            if (!string.IsNullOrEmpty(libraryFile) && File.Exists(libraryFile))
            {
                using (StreamReader sr = new StreamReader(libraryFile))
                {
                    while (!sr.EndOfStream)
                    {
                        string line = sr.ReadLine().Trim();
                        if (line.StartsWith("\""))
                        {
                            line = line.Remove(0, 1);
                            // n is the index of the closing quote after the first one has been
                            // removed. Example: "1"  "D:\\Lib" gives key "1" and leaves "D:\\Lib"
                            // (still quoted) as the rest.
                            int n = line.IndexOf("\"");
                            if (n != -1)
                            {
                                // get key, check if it is a valid library path
                                string key = line.Substring(0, n);
                                int lpn = 0;
                                // Non-numeric keys such as "path" or "label" are skipped, so only
                                // numbered entries add libraries.
                                if (int.TryParse(key, out lpn))
                                {
                                    // get actual path
                                    line = line.Remove(0, n + 1).Trim();

                                    // One leading and one trailing quote are stripped, so
                                    // "D:\\Lib" becomes D:\\Lib. Escaped backslashes stay doubled.
                                    // A numeric key with no value on the same line adds an empty
                                    // entry.
                                    if (line.StartsWith("\"")) line = line.Remove(0, 1);
                                    if (line.EndsWith("\"")) line = line.Remove(line.Length - 1, 1);
                                    line = line.Trim();

                                    libraries.Add(line);
                                }
                            }
                        }
                    }
                }
            }

            // The return value carries no information; results are delivered only through the
            // libraries list.
            return true;
        }


        /// <summary>
        ///     Retrieves the actual physical add-on folder from simulator config file.
        /// </summary>
        /// <param name="path">UserCfg.opt file name (includes path).</param>
        /// <returns>Actual physical folder configured for MSFS.</returns>
        private static string GetContentFolder(string path)
        {
            // Reads the whole UserCfg.opt into memory. A read error sets ErrorText and returns "",
            // and ErrorText is the only way callers can tell a read failure from a missing key.
            string content = "";
            try
            {
                using (StreamReader sr = new StreamReader(path))
                {
                    content = sr.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                ErrorText = $"MSFS UserCfg.opt could not be read!{Environment.NewLine}{ex.ToString()}";
                return "";
            }

            // The key text includes its trailing space, and the extra +1 skips the opening quote.
            // Example: in `InstalledPackagesPath "D:\MSFS"`, n lands on the D after the
            // 22-character key and the quote.
            string keyInstallPackages = $"InstalledPackagesPath ";
            int n = content.IndexOf(keyInstallPackages);
            // A file without the key yields "" while ErrorText stays empty, which callers treat as
            // a successful read of an empty path.
            if (n == -1) return "";
            n += keyInstallPackages.Length + 1;

            content = content.Remove(0, n);
            // Everything from the first newline onward is dropped. Then a trailing carriage return
            // and the closing quote are trimmed, so `D:\MSFS"\r` becomes `D:\MSFS`.
            n = content.IndexOf('\n');
            if (n != -1) content = content.Substring(0, n);

            return content.TrimEnd('\r', '"');
        }

        #endregion

        #endregion
    }

    #endregion
}
