/*
 * Scans an INI file line by line, tracking the current [section], and returns the trimmed value of
 * the first key that matches both section and key case-insensitively, or an empty string.
 */
using System;
using System.IO;

namespace BellelixDDNS
{
    public class IniWR
    {
        public string path;

        public string IniReadValue(string Section, string Key)
        {
            string section = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                // Requiring eq > 0 skips lines with no '=' or with an empty key name.
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2).Trim();
                else if (eq > 0 && string.Equals(section, Section, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(line.Substring(0, eq).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(eq + 1).Trim();
            }
            return "";
        }
    }
}
