using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace DorneMex
{
	public static class StringHelp
	{
		public static bool ToBool(this string str)
		{
			// Any text other than "true" in any case or "1" gives false, including "yes" and the
			// empty string.
			string val = str.ToUpper().Trim();
			return val == "TRUE" || val == "1";
		}

		public static float ToFloat(this string str)
		{
			// Fixed en-US format so "1.5" parses the same whatever the console's culture.
			return float.Parse(str, new CultureInfo("en-us").NumberFormat);
		}

		public static int ToInt(this string str)
		{
			// Uses the current culture and throws on non-numeric text.
			return int.Parse(str);
		}

		public static IEnumerable<string> SplitRight(this string str, char c, int maxResults)
		{
			return SplitRight(str, new[] { c }, maxResults);
		}

		/// <summary>
		/// Splits from the right at most maxResults - 1 times; e.g. "a\b\c" with '\\' and 2 gives
		/// ["a\b", "c"], with the unsplit remainder first.
		/// </summary>
		public static IEnumerable<string> SplitRight(this string str, char[] chars, int maxResults)
		{
			List<string> ret = new List<string>();

			int max = maxResults - 1;
			// A maxResults of 1 or less gives the whole string as the single result.
			for (int i = 0; i < max && !string.IsNullOrEmpty(str); i++)
			{
				int splitAt = chars.Select(c => str.LastIndexOf(c)).Max();
				// When no separator remains, splitting stops and the parts found so far are kept.
				if (splitAt == -1)
					break;

				// Parts are found right to left and inserted at the front to keep their order.
				ret.Insert(0, str.Substring(splitAt + 1));
				str = str.Substring(0, splitAt);
			}
			ret.Insert(0, str); // the first part, remainder of string

			return ret;
		}

		public static string GetDirectory(this string str)
		{
			IEnumerable<string> dirs = str.CleanUpRelativeDirs().SplitRight('\\', 2);

			// With no backslash the path is a bare name, so its directory is empty.
			if (dirs.Count() == 1)
				return "";
			else
				return dirs.First();
		}

		public static string GetExtension(this string str)
		{
			string ext = new FileInfo(str).Extension;
			// Drops the leading dot, e.g. ".xml" becomes "xml".
			return !string.IsNullOrEmpty(ext) ? ext.Substring(1) : ext;
		}

		public static string AppendPath(this string str, string additional)
		{
			return Path.Combine(str, additional);
		}

		public static IEnumerable<string> EnumerateFiles(this string str)
		{
			return new DirectoryInfo(str).GetFiles().Select(file => str.AppendPath(file.Name));
		}

		public static IEnumerable<string> EnumerateDirectories(this string str)
		{
			return new DirectoryInfo(str).GetDirectories().Select(dir => str.AppendPath(dir.Name));
		}

		public static bool Exists(this string str)
		{
			return new FileInfo(str).Exists || new DirectoryInfo(str).Exists;
		}

		internal static IEnumerable<string> EnumerateFiles(this string str, Microsoft.Xna.Framework.Content.ContentManager content)
		{
			return new DirectoryInfo(content.RootDirectory.AppendPath(str)).GetFiles()
				.Select(file => str.AppendPath(
					file.Name.Substring(0, file.Name.Length - ".xnb".Length))); // remove .xnb extension
		}

		internal static IEnumerable<string> EnumerateDirectories(this string str, Microsoft.Xna.Framework.Content.ContentManager content)
		{
			return new DirectoryInfo(content.RootDirectory.AppendPath(str)).GetDirectories().Select(
				dir => str.AppendPath(dir.Name));
		}

		internal static bool Exists(this string str, Microsoft.Xna.Framework.Content.ContentManager content)
		{
			string withExt = content.RootDirectory.AppendPath(str) + ".xnb";
			// A file matches as a compiled asset, with ".xnb" appended; a folder matches by its name.
			return new FileInfo(withExt).Exists || new DirectoryInfo(content.RootDirectory.AppendPath(str)).Exists;
		}

		public static string GetName(this string str)
		{
			return str.CleanUpRelativeDirs().Split('\\').Last();
		}

		public static string GetNameWithoutExtension(this string str)
		{
			string file = str.GetName();
			string ext = file.GetExtension();
			if (ext.Length == 0)
				return file;
			// Subtracts one more for the dot, e.g. "map.xml" gives "map".
			return file.Substring(0, file.Length - ext.Length - 1);
		}

		public static DateTime GetLastModified(this string str)
		{
			return new FileInfo(str).LastWriteTime;
		}

		public static string CleanUpRelativeDirs(this string str)
		{
			string path = str.ToWindowsPath();

			// Removes a "name\..\" pair, the whole name with any dots in it, where the name is not
			// "." or ".." itself; repeated until nothing changes so nested ones like "a\b\..\..\"
			// collapse too.
			Regex findInvalid = new Regex(@"(?<=^|\\)(?!\.\.?\\)[^\\]+\\\.\.\\");
			while (true)
			{
				string cleaned = findInvalid.Replace(path, "");
				if (cleaned == path)
					return cleaned;
				path = cleaned;
			}
		}

		public static string ToWindowsPath(this string str)
		{
			str = str.Replace('/', '\\');
			// Only one trailing backslash is removed.
			if (str.EndsWith("\\"))
				str = str.Substring(0, str.Length - 1);
			return str;
		}
	}
}
