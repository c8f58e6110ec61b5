using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace BraviNo.FS.BraviNoHost.Common
{
    /// <summary>
    /// Shared helpers of the programs: the running program's version and folder, file and folder
    /// housekeeping, XML deserialisation and the MD5 check of a downloaded file.
    /// </summary>
    public static class Utils
    {
        static Assembly program = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();

        public static string currentAssemblyVersion { get; internal set; } = program.GetName().Version.ToString();

        public static string exeName { get; } = Path.GetFileNameWithoutExtension(program.Location);

        /// <summary>
        /// The program's folder, where updates are installed.
        /// </summary>
        public static string exePath { get; internal set; } = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Deletes a file even when it is read-only; a missing file is no error.
        /// </summary>
        public static void fileDeleteForced(string path)
        {
            if (!File.Exists(path)) return;
            File.SetAttributes(path, FileAttributes.Normal);
            File.Delete(path);
        }

        public static void createDir(string path)
        {
            Directory.CreateDirectory(path);
        }

        public static T deserialize<T>(string xml)
        {
            using (var reader = new StringReader(xml))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }

        /// <summary>
        /// Copies every file and sub-folder of src into dst, overwriting what is there.
        /// </summary>
        public static void copyDirectory2(string src, string dst)
        {
            copyDirectory(src, dst, new Action<string>[0]);
        }

        /// <summary>
        /// Like copyDirectory2, but first runs each action on the path of every target file.
        /// </summary>
        public static void copyDirectory(string src, string dst, IEnumerable<Action<string>> beforeCopy)
        {
            createDir(dst);
            foreach (var file in Directory.GetFiles(src))
            {
                var target = Path.Combine(dst, Path.GetFileName(file));
                foreach (var action in beforeCopy) action(target);
                File.Copy(file, target, true);
            }
            foreach (var dir in Directory.GetDirectories(src))
                copyDirectory(dir, Path.Combine(dst, Path.GetFileName(dir)), beforeCopy);
        }

        /// <summary>
        /// Deletes the files of dir, and with recursive those of its sub-folders too; folders stay.
        /// </summary>
        public static void fileDeleteAll(string dir, bool recursive)
        {
            if (!Directory.Exists(dir)) return;
            foreach (var file in Directory.GetFiles(dir, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                fileDeleteForced(file);
        }

        public static void directoryDelete2(string dir, bool recursive)
        {
            if (Directory.Exists(dir)) Directory.Delete(dir, recursive);
        }

        /// <summary>
        /// True when the file's MD5, as hex digits in either case, equals md5.
        /// </summary>
        public static bool isAssemblyValid(string file, string md5)
        {
            if (!File.Exists(file)) return false;
            using (var hasher = MD5.Create())
            using (var stream = File.OpenRead(file))
                return string.Equals(BitConverter.ToString(hasher.ComputeHash(stream)).Replace("-", ""), md5, StringComparison.OrdinalIgnoreCase);
        }
    }
}
