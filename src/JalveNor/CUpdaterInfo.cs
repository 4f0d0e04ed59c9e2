/*
 * Compares a locally recorded version against one published on a server and, when the server copy
 * is newer, launches an updater executable with elevation. GetInstalledVersion reads the Installed
 * attribute of a root element in an XML file under the user's Documents folder.
 * GetAvailableVersion reads the Available attribute of the same element from an XML file fetched
 * relative to a server base. Both must succeed before UpdateUpdater is called, because both fields
 * start equal and equal versions make it do nothing. Failures in the two readers leave a message
 * in ErrorText and return false.
 */
using System;
using System.IO;
using System.Xml;
using System.Diagnostics;

namespace JalveNor
{
    public class CUpdaterInfo
    {
        /// <summary>
        /// Both start as new Version(), i.e. 0.0, until the matching Get method succeeds. A failed
        /// read leaves the earlier value in place.
        /// </summary>
        public Version Installed;
        public Version Available;
        public string ErrorText;

        public CUpdaterInfo()
        {
            Installed = new Version();
            Available = new Version();
            ErrorText = "";
        }

        public bool UpdateUpdater(String server)
        {
            // System.Version compares component by component as numbers. Available 1.2.10 against
            // Installed 1.2.3 counts as newer and continues; an equal or older version returns
            // false without launching.
            if (Available <= Installed)
                return false;

            string PersonalFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string[] Folders = new string[] { PersonalFolder, "Telrebex", "AlviTra", "AlviTraUpdater.exe" };
            // The server base goes on the command line as Base64 ciphertext from TextCrypt's
            // string overload rather than in clear text.
            string Param = TextCrypt.Encrypt(server, "UPDATER_PASSWORD_PLACEHOLDER");

            ProcessStartInfo psi = new ProcessStartInfo();
            psi.CreateNoWindow = false;
            // The "runas" verb only takes effect through shell execution. If the user declines the
            // elevation prompt, Process.Start throws into the catch below.
            psi.UseShellExecute = true;
            // Joins the Documents folder, two subfolders and the executable name into one path.
            psi.FileName = Path.Combine(Folders);
            psi.WindowStyle = ProcessWindowStyle.Normal;
            psi.Arguments = Param;
            psi.Verb = "runas";

            try
            {
                Process.Start(psi);
                return true;
            }
            catch(Exception ex)
            {
                // This failure path shows a dialog instead of setting ErrorText.
                UpdaterUtils.ShowError("AlviTraUpdater.exe could not be started!", ex);
            }

            return false;
        }

        public bool GetInstalledVersion()
        {
            string PersonalFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string VerInfoFile = Path.Combine(new string[] { PersonalFolder, "Telrebex", "AlviTra", "AlviTra.xml" });

            // Checked before the try so that a missing file gets its own message rather than the
            // generic one from the catch.
            if (!File.Exists(VerInfoFile))
            {
                ErrorText = "AlviTra version file: File not found!";
                return false;
            }

            try
            {
                XmlDocument Doc = new XmlDocument();
                // Load throws on malformed XML, and the catch then reports it together with the
                // exception text.
                Doc.Load(VerInfoFile);
                XmlNode N = null;
                // Only top-level nodes are scanned, so the XML declaration and comments are
                // skipped and the element must be the document root.
                foreach (XmlNode X in Doc.ChildNodes)
                {
                    if (X.NodeType == XmlNodeType.Element && X.Name == "AlviTra")
                    {
                        N = X;
                        break;
                    }
                }
                if (N == null)
                {
                    ErrorText = "AlviTra version file: File structure malformed!";
                    return false;
                }

                XmlAttribute Att = N.Attributes["Installed"];
                if (Att == null)
                {
                    ErrorText = "AlviTra version file: Version information missing!";
                    return false;
                }
                Version Ver = new Version();
                // TryParse needs two to four numeric parts: "1.4.2" succeeds, while "1" or "v1.4"
                // fails here.
                if (!Version.TryParse(Att.Value, out Ver))
                {
                    ErrorText = ("AlviTra version file: Version information invalid!");
                    return false;
                }

                Installed = Ver;
            }
            catch (Exception ex)
            {
                ErrorText = ("AlviTra version file: An error occured!" + Environment.NewLine + ex.ToString());
                return false;
            }

            return true;
        }

        public bool GetAvailableVersion(string server)
        {
            try
            {
                // Plain concatenation, so server must already end with '/'. XmlDocument.Load
                // accepts a URL and fetches it, and network errors land in the catch.
                string FileName = server + "alvitra/alvitra.xml";
                XmlDocument Doc = new XmlDocument();
                Doc.Load(FileName);
                XmlNode N = null;
                foreach (XmlNode X in Doc.ChildNodes)
                {
                    if (X.NodeType == XmlNodeType.Element && X.Name == "AlviTra")
                    {
                        N = X;
                        break;
                    }
                }
                if (N == null)
                {
                    ErrorText = ("AlviTra version info: File structure malformed. Please contact Telrebex support!");
                    return false;
                }

                XmlAttribute Att = N.Attributes["Available"];
                if (Att == null)
                {
                    ErrorText = ("AlviTra version info: Version information missing. Please contact Telrebex support!");
                    return false;
                }
                Version Ver = new Version();
                if (!Version.TryParse(Att.Value, out Ver))
                {
                    ErrorText = ("AlviTra version info: Version information invalid. Please contact Telrebex support!");
                    return false;
                }

                Available = Ver;
            }
            catch (Exception ex)
            {
                ErrorText = ("AlviTra version info: An error occured!" + Environment.NewLine + ex.ToString());
                return false;
            }

            return true;
        }
    }
}
