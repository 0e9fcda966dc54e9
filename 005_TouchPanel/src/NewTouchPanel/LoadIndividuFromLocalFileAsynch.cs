/*
 * Fills the individual list from the local file, reporting progress while deserializing.
 */
using System.IO; 
using MIVENIX;
using QUAMERA; 

namespace TouchPanel
{
    class LoadIndividuFromLocalFileAsynch : LoadIndividusAsynch
    {
		public override void load()
		{
			_listIndividus = null;

			// lecture de la liste des individus depuis le fichier local:
			ListIndividuInfo listIndividus = new ListIndividuInfo();
            FileStream infoFile = new FileStream( TouchPanelCongig.config.getListIndividuFileName() , FileMode.Open);
			try
			{
                listIndividus.Deserialize( infoFile , progress);
				// _listIndividus stays null unless deserializing succeeds.
				_listIndividus =  listIndividus;
			}
			finally
			{
				infoFile.Close(); 
			}
		}
    }
}
