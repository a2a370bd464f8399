// Stand-in for the Windows Script Host COM library (IWshRuntimeLibrary), which cannot be had
// off Windows: only the members that CompleteWindow2 calls. Save writes the shortcut's fields
// to its path as plain text instead of a binary .lnk file.
using System.IO;

namespace IWshRuntimeLibrary
{
	public interface IWshShortcut
	{
		string WorkingDirectory { get; set; }
		string TargetPath { get; set; }
		string IconLocation { get; set; }
		void Save();
	}

	public class WshShell
	{
		public object CreateShortcut( string pathLink )
		{
			return new WshShortcut( pathLink );
		}
	}

	internal class WshShortcut : IWshShortcut
	{
		private string fullName_;

		public WshShortcut( string fullName )
		{
			fullName_ = fullName;
		}

		public string WorkingDirectory { get; set; }
		public string TargetPath { get; set; }
		public string IconLocation { get; set; }

		public void Save()
		{
			File.WriteAllLines( fullName_, new string[] {
				"TargetPath=" + TargetPath, "WorkingDirectory=" + WorkingDirectory, "IconLocation=" + IconLocation } );
		}
	}
}
