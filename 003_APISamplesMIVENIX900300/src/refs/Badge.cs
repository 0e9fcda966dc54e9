/*
 * Turns a raw badge read into a badge number, site, type and function, keeping the result in
 * fields inherited from BadgeBase. Construction goes through the checkbadge overloads: the
 * model-based one picks a decoder per reader model, the two-argument one converts reads whose
 * second character is 'A', and the three-argument one checks site, type, site 0, encryption and
 * check digit, throwing AccesException on rejection. Every instance shares the static badgeParams,
 * which switches most of these controls on. Static helpers build and verify check digits, build
 * technical, forgotten-ticket and prox badge strings, and decode reader-specific hex formats.
 */
namespace MIVENIX
{
	using System;

	public class Badge :  BadgeBase
	{
        /// <summary>
        /// Shared by every Badge instance, so set it before building badges. When it is null, the
        /// site 0, unencrypted-client and check-digit controls are skipped and ValidSiteID accepts
        /// any site.
        /// </summary>
        public static BadgeParams badgeParams; // set static with badgeparams
        public int individuTableBadge;

        // car problème si badge forcer refus lu avant le chargement de amodebadge
        public const int MIN_BADGE_NUM = 99900;
        /// <summary>
        /// When validation of a read equal to this string throws, the three-argument checkbadge
        /// turns it into a technical forced-refusal badge. For example, its six characters fail the
        /// 10- or 12-character rule in ValidSiteID.
        /// </summary>
        public const string BADGE_forcerRefus_std = "314159";
        /// <summary>
        /// In this class it only exempts this value from isInferieurToMinNumBadge.
        /// </summary>
        public const string BADGE_config_defaut = "314160";

        /// <summary>
        /// With isNum true the read is taken as a plain decimal client number; otherwise it is
        /// validated as an encoded badge.
        /// </summary>
        public Badge(string badgeLu, bool isNum)
		{
		    checkbadge(badgeLu, isNum);
		}
        
        public Badge(string v_badgeLu, MIVENIX.ModeleBadge modelbadge)
		{
            checkbadge(v_badgeLu, false, modelbadge); // attention on peut mettre un num...
		}

		public Badge(string v_badgeLu, bool isNum, MIVENIX.ModeleBadge modelbadge)
		{
            checkbadge(v_badgeLu, isNum, modelbadge);
		}


