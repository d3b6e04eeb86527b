/*
 * Reads and writes ini files with no caching. Each call loads the whole file as UTF-8, locates the
 * section and key with FindKey, and a write saves the whole file back as UTF-8 without BOM. The
 * instance methods use FileName, while the ByFile methods take any path. Section and key names
 * compare case-insensitively, and a write creates the file if it is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace km_balance_c
{
    /// <summary>
    /// ini文件读写(节名、键名不分大小写，等号两边的空格忽略，写入时文件不存在则新建)
    /// </summary>
    public class Km_IniFile
    {
        public string FileName;

        public Km_IniFile()
        {
        }

        public Km_IniFile(string file)
        {
            FileName = file;
        }

        public string ReadString(string section, string key, string defaultValue)
        {
            return ReadStringByFile(FileName, section, key, defaultValue);
        }

        public void WriteString(string section, string key, string value)
        {
            WriteStringByFile(FileName, section, key, value);
        }

        public string ReadStringByFile(string file, string section, string key, string defaultValue)
        {
            if (!File.Exists(file))
            {
                return defaultValue;
            }
            List<string> lines = new List<string>(File.ReadAllLines(file, Encoding.UTF8));
            int start, end;
            int index = FindKey(lines, section, key, out start, out end);
            if (index < 0)
            {
                return defaultValue;
            }
            // The value is everything after the first '=', trimmed, so "key = a=b " gives "a=b".
            return lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
        }

        public void WriteStringByFile(string file, string section, string key, string value)
        {
            List<string> lines = File.Exists(file) ? new List<string>(File.ReadAllLines(file, Encoding.UTF8)) : new List<string>();
            int start, end;
            int index = FindKey(lines, section, key, out start, out end);
            // A null value is written as an empty value.
            string line = key + "=" + (value ?? "");
            if (index >= 0)
            {
                // An existing key, the first match in the section, is replaced in place.
                lines[index] = line;
            }
            else if (start >= 0)
            {
                // New keys go right after the section's last non-blank line: "[A]","x=1","","[B]"
                // becomes "[A]","x=1","y=2","","[B]".
                lines.Insert(end, line);
            }
            else
            {
                // A missing section is appended at the end of the file along with the key.
                lines.Add("[" + section + "]");
                lines.Add(line);
            }
            File.WriteAllLines(file, lines.ToArray(), new UTF8Encoding(false));
        }

        public void DeleteSection(string section)
        {
            if (!File.Exists(FileName))
            {
                return;
            }
            List<string> lines = new List<string>(File.ReadAllLines(FileName, Encoding.UTF8));
            int start, end;
            FindKey(lines, section, null, out start, out end);
            if (start >= 0)
            {
                // start-1 is the header line, so this removes the header through the section's
                // last non-blank line; e.g. "[A]","x=1","","[B]" loses "[A]" and "x=1" and keeps
                // the blank line.
                lines.RemoveRange(start - 1, end - start + 1);
                File.WriteAllLines(FileName, lines.ToArray(), new UTF8Encoding(false));
            }
        }

        /// <summary>
        /// 查找键所在行; start为节内第一行, end为节后第一行(节不存在时均为-1)
        /// </summary>
        private static int FindKey(List<string> lines, string section, string key, out int start, out int end)
        {
            start = end = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // A second header after the wanted section ends the scan.
                    if (start >= 0)
                    {
                        break;
                    }
                    if (string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase))
                    {
                        start = i + 1;
                    }
                    continue;
                }
                if (start < 0)
                {
                    continue;
                }
                if (line != "")
                {
                    // end follows the line after the last non-blank line, so comment lines count
                    // as content too.
                    end = i + 1;
                }
                int eq = line.IndexOf('=');
                // eq > 0 skips lines that start with '='; with a null key, as DeleteSection
                // passes, the whole section is scanned without matching.
                if (key != null && eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            // For an empty section end is set to start, so inserts land right after the header.
            if (start >= 0 && end < start)
            {
                end = start;
            }
            return -1;
        }
    }
}
