using System.Collections.Generic;
using System.IO;

// ini.ini の読み書き ([section] の行の後に key=value の行が続く形、UTF-8、Mono には Windows の GetPrivateProfileString がないので)
static class NativeMethods
{
	const string ini_path = ".\\ini.ini";

	public static string read_ini(string section, string key, string default_value)
	{
		string current = null;
		foreach (string line in File.ReadAllLines(ini_path))
		{
			if (line.StartsWith("[") && line.EndsWith("]"))
			{
				current = line.Substring(1, line.Length - 2);
			}
			else if (current == section && line.StartsWith(key + "="))
			{
				return line.Substring(key.Length + 1);
			}
		}
		return default_value;
	}

	/// <summary>
	/// Replaces the key's value in its section, or adds the key at the end of the section (and the
	/// section at the end of the file); every other line stays as it is.
	/// </summary>
	public static void write_ini(string section, string key, string value)
	{
		var lines = new List<string>(File.Exists(ini_path) ? File.ReadAllLines(ini_path) : new string[0]);
		int end = -1; // 対象セクションの最後の行の次
		string current = null;
		for (int i = 0; i < lines.Count; i++)
		{
			if (lines[i].StartsWith("[") && lines[i].EndsWith("]"))
			{
				current = lines[i].Substring(1, lines[i].Length - 2);
			}
			else if (current == section && lines[i].StartsWith(key + "="))
			{
				lines[i] = key + "=" + value;
				File.WriteAllLines(ini_path, lines);
				return;
			}
			if (current == section && lines[i].Trim() != "")
			{
				end = i + 1;
			}
		}
		if (end == -1)
		{
			lines.Add("[" + section + "]");
			end = lines.Count;
		}
		lines.Insert(end, key + "=" + value);
		File.WriteAllLines(ini_path, lines);
	}
}