        /// <summary>
        /// _BadgeLu is assigned first because isBadgeSYTEL_On_STIDProx125 reads it rather than an
        /// argument. A read whose second character is 'A' is rewritten by proxToQUAMERA and
        /// validated as prox, which skips the check-digit control and applies proxCrypted_only. Any
        /// other read is validated as a barcode.
        /// </summary>
        private void checkbadge(string badgeLu, bool isNum)
        {
            _BadgeLu = badgeLu;

            if (isNum)
            {
                setBadgeAsBadgeNum(badgeLu);
            }
            else
            {
                if (isBadgeSYTEL_On_STIDProx125())
                    return;

                if (badgeLu.Length > 2 && badgeLu[1] == 'A')
                {
                    badgeLu = proxToQUAMERA(badgeLu);
                    checkbadge(badgeLu, isNum, true);
                    return;
                }

                checkbadge(badgeLu, isNum, false);
            }
        }
        /// <summary>
        /// Works in this order: split into site and number, decrypt only if the site is refused,
        /// derive type and function from the number, then apply the site 0, unencrypted-client and
        /// check-digit rules from badgeParams. Any exception is rethrown unless the read equals
        /// BADGE_forcerRefus_std.
        /// </summary>
        private void checkbadge(string badgeLu, bool isNum, bool isProx)
        {
            try
            {
                _BadgeLu = badgeLu;

                if (isNum)
                {
                    setBadgeAsBadgeNum(badgeLu);
                }
                else
                {
                    if (isBadgeSYTEL_On_STIDProx125())
                        return;

                    // Gives callers that reach this overload directly, such as the
                    // ModeleProxQUAMERA case, the same prox conversion.
                    if (badgeLu.Length > 2 && badgeLu[1] == 'A')
                    {
                        isProx = true;
                        badgeLu = proxToQUAMERA(badgeLu);
                    }

                    bool isCanControlCrypt = (badgeParams != null);
                    bool isDecrypted = false;

                    // ValidSiteID throws for lengths other than 10 or 12, so decryption is only
                    // tried on a read of the right length whose site is not in sitesID. If the
                    // decrypted text still fails, the badge is rejected.
                    if (!ValidSiteID(badgeLu))
                    {
                        _BadgeDecrypt = Cryptage.Decrypte(badgeLu); isDecrypted = true;

                        if (!ValidSiteID(_BadgeDecrypt))
                            throw new AccesException(codeAcces.Badge_Invalide,"Code site invalide");
                    }

                    // Uses the number stored by the last ValidSiteID call, which is the decrypted
                    // one when decryption happened.
                    GetBadgeTypeFonction();

                    if (_Fonction == BadgeFonction.FB_Inconnue || _Type == BadgeType.NoBadge)
                    {
                        throw new AccesException(codeAcces.Badge_Invalide);
                    }

                    // Met invalide si badge de site 0 et non accepté dans paramètre
                    if (isCanControlCrypt && badgeParams.autoriser_site_0 == false && _Type != BadgeType.BadgeTechnique && _site == 0)
                    {
                        throw new AccesException(codeAcces.Badge_Invalide, "Site 0 non accepté");
                    }

                    // Applies only when nothing was decrypted here and no decrypted text was set
                    // beforehand. The model-based QUAMERA barcode path sets _BadgeDecrypt before
                    // calling, which keeps this rule from refusing its reads.
                    if ((isDecrypted == false) && string.IsNullOrEmpty(_BadgeDecrypt) && (isCanControlCrypt && _Type == BadgeType.BadgeClient))
                    {
                        if (!isProx && badgeParams.codeBarreCrypted_only)
                            throw new AccesException(codeAcces.Badge_Invalide, "Badge code barre client non crypté interdit");

                        if (isProx && badgeParams.proxCrypted_only)
                            throw new AccesException(codeAcces.Badge_Invalide, "Badge de prox client non crypté interdit");
                    }

                    if (isCanControlCrypt)
                    {
                        // The check digit is only controlled for barcodes. It is checked on the
                        // decrypted text when one is set, else on the read itself.
                        if (badgeParams.controler_modulo && !isProx)
                        {
                            string badgeLuCheck = badgeLu;
                            if (_BadgeDecrypt != String.Empty)
                                badgeLuCheck = _BadgeDecrypt;
                            if (!checkModuloQUAMERA(badgeLuCheck))
                                throw new AccesException(codeAcces.Badge_Invalide, "Modulo incorrect");
                        }
                    }
                }
            }
            catch (Exception )
            {
                // badgeLu is the local after any proxToQUAMERA rewrite, so the comparison is made
                // against the converted text.
                if (badgeLu == Badge.BADGE_forcerRefus_std)
                {
                    _Fonction = BadgeFonction.FB_ForcerRefus;
                    _Type = BadgeType.BadgeTechnique;
                }
                else
                {
                    throw;
                }
            }
        }


	    
        /// <summary>
        /// isNum takes priority over the model. The hex models set the number directly, with no
        /// site, encryption or check-digit control; every other model ends in the generic
        /// checkbadge.
        /// </summary>
        public void checkbadge(string v_badgeLu, bool isNum, MIVENIX.ModeleBadge modelbadge)
        {
            try
            {
                if (isNum) 
                {
                    setBadgeAsBadgeNum(v_badgeLu);
                    return;
                }

                switch (modelbadge)
                {
                    case ModeleBadge.ModeleUnknown:
                        checkbadge(v_badgeLu, false);
                        break;
                    case ModeleBadge.ModeleSTID_CarteJeuneMidiPyr:
                        setBadgeMidiPyrenees(v_badgeLu);
                        break;
                    case ModeleBadge.ModeleSTID_LorraineMultipass:
                        setBadgeLorraineMultipass(v_badgeLu);
                        break;
                    case ModeleBadge.ModeleSYTEL:
                        // A recognised read already has its number and site set by
                        // isBadgeSYTEL_On_STIDProx125; otherwise the generic validation runs.
                        if (!isBadgeSYTEL_On_STIDProx125())
                            checkbadge(v_badgeLu, false);
                        break;
                    case MIVENIX.ModeleBadge.ModeleCodeBarreQUAMERA:
                    case MIVENIX.ModeleBadge.ModeleCodeBarreQUAMERA12:
                        // Without a site list, ValidSiteID accepts any site and never triggers
                        // decryption, so the read is decrypted up front here. Storing
                        // _BadgeDecrypt also keeps the unencrypted-client rule from refusing it.
                        if (badgeParams == null || badgeParams.sitesID == null || badgeParams.sitesID.Length == 0)
                        {
                            _BadgeDecrypt = Cryptage.Decrypte(v_badgeLu);
                            checkbadge(_BadgeDecrypt, false);
                        }
                        else
                        {
                            checkbadge(v_badgeLu, false);
                        }
                        break;
                    case MIVENIX.ModeleBadge.ModeleProxQUAMERA:
                        // Forces prox handling, so there is no check-digit control and
                        // proxCrypted_only applies.
                        checkbadge(v_badgeLu, false, true);
                        break;
                    case MIVENIX.ModeleBadge.ModeleCRIC:
                        setBadgeCRIC(v_badgeLu);
                        break;

                    case MIVENIX.ModeleBadge.ModeleCartePuce:
                    case MIVENIX.ModeleBadge.ModeleHandKey:
                    case MIVENIX.ModeleBadge.ModeleDCN:
                    case MIVENIX.ModeleBadge.ModeleProxLattes:
                    case MIVENIX.ModeleBadge.ModeleCodeBarreQUAMERA10:
                    case MIVENIX.ModeleBadge.ModeleARD:
                    case MIVENIX.ModeleBadge.ModeleSTID_MyFare:
                        checkbadge(v_badgeLu, false);
                        break;
                    default:
                        checkbadge(v_badgeLu, false);
                        break;
                }
            }
            catch
            {
                throw;
            }
        }

