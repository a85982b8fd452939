/*
 * Saves and loads settings in an INI file through the kernel32 profile functions, and recreates a
 * source folder tree inside a new timestamped folder under a chosen base path. Callers set
 * SourceDirPath, IsCopyContent, CriticalFileBytes and IsNoFile, then call the public Mirror
 * overload; it fixes the target folder once, stores it in CurrTargetDirPath and recurses through
 * the tree, copying small files and writing empty placeholders for the rest.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace AutoFolderMirror
{
    public class IniHelp
    {
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        /// <summary>
        /// Default path, Config.ini beside the executable, used when the constructor gets null or
        /// an empty string.
        /// </summary>
        public string IniFile = Application.StartupPath + "\\Config.ini";
        public string path;

        public IniHelp(string FilePath = "")
        {
            path = string.IsNullOrEmpty(FilePath) ? IniFile : FilePath;
        }

        public string ReadValue(string key, string section = "Config")
        {
            StringBuilder temp = new StringBuilder(255);
            // The 255-character buffer truncates longer values, and a missing key or section
            // yields an empty string because the default passed is "".
            GetPrivateProfileString(section, key, "", temp, 255, path);
            return temp.ToString();
        }

        public void WriteValue(string key, object value, string section = "Config")
        {
            // The value must be non-null, since ToString is called on it before writing.
            WritePrivateProfileString(section, key, value.ToString(), path);
        }
    }

    public class MirrorHelper
    {
        public string CurrTargetDirPath;

        /// <summary>
        /// Only read when IsCopyContent is false: true writes empty placeholder files, false
        /// recreates folders only.
        /// </summary>
        public bool IsNoFile { get; set; } = true;

        public string TargetBaseDirPath = "";

        public MirrorHelper()
        {
        }

        public MirrorHelper(string _SourceDirPath)
        {
            SourceDirPath = _SourceDirPath;
        }

        /// <summary>
        /// 是否拷贝文件内容，false：创建个空文件
        /// </summary>
        public bool IsCopyContent { get; set; }

        /// <summary>
        /// 超过此大小的文件将创建个空文件
        /// </summary>
        public int CriticalFileBytes { get; set; }

        /// <summary>
        /// 源文件夹路径
        /// </summary>
        public string SourceDirPath { get; set; }

        /// <summary>
        /// 目标文件夹路径
        /// </summary>
        public string TargetDirPath
        {
            get
            {
                // Evaluated on every get with the current time, so two reads a second apart give
                // different folder names.
                var _SourceDirectoryInfo = new DirectoryInfo(SourceDirPath);

                // No separator between date and time, e.g. "Docs-克隆-2024-05-01130459".
                var _dirName = _SourceDirectoryInfo.Name + "-克隆-" + DateTime.Now.ToString("yyyy-MM-ddHHmmss");
                return Path.Combine(TargetBaseDirPath, _dirName);
            }
        }

        /// <summary>
        /// 目标文件夹(父级文件夹，为文件文件夹的储存路径)
        /// </summary>
        /// <param name="_TargetBaseDirPath"></param>
        public void Mirror(string _TargetBaseDirPath)
        {
            TargetBaseDirPath = _TargetBaseDirPath;
            // Reading the target path once and storing it keeps CurrTargetDirPath equal to the
            // folder actually created.
            CurrTargetDirPath = TargetDirPath;
            Mirror(SourceDirPath, CurrTargetDirPath);
        }

        /// <summary>
        /// 拷贝文件夹(递归子级)
        /// </summary>
        /// <param name="sourceDirPath"></param>
        /// <param name="targetDirPath"></param>
        private void Mirror(string sourceDirPath, string targetDirPath)
        {
            // CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(targetDirPath))
                Directory.CreateDirectory(targetDirPath);

            //拷贝子文件夹
            var directories = Directory.GetDirectories(sourceDirPath);
            foreach (var item in directories)
            {
                DirectoryInfo dir = new DirectoryInfo(item);
                // Depth-first: each subfolder is mirrored completely before this folder's own
                // files are handled.
                Mirror(item, Path.Combine(targetDirPath, dir.Name));
            }

            //拷贝当前文件夹下的文件
            var files = Directory.GetFiles(sourceDirPath, "*.*", SearchOption.TopDirectoryOnly);
            foreach (var item in files)
            {
                var fileInfo = new FileInfo(item);

                var FilePath = Path.Combine(targetDirPath, fileInfo.Name);

                if (IsCopyContent)
                {
                    // Strict comparison: with CriticalFileBytes at 1024, a 1024-byte file is
                    // copied but a 1025-byte file becomes empty; at the default 0, only empty
                    // files are copied.
                    if (fileInfo.Length > CriticalFileBytes)
                    {
                        //只创建个0B的空文件
                        using (File.Create(FilePath)) { };
                    }
                    else
                    {
                        // Without the overwrite flag, File.Copy throws if the target file already
                        // exists.
                        File.Copy(item, FilePath);
                    }
                }
                else
                {
                    if (IsNoFile)
                    {
                        //只创建个0B的空文件
                        using (File.Create(FilePath)) { };
                    }
                }
            }
        }
    }
}
