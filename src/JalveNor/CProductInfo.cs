/*
 * Reads one product's installed state from a product XML document and its available releases and
 * liveries from an update XML document, then picks the release to offer. LoadInstalledData must
 * run first: LoadUpdateData passes the AUID, Platform, UseAddonXML and AddonName it sets to every
 * CVersionInfo. LoadUpdateData then calls FindLatestVersion, which compares each release against
 * the installed version and the configuration flags. UpdateVersion records a new installed version
 * in memory and in the product document under the user's Documents folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;

namespace JalveNor
{
  public class CProductInfo
  {
    /// <summary>
    /// These are plain backing fields rather than auto-properties because Version.TryParse writes
    /// m_CurrentVersion through an out argument, and a property cannot be passed as out.
    /// </summary>
    private Version m_CurrentVersion;
    private Version m_AvailVersion;
    /// <summary>
    /// Null when the parameterless constructor is used, so LoadUpdateData, which reads config
    /// flags, needs the constructor that takes a configuration.
    /// </summary>
    private CConfiguration config;
    public Version CurrentVersion
    { get { return m_CurrentVersion; }
      private set { m_CurrentVersion = value; }
    }
    public Version AvailVersion
    { get { return m_AvailVersion; }
      private set { m_AvailVersion = value; }
    }
    public string Filename { get; set; }
    public string Productname { get; private set; }
    public EPlatform Platform { get; private set; }
    public string AUID { get; private set; }
    public bool UseAddonXML { get; private set; }
    public string AddonName { get; private set; }
    public List<CVersionInfo> Versions { get; private set; }
    public List<CLiveryInfo> Liveries { get; private set; }
    public bool NewInstaller { get; private set; }
    public string InstPath { get; set; }
    public int LatestVersionIndex { get; private set; }
    public string ErrorText { get; private set; }

    public CProductInfo() {
      config = null;
      this.Clear();
      this.Filename = "";
    }

    public CProductInfo(string filename, CConfiguration aCfg) {
      config = aCfg;
      // Clear runs before Filename is set because Clear empties Filename; only the name part is
      // kept, so "C:\Data\a.xml" becomes "a.xml".
      this.Clear();
      this.Filename = Path.GetFileName(filename);
    }

    /// <summary>
    /// InstPath, NewInstaller and LatestVersionIndex are not reset here.
    /// </summary>
    public void Clear() {
      this.Filename = "";
      this.Productname = "";
      this.Platform = EPlatform.Unknown;
      this.AUID = "";
      this.UseAddonXML = false;
      this.AddonName = "";
      this.m_CurrentVersion = new Version(0, 0, 0, 0);
      this.m_AvailVersion = new Version(0, 0, 0, 0);
      this.Versions = new List<CVersionInfo>();
      this.Liveries = new List<CLiveryInfo>();
      this.ErrorText = "";
    }

    public bool LoadInstalledData(XmlDocument doc) {
            // At least two top-level nodes are required, such as an XML declaration plus the root
            // element; a file holding only the AlviTra root fails this check.
            if (doc.ChildNodes.Count < 2) {
                this.ErrorText = String.Format("Product Document '{0}': Empty XML document!", this.Filename);
                return false;
            }
            XmlNode xmlAlviTra = null;
            // Only the first top-level element named AlviTra is used; later ones are ignored.
            foreach (XmlNode iSection in doc.ChildNodes) {
                if ((iSection.NodeType == XmlNodeType.Element) && (iSection.Name == "AlviTra")) {
                    xmlAlviTra = iSection;
                    break;
                }
            }
            if (xmlAlviTra == null) {
                this.ErrorText = String.Format("Product Document '{0}': Invalid XML file structure!", this.Filename);
                return false;
            }
            string productname = "";
            string platform = "";
            string AUID = "";
            bool useAddon = false;
            string addonname = "";

            // Extract the info we need
            foreach (XmlNode iSection in xmlAlviTra.ChildNodes) {
                // Version elements are looked for under every child of AlviTra, not just
                // ProductData; when there are several ProductData sections, the attributes of
                // later ones overwrite earlier values.
                XmlAttribute attrib;
                // The <ProductData> part
                if (iSection.Name == "ProductData") {
                    attrib = iSection.Attributes["Name"];
                    if (attrib != null)
                        productname = attrib.Value;
                    attrib = iSection.Attributes["Platform"];
                    if (attrib != null)
                        platform= attrib.Value;
                    attrib = iSection.Attributes["AUID"];
                    if (attrib != null)
                        AUID = attrib.Value;
                    attrib = iSection.Attributes["UseAddonXML"];
                    // Only the exact text "1" turns the flag on; "true" or "yes" leave it false.
                    if (attrib != null && !String.IsNullOrEmpty(attrib.Value))
                        useAddon = ((attrib.Value == "1"));
                    attrib = iSection.Attributes["AddonName"];
                    if (attrib != null && !String.IsNullOrEmpty(attrib.Value))
                        addonname = attrib.Value;
                }
                // Iterate over the children of each section to find info on the current version
                foreach (XmlNode iProductData in iSection.ChildNodes) {
                    // The <Version ...> part
                    if ((iProductData.NodeType == XmlNodeType.Element) && (iProductData.Name == "Version")) {
                        attrib = iProductData.Attributes["Installed"];
                        if ((attrib == null) || !Version.TryParse(attrib.Value, out m_CurrentVersion)) {
                            this.ErrorText = String.Format("Product Document '{0}': Missing or invalid current version!", this.Filename);
                            return false;
                        }
                    }
                }
            }

            // Check read values for plausibility
            if (String.IsNullOrEmpty(productname)) {
                this.ErrorText = String.Format("Product Document '{0}': Product name missing or empty!", this.Filename);
                return false;
            }
            EPlatform plat;
            if (!this.TryParsePlatform(platform, out plat)) {
                this.ErrorText = String.Format("Product Document '{0}': Invalid platform '{1}'!", this.Filename, platform);
                return false;
            }

            // The addon folder lookup runs before the AUID and AddonName checks below. P3D5 uses
            // its own lookup, and every other platform uses the P3D4 lookup. InstPath is set here
            // even if a later check returns false.
            if (useAddon) {
                string addonpath = "";
                bool found;
                if (plat == EPlatform.P3D5)
                    found = SimUtils.GetP3D5AddonFolder(addonname, out addonpath);
                else
                    found = SimUtils.GetP3D4AddonFolder(addonname, out addonpath);
                if (!found) {
                    this.ErrorText = SimUtils.ErrorText;
                    return false;
                }
                this.InstPath = addonpath;
            }

            if (String.IsNullOrEmpty(AUID)) {
                this.ErrorText = String.Format("Product Document '{0}': Telrebex Updater ID missing or empty!", this.Filename);
                return false;
            }
            if ((useAddon) && String.IsNullOrEmpty(addonname)) {
                this.ErrorText = String.Format("Product Document '{0}': UseAddonXML set to 1 but AddonName is empty or missing!", this.Filename);
                return false;
            }
            // FSXSP2 needs an AddonName even when UseAddonXML is off.
            if ((plat == EPlatform.FSXSP2) && string.IsNullOrEmpty(addonname)) {
                this.ErrorText = string.Format("Product Document '{0}': AddonName is empty or missing!", this.Filename);
                return false;
            }

            // Set data into our vars
            this.Productname = productname;
            this.Platform = plat;
            this.AUID = AUID;
            this.UseAddonXML = useAddon;
            this.AddonName = addonname;

      return true;
    }

    /// <summary>
    /// Liveries and Versions are appended to and never cleared here, so a second call without Clear
    /// adds the entries again. The first entry that fails to load ends the call, and entries
    /// already added stay in the lists.
    /// </summary>
    public bool LoadUpdateData(XmlDocument doc, string server, int xp10index, int xp11index) {
            if (doc.ChildNodes.Count < 2) {
                this.ErrorText = String.Format("Product Document '{0}': Empty XML document!", this.Filename);
                return false;
            }
            XmlNode xmlAlviTra = null;
            foreach (XmlNode iSection in doc.ChildNodes)
            {
                if ((iSection.NodeType == XmlNodeType.Element) && (iSection.Name == "AlviTra"))
                {
                    xmlAlviTra = iSection;
                    break;
                }
            }
            if (xmlAlviTra == null)
            {
                this.ErrorText = String.Format("Product Document '{0}': Invalid XML file structure!", this.Filename);
                return false;
            }

            // Extract the info we need
            foreach (XmlNode iSection in xmlAlviTra.ChildNodes)
            {
                if (iSection.Name == "PreservedLiveries")
                {
                    foreach (XmlNode iLivery in iSection.ChildNodes)
                    {
                        CLiveryInfo t_LiveryInfo = new CLiveryInfo();
                        if (t_LiveryInfo.LoadFromXml(iLivery))
                            this.Liveries.Add(t_LiveryInfo);
                        else
                            return false;
                    }
                }
                if (iSection.Name == "Versions")
                {
                    foreach (XmlNode iVersion in iSection.ChildNodes)
                    {
                        CVersionInfo t_VersionInfo = new CVersionInfo(server, this.AUID);
                        if (t_VersionInfo.LoadFromXml(iVersion, this.Platform, this.UseAddonXML, 
                          this.AddonName, xp10index, xp11index))
                            this.Versions.Add(t_VersionInfo);
                        else
                            return false;
                    }
                }
            }
            // Selection depends on config.Experimental and config.Private. When a release
            // qualifies, FindLatestVersion has already set NewInstaller from it. When none
            // qualifies, NewInstaller is set to false below.
            int latestIndex = this.FindLatestVersion(config.Experimental, config.Private);
            if (latestIndex != -1) {
                this.LatestVersionIndex = latestIndex;
                m_AvailVersion = Versions[latestIndex].Release;
            }
            else {
                this.LatestVersionIndex = -1;
                m_AvailVersion = new Version(0, 0, 0, 0);
                this.NewInstaller = false;
            }
      return true;
    }

    /// <summary>
    /// Returns the list position of the last qualifying release, not the highest release number. A
    /// release qualifies when it is newer than the installed version and is either not experimental
    /// or experimental is requested. A private release also needs showPrivate. For example, with
    /// installed 1.0 and entries [1.1, 1.3 experimental, 1.2], the result is index 2 (1.2) whether
    /// or not experimental is set, because 1.2 comes last. The result is -1 when nothing qualifies.
    /// </summary>
    public int FindLatestVersion(bool experimental, bool showPrivate)
    {
      int index = -1;
      int checkindex = 0;
      foreach (CVersionInfo iverinfo in this.Versions)
      {
        if (iverinfo.Release > m_CurrentVersion)
        {
          if (iverinfo.Private) {
            if ( (((!experimental) & (!iverinfo.Experimental)) | (experimental)) & showPrivate)
            {
              index = checkindex;
              // NewInstaller is overwritten by each qualifying entry, so it ends up matching the
              // returned index. When no entry qualifies it keeps its earlier value.
              this.NewInstaller = iverinfo.NewInstaller;
            }
          }
          else {
            // This is equivalent to "experimental or not iverinfo.Experimental"; the
            // non-short-circuit operators make no difference because the operands are plain
            // booleans.
            if ( ((!experimental) & (!iverinfo.Experimental)) | (experimental)) {
                index = checkindex;
                this.NewInstaller = iverinfo.NewInstaller;
            }
          }
        }
        checkindex++;
      }
      return index;
    }

    public void UpdateVersion(Version newVer)
    {
      // The in-memory version changes before the file is loaded, so it stays updated even if Load
      // or Save throws.
      this.m_CurrentVersion = newVer;
      XmlDocument doc = new XmlDocument();
      string baseDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
      // The path is always Documents\Telrebex\AlviTra\Products\<Filename>, whatever folder the
      // document was first read from.
      string filepath = Path.Combine(new[] { baseDir, "Telrebex", "AlviTra", "Products", this.Filename});
      doc.Load(filepath);
      // Find the section
      foreach (XmlNode iSection in doc.ChildNodes) {
        if ((iSection.NodeType == XmlNodeType.Element) && (iSection.Name == "AlviTra")) {
          foreach (XmlNode iProductData in iSection.ChildNodes) {
            if ((iProductData.NodeType == XmlNodeType.Element) && (iProductData.Name == "ProductData")) {
              foreach (XmlNode iInfo in iProductData.ChildNodes) {
                if ((iInfo.NodeType == XmlNodeType.Element) && (iInfo.Name == "Version")) {
                  XmlAttribute attrib = iInfo.Attributes["Installed"];
                  if (attrib == null) {
                    attrib = doc.CreateAttribute("Installed");
                    attrib.Value = this.CurrentVersion.ToString();
                    iInfo.Attributes.Append(attrib);
                  }
                  else
                    attrib.Value = this.CurrentVersion.ToString();
                }
              }
            }
          }
        }
      }
      doc.Save(filepath);
    }

    public bool TryParsePlatform(string input, out EPlatform output) {
            output = EPlatform.Unknown;
            // Matching is case-insensitive, and both "FSX" and "FSXSP2" map to FSXSP2. Any other
            // text, including an empty string, leaves Unknown and returns false.
            switch (input.ToUpper()) {
                case "FSXSP2":
                case "FSX":
                    output = EPlatform.FSXSP2;
                    break;
                case "FSXSE":
                    output = EPlatform.FSXSE;
                    break;
                case "P3D3":
                    output = EPlatform.P3D3;
                    break;
                case "P3D4":
                    output = EPlatform.P3D4;
                    break;
                case "P3D5":
                    output = EPlatform.P3D5;
                    break;
                case "MSFS":
                    output = EPlatform.MSFS;
                    break;
                case "AFS2":
                    output = EPlatform.AFS2;
                    break;
                case "XP10":
                    output = EPlatform.XP10;
                    break;
                case "XP11":
                    output = EPlatform.XP11;
                    break;
            }
            if (output == EPlatform.Unknown) { return false; } else { return true; }
    }

    /// <summary>
    /// Gives a display name for Platform; Unknown and any value without a case here give "Unknown".
    /// </summary>
    public string PlatformString() {
            switch (this.Platform) {
                case EPlatform.FSXSP2: return "FSX Acceleration/SP2";
                case EPlatform.FSXSE: return "FSX Steam Edition";
                case EPlatform.P3D3: return "Prepar3D v3.x";
                case EPlatform.P3D4: return "Prepar3D v4.x";
                case EPlatform.P3D5: return "Prepar3D v5.x";
                case EPlatform.MSFS: return "Microsoft Flight Simulator";
                case EPlatform.AFS2: return "Aerofly FS2";
                case EPlatform.XP10: return "X-Plane 10";
                case EPlatform.XP11: return "X-Plane 11";
                default: return "Unknown";
            }
    }

  } // class CProductInfo
} // namespace JalveNor