		/// <summary>
		/// Any text that parses as Int32 becomes a site 0 client passage badge, even in the
		/// technical or disposable ranges, because GetBadgeTypeFonction is not called. For example,
		/// "999902" gives client number 999902. Null gives "pas de badge"; any other failure puts
		/// the read in the message.
		/// </summary>
		private void setBadgeAsBadgeNum(string badgeLu)
		{
			_Fonction = BadgeFonction.FB_PassageClient;
			_Type = BadgeType.BadgeClient;
			_BadgeDecrypt = badgeLu;
			_IsCrypted = false;
			_site = 0;

			try{this._num = Int32.Parse(badgeLu);}
			catch {if (badgeLu == null) throw new AccesException(codeAcces.Badge_Invalide, "pas de badge"); else throw new AccesException(codeAcces.Badge_Invalide, "badge : " + badgeLu);}
		}

		public Badge(string badgeLu) : this(badgeLu,false) {}

		/// <summary>
		/// Site 0 client passage; newBadgeOubliTicket builds on this default.
		/// </summary>
		public Badge() {this._Type = BadgeType.BadgeClient; this._Fonction = BadgeFonction.FB_PassageClient; this._site = 0;}
		public Badge(string v_badgeLu, int v_num, BadgeFonction v_Fonction, BadgeType v_Type):base(v_badgeLu,v_num,v_Fonction,v_Type){}

		/// <summary>
		/// Keeps the raw read and sets the type to BadgeOubli without any validation.
		/// </summary>
		public static Badge newBadgeOubliTicket(string v_badgelu) {return new Badge(){_BadgeLu = v_badgelu, Fonction = BadgeFonction.FB_PassageClient, Type = BadgeType.BadgeOubli};}
	
