/*
 * Lets subclasses reach the photo database as well as the main one. getDataConnectionPhoto returns
 * null unless the stored connection's exact runtime type is DataConnectionMIVENIXAndPhoto.
 */
namespace MIVENIX
{
	public class DataConnectedMIVENIXAndPhoto: DataConnectedMIVENIX
	{
		protected DataConnectedMIVENIXAndPhoto(DataConnectionMIVENIXAndPhoto v_dataConnection): base(v_dataConnection)
		{
		}

		protected DataConnectedMIVENIXAndPhoto(DataConnectionMIVENIX v_dataConnection): base(v_dataConnection)
		{
		}
		
		protected DataConnectionMIVENIX getDataConnectionPhoto()
		{
			if (_dataConnection == null)
			{
				return null;
			}
			
			if (_dataConnection.GetType() == typeof(DataConnectionMIVENIXAndPhoto))
			{
				return ((DataConnectionMIVENIXAndPhoto)_dataConnection).getDataConnectionPhoto();
			}
			
			return null;
		}
		
		protected new DataConnectionMIVENIX getDataConnection()
		{
			return _dataConnection;
		}
		
		protected DataConnectionMIVENIXAndPhoto getDataConnectionAndPhoto()
		{
			// A direct cast: it throws InvalidCastException when the object was built with a plain
			// DataConnectionMIVENIX.
			return (DataConnectionMIVENIXAndPhoto)_dataConnection;
		}

	}
}
