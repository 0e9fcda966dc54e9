/*
 * Turns a badge string into a Badge object. Read badges are first looked up in the badge table.
 * Otherwise a Badge is built from the string and the badge model, with extra INDIVIDU lookups for
 * the two STID card models. The BADGE_TEMPO_ACTIF flag from PARAM_APPLI decides, through
 * badgeWhereClause, whether those lookups also match temporary badge numbers.
 */
using System;
using QUAMERA;
using MIVENIX;

namespace MIVENIX
{
	public class BadgeControl
	{
		public static Badge getBadge(string pNumBadge, bool pIsBadgeLu, ModeleBadge modelebadge, DMISQLInterface dataconnection)
		{
		    Badge rep = null;
		    bool badgeTempoActif = false;
            
			// Only read badges of the STIDDecimal model longer than eight characters are rewritten
			// from decimal to hex. A leading 'a' or 'A' gets a '0' prefix, and only the 'a' case
			// is uppercased. A parse or conversion error is swallowed and the string is kept as it
			// was.
			if(pIsBadgeLu && modelebadge == ModeleBadge.STIDDecimal && pNumBadge.Length>8)
			{
				//badge STIDDecimal
				try
				{
					pNumBadge = QUAMERAConvert.Int64ToHex(long.Parse(pNumBadge));
					if(pNumBadge[0]=='a')
						pNumBadge = "0" + pNumBadge.ToUpper();
					else if(pNumBadge[0]=='A')
						pNumBadge = "0" + pNumBadge;
				}
				catch{}
			}

			try
			{
				// A failing query leaves the flag false, so the INDIVIDU lookups then match on the
				// plain badge column only.
				badgeTempoActif = (dataconnection.SelectInt("select BADGE_TEMPO_ACTIF from PARAM_APPLI") == 1 );
			}
			catch
			{}

			if(pIsBadgeLu)
			{
				rep = BadgeTable.getBadgeNumFromTableBADGE(dataconnection, pNumBadge);
			}
            // A badge found in the badge table wins, and no model-based parsing or INDIVIDU check
            // is done.
            if(rep != null)
            {
                return(rep);
            }
            if((modelebadge == ModeleBadge.ModeleSTID_CarteJeuneMidiPyr) || (modelebadge == ModeleBadge.ModeleSTID_LorraineMultipass))
            {
                try
                {
                    rep = new Badge(pNumBadge, modelebadge);
                }
                catch
                {
                    // If the model constructor throws, the badge is rebuilt without the model and
                    // returned at once, skipping the INDIVIDU check.
                    rep = new Badge(pNumBadge, !pIsBadgeLu);
                    return(rep);
                }
                // Keeps the model-based number so that Badge_Inconnu messages name it even after
                // rep has been replaced by the retry.
                int tempnum = rep.num;
                if(rep.num==0)
                    rep = null;
                else
                {
                    // No INDIVIDU row matches, so the badge is rebuilt without the model. A
                    // NoBadge result that also has no match, or any error, ends in Badge_Inconnu;
                    // any other retry result is returned.
                    if(dataconnection.SelectInt("select count(*) as N from INDIVIDU where " + badgeWhereClause(rep.num, badgeTempoActif)) == 0)
                    {
                        rep = null;
                        try
                        {
                            rep = new Badge(pNumBadge, !pIsBadgeLu);
                            if( rep.Type == BadgeType.NoBadge )
                                if(dataconnection.SelectInt("select count(*) as N from INDIVIDU where " + badgeWhereClause(rep.num, badgeTempoActif))==0)
                                    throw new AccesException(codeAcces.Badge_Inconnu, tempnum.ToString());
                        }
                        catch(AccesException e)
                        {
                            if(e.info != string.Empty)
                                throw new AccesException(codeAcces.Badge_Inconnu, tempnum.ToString() + " - " + e.info);
                            else
                                throw new AccesException(codeAcces.Badge_Inconnu, tempnum.ToString());
                        }
                        catch(Exception)
                        {
                            throw new AccesException(codeAcces.Badge_Inconnu, tempnum.ToString());
                        }
                    }
                }
            }
            // Reached when nothing matched for other models, or when the STID badge number was 0.
            if(rep == null)
                rep = new Badge(pNumBadge, !pIsBadgeLu, modelebadge);
			return(rep);
		}
        /// <summary>
        /// Example: 1234 with the flag off gives " badge = 1234". With the flag on, a row matches
        /// on badge when no temporary badge is active, or on badge_tempo when one is.
        /// </summary>
        public static String badgeWhereClause(int badgeNum, bool badgeTempoActif)
        {
            if(badgeTempoActif)
                return( " (badge=" + badgeNum.ToString() + " and (badge_tempo_actif = 0 or badge_tempo_actif is null)) or (badge_tempo_actif = 1 and badge_tempo = " + badgeNum.ToString() + ") ");
            else
                return(" badge = " + badgeNum.ToString());
        }

		/// <summary>
		/// Same lookup, using the model held in Badge.badgeParams.
		/// </summary>
		public static Badge getBadge(string badgeLu, bool isBadge, DMISQLInterface dataconnection)
		{
			return(getBadge(badgeLu, isBadge, Badge.badgeParams.modelebadge, dataconnection));
		}
	}
}