		/// <summary>
		/// Splits a 10- or 12-character read into a five-digit site and a number without the final
		/// check digit, storing them in _site and _num as a side effect. "0001200345" gives site 12
		/// and number 34; "000129999025" gives site 12 and number 999902. Other lengths or
		/// non-digits throw. Site 0, no badgeParams or an empty list all count as valid.
		/// </summary>
		private bool ValidSiteID(string val)
		{
			string str_site;
			string str_num;

			// Passage des strings "site" et "num"
			if (val.Length == 10)
			{

				str_site = val.Substring(0, 5);
				str_num = val.Substring(5, 4);
			}
			else if (val.Length == 12)
			{
				str_site = val.Substring(0, 5);
				str_num = val.Substring(5, 6);
			}
			else
			{
				throw new AccesException(codeAcces.Badge_Invalide);
			}

			try {_site = Int32.Parse(str_site); _num = Int32.Parse(str_num);}
			catch {throw new AccesException(codeAcces.Badge_Invalide);}

			bool ok = false;
			if (_site == 0)
				return true;

			if (badgeParams == null)
				return true;

			if (badgeParams.sitesID == null || badgeParams.sitesID.Length == 0)
				return true;

			for (int Curs=0;Curs<badgeParams.sitesID.Length;Curs++)
			{
				if (badgeParams.sitesID[Curs] == _site)
					ok = true;
			}

			return ok;
		}
		/// <summary>
		/// Number ranges: 0 to 899999 is a client; 900000 to 999899 is disposable with 900000
		/// removed (900123 gives 123); 999900 to 999989 and 999990 to 999999 are technical, with
		/// the offset picking the function, so 999902 and 999992 both mean forced refusal and
		/// 999910 is unknown. Anything else, such as a negative number, stays NoBadge. A
		/// 10-character read always lands in the client range.
		/// </summary>
		private void GetBadgeTypeFonction()
		{
			_Type = BadgeType.NoBadge;
			_Fonction = BadgeFonction.FB_PassageClient;

			if (num >= 0 & num <=899999)
			{
				_Type = BadgeType.BadgeClient;
				return;
			}
			if (num >= 900000 & num <= 999899)
			{
				_Type = BadgeType.BadgeJetable;
				_num = num - 900000;;
				return;
			}
			if (num >= 999900 & num <= 999989)
			{
				SetFonctionBadgeTech(num - 999900);
				return;
			}
			if (num >= 999990 & num <= 999999)
			{
				SetFonctionBadgeTech(num - 999990);
				return;
			}
			_Fonction = BadgeFonction.FB_Inconnue;
		
		}

		/// <summary>
		/// Appends the getModuloQUAMERA digit, so "123" becomes "1232".
		/// </summary>
		public static string AddModuloQUAMERA(string num)
		{
			int ctrl = 0; int val = 0;
			for (int i=num.Length -1;i>=0;i--)
			{
				val = int.Parse(num[i].ToString()) * ((i+2) % 2 +1);
				ctrl = ctrl + val%10+val/10;
			}

			ctrl = (10-ctrl%10)%10;
			return num + Badge.getModuloQUAMERA(num).ToString();
		}

		/// <summary>
		/// Weights digits 1 at even and 2 at odd positions counted from the left, adds the digits
		/// of each product, and returns what reaches the next multiple of 10. For "123" the sum is
		/// 3 + 4 + 1 = 8, giving 2. For "07", 7×2=14 adds 5, giving 5. Empty text gives 0; a
		/// non-digit makes int.Parse throw.
		/// </summary>
		public static int getModuloQUAMERA(string num) //num sans le modulo à la fin
		{
			int ctrl = 0; int val = 0;
			for (int i=num.Length -1;i>=0;i--)
			{
				val = int.Parse(num[i].ToString()) * ((i+2) % 2 +1);
				ctrl = ctrl + val%10+val/10;
			}

			ctrl = (10-ctrl%10)%10;
			return ctrl;
		}

		/// <summary>
		/// Recomputes the digit over all but the last character, so "1232" passes and "1233" fails;
		/// an empty string makes Substring throw.
		/// </summary>
		public static bool checkModuloQUAMERA( string badgeWithModulo)
		{
			return (Badge.AddModuloQUAMERA(badgeWithModulo.Substring(0,badgeWithModulo.Length-1)) == badgeWithModulo);
		}

		/// <summary>
		/// Joins site % 500 (left out for site 0), the individual number padded to four digits, and
		/// a check digit computed over the full site and padded number. Site 12 with individual 34
		/// gives "1200344"; site 0 gives "00340"; site 512 prints as 12. PadLeft never shortens, so
		/// 12345 keeps five digits.
		/// </summary>
		public static string getBadgeProxQUAMERA(int site, int badgeIndividu)
		{
			int sitereverse =  (site%500);
			int modulo =  Badge.getModuloQUAMERA(site.ToString()+badgeIndividu.ToString().PadLeft(4,'0'));
			string badge = "";
			if (site != 0)
				badge = sitereverse.ToString();
			badge = badge + badgeIndividu.ToString().PadLeft(4,'0') + modulo.ToString();
			return badge;
		}
		private void SetFonctionBadgeTech(int vnum)
		{
			_Type = BadgeType.BadgeTechnique;
			_Fonction = GetDefaultFonction(vnum);
		}

