using System.Collections.Generic;
using System.IO;

/// <summary>
/// Settings read from a plain key=value file; blank lines and lines starting with # are skipped.
/// </summary>
internal sealed class SettingsManager
{
    public Dictionary<string, string> Values = new Dictionary<string, string>();

    public void Load(string path)
    {
        foreach (string line in File.ReadAllLines(path))
        {
            string text = line.Trim();
            int separator = text.IndexOf('=');
            if (text.Length == 0 || text.StartsWith("#") || separator < 1)
            {
                continue;
            }
            this.Values[text.Substring(0, separator).Trim()] = text.Substring(separator + 1).Trim();
        }
    }
}
