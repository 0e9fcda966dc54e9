/*
 * Declares the event-handler signatures for access-check results, individual balance info, badge
 * reads, access codes and individual events; each one receives the sender and a typed arguments
 * object.
 */
using System.Net.Sockets;
using System.Windows.Forms;
using QUAMERA;

namespace MIVENIX
{
    //Acces
    
    public delegate void CheckAccesResultEventHandler(object sender, CheckAccesInfosEventArgs e);



    

    public delegate void SoldesIndivInfosEventHandler(object sender, SoldesIndivInfosArgs e);

    public delegate void EventBadge(object sender, BadgeEventArgs e);

    public delegate void EventCodeAcces(object sender, CheckAccesEventArgs e);

    public delegate void EventIndividu(object sender, IndividuEventArgs e);

    
}