		/// <summary>
		/// Offsets 0 to 7 map to technical functions; getNumBadgeTech is the inverse and maps any
		/// other function to 0.
		/// </summary>
		private static BadgeFonction GetDefaultFonction(int vNum)
		{
			switch (vNum)
			{
				case 0: return BadgeFonction.FB_LaisserPasser;
				case 1: return BadgeFonction.FB_Compteur;
				case 2: return BadgeFonction.FB_ForcerRefus;
				case 3: return BadgeFonction.FB_CleControleAcces;
				case 4: return BadgeFonction.FB_CleControleDebit;
				case 5: return BadgeFonction.FB_CleControleReservation;
				case 6: return BadgeFonction.FB_EssaiOuverture;
				case 7: return BadgeFonction.FB_AccesContinue;
				default: return BadgeFonction.FB_Inconnue;
			}
		}
		private static int getNumBadgeTech(BadgeFonction fonction)
		{
			switch (fonction)
			{
				case BadgeFonction.FB_LaisserPasser: return 0;
				case BadgeFonction.FB_Compteur: return 1;
				case BadgeFonction.FB_ForcerRefus: return 2;
				case BadgeFonction.FB_CleControleAcces: return 3;
				case BadgeFonction.FB_CleControleDebit: return 4;
				case BadgeFonction.FB_CleControleReservation: return 5;
				case BadgeFonction.FB_EssaiOuverture: return 6;
				case BadgeFonction.FB_AccesContinue: return 7;
				default: return 0;
			}
		}
		/// <summary>
		/// The function offset and a check digit are appended, giving a 12-character read with site
		/// 0 and number 999992 (999990 on the next line), which ValidSiteID and
		/// GetBadgeTypeFonction decode back to that function.
		/// </summary>
		public static string GetBadgeForcerRefusOK() { return AddModuloQUAMERA("0000099999" + getNumBadgeTech(BadgeFonction.FB_ForcerRefus).ToString());}
		public static string GetBadgeLaisserPasserOK() { return AddModuloQUAMERA("0000099999" + getNumBadgeTech(BadgeFonction.FB_LaisserPasser).ToString());}

		/// <summary>
		/// Reads shorter than 5 are kept as they are. With prox_badge_5_chiffres, the first four
		/// characters are dropped and the rest is zero-padded to 12. Otherwise the result is "00",
		/// then '0' if characters 3-4 are "00" else '5', then '0', character 4, "99" or "00" after
		/// characters 5-6, and the text from character 5 on. "0A01212345" gives "005020012345"
		/// (site 502, number 1234). A 5- or 6-character read throws and comes back unchanged.
		/// </summary>
		public static string proxToQUAMERA(string value)
		{
			string BadgeFin = "";
			try
			{
				if (value.Length < 5)
				{
					BadgeFin = BadgeFin = value;
				}
				else if (badgeParams != null && badgeParams.prox_badge_5_chiffres == true)
				{
					BadgeFin = value.Substring(4).PadLeft(12, '0');
				}
				else
				{
					char car = '5';
					if (value.Substring(3, 2) == "00")
						car = '0';
					if (value.Substring(5, 2) == "99")
						BadgeFin = "00" + car + "0" + value.Substring(4, 1) + "99" + value.Substring(5);
					else
						BadgeFin = "00" + car + "0" + value.Substring(4, 1) + "00" + value.Substring(5);
				}

				return BadgeFin;
			}
			catch
			{
				return value;
			}
		}

        /// <summary>
        /// Keeps the last eight decimal digits of the HexToDec64 result; the low five become
        /// badgeNum and the upper three codesite. A converted value of 1234567890 gives badgeNum
        /// 67890 and codesite 345.
        /// </summary>
        public static MIVENIX.BadgeNumSite badgeNumFromBadgeSytel_readOnProxSTID125Khz(string badgeLu)
        {
            long badge = QUAMERA.QUAMERAConvert.HexToDec64(badgeLu);

            badge = badge % (long)Math.Pow(10, 8);
            MIVENIX.BadgeNumSite OCScodeNumSite;
            OCScodeNumSite.badgeNum = (int)(badge % (long)Math.Pow(10, 5));
            OCScodeNumSite.codesite = (int)(badge / (long)Math.Pow(10, 5));
            return OCScodeNumSite;
        }

