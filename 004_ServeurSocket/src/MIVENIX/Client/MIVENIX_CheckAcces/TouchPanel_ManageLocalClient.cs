/*
 * Declares a class that has only an empty parameterless constructor and no other members.
 */
using MIVENIX;
using QUAMERA;

namespace TouchPanel
{
    public class ManageLocalClient
    {
        public ManageLocalClient()
        {
        }
    }
}
