/*
 * Loads and saves the keys of a string dictionary in one INI section through the Win32
 * profile-string functions. The dictionary's existing keys decide which entries are read, and its
 * current values act as defaults.
 */
using System;
using System.Text;
using System.Linq;
using System.Windows;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace DaltaTix
{
    public class IniTool
    {
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName);
        [DllImport("Kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);

        /// <summary>
        /// A missing file leaves the dictionary unchanged, and an empty or absent value keeps the
        /// default. The keys are copied to an array first because the dictionary is modified inside
        /// the loop.
        /// </summary>
        public static void LoadINI(string section, Dictionary<string, string> outDictionary, string path)
        {
            if (!File.Exists(path))
                return;

            foreach (var key in outDictionary.Keys.ToArray())
            {
                string value = Read(section, key, path);
                if (!string.IsNullOrEmpty(value))
                {
                    outDictionary[key] = value;
                }
            }
        }
        /// <summary>
        /// If the target directory does not exist it is created; if creation fails the error is
        /// shown and nothing is written.
        /// </summary>
        public static void SaveINI(string section, Dictionary<string, string> outDictionary, string path)
        {
            string dir = System.IO.Path.GetDirectoryName(path);
            if (!System.IO.Directory.Exists(dir))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(dir);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                    return;
                }
            }

            foreach (var key in outDictionary.Keys.ToArray())
            {
                Write(section, key, outDictionary[key], path);
            }
        }

        static void Write(string Section, string Key, string Value, string iniFilePath)
        {
            WritePrivateProfileString(Section, Key, Value, iniFilePath);
        }
        /// <summary>
        /// The buffer holds 255 characters, so longer values come back truncated. A missing key
        /// yields the empty default, which LoadINI treats as "keep the current value".
        /// </summary>
        static string Read(string Section, string Key, string iniFilePath)
        {
            StringBuilder _sb = new StringBuilder(255);
            GetPrivateProfileString(Section, Key, string.Empty, _sb, 255, iniFilePath);
            return _sb.ToString();
        }
    }
}
