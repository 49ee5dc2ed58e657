using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DALTEDOR
{
	/// <summary>
	/// Reads and writes one ini file beside the plugin assembly. Every call reads the file anew, so
	/// several instances on the same file see each other's writes. Sections and keys are matched
	/// without regard to letter case.
	/// </summary>
	public class IniFile
	{
		private static readonly object m_pLock = new object();
		private string m_sPath;

		public IniFile(string name)
		{
			m_sPath = Path.Combine(Path.GetDirectoryName(typeof(IniFile).Assembly.Location), name);
		}

		/// <summary>
		/// Returns the value, or "" when the key is missing.
		/// </summary>
		public string Read(string key, string section)
		{
			lock (m_pLock)
			{
				List<string> lines = load();
				int i = find(lines, key, section);
				return i < 0 ? "" : lines[i].Substring(lines[i].IndexOf('=') + 1).Trim();
			}
		}

		public bool KeyExists(string key, string section)
		{
			lock (m_pLock)
			{
				return find(load(), key, section) >= 0;
			}
		}

		/// <summary>
		/// Replaces the key's value, or adds the key at the end of its section, adding the section
		/// at the end of the file when it is missing.
		/// </summary>
		public void Write(string key, string value, string section)
		{
			lock (m_pLock)
			{
				List<string> lines = load();
				int i = find(lines, key, section);
				if (i >= 0)
				{
					lines[i] = key + "=" + value;
				}
				else
				{
					int s = lines.FindIndex(l => isSection(l, section));
					if (s < 0)
					{
						lines.Add("[" + section + "]");
						s = lines.Count - 1;
					}
					int end = s + 1;
					while (end < lines.Count && !lines[end].Trim().StartsWith("["))
						end++;
					while (end > s + 1 && lines[end - 1].Trim() == "")
						end--;
					lines.Insert(end, key + "=" + value);
				}
				File.WriteAllLines(m_sPath, lines);
			}
		}

		public void DeleteKey(string key, string section)
		{
			lock (m_pLock)
			{
				List<string> lines = load();
				int i = find(lines, key, section);
				if (i >= 0)
				{
					lines.RemoveAt(i);
					File.WriteAllLines(m_sPath, lines);
				}
			}
		}

		private List<string> load()
		{
			return File.Exists(m_sPath) ? File.ReadAllLines(m_sPath).ToList() : new List<string>();
		}

		private static bool isSection(string line, string section)
		{
			return string.Equals(line.Trim(), "[" + section + "]", StringComparison.OrdinalIgnoreCase);
		}

		private static int find(List<string> lines, string key, string section)
		{
			bool bInSection = false;
			for (int i = 0; i < lines.Count; i++)
			{
				string line = lines[i].Trim();
				if (line.StartsWith("["))
					bInSection = isSection(line, section);
				else if (bInSection && line.Contains("=") && string.Equals(line.Substring(0, line.IndexOf('=')).Trim(), key, StringComparison.OrdinalIgnoreCase))
					return i;
			}
			return -1;
		}
	}
}
