/*
 * Copies an embedded resource of the executing assembly to a file, skipping the copy whenever the
 * file already exists, then marks the written file hidden.
 */
using System.IO;
using System.Reflection;

namespace GtMonitorLibrary
{
	internal static class ResourceExtractor
	{
		public static void ExtractResourceToFile(string resourceName, string filename)
		{
			if (!File.Exists(filename))
			{
				using (var s = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
				using (var fs = new FileStream(filename, FileMode.Create))
				{
					var bytes = new byte[s.Length];
					s.Read(bytes, 0, bytes.Length);

					fs.Write(bytes, 0, bytes.Length);
					File.SetAttributes(filename, System.IO.FileAttributes.Hidden);
				}
			}
		}
	}
}
