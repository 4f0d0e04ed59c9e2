/*
 * Holds four on/off settings and keeps them as XML in a fixed file below the user's Personal
 * folder. LoadConfig reads that file with XmlSerializer into a temporary instance and copies its
 * values into this one through CopyFrom. If the file does not exist, LoadConfig resets to defaults
 * and saves them, so the first load creates the file. Load and save both return false instead of
 * throwing when anything fails.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Resources;
using System.Windows.Forms;

namespace JalveNor {
	[Serializable]
	public class CConfiguration {

		public Boolean Experimental { get; set; }
		public Boolean Private { get; set; }
		public Boolean UseEUServer { get; set; }
		public Boolean UseWorldServer { get; set; }

		/// <summary>
		/// XmlSerializer also runs this constructor before it fills in values, so a setting missing
		/// from the file keeps its default.
		/// </summary>
		public CConfiguration() {
			Clear();
		}

		public void Clear() {
			Experimental = false;
			Private = false;
            UseEUServer = true;
            UseWorldServer = false;
		}

		public bool SaveConfig() {
			try {
				// write config file, with its folder on the first run
				string filename = GetFileName();
				// Does nothing when the folder already exists.
				Directory.CreateDirectory(Path.GetDirectoryName(filename));
				using (StreamWriter sw = new StreamWriter(filename)) {
					XmlSerializer xs = new XmlSerializer(typeof(CConfiguration));
					xs.Serialize(sw, this);
				}    
				return true;
			} catch {
				return false;
			}
		}

		public bool LoadConfig() {
			try {
				string filename = GetFileName();
				if (!File.Exists(filename)) {
					this.Clear();
					return this.SaveConfig();
				}
				using (StreamReader sr = new StreamReader(filename)) {
					XmlSerializer xs = new XmlSerializer(typeof(CConfiguration));
					CConfiguration cconf = (CConfiguration)xs.Deserialize(sr);
					// Values are copied in rather than replacing the object, so references to this
					// instance see the loaded settings.
					this.CopyFrom(cconf);
				}
				return true;
			} catch {
				return false;
			}
		}

		public void CopyFrom(CConfiguration source) {
			Experimental = source.Experimental;
			Private = source.Private;
			UseEUServer = source.UseEUServer;
            UseWorldServer = source.UseWorldServer;
        }

		private string GetFileName() {
			string docpath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			return Path.Combine(docpath, "Telrebex", "AlviTra", "AlviTra.cfg");
		}
	}
}
