/*
 * Mirrors a source folder into a new folder under a target base, taking both paths from the
 * command line or from saved settings. Arguments are saved before anything is read, so a later run
 * with no arguments reuses them. Optional copy settings come from the same store, and the created
 * folder's path goes to standard output.
 */
using System;

namespace AutoFolderMirror
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var iniHelp = new IniHelp();
            if (args.Length > 0)
                iniHelp.WriteValue("SourceDirPath", args[0]);
            if (args.Length > 1)
                iniHelp.WriteValue("TargetBaseDirPath", args[1]);

            var sourceDirPath = iniHelp.ReadValue("SourceDirPath");
            // Empty means no source was given now or saved by an earlier run.
            if (sourceDirPath == "")
            {
                Console.Error.WriteLine("Usage: mono AutoFolderMirror.exe [SOURCE [TARGET]]");
                return 1;
            }

            var mirrorHelper = new MirrorHelper(sourceDirPath);
            bool flag;
            int bytes;
            // A missing or unparsable value leaves the helper's default in place.
            if (bool.TryParse(iniHelp.ReadValue("IsCopyContent"), out flag))
                mirrorHelper.IsCopyContent = flag;
            if (int.TryParse(iniHelp.ReadValue("CriticalFileBytes"), out bytes))
                mirrorHelper.CriticalFileBytes = bytes;
            if (bool.TryParse(iniHelp.ReadValue("IsNoFile"), out flag))
                mirrorHelper.IsNoFile = flag;
            mirrorHelper.Mirror(iniHelp.ReadValue("TargetBaseDirPath"));
            // Callers read this line to find the created folder.
            Console.WriteLine(mirrorHelper.CurrTargetDirPath);
            return 0;
        }
    }
}
