/*
 * Declares a contract for objects that can supply their DataConnectionMIVENIX.
 */
using Microsoft.Win32;
using System.Windows.Forms;
using QUAMERA;

namespace MIVENIX
{
    public interface DataConnectedMIVENIXInterface
    {
        DataConnectionMIVENIX getDataConnection();
    }

}
