/*
 * Parses one file entry of an XML update description into resolved properties: source, destination
 * path, action and flags. LoadFromXml first finds the addon folder for the platform. It then reads
 * the attributes in a fixed order, because Action and CustomDest decide how Source and Dest are
 * checked. On failure it returns false with ErrorMsg set, and fields already parsed keep their
 * values.
 */
using System;
using System.Xml;
using System.IO;

namespace JalveNor {
	public class CFileInfo {
		public string Source { get; private set; }
		public string Dest { get; private set; }
		public bool CustomDest { get; private set; }
		public bool Obsolete { get; private set; }
		public EFileAction Action { get; private set; }
		public string ActionParams { get; private set; }
        public int WaitCompletion { get; private set; }
        public bool CancelOnFail { get; private set; }
		public string ErrorMsg { get; private set; }

		public CFileInfo() {
			Clear();
		}

		public void Clear() {
			Source = "";
			Dest = "";
			CustomDest = false;
			Obsolete = false;
			ErrorMsg = "";
			Action = EFileAction.Add;
			ActionParams = "";
            WaitCompletion = 0;
            CancelOnFail = false;
        }

		/// <summary>
		/// xp10index and xp11index are only passed on to UpdaterUtils.GetDestFolder to pick the
		/// destination folder.
		/// </summary>
		public bool LoadFromXml(XmlNode elem, EPlatform platform, bool useAddonXML, string addonName, int xp10index, int xp11index) {
			Clear();
			// validate input values
			string addonFolder = "";
			if (useAddonXML) {
				bool found = true;
				// Only P3D5 and P3D4 look the addon up; on other platforms found stays true, so no
				// error is raised here.
				switch (platform) {
					case EPlatform.P3D5:
						found = SimUtils.GetP3D5AddonFolder(addonName, out addonFolder);
						break;
					case EPlatform.P3D4:
						found = SimUtils.GetP3D4AddonFolder(addonName, out addonFolder);
						break;
				}
				if (!found) {
					ErrorMsg = SimUtils.ErrorText;
					return false;
				}
			}
			if (platform == EPlatform.P3D3) {
				// For P3D3 the addon name itself serves as the folder, and no lookup is done.
				addonFolder = addonName;
			}
			// parse file entry
			XmlAttribute xa = null;
			xa = elem.Attributes["Action"];
			if (xa != null && !String.IsNullOrEmpty(xa.Value)) {
				// StringToAction maps unknown or differently cased strings to Add.
				Action = StringToAction(xa.Value);
			} else {
				Action = EFileAction.Add;
			}
			xa = elem.Attributes["CustomDest"];
			if (xa != null && !String.IsNullOrEmpty(xa.Value)) {
				// Only the exact string "1" counts as true; "true" or "2" give false.
				CustomDest = (xa.Value == "1");
			} else {
				CustomDest = false;
			}
			xa = elem.Attributes["Source"];
			if (xa != null && !String.IsNullOrEmpty(xa.Value)) {
				Source = xa.Value;
			} else if (CustomDest) {
				Source = "";
			} else {
				ErrorMsg = "Missing or empty mandatory field 'Source'";
				return false;
			}
			xa = elem.Attributes["Dest"];
			if (xa != null && !String.IsNullOrEmpty(xa.Value)) {
				// A named destination is turned into an EDestination value, then into a real
				// folder for this platform and addon.
				if (!CustomDest) {
					EDestination dest = UpdaterUtils.StringToDest(xa.Value);
					if (dest == EDestination.Undefined) {
						ErrorMsg = "Invalid destination folder in field 'Dest'";
						return false;
					}
					string destFolder = "";
					bool valid = UpdaterUtils.GetDestFolder(dest, platform, addonFolder, xp10index, xp11index, out destFolder);
					if (!valid) {
						ErrorMsg = String.Format("Folder '{0}' not available for platform {1} on this PC!", dest.ToString(), platform.ToString());
						return false;
					}
					Dest = destFolder;
				} else {
					string destFolder = xa.Value;
					// Only Remove and Execute need the custom file to exist already; Add and
					// RemoveFolder accept any path.
					bool checkFolder = (Action == EFileAction.Remove || Action == EFileAction.Execute);
					if (!File.Exists(destFolder) && checkFolder) {
						ErrorMsg = String.Format("Custom file '{0}' not available on this PC!", destFolder);
						return false;
					}
					Dest = destFolder;
				}
			} else {
				ErrorMsg = "Missing or empty mandatory field 'Dest'";
				return false;
			}
			xa = elem.Attributes["Obsolete"];
			if (xa != null && !String.IsNullOrEmpty(xa.Value)) {
				// Unlike CustomDest, any non-empty value other than "0" counts as true, so "yes"
				// gives true.
				Obsolete = (xa.Value != "0");
			} else {
				Obsolete = false;
			}
			xa = elem.Attributes["ActionParams"];
			if (xa != null && !String.IsNullOrEmpty(xa.Value)) {
				ActionParams = xa.Value;
			} else {
				ActionParams = "";
			}
            xa = elem.Attributes["WaitCompletion"];
            if (xa != null && !String.IsNullOrEmpty(xa.Value)) {
                int wait;
                // A value that is not a number, such as "abc", gives 0; negative numbers are kept
                // as parsed.
                if (int.TryParse(xa.Value, out wait)) {
                    WaitCompletion = wait;
                } else {
                    WaitCompletion = 0;
                }
            } else {
                WaitCompletion = 0;
            }
			xa = elem.Attributes["CancelOnFail"];
			if (xa != null && !String.IsNullOrEmpty(xa.Value)) {
                int cancel;
                if (int.TryParse(xa.Value, out cancel)) {
                    // Must be an integer: "2" gives true, while "true" fails to parse and gives
                    // false.
                    CancelOnFail = cancel != 0;
                } else {
                    CancelOnFail = false;
                }
            } else {
                CancelOnFail = false;
            }

            return true;
		}

		/// <summary>
		/// "Delete" and "DeleteFolder" are aliases. Matching is case-sensitive, so "remove" becomes
		/// Add.
		/// </summary>
		private EFileAction StringToAction(string s) {
			switch (s) {
				case "Add":
					return EFileAction.Add;
				case "Remove":
				case "Delete":
					return EFileAction.Remove;
				case "RemoveFolder":
				case "DeleteFolder":
					return EFileAction.RemoveFolder;
				case "Execute":
					return EFileAction.Execute;
			}
			return EFileAction.Add;
		}
	}
}
