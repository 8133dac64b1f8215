/*
 * Reads and writes single INI values by [section, key] as Shift_JIS text. Every get or set rereads
 * the whole file, and every set rewrites it, so nothing is cached between calls. Find locates the
 * key in the first matching section and also reports where a new key would go.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DbBackup
{
    //Iniファイルの読み書き ini[セクション, キー]
    //(Mono では kernel32 のプロファイル関数を呼べないため、ファイルを直接読み書きする)
    class IniFile
    {
        private static readonly Encoding IniEncoding = Encoding.GetEncoding("shift_jis");
        private readonly string path;

        public IniFile(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Names match case-insensitively. A missing file, section or key reads as "", and
        /// otherwise the value is the text after the first '=', trimmed.
        /// </summary>
        public string this[string section, string key]
        {
            get
            {
                List<string> lines = ReadLines();
                int index = Find(lines, section, key, out _);
                return index < 0 ? "" : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
            }
            set
            {
                List<string> lines = ReadLines();
                int index = Find(lines, section, key, out int end);
                // A found key's line is replaced, so its spacing and casing become key=value.
                // Otherwise the key goes after the section's last non-blank line, or a new section
                // is appended. Example: [A], x=1, blank, [B] with new key y in A gives end 2,
                // placing y before the blank line.
                if (index >= 0)
                {
                    lines[index] = key + "=" + value;
                }
                else if (end >= 0)
                {
                    lines.Insert(end, key + "=" + value);
                }
                else
                {
                    lines.Add("[" + section + "]");
                    lines.Add(key + "=" + value);
                }
                File.WriteAllLines(path, lines, IniEncoding);
            }
        }

        private List<string> ReadLines()
        {
            return File.Exists(path) ? new List<string>(File.ReadAllLines(path, IniEncoding)) : new List<string>();
        }

        //キーの行番号(無ければ -1)、end はセクション内の最後の行の次(セクションが無ければ -1)
        private static int Find(List<string> lines, string section, string key, out int end)
        {
            end = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("["))
                {
                    if (inSection) break;
                    inSection = line.Equals("[" + section + "]", StringComparison.OrdinalIgnoreCase);
                    if (inSection) end = i + 1;
                    continue;
                }
                if (!inSection || line.Length == 0) continue;
                end = i + 1;
                int equal = line.IndexOf('=');
                if (equal > 0 && line.Substring(0, equal).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
