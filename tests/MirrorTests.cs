/*
 * Tests that build a small source tree, mirror it with various options, and compare listings of
 * the result. They also check settings read and write, and run the built program twice to confirm
 * that arguments are saved and reused. Each test gets its own random root folder under the temp
 * directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace AutoFolderMirror.Tests
{
    public class MirrorTests
    {
        /// <summary>
        /// Expected listing with default options: every file appears, but empty.
        /// </summary>
        private const string Placeholders = "a.txt: b.txt: sub/ sub/deep/ sub/deep/c.txt:";

        /// <summary>
        /// Each test gets a fresh instance, so each test also gets a fresh folder.
        /// </summary>
        private readonly string Root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        private string MakeSource()
        {
            // The folder name "Docs" becomes the prefix of the mirrored folder's name.
            var source = Path.Combine(Root, "Docs");
            Directory.CreateDirectory(Path.Combine(source, "sub", "deep"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "abcd");
            File.WriteAllText(Path.Combine(source, "b.txt"), "hello");
            // At 9 bytes this file is larger than a 5-byte limit, while a.txt (4) and b.txt (5)
            // are not.
            File.WriteAllText(Path.Combine(source, "sub", "deep", "c.txt"), "too large");
            return source;
        }

        // Every entry below dir: a folder as "name/", a file as "name:content".
        private static string Listing(string dir)
        {
            // Cutting dir.Length + 1 characters removes the base path and its separator; sorting
            // keeps the order stable.
            return string.Join(" ", Directory.GetFileSystemEntries(dir, "*", SearchOption.AllDirectories).OrderBy(p => p)
                .Select(p => p.Substring(dir.Length + 1) + (File.Exists(p) ? ":" + File.ReadAllText(p) : "/")));
        }

        [Fact]
        public void MirrorMakesEmptyPlaceholdersInANewTargetBase()
        {
            var mirrorHelper = new MirrorHelper(MakeSource());
            mirrorHelper.Mirror(Path.Combine(Root, "new"));
            // The base folder "new" did not exist beforehand, so Mirror creates it.
            Assert.Matches(@"/new/Docs-克隆-\d{4}-\d\d-\d{8}$", mirrorHelper.CurrTargetDirPath);
            Assert.Equal(Placeholders, Listing(mirrorHelper.CurrTargetDirPath));
        }

        [Fact]
        public void MirrorCopiesContentUpToCriticalFileBytes()
        {
            var mirrorHelper = new MirrorHelper(MakeSource()) { IsCopyContent = true, CriticalFileBytes = 5 };
            mirrorHelper.Mirror(Root);
            // b.txt at exactly 5 bytes is copied, so the limit includes its own size; c.txt stays
            // empty.
            Assert.Equal("a.txt:abcd b.txt:hello sub/ sub/deep/ sub/deep/c.txt:", Listing(mirrorHelper.CurrTargetDirPath));
        }

        [Fact]
        public void MirrorLeavesFilesOutWhenIsNoFileIsFalse()
        {
            var mirrorHelper = new MirrorHelper(MakeSource()) { IsNoFile = false };
            mirrorHelper.Mirror(Root);
            Assert.Equal("sub/ sub/deep/", Listing(mirrorHelper.CurrTargetDirPath));
        }

        [Fact]
        public void IniHelpWritesAndReadsBackSettings()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
            // The seed has a comment line, a lowercase "config" section with a padded key, and a
            // following section.
            File.WriteAllText(path, "; kept\n[config]\n Old = 1 \n[Other]\nx=2");
            var iniHelp = new IniHelp(path);
            iniHelp.WriteValue("SourceDirPath", "/a");
            iniHelp.WriteValue("IsNoFile", true);
            iniHelp.WriteValue("Name", "x", "Third");
            iniHelp.WriteValue("SourceDirPath", "/b");
            // Keys are matched regardless of case, true is stored as "True", padding around "Old"
            // is dropped, and a key that exists only in [Third] reads as empty from the default
            // section.
            Assert.Equal("/b True x 1 ", iniHelp.ReadValue("sourcedirpath") + " " + iniHelp.ReadValue("IsNoFile") + " "
                + iniHelp.ReadValue("Name", "Third") + " " + iniHelp.ReadValue("Old") + " " + iniHelp.ReadValue("Name"));
            // Existing lines are kept as written, a changed key is overwritten in place, new keys
            // go at the end of their section, and an unknown section is added at the end of the
            // file.
            Assert.Equal("; kept\n[config]\n Old = 1 \nSourceDirPath=/b\nIsNoFile=True\n[Other]\nx=2\n[Third]\nName=x\n", File.ReadAllText(path));
        }

        private static string Start(string arguments)
        {
            // Runs the built program from the working directory, which is where Config.ini lives.
            var process = Process.Start(new ProcessStartInfo("mono", "AutoFolderMirror.exe " + arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            return process.StandardOutput.ReadToEnd().Trim();
        }

        [Fact]
        public void StartMirrorsFromArgumentsThenFromSavedSettings()
        {
            File.Delete("Config.ini");
            var source = MakeSource();
            var target = Path.Combine(Root, "target");
            Assert.Equal(Placeholders, Listing(Start(source + " " + target)));
            Assert.Equal("[Config]\nSourceDirPath=" + source + "\nTargetBaseDirPath=" + target + "\n", File.ReadAllText("Config.ini"));
            Directory.Delete(target, true);
            // [Config] is the last section, so the appended key lands in it.
            File.AppendAllText("Config.ini", "IsNoFile=False\n");
            Assert.Equal("sub/ sub/deep/", Listing(Start("")));
            // Only the second run's folder remains, because the first run's target was deleted.
            Assert.StartsWith(target, Directory.GetDirectories(target).Single());
        }
    }
}
