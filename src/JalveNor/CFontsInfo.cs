/*
 * Parses one font entry from XML into a required Source and an optional Action. StringToAction
 * turns every string into Add. When Source is missing or empty, LoadFromXml returns false and sets
 * ErrorMsg.
 */
using System;
using System.Xml;

namespace JalveNor {
	public class CFontsInfo {
		public string Source { get; private set; }
		public EFontsAction Action { get; private set; }
		public string ErrorMsg { get; private set; }

		public CFontsInfo() {
			Clear();
		}

		public void Clear() {
			// ErrorMsg is not reset here, so a reused instance keeps its last message.
			Source = "";
			Action = EFontsAction.Add;
		}

		public bool LoadFromXml(XmlNode elem) {
			Clear();
			// parse file entry
			XmlAttribute xa = null;
			xa = elem.Attributes["Source"];
			if (xa != null && !String.IsNullOrEmpty(xa.Value)) {
				Source = xa.Value;
			} else {
				ErrorMsg = "Missing or empty mandatory field 'Source'";
				return false;
			}
			xa = elem.Attributes["Action"];
			if (xa != null && !String.IsNullOrEmpty(xa.Value)) {
				Action = StringToAction(xa.Value);
			} else {
				Action = EFontsAction.Add;
			}
			return true;
		}

		private EFontsAction StringToAction(string s) {
			// Known or unknown, every input gives Add.
			switch (s) {
				case "Add":
					return EFontsAction.Add;
			}
			return EFontsAction.Add;
		}
	}
}
