/*
 * A touch-panel reader that adds to ReaderBase an IP address parsed from the connection info.
 */
using System;
using System.Net;

namespace MIVENIX
{
    public class TouchPanel:ReaderBase
    {
        protected IPAddress _IP;
        
        public TouchPanel(int v_id)
            : base(v_id)
        {
            typePeriph = MIVENIX.Periph.type.TouchPanel;
            _name = "TouchPanel " + v_id.ToString();
        }

        public IPAddress IP
        {
            get
            {
                return _IP;
            }
        }

        protected override void setconnexionInfo(string value)
        {
            base.setconnexionInfo(value);
   
                // Takes the text before the first colon, so "host:port" gives host; when that text
                // is not an IP, TryParse sets _IP to null.
                IPAddress.TryParse(_connexionInfo.Split(':')[0], out _IP);  
        }

        public override string ToStringDetails()
        {
            return base.ToStringDetails() + " - " + (_IP != null ? _IP.ToString() : "");
        }

    }
}
