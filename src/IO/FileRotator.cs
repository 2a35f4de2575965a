/*
 * Keeps at most a given number of files in a folder whose names match a regular expression, and
 * deletes the oldest by creation time. The nested comparer sorts matching files oldest first. The
 * list is then reversed, so the newest come first and every entry after the first number of them
 * is removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace CA.Core.IO
{
	public static class FileRotator
	{
		public static void Rotate(string folderPath, string regexp, int number)
		{
			DirectoryInfo di = new DirectoryInfo(folderPath);

			FileInfo[] files = di.GetFiles();
			List<FileInfo> logFiles = new List<FileInfo>();

			foreach (FileInfo file in files)
			{
				if (!Regex.Match(file.Name, regexp, RegexOptions.Compiled).Success)
					continue;

				logFiles.Add(file);
			}

			logFiles.Sort(new DatetimeComparer());
			logFiles.Reverse();

			// With 7 matches and number 5, GetRange(5, 2) selects the two oldest files; a file
			// that throws IOException stays until a later call.
			if (logFiles.Count > number)
			{
				List<FileInfo> extraFiles = logFiles.GetRange(number, logFiles.Count - number);

				foreach (FileInfo file in extraFiles)
				{
					try
					{
						file.Delete();
					}
					catch (IOException)
					{
						// failed to delete one file at this pass. Try again later
					}
				}
			}
		}

		private class DatetimeComparer : IComparer<FileInfo>
		{
			public int Compare(FileInfo x, FileInfo y)
			{
				if (x.CreationTime < y.CreationTime)
					return -1;
				else if (x.CreationTime > y.CreationTime)
					return 1;
				else
					return 0;
			}
		}
	}
}
