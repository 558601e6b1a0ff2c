using System;
using System.IO;

namespace RENNEZO
{
    /// <summary>
    /// Reads Settings.ini in the program's base directory: [section] lines, then key=value lines.
    /// The path is combined, as a base directory need not end in a separator (under mono-service
    /// it does not).
    /// </summary>
    public class IniRW
    {
        /// <summary>
        /// Returns the value as a string, or null when the file, section or key is missing.
        /// Names are matched without regard to case.
        /// </summary>
        public static object ReadSettingFromINI(string section, string key)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings.ini");
            string current = null;
            if (!File.Exists(path))
            {
                return null;
            }
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                }
                else if (equals > 0 && string.Equals(current, section, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(equals + 1).Trim();
                }
            }
            return null;
        }
    }
}
