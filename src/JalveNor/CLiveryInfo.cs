/*
 * Keeps the livery path from an entry's Source attribute. A missing attribute gives an empty path,
 * and loading always succeeds.
 */
using System.Xml;
using System.IO;

namespace JalveNor {
	public class CLiveryInfo {
		public string Path { get; private set; }
		public string TempFile;

		public CLiveryInfo() {
			Clear();
		}

		public void Clear() {
			Path = "";
		}

		public bool LoadFromXml(XmlNode elem) {
			Clear();
			// parse file entry
			XmlAttribute xa = null;
			xa = elem.Attributes["Source"];
			if (xa == null) {
				Path = "";
			} else {
				Path = xa.Value;
			}
			return true;
		}
	}
}
