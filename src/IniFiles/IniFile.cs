using System;
using System.Text;
using System.Runtime.InteropServices;

namespace IniFiles
{
  public class IniFile
  {
    public string path;

    /// <summary>
    /// The kernel32 profile functions below read and write INI files by path, so each call reopens
    /// the file and no handle is kept between calls.
    /// </summary>
    [DllImport("kernel32")]
    private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

    [DllImport("kernel32")]
    private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

    [DllImport("kernel32")]
    private static extern int GetPrivateProfileInt(string section, string key, int val, string filePath);

    [DllImport("kernel32", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall, EntryPoint = "GetPrivateProfileSection")]
    private static extern long GetPrivateProfileSection([In, MarshalAs(UnmanagedType.LPStr)] string section, [In] IntPtr returnedstring, [In] uint size, [In, MarshalAs(UnmanagedType.LPStr)] string filepath);

    /// <summary>
    /// INIFile Constructor.
    /// </summary>
    /// <PARAM name="INIPath"></PARAM>
    public IniFile(string INIPath) {
      path = INIPath;
    }

    /// <summary>
    /// Write data to the INI File
    /// </summary>
    /// <PARAM name="Section"></PARAM>
    /// Section name
    /// <PARAM name="Key"></PARAM>
    /// Key Name
    /// <PARAM name="Value"></PARAM>
    /// Value Name
    public void SetValue(string Section, string Key, string Value) {
      WritePrivateProfileString(Section, Key, Value, path);
    }

    /// <summary>
    /// Write data to the INI File
    /// </summary>
    /// <PARAM name="Section"></PARAM>
    /// Section name
    /// <PARAM name="Key"></PARAM>
    /// Key Name
    /// <PARAM name="Value"></PARAM>
    /// Value Name
    public void SetValue(string Section, string Key, int Value) {
      WritePrivateProfileString(Section, Key, Convert.ToString(Value), path);
    }

    /// <summary>
    /// Read Key Value from the file
    /// </summary>
    /// <PARAM name="Section"></PARAM>
    /// <PARAM name="Key"></PARAM>
    /// <PARAM name="Default"></PARAM>
    /// <returns></returns>
    public string GetStringValue(string Section, string Key, string Default) {
      // Values longer than 255 characters come back cut short, because the buffer also has to hold
      // the terminating null.
      StringBuilder retVal = new StringBuilder(256);
      GetPrivateProfileString(Section, Key, Default, retVal, 256, path);
      return retVal.ToString();
    }

    /// <summary>
    /// Read Key Value from the file
    /// </summary>
    /// <PARAM name="Section"></PARAM>
    /// <PARAM name="Key"></PARAM>
    /// <PARAM name="Default"></PARAM>
    /// <returns></returns>
    public int GetIntValue(string Section, string Key, int Default) {
      // Windows returns the default when the key is missing or its value does not start with a
      // number.
      return GetPrivateProfileInt(Section, Key, Default, path);
    }

    /// <summary>
    /// Read all entries of a section from the file
    /// </summary>
    /// <PARAM name="Section"></PARAM>
    /// <returns></returns>
    public string[] GetSection(string Section) {

      IntPtr allocmem;
      string[] returnedString = new string[] { };
      uint bytesreturned = 0;
      // Allocate 32KB of memory
      allocmem = Marshal.AllocHGlobal(32767);
      try {
        // Read the INI file
        bytesreturned = (uint)GetPrivateProfileSection(Section, allocmem, 32767, this.path);
        // Convert pointer to long, so that a 64-bit address is not cut
        long stroffset = allocmem.ToInt64();
        // The returned count leaves out the final null, so this address marks the end of the last
        // entry. An empty or missing section returns 0 bytes, and the method then returns an empty
        // array.
        long strmemaddress = stroffset + bytesreturned;
        // Any strings?
        while (stroffset < strmemaddress) {
          int size = returnedString.Length;
          Array.Resize(ref returnedString, size + 1);
          //Convert memory to string
          String result = Marshal.PtrToStringAnsi(new IntPtr(stroffset));
          // Write the string into our array
          returnedString[size] = result;
          // Move forward to the next string
          stroffset += result.Length + 1;
        }
      } finally {
        // PtrToStringAnsi has already copied every entry into managed strings, so the buffer can be
        // freed here, also when reading fails.
        Marshal.FreeHGlobal(allocmem);
      }
      allocmem = IntPtr.Zero;
      return returnedString;
    }
    /// <summary>
    /// Checks if a Section and Key exist in the INI file
    /// </summary>
    /// <returns>Returns true if "Section" and "Key" exist, false otherwise</returns>
    /// <param name="Section"></param>
    /// <param name="Key"></param>
    public bool SectionExists(string Section, string Key) {
      StringBuilder retVal = new StringBuilder(256);
      GetPrivateProfileString(Section, Key, "", retVal, 256, path);
      // A key that exists but has an empty value is reported the same as a missing key.
      return retVal.Length != 0;
    }

  }
}
