using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using Zalmevik.Garratia;


namespace Zalmevik.DirectAuthorize.Agent.Service
{
	/// <summary>
	/// Utilities for handling full path notation options.
	/// </summary>
	public static class PathUtilities
	{
		/// <summary>
		/// Compared case-insensitively against the whole input only; a list that merely contains
		/// this word is split and expanded like any other path string.
		/// </summary>
		const string SystemPathKeyword = "SYSTEMPATH";

		static string m_system32;
		static string m_windows;
		static string m_syswow64;
		static string m_programFiles;
		static string m_programFiles86;
		static string m_winAgentInstall;

		/// <summary>
		/// Initializes the full path notation settings for the agent service.
		/// </summary>
		static PathUtilities()
		{
			// All other folders derive from this value, so it is read once when the type is first
			// used and never refreshed afterwards.
			m_system32 = Environment.GetFolderPath(Environment.SpecialFolder.System);

			// we have to do some path modifications in order to get the following paths
			m_windows = m_system32.Substring(0, m_system32.LastIndexOf('\\'));									    // c:\windows
			// On a 64-bit process the system folder is the 64-bit one, so SysWOW64 is built next
			// to it; a 32-bit process keeps both names pointing at the same folder.
			m_syswow64 = (IntPtr.Size == 8) ? Path.Combine(m_windows, "SysWOW64") : m_system32;						// c:\windows\syswow64
			m_programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);                    // c:\program files	
			// Built by appending the suffix instead of asking the system, so it depends on the
			// 64-bit program files name ending where that suffix belongs.
			m_programFiles86 = (IntPtr.Size == 8) ? m_programFiles + " (x86)" : m_programFiles;					    // c:\program files (x86)			
			m_winAgentInstall = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);                    // winagent install directory
		}

		/// <summary>
		/// Splits the system paths into recognizable full path notation paths, 
		/// and returns a list of the results.
		/// </summary>
		/// <param name="pathString"></param>
		/// <returns></returns>
		public static List<string> ExpandPath(string pathString)
		{
			List<string> paths = new List<string>();
			if (!String.IsNullOrEmpty(pathString))
			{
				if (String.Equals(pathString, SystemPathKeyword, StringComparison.OrdinalIgnoreCase))
				{
					paths.Add(m_system32);
					paths.Add(m_windows);
					paths.Add(m_programFiles);

					// Only a 64-bit process adds these two; elsewhere they equal folders already
					// listed and would be duplicates.
					if (IntPtr.Size == 8)
					{
						paths.Add(m_programFiles86);
						paths.Add(m_syswow64);
					}

				}
				else
				{
					// Empty segments, such as from a trailing ';', still produce an empty entry in
					// the result.
					foreach (string aPath in pathString.Split(';'))
					{
						string path = Expand(aPath);
						paths.Add(path);
					}
				}
			}

			return paths;
		}

		/// <summary>
		/// Expands the full-path notation components of a given path into its literal path.
		/// </summary>
		/// <param name="stringValue">The path to evaluate.</param>
		/// <returns>The new path using the literal file paths.</returns>
		public static string Expand(string stringValue)
		{
			// Null stays null here, while ExpandPath returns an empty list for null or empty
			// input.
			if (stringValue == null) return null;
			
			stringValue = stringValue.Replace("%system32%", m_system32, StringComparison.OrdinalIgnoreCase);
			stringValue = stringValue.Replace("%systemroot%", m_windows, StringComparison.OrdinalIgnoreCase);
			stringValue = stringValue.Replace("%syswow64%", m_syswow64, StringComparison.OrdinalIgnoreCase);
			stringValue = stringValue.Replace("%program files%", m_programFiles, StringComparison.OrdinalIgnoreCase);
			// Runs after the plain program files token, which does not match this one because of
			// the "(x86)" text, so the order does not matter here.
			stringValue = stringValue.Replace("%program files(x86)%", m_programFiles86, StringComparison.OrdinalIgnoreCase);
			stringValue = stringValue.Replace("%winagentinstall%", m_winAgentInstall, StringComparison.OrdinalIgnoreCase);

			// Trimmed only after replacement, so spaces around each ';'-separated segment are
			// dropped from the final path.
			return stringValue.Trim();
		}
	}
}