        /// <summary>
        /// Only tried for reads whose second character is 'A' when haveBadgeSytel is set. Badge
        /// number 0, a range belonging to another model, or any exception returns false and leaves
        /// _num and _site untouched. An unknown range is accepted only when the default model is
        /// ModeleSYTEL.
        /// </summary>
        private bool isBadgeSYTEL_On_STIDProx125()
        {
            bool ret = false;

            if (_BadgeLu.Length > 2 && _BadgeLu[1] == 'A' && badgeParams != null && badgeParams.haveBadgeSytel == true)
            {
                try
                {
			        MIVENIX.BadgeNumSite OCScodeNumSite = Badge.badgeNumFromBadgeSytel_readOnProxSTID125Khz(_BadgeLu);

                    if (OCScodeNumSite.badgeNum == 0)
                        return false;

                    MIVENIX.ModeleBadge modelbadge = badgeParams.getModeleBadgeFromRange(OCScodeNumSite.badgeNum);

                    if (modelbadge == MIVENIX.ModeleBadge.ModeleSYTEL || (modelbadge == ModeleBadge.ModeleUnknown && badgeParams.modelebadge == MIVENIX.ModeleBadge.ModeleSYTEL))
                    {
                        this._num = OCScodeNumSite.badgeNum;
                        this._site = OCScodeNumSite.codesite;
                        ret = true;
                    }
                }
                catch (Exception )
                {
                }
            }
            return ret;
        }

        /// <summary>
        /// Reads whose last six characters do not start with '6', including reads shorter than six,
        /// go to the generic checkbadge. The rest become client badges numbered by SetBadgeCRIC,
        /// with no site or check-digit control.
        /// </summary>
        private void setBadgeCRIC(string v_badgeLu)
        {
            string lastSixChar = "";
            if (v_badgeLu.Length >= 6)
                lastSixChar = v_badgeLu.Substring(v_badgeLu.Length - 6);

            if (lastSixChar.Length == 0 || lastSixChar[0] != '6') // pas cric
            {
                checkbadge(v_badgeLu, false); // false...
                return;
            }

            _Fonction = BadgeFonction.FB_PassageClient;
            _Type = BadgeType.BadgeClient;
			_num = Badge.SetBadgeCRIC(v_badgeLu);

        }
        /// <summary>
        /// Converts the last five characters with HexToDec, or an empty string when the read is
        /// shorter. Any conversion failure becomes Badge_Invalide.
        /// </summary>
        public static int SetBadgeCRIC(string v_badgeLu)
        {
            string lastFiveChar = "";
            if (v_badgeLu.Length >= 5)
                lastFiveChar = v_badgeLu.Substring(v_badgeLu.Length - 5);

            try { return QUAMERA.QUAMERAConvert.HexToDec(lastFiveChar);}
            catch { throw new AccesException(codeAcces.Badge_Invalide); }
        }
        private void setBadgeMidiPyrenees(string v_badgeLu)
        {
            _Fonction = BadgeFonction.FB_PassageClient;
            _Type = BadgeType.BadgeClient;
            _num = Badge.SetBadgeMidiPyrenees(v_badgeLu);
        }		
			
        /// <summary>
        /// Lowercases the read and keeps only hex digits, so separators such as spaces or colons
        /// are skipped, then converts the first ten kept; fewer than ten are converted as they are.
        /// Failures become Badge_Invalide.
        /// </summary>
        public static int SetBadgeMidiPyrenees(string v_badgeLu)
        {
            string hex10 = "";
            string badgeLu = v_badgeLu.ToLower();
            int retour = 0;

			for (int i = 0; i < badgeLu.Length; i++)
			{
				char hh = badgeLu[i];
				if ((hh >= '0' & hh <= '9') || (hh >= 'a' & hh <= 'f'))
					hex10 = hex10 + hh.ToString();

				if (hex10.Length >= 10) break;
			}

			try {retour = QUAMERA.QUAMERAConvert.HexToDec(hex10);}
			catch {throw new AccesException(codeAcces.Badge_Invalide);}
            return retour;
        }
        /// <summary>
        /// Matches the trimmed, uppercased name exactly; any other name means an ordinary client
        /// passage.
        /// </summary>
        static public BadgeFonction badgeTechniqueFromNomIndividu(string nom)
        {
            string nomm = nom.ToUpper().Trim();
			if (nomm == "FORCER REFUS") return BadgeFonction.FB_ForcerRefus;
			if (nomm == "LAISSER PASSER") return BadgeFonction.FB_LaisserPasser;
			if (nomm == "CONTROLE DEBIT") return BadgeFonction.FB_CleControleDebit;
			if (nomm == "CONTROLE ACCES") return BadgeFonction.FB_CleControleAcces;
			if (nomm == "CONTROLE RESERVATION") return BadgeFonction.FB_CleControleReservation;
			if (nomm == "ESSAI OUVERTURE") return BadgeFonction.FB_EssaiOuverture;
			if (nomm == "COMPTEUR") return BadgeFonction.FB_Compteur;
            return BadgeFonction.FB_PassageClient;
        }
	
