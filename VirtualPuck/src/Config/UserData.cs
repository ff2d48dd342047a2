/*
 * Creates a VirtualPuck folder under the user's application-data directory when constructed, and
 * joins file names onto that folder's path.
 */
using System;
using System.IO;

namespace VirtualPuck.Config
{
	public class UserData
	{
		public UserData()
		{
			var vpDataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\VirtualPuck";

			Directory.CreateDirectory(vpDataDir);
		}

		public virtual string FilePath(string fileName)
		{
			return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\VirtualPuck\" + fileName;
		}
	}
}
