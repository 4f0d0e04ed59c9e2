/*
 * Holds one release entry parsed from an update XML element: its version, flags, minimum version,
 * description texts and lists of file and font entries. The constructor stores a server base and
 * an id, which LoadFromXml later joins into the URL of an optional display text file. LoadFromXml
 * first resets everything through Clear, then reads attributes, then walks the child elements. It
 * hands each File and Fonts element to CFileInfo or CFontsInfo and keeps only the entries whose
 * own LoadFromXml returns true.
 */
using System;
using System.Net;
using System.Xml;
using System.Collections.Generic;

namespace JalveNor
{
    public class CVersionInfo
    {
        /// <summary>
        /// The backing field is explicit because Version.TryParse writes to it through out, which a
        /// property cannot receive.
        /// </summary>
        private Version m_Release;
        private String server, auid;

        public Version Release
        {
            get { return m_Release; }
            set { m_Release = value; }
        }
        public bool Obsolete { get; private set; }
        public bool Experimental { get; private set; }
        public bool Private { get; private set; }
        public bool NewInstaller { get; private set; }
        public bool RequireReboot { get; private set; }
        public Version MinVersion { get; private set; }
        public String DescText { get; private set; }
        public String DispText { get; private set; }
        public List<CFileInfo> Files { get; private set; }
        public List<CFontsInfo> Fonts { get; private set; }
        public String ErrorMsg { get; private set; }



        public CVersionInfo(String aServer, String aAUID)
        {
            server = aServer;
            auid = aAUID;
            Clear();
        }

        public void Clear()
        {
            Release = new Version();
            Obsolete = false;
            Experimental = false;
            Private = false;
            NewInstaller = false;
            RequireReboot = false;
            MinVersion = new Version("0.0.0.0");
            DescText = "";
            DispText = "";
            // Clear assigns new lists rather than emptying the old ones. A list taken from Files
            // or Fonts before a reload keeps its earlier entries.
            Files = new List<CFileInfo>();
            Fonts = new List<CFontsInfo>();
            ErrorMsg = "";
        }



        //parse update xml structure
        //--------------------------
        public bool LoadFromXml(XmlNode elem, EPlatform platform, bool useAddonXML, string addonName, int xp10index, int xp11index)
        {
            // Resetting first keeps data from two elements from ever mixing on a reused instance.
            // A false return then leaves defaults rather than half-parsed values.
            Clear();

            //Version info
            //------------
            XmlAttribute Att = null;
            Att = elem.Attributes["Release"];
            // Release is the only required attribute. A missing or unparsable value, such as the
            // single-part "2", stops parsing with ErrorMsg set.
            if (Att == null || !Version.TryParse(Att.Value, out m_Release))
            {
                ErrorMsg = "Invalid data in field 'Release'";
                return false;
            }

            // Flags are true only for the exact text "1"; "true", "yes" or " 1" all read as false.
            Att = elem.Attributes["Obsolete"];
            if (Att == null)
                Obsolete = false;
            else
                Obsolete = Att.Value == "1";

            Att = elem.Attributes["Experimental"];
            if (Att == null)
                Experimental = false;
            else
                Experimental = Att.Value == "1";

            Att = elem.Attributes["Private"];
            if (Att == null)
                Private = false;
            else
                Private = Att.Value == "1";

            Att = elem.Attributes["NewInstaller"];
            if (Att == null)
                NewInstaller = false;
            else
                NewInstaller = Att.Value == "1";

            Att = elem.Attributes["RequireReboot"];
            if (Att == null)
                RequireReboot = false;
            else
                RequireReboot = Att.Value == "1";

            // Unlike Release, MinVersion uses the Version constructor, which throws on an invalid
            // string. That exception is not caught here and leaves this method.
            Att = elem.Attributes["MinVersion"];
            if (Att == null)
                MinVersion = new Version("0.0.0.0");
            else
                MinVersion = new Version(Att.Value);

            // Children are handled in document order, so a later Description element overwrites
            // text set by an earlier one.
            foreach (XmlNode Child in elem.ChildNodes)
            {
                //parse description
                //------------
                if (Child.NodeType == XmlNodeType.Element && Child.Name == "Description")
                {
                    Att = Child.Attributes["Text"];
                    if (Att != null && !string.IsNullOrEmpty(Att.Value))
                        DescText = Att.Value;

                    Att = Child.Attributes["DisplayFile"];
                    if (Att != null && !string.IsNullOrEmpty(Att.Value))
                    {
                        // The URL is formed as server + auid + "/" + name: base ".../", id "abc"
                        // and file "notes.txt" give ".../abc/notes.txt". This needs server to end
                        // with '/'.
                        string FileName = server + auid + "/" + Att.Value;

                        // Any download failure is swallowed and DispText stays empty, so a missing
                        // display file never fails the parse.
                        try
                        {
                            using (WebClient wc = new WebClient())
                            {
                                DispText = wc.DownloadString(FileName);
                            }
                        }
                        catch (Exception) {  }
                    }
                }



                //parse file list
                //------------
                if (Child.NodeType == XmlNodeType.Element && Child.Name == "Files")
                {
                    // Both File and Fonts entries are looked for only among the children of a
                    // Files element; a Fonts element placed elsewhere is ignored.
                    foreach (XmlNode Child2 in Child.ChildNodes)
                    {
                        if (Child2.NodeType == XmlNodeType.Element && Child2.Name == "File")
                        {
                            CFileInfo Info = new CFileInfo();
                            // The platform and index arguments pass straight through to CFileInfo,
                            // and an entry it rejects is silently dropped.
                            if (Info.LoadFromXml(Child2, platform, useAddonXML, addonName, xp10index, xp11index))
                                Files.Add(Info);
                        }

                        if (Child2.NodeType == XmlNodeType.Element && Child2.Name == "Fonts")
                        {
                            CFontsInfo Info = new CFontsInfo();
                            if (Info.LoadFromXml(Child2))
                                Fonts.Add(Info);
                        }

                    }
                }
            }

            // Reaching here means success even if no files or fonts were accepted.
            return true;
        }

    }
}