		public static string midiPyrenees_badgeLuFromBadgeNum(int badgenum)
		{
            return QUAMERA.QUAMERAConvert.DecToHex(badgenum);
        }

        private void setBadgeLorraineMultipass(string v_badgeLu)
        {
            _Fonction = BadgeFonction.FB_PassageClient;
            _Type = BadgeType.BadgeClient;
			
			_num = Badge.SetBadgeLorraineMultipass(v_badgeLu);
        }		
			

		
		/// <summary>
		/// Uses the same filtering as SetBadgeMidiPyrenees but keeps the first eight hex digits.
		/// </summary>
		public static int SetBadgeLorraineMultipass(string v_badgeLu)
		{

            string hex8 = "";
            string badgeLu = v_badgeLu.ToLower();

            int retour = 0;
           

			for (int i = 0; i < badgeLu.Length; i++)
			{
				char hh = badgeLu[i];
				if ((hh >= '0' & hh <= '9') || (hh >= 'a' & hh <= 'f'))
					hex8 = hex8 + hh.ToString();

				if (hex8.Length >= 8) break;
			}

			try {retour = QUAMERA.QUAMERAConvert.HexToDec(hex8);}
			catch {throw new AccesException(codeAcces.Badge_Invalide);}
            return retour;
        }

		/// <summary>
		/// A read starting with "77" is used as is; any other read is decrypted first.
		/// "770001200345" gives num 12 from characters 2-6 and badgeIndividu 345 from characters
		/// 7-11. Short or non-numeric text, or a failed decryption, returns false with the outputs
		/// possibly partly set.
		/// </summary>
		public static bool isbadgeOubli(string badgeLu, out string badgeDecrypt, out int num, out int badgeIndividu)
		{
			num = 0;
			badgeIndividu = 0;
			badgeDecrypt = "";
			try
			{
				badgeDecrypt = badgeLu;
				if (badgeDecrypt.Substring(0,2) != "77") badgeDecrypt = MIVENIX.Cryptage.Decrypte(badgeLu);

				if (badgeDecrypt.Substring(0,2) == "77")
				{
					num = int.Parse(badgeDecrypt.Substring(2, 5));
					badgeIndividu = int.Parse(badgeDecrypt.Substring(7, 5));
					return true;
				}
				else return false;
			}
			catch
			{
				return false;
			}

		}
	
		/// <summary>
		/// Inverse of isbadgeOubli, with each number given five characters by padLeftOrTrunc, so
		/// (12, 345) gives "770001200345".
		/// </summary>
		public static string badgeOubliNumToBadgeLu(int num, int badgeIndiv)
		{
			return "77" + QUAMERA.QUAMERAString.padLeftOrTrunc(num.ToString(),5,'0') + QUAMERA.QUAMERAString.padLeftOrTrunc(badgeIndiv.ToString(),5,'0');
		}

        public static bool isBadge(string badgeLu)
        {
            return (badgeLu.Length >= 8);
        }

		public static bool isDebugEndChar(char c)
		{
			return (c == '*');
		}
		
		/// <summary>
		/// isBadge needs at least 8 characters and this needs at most 6, so a 7-character read is
		/// neither.
		/// </summary>
		public static bool isBadgeNum(string badgeLu)
		{
			return(badgeLu.Length <= 6);
		}
		/// <summary>
		/// A leading "0A" is dropped before parsing, and unparsable text returns false. For
		/// example, "0A1234" gives true and "99900" gives false; the two constants are compared
		/// without leading zeros.
		/// </summary>
		public static bool isInferieurToMinNumBadge(string badge)
		{
			int num = 0;
			try 
			{
				string chnum = badge;
				if (badge.IndexOf("0A") == 0)
					chnum = badge.Substring(2,badge.Length-2);
				num = int.Parse(chnum);
			}
			catch {return false;}
			if (num < Badge.MIN_BADGE_NUM && num.ToString() != BADGE_forcerRefus_std && num.ToString() != BADGE_config_defaut)
					return true;
			return false;

		}
	}
}
