/*
 * Copies the numbered fltsim sections of an aircraft configuration file into a backup INI file,
 * and later merges them back. SaveLiveries rebuilds the backup from scratch. RestoreLiveries walks
 * the backup and appends each section whose title is not already in the target, placing it at the
 * slot chosen by FindNextFreeIndex. Both read whole sections through IniFile and write one
 * name/value pair at a time. Both report failure by returning false with the reason in the shared
 * ErrorText.
 */
using System.IO;
using IniFiles;

namespace AircraftCfgLib
{
    public static class AircraftConfig
    {
        /// <summary>
        /// Upper bound on the indices scanned, so sections fltsim.0 through fltsim.255 are visited.
        /// FindNextFreeIndex returns this value to mean that no slot is free.
        /// </summary>
        private const int maxIdx = 256;

        /// <summary>
        /// Shared by both public methods and written only on failure. It holds the last error and
        /// is not cleared by a later success.
        /// </summary>
        public static string ErrorText = "";

        //--------------------------------------------------------------------------------

        public static bool SaveLiveries(string acftcfg, string acftbak)
        {
            //Note: .Net ini functions will cost us our comments, so do manually

            IniFile iniold = new IniFile(acftcfg);
            IniFile inibak = new IniFile(acftbak);

            string[] line;

            try
            {
                // Deleting first means the backup holds only what this run copies, so sections
                // from an earlier save do not linger.
                File.Delete(acftbak);

                // Every index below maxIdx is visited, so numbering gaps are bridged: fltsim.0 and
                // fltsim.2 with no fltsim.1 are both copied under their own numbers.
                for (int i = 0; i < maxIdx; i++)
                {
                    line = iniold.GetSection("fltsim." + i.ToString());
                    if (line.Length != 0)
                    {
                        foreach (string str in line)
                        {
                            // Splits at the first '=' so a value containing '=' survives:
                            // "title=A=B" gives p=5, name "title" and value "A=B". Lines without
                            // '=' are dropped.
                            int p = str.IndexOf("=");
                            if (p != -1)
                            {
                                string name = str.Substring(0, p);
                                string value = str.Remove(0, p + 1);

                                inibak.SetValue("fltsim." + i.ToString(), name, value);
                            }
                        }
                    }
                }

                return true;
            }
            catch (System.Exception ex)
            {

                ErrorText = ex.ToString();
                return false;
            }
        }

        //--------------------------------------------------------------------------------

        public static bool RestoreLiveries(string acftcfg, string acftbak)
        {
            try
            {
                IniFile iniold = new IniFile(acftcfg);
                IniFile inibak = new IniFile(acftbak);
                string[] line;

                for (int i = 0; i < maxIdx; i++)
                {
                    line = inibak.GetSection("fltsim." + i.ToString());
                    // Unlike saving, this walk stops at the first empty backup section, so entries
                    // after a numbering gap are not restored.
                    if (line.Length == 0)
                        break;

                    //read title from backup
                    //----------------------
                    string title = "";
                    foreach (string str in line)
                    {
                        // Matched case-insensitively. If no title line exists, title stays empty
                        // and the search below compares against "".
                        if (str.ToLower().StartsWith("title="))
                        {
                            int p = str.IndexOf("=");
                            title = str.Remove(0, p + 1);
                            break;
                        }
                    }

                    //find title in old aircraft.cfg
                    //------------------------------
                    bool found = false;
                    for (int j = 0; j < maxIdx; j++)
                    {
                        // This comparison is exact and case-sensitive.
                        if (iniold.GetStringValue("fltsim." + j.ToString(), "title", "") == title)
                        {
                            found = true;
                            break;
                        }
                    }

                    //append if not found
                    //-------------------
                    if (!found)
                    {
                        // Each append takes the lowest empty index in the target, which may fill a
                        // gap rather than follow the last section.
                        int newidx = FindNextFreeIndex(iniold);
                        if (newidx >= maxIdx)
                        {
                            ErrorText = "Aircraft.cfg full!";
                            return false;
                        }

                        foreach (string str in line)
                        {
                            // No '=' check here: a line without one gives p = -1, so Substring
                            // throws and the catch below turns that into a false result.
                            int p = str.IndexOf("=");
                            string name = str.Substring(0, p);
                            string value = str.Remove(0, p + 1);

                            iniold.SetValue("fltsim." + newidx.ToString(), name, value);
                        }

                    }
                }

                return true;
            }
            catch (System.Exception ex)
            {
                ErrorText = ex.ToString();
                return false;
            }
        }

        //--------------------------------------------------------------------------------

        private static int FindNextFreeIndex(IniFile ini)
        {
            // Example: with fltsim.0, .1 and .3 present this returns 2; with all 256 present it
            // returns maxIdx.
            for (int i = 0; i < maxIdx; i++)
            {
                if (ini.GetSection("fltsim." + i.ToString()).Length == 0)
                    return i;
            }
            return maxIdx;
        }
    }
}
