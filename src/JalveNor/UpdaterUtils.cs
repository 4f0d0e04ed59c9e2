/*
 * Shared helpers for an installer: enums naming target platforms, destination folders and actions,
 * error and confirmation dialogs, and the mapping from a destination plus platform to a concrete
 * folder. A textual destination goes through StringToDest to an EDestination. GetDestFolder then
 * combines it with the platform, an add-on folder and the XP10/XP11 path indexes. It builds a path
 * either from the user's special folders or from SimUtils paths read through GetPlatformFolder.
 * PlatFormPath reports the same SimUtils data together with an availability flag. The Is*
 * predicates group EPlatform values into the families these switches test.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace JalveNor
{
    public enum EPlatform
    {
        /// <summary>
        /// Unknown has no case of its own: PlatFormPath gives it the MSFS result through default,
        /// and GetPlatformFolder returns "" for it.
        /// </summary>
        MSFS = 0, P3D5 = 1, P3D4 = 2, P3D3 = 3, FSXSE = 4, FSXSP2 = 5, XP11 = 6, XP10 = 7, AFS2 = 8, Unknown = 9
    }



    public enum EDestination
    {
        /// <summary>
        /// Undefined is what StringToDest returns for unknown text, and GetDestFolder answers false
        /// with an empty folder for it.
        /// </summary>
        Undefined = 0, Docs = 1, DocsTelrebex = 2, DocsSimAddons = 3, DocsSimFiles = 4, AddonMain = 5, SimMain = 6, SimEcoSystem = 7, SimTelrebex = 8,
        SimSimObjects = 9, SimGauges = 10, SimEffects = 11, SimAirplanes = 12, SimRotorcraft = 13, SimAvatars = 14, AppDataRoaming = 15,
        AppDataLocal = 16, ProgramData = 17, Temp = 18
    }



    public enum EFileAction
    {
        Add = 0, Remove = 1, RemoveFolder = 2, Execute = 3
    }



    public enum EFontsAction
    {
        Add = 0
    }

    
    
    static public class UpdaterUtils
    {
        static public void ShowError(string msg)
        {
            MessageBox.Show(msg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        static public void ShowError(string msg, Exception ex)
        {
            // Argument 1 is repeated, so the text is the message, an empty line, then the full
            // exception text.
            MessageBox.Show(string.Format("{0}{1}{1}{2}", msg, Environment.NewLine, ex.ToString()), "Error",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        static public bool Confirm(string msg)
        {
            // True only when the user picks Yes.
            return MessageBox.Show(msg, "Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }



        //get Avail and Path from simulator
        //---------------------------------
        static public bool PlatFormPath(EPlatform platform, int xp10index, int xp11index, out string path)
        {
            switch (platform)
            {
                // default shares the MSFS branch, so Unknown and any int cast to EPlatform outside
                // the named values also return the MSFS path and flag.
                case EPlatform.MSFS:
                default:
                    path = SimUtils.MSFSPath;
                    return SimUtils.MSFSAvail;
                case EPlatform.P3D5:
                    path = SimUtils.P3D5Path;
                    return SimUtils.P3D5Avail;
                case EPlatform.P3D4:
                    path = SimUtils.P3D4Path;
                    return SimUtils.P3D4Avail;
                case EPlatform.P3D3:
                    path = SimUtils.P3D3Path;
                    return SimUtils.P3D3Avail;
                case EPlatform.FSXSE:
                    path = SimUtils.FSXSEPath;
                    return SimUtils.FSXSEAvail;
                case EPlatform.FSXSP2:
                    path = SimUtils.FSXPath;
                    return SimUtils.FSXAvail;
                case EPlatform.XP11:
                    // The path list is indexed only when available, and an index outside it
                    // throws.
                    path = SimUtils.XP11Avail ? SimUtils.XP11Path[xp11index] : "";
                    return SimUtils.XP11Avail;
                case EPlatform.XP10:
                    path = SimUtils.XP10Avail ? SimUtils.XP10Path[xp10index] : "";
                    return SimUtils.XP10Avail;
                case EPlatform.AFS2:
                    path = "";
                    return false;
            }
        }



        //get folder location from parameters
        //-----------------------------------
        static public bool GetDestFolder(EDestination dest, EPlatform platform, string addonFolder, int xp10index, int xp11index, out string folder)
        {
            //common folders
            //---------------
            string DocsFolder = AddSep(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            // Every special folder gets a trailing separator, so the Docs-based cases below can
            // append a child name with plain string concatenation.
            string RoamingFolder = AddSep(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            string LocalFolder = AddSep(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            string ProgDataFolder = AddSep(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            // Preset so that any case which leaves without assigning still hands back an empty
            // folder.
            folder = "";

            //evaluate destination
            //-------------------
            switch (dest)
            {
                case EDestination.Docs:
                    folder = DocsFolder;
                    return true;
                case EDestination.DocsTelrebex:
                    folder = AddSep(DocsFolder + "Telrebex");
                    return true;
                case EDestination.DocsSimAddons:
                    // Only the three P3D values get a folder. Any other platform leaves folder
                    // empty, and the case returns false.
                    if (IsP3D5(platform))
                        folder = AddSep(DocsFolder + "Prepar3D v5 Add-ons");
                    else if (IsP3D4(platform))
                        folder = AddSep(DocsFolder + "Prepar3D v4 Add-ons");
                    else if (IsP3D3(platform))
                        folder = AddSep(DocsFolder + "Prepar3D v3 Add-ons");
                    return !string.IsNullOrEmpty(folder);

                case EDestination.DocsSimFiles:
                    // Same pattern as DocsSimAddons, with the FSX family added.
                    if (IsP3D5(platform))
                        folder = AddSep(DocsFolder + "Prepar3D v5 Files");
                    else if (IsP3D4(platform))
                        folder = AddSep(DocsFolder + "Prepar3D v4 Files");
                    else if (IsP3D3(platform))
                        folder = AddSep(DocsFolder + "Prepar3D v3 Files");
                    else if (IsFSX(platform))
                        folder = AddSep(DocsFolder + "Flight Simulator X Files");
                    return !string.IsNullOrEmpty(folder);

                case EDestination.SimMain:
                    // The only case that forwards the XP indexes. The other simulator-based cases
                    // exclude XP platforms, so the default index 0 never matters for them.
                    folder = GetPlatformFolder(platform, "", xp10index, xp11index);
                    return !string.IsNullOrEmpty(folder);

                case EDestination.SimEcoSystem:
                    // P3D platforms get the Ecosystem subfolder of the simulator root, while FSX
                    // uses the root itself.
                    if (IsP3D(platform))
                        folder = Path.Combine(GetPlatformFolder(platform, ""), "Ecosystem");
                    else if (IsFSX(platform))
                        folder = GetPlatformFolder(platform, "");
                    return !string.IsNullOrEmpty(folder);

                case EDestination.SimTelrebex:
                    // P3D puts this folder inside Ecosystem, and FSX puts it directly in the
                    // simulator root.
                    if (IsP3D(platform))
                        folder = Path.Combine(GetPlatformFolder(platform, ""), "Ecosystem", "Telrebex");
                    else if (IsFSX(platform))
                        folder = Path.Combine(GetPlatformFolder(platform, ""), "Telrebex");
                    return !string.IsNullOrEmpty(folder);

                case EDestination.AddonMain:
                    // For P3D, a non-empty addonFolder is returned unchanged as the add-on root.
                    // FSX ignores it, and MSFS places it under Community: MSFS with addonFolder
                    // "pkg" gives MSFSPath\Community\pkg.
                    if (IsP3DorFSX(platform)|| IsMSFS(platform))
                        folder = GetPlatformFolder(platform, addonFolder);
                    return !string.IsNullOrEmpty(folder);

                case EDestination.SimSimObjects:
                    // These folders sit under the add-on root from GetPlatformFolder. Unlike the
                    // Docs-based results, they carry no trailing separator.
                    if (IsP3DorFSX(platform) || IsMSFS(platform))
                        folder = Path.Combine(GetPlatformFolder(platform, addonFolder), "SimObjects");
                    return !string.IsNullOrEmpty(folder);

                case EDestination.SimGauges:
                    if (IsP3DorFSX(platform) || IsMSFS(platform))
                        folder = Path.Combine(GetPlatformFolder(platform, addonFolder), "Gauges");
                    return !string.IsNullOrEmpty(folder);

                case EDestination.SimEffects:
                    if (IsP3DorFSX(platform) || IsMSFS(platform))
                        folder = Path.Combine(GetPlatformFolder(platform, addonFolder), "Effects"); ;
                    return !string.IsNullOrEmpty(folder);

                case EDestination.SimAirplanes:
                    if (IsP3DorFSX(platform) || IsMSFS(platform))
                        folder = Path.Combine(GetPlatformFolder(platform, addonFolder), "SimObjects", "Airplanes");
                    return !string.IsNullOrEmpty(folder);

                case EDestination.SimRotorcraft:
                    if (IsP3DorFSX(platform) || IsMSFS(platform))
                        folder = Path.Combine(GetPlatformFolder(platform, addonFolder), "SimObjects", "Rotorcraft");
                    return !string.IsNullOrEmpty(folder);

                case EDestination.SimAvatars:
                    if (IsP3DorFSX(platform) || IsMSFS(platform))
                        folder = Path.Combine(GetPlatformFolder(platform, addonFolder), "SimObjects", "Avatars");
                    return !string.IsNullOrEmpty(folder);

                case EDestination.AppDataRoaming:
                    // The AppData, ProgramData and Temp cases do not depend on the platform, so
                    // they also succeed for XP or AFS2.
                    folder = RoamingFolder;
                    return !string.IsNullOrEmpty(folder);

                case EDestination.AppDataLocal:
                    folder = LocalFolder;
                    return !string.IsNullOrEmpty(folder);

                case EDestination.ProgramData:
                    folder = ProgDataFolder;
                    return !string.IsNullOrEmpty(folder);

                case EDestination.Temp:
                    // GetTempPath normally already ends with a separator, and AddSep then returns
                    // it unchanged.
                    folder = AddSep(Path.GetTempPath());
                    return !string.IsNullOrEmpty(folder);
            }
            // Reached for Undefined or any value outside the switch.
            return false;
        }

        //get platformfolder
        //------------------
        static private string GetPlatformFolder(EPlatform platform, string addonFolder, int xp10index = 0, int xp11index = 0)
        {
            switch (platform)
            {
                case EPlatform.MSFS:
                    // Path.Combine throws on a null or invalid-character argument. That is turned
                    // into "", so the caller reports the destination as unavailable.
                    try
                    {
                        return Path.Combine(SimUtils.MSFSPath, "Community", addonFolder);
                    }
                    catch (Exception)
                    {
                        return "";
                    }
                case EPlatform.P3D5:
                    // A non-empty addonFolder replaces the simulator path entirely rather than
                    // being joined to it.
                    return string.IsNullOrEmpty(addonFolder)? SimUtils.P3D5Path : addonFolder;
                case EPlatform.P3D4:
                    return string.IsNullOrEmpty(addonFolder) ? SimUtils.P3D4Path : addonFolder;
                case EPlatform.P3D3:
                    return string.IsNullOrEmpty(addonFolder) ? SimUtils.P3D3Path : addonFolder;
                case EPlatform.FSXSE:
                    // FSX values ignore addonFolder.
                    return SimUtils.FSXSEPath;
                case EPlatform.FSXSP2:
                    return SimUtils.FSXPath;
                case EPlatform.XP11:
                    // The index defaults to 0 when the caller omits it.
                    if (!SimUtils.XP11Avail)
                        return "";
                    return SimUtils.XP11Path[xp11index];
                case EPlatform.XP10:
                    if (!SimUtils.XP10Avail)
                        return "";
                    return SimUtils.XP10Path[xp10index];
                // AFS2 has no folder, matching PlatFormPath, which reports it unavailable.
                case EPlatform.AFS2:
                    return "";
            }
            return "";
        }

        //Make sure string is terminated with separator
        //--------------------------------------------
        static private string AddSep(string path)
        {
            string sep = Path.DirectorySeparatorChar.ToString();

            // Example: C:\Temp becomes C:\Temp\, while C:\Temp\ is returned unchanged; an empty
            // string becomes just the separator.
            if (path.EndsWith(sep))
                return path;
            return path + sep;
        }



        //destination string to enum
        //=========================
        static public EDestination StringToDest(String dst)
        {
            // ToLower makes the matching case-insensitive, and a null argument throws here.
            switch (dst.ToLower())
            {
                case "docs":
                    return EDestination.Docs;
                case "docstelrebex":
                // Accepted as a second spelling that maps to the same DocsTelrebex value; "simas"
                // below works the same way for SimTelrebex.
                case "docsas":
                    return EDestination.DocsTelrebex;
                case "docssimaddons":
                    return EDestination.DocsSimAddons;
                case "docssimfiles":
                    return EDestination.DocsSimFiles;
                case "simmain":
                    return EDestination.SimMain;
                case "addonmain":
                    return EDestination.AddonMain;
                case "simecosystem":
                    return EDestination.SimEcoSystem;
                case "simtelrebex":
                case "simas":
                    return EDestination.SimTelrebex;
                case "simsimobjects":
                    return EDestination.SimSimObjects;
                case "simgauges":
                    return EDestination.SimGauges;
                case "simeffects":
                    return EDestination.SimEffects;
                case "simairplanes":
                    return EDestination.SimAirplanes;
                case "simrotorcraft":
                    return EDestination.SimRotorcraft;
                case "simavatars":
                    return EDestination.SimAvatars;
                case "appdataroaming":
                    return EDestination.AppDataRoaming;
                case "appdatalocal":
                    return EDestination.AppDataLocal;
                case "programdata":
                    return EDestination.ProgramData;
                case "temp":
                    return EDestination.Temp;
            }
            return EDestination.Undefined;
        }



        //Simulator checks
        //================
        static public bool IsMSFS(EPlatform platform)
        {
            return platform == EPlatform.MSFS;
        }

        static public bool IsP3D5(EPlatform platform)
        {
            return platform == EPlatform.P3D5;
        }

        static public bool IsP3D4(EPlatform platform)
        {
            return platform == EPlatform.P3D4;
        }

        static public bool IsP3D3(EPlatform platform)
        {
            return platform == EPlatform.P3D3;
        }

        /// <summary>
        /// Private, so outside callers use the single-version checks or IsP3DorFSX.
        /// </summary>
        static private bool IsP3D(EPlatform platform)
        {
            return IsP3D5(platform) || IsP3D4(platform) || IsP3D3(platform);
        }

        static public bool IsFSXSE(EPlatform platform)
        {
            return platform == EPlatform.FSXSE;
        }

        static public bool IsFSXSP2(EPlatform platform)
        {
            return platform == EPlatform.FSXSP2;
        }

        static public bool IsFSX(EPlatform platform)
        {
            return IsFSXSE(platform) || IsFSXSP2(platform);
        }

        /// <summary>
        /// Groups the five P3D and FSX values that most GetDestFolder cases accept alongside MSFS.
        /// </summary>
        static public bool IsP3DorFSX(EPlatform platform)
        {
            return IsP3D(platform) || IsFSX(platform);
        }

        static public bool IsXP11(EPlatform platform)
        {
            return platform == EPlatform.XP11;
        }

        static public bool IsXP10(EPlatform platform)
        {
            return platform == EPlatform.XP10;
        }

        static public bool IsXP(EPlatform platform)
        {
            return IsXP11(platform) || IsXP10(platform);
        }

        static public bool IsAFS2(EPlatform platform)
        {
            return platform == EPlatform.AFS2;
        }



        //Temp file & folder
        //==================
        static public string GetTempFile()
        {
            // GetTempFileName already returns a full path and creates an empty file there.
            // Path.Combine returns that rooted second argument unchanged.
            return Path.Combine(Path.GetTempPath(), Path.GetTempFileName());
        }

        static public string GetTempFolder()
        {
            // Only a name is generated and no folder is created, so the caller must create it
            // before use.
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        }
    }
}
