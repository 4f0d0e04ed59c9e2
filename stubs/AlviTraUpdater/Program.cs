// Stand-in for the separate updater program AlviTraUpdater.exe, which is not part of this code.
// It only records the argument it was started with (the encrypted server) in a file beside itself.
using System;
using System.IO;

namespace AlviTraUpdater
{
    static class Program
    {
        static int Main(string[] args)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string temp = Path.Combine(folder, "AlviTraUpdater.args.tmp");
            File.WriteAllText(temp, args.Length > 0 ? args[0] : "");
            File.Delete(Path.Combine(folder, "AlviTraUpdater.args.txt"));
            File.Move(temp, Path.Combine(folder, "AlviTraUpdater.args.txt"));
            return 0;
        }
    }
}
