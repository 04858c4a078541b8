/*
 * Path helpers for Unity: slash normalising, project-relative asset paths, recursive folder
 * copying, and text files read and written in a per-platform folder chosen by
 * PathForDocumentsFile.
 */
using System.IO;
using UnityEngine;

public class FileUtils
{
	public static string fixSlashes(string s)
	{
		return s.Replace("\\", "/");
	}
	
	public static string getRelativeAssetPath(string pathName)
	{
		// Backslashes become forward slashes first so the match against Application.dataPath can
		// succeed, e.g. dataPath + "/Tex/a.png" becomes "Assets/Tex/a.png".
		return fixSlashes(pathName).Replace(Application.dataPath, "Assets");
	}

	public static void CopyFolder(string sourceFolder, string destFolder)
	{
		if (!Directory.Exists(destFolder))
			Directory.CreateDirectory(destFolder);
		string[] files = Directory.GetFiles(sourceFolder);
		foreach (string file in files)
		{
			string name = Path.GetFileName(file);
			string dest = Path.Combine(destFolder, name);
			// File.Copy without overwrite throws if the destination file already exists, so
			// copying into a folder that already holds the same names fails.
			File.Copy(file, dest);
		}
		string[] folders = Directory.GetDirectories(sourceFolder);
		foreach (string folder in folders)
		{
			string name = Path.GetFileName(folder);
			string dest = Path.Combine(destFolder, name);
			CopyFolder(folder, dest);
		}
	}
	
	public static void WriteStringToFile( string str, string filename ) 
	{
		string path = PathForDocumentsFile( filename );
		File.WriteAllText( path, str );
	}
	
	public static string ReadStringFromFile( string filename )
	{
		string path = PathForDocumentsFile( filename );
		if( File.Exists( path ) ) {
			return File.ReadAllText( path );
		}
		return null;
	}
	
	public static string PathForDocumentsFile( string filename )
	{
		// On iOS the last five characters and then the last path segment are cut from dataPath,
		// and the file goes in a Documents folder there; Android and other platforms use the
		// parent folder of persistentDataPath or dataPath.
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			string path = Application.dataPath.Substring( 0, Application.dataPath.Length - 5 );
			path = path.Substring( 0, path.LastIndexOf( '/' ) );
			return Path.Combine( Path.Combine( path, "Documents" ), filename );
		}
		if (Application.platform == RuntimePlatform.Android) {
			string path = Application.persistentDataPath;
			path = path.Substring( 0, path.LastIndexOf( '/' ) );
			return Path.Combine( path, filename );
		}
		string path2 = Application.dataPath;
		path2 = path2.Substring( 0, path2.LastIndexOf( '/' ) );
		return Path.Combine( path2, filename );
	}
}
