using System;
using System.IO;
using MIVENIX;

namespace TouchPanel
{
	/// <summary>
	/// Resolves the photo folder, grouping individuals into subfolders of 100.
	/// </summary>
	class PhotosPath
	{
		static bool photopathChecked = false;
 
		public PhotosPath()
		{
		}
 
		public static String dir(int indivID)
		{
			// chemin lié à l'individu en cours
			int grp = indivID/100;  // regroupe par lot de 100 individu
			// Example: ID 1234 goes in subfolder "12".
			String res = QUAMERA.QUAMERAFileNameFunctions.Concat(dir(), Convert.ToString(grp));  
			return res;
		}
 
		public static String dir()
		{
			if(!photopathChecked)
			{
				// Set before trying, so the old-folder rename is attempted once per process even
				// if it throws.
				photopathChecked = true;
				try
				{
					if(Directory.Exists(TouchPanelCongig.config.getPhotosPathOld()))
					{
						Directory.Move(TouchPanelCongig.config.getPhotosPathOld(), TouchPanelCongig.config.getPhotosPathOld()+"_ancien");
					}
				}
				catch(Exception){}
			}
 
			return TouchPanelCongig.config.getPhotosPath(); // chemin de reference pour les photos
		}
	}
}
