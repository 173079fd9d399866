/*
 * Static path and folder helpers for a Unity project. They convert between absolute paths and
 * paths relative to the project folder or the Assets data folder, trim file names, build
 * time-stamped version strings, empty folders and find folders that hold nothing but ignorable
 * entries. The project folder is taken as the parent of Application.dataPath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ValnoVia.Util;
using UnityEngine;

namespace RENNOTO
{
	public class KFileUtil 
	{
		// 0
		public static string GetFullPathWithRelativeProjectPath(string path) 
		{
			// A path that starts with / or contains a colon, such as a drive letter, is returned
			// trimmed as absolute; any other path is joined to the project folder.
			path = path.Trim();
			if (path.StartsWith("/") || path.Contains(":")) {
				return path;
			}
			path = Path.Combine(GetProjectPath(), path);
			return path;
		}

		// 1
		public static string GetRelativePath(string absPath, string curPath) 
		{
			// Returns null when either path cannot be parsed as a Uri. Appending /. makes curPath
			// count as a folder, so /p/Assets/x.png against /p gives Assets/x.png.
			string result = null;
			try {
				Uri absoluteUri = new Uri(absPath);
				Uri curUri = new Uri(curPath + "/.");
				result = curUri.MakeRelativeUri(absoluteUri).ToString();
			} catch (Exception e) {
			}
			return result;
		}

		/// <summary>
		/// Returns null when dir does not exist. Each level adds one ../ before the parent is
		/// taken, so /p/Assets with lv 1 gives /p.
		/// </summary>
		public static string GetParentDir(string dir, int lv = 1)
		{
			if (!Directory.Exists(dir)) {
				return null;
			}
			string target = "/";
			for (int i = 0; i < lv; ++i) {
				target += "../";
			}
			return Directory.GetParent(dir + target).FullName;
		}

		// 2
		public static string GetRelativeProjectPath(string absPath) 
		{
			string curPath = GetProjectPath();
			return GetRelativePath(absPath, curPath);
		}
		
		// 3
		public static string GetRelativeDataPath(string absPath) 
		{
			return GetRelativePath(absPath, Application.dataPath);
		}

		public static string GetProjectPath()
		{
			return GetParentDir(Application.dataPath);
		}

		public static string RemoveLastSuffix (string fn)
		{
			// The pos > 0 test keeps a name whose only dot is its first character, such as
			// .gitignore, whole.
			int pos = fn.LastIndexOf(".");
			if (pos > 0)
				return fn.Substring(0, pos);
			return fn;
		}
		
		public static string GetFileName (string fn)
		{
			int pos1 = fn.LastIndexOf('/');
			int pos2 = fn.LastIndexOf('\\');
			// Takes the later of the last slash and the last backslash, so paths with mixed
			// separators work.
			int pos = Mathf.Max(pos1, pos2);
			if (pos >= 0)
				return fn.Substring(pos + 1);
			return fn;
		}
		
		public static string Dirs2FileName (string path)
		{
			return path.Replace('/','_').Replace('\\','_');
		}
		
		public static string GenTimeVersion ()
		{
			// Local time as two digits each for year, month and day, then a dash and two digits
			// each for hour and minute.
			return DateTime.Now.ToString("yyMMdd-HHmm");
		}
		
		/*remove all files/directories in path*/
		public static void EmptyFolder (string path)
		{
			if (Directory.Exists(path)) {
				string [] files = System.IO.Directory.GetFileSystemEntries(path);
				foreach (string element in files) {
					if (File.Exists(element)) {
						File.Delete(element);
					} else {
						Directory.Delete(element, true);
					}
				}
			}
		}
		
		// get empty folder with some white or blacklist
		public static string[] GetEmptyFolder(string path, string[] whiteList = null, string[] blackList = null)
		{
			List<string> list = new List<string>();
			CheckDirISEmpty(path, list, whiteList, blackList);
			return list.ToArray();
		}
		
		/// <summary>
		/// Walks the tree depth first and adds each empty folder to list, children before parents.
		/// A whitelisted entry makes its folder non-empty and a blacklisted one is skipped. A
		/// folder counts as empty when it holds only blacklisted entries or empty subfolders, so a
		/// parent of only empty folders is added along with them.
		/// </summary>
		protected static bool CheckDirISEmpty(string path, List<string> list, string[] whiteList, string[] blackList)
		{
			bool empty = true;
			string[] files = System.IO.Directory.GetFileSystemEntries(path);
			foreach (string element in files) {
				if (IsInList(element, whiteList)) {
					empty = false; // it contains important file
				} else if (IsInList(element, blackList)) {
					continue;
				} else if (Directory.Exists(element)) {
					if (!CheckDirISEmpty(element, list, whiteList, blackList)) {
						empty = false;
					}
				} else {
					empty = false;
				}
			}
			if (empty) {
				list.Add(path);
			}
			return empty;
		}
		
		protected static bool IsInList(string path, string[] list)
		{
			if (list == null || list.Length == 0) {
				return false;
			}
			foreach (string blackCheck in list) {
				// Matches by case-insensitive suffix, so a list entry such as .meta matches any
				// path ending in that text.
				if (path.ToLower().EndsWith(blackCheck.ToLower())) {
					return true;
				}
			}
			return false;
		}
	}
}
