/*
 * Turns a raw badge reading into a badge number, site code, type and function, and throws
 * AccesException with codeAcces.Badge_Invalide when the reading is refused. The constructors route
 * through checkbadge. The ModeleBadge overload picks a decoder per badge model, and the numeric
 * path takes the reading as a plain number. The generic path converts proximity readings, splits a
 * 10- or 12-character value into site and number (decrypting through Cryptage when the raw site is
 * not accepted), maps the number range to a type and function, and applies the flags held in the
 * shared static badgeParams. Static helpers compute and check the trailing check digit and build
 * the special readings.
 */
using System;

namespace MIVENIX
{
	/// <summary>
	/// Description résumée de Badge.
	/// </summary>
	public class Badge : BadgeBase
	{
        #region constantes

        /// <summary>
        /// Readings that parse below this value count as low numbers in isInferieurToMinNumBadge,
        /// e.g. "0A12345" gives 12345 and true.
        /// </summary>
        public const int MIN_BADGE_NUM = 99900;

        #endregion

        #region Champs

        /// <summary>
        /// Configuration shared by every Badge instance. While it is null, checkbadge skips the
        /// site 0, unencrypted-client and modulo rules, ValidSiteID accepts every site,
        /// proxToQUAMERA uses its default layout and isBadgeSYTEL_On_STIDProx125 returns false.
        /// </summary>
        public static BadgeParams badgeParams;
        
        public int individuTableBadge;

        #endregion

        #region Constructeur

        /// <summary>
        /// With isNum true the reading is taken as a plain decimal client number; otherwise it goes
        /// through the generic validation.
        /// </summary>
        public Badge(string badgeLu, bool isNum)
        {
            checkbadge(badgeLu, isNum);
        }

        /// <summary>
        /// Decodes according to the given badge model, never as a plain number.
        /// </summary>
        public Badge(string v_badgeLu, ModeleBadge modelbadge)
        {
            checkbadge(v_badgeLu, false, modelbadge);
        }

        public Badge(string v_badgeLu, bool isNum, ModeleBadge modelbadge)
        {
            checkbadge(v_badgeLu, isNum,modelbadge);
        }

        /// <summary>
        /// Entry to the generic path. After the plain-number and SYTEL cases, a reading whose
        /// second character is 'A' is treated as proximity: proxToQUAMERA rewrites it and it is
        /// validated with isProx true, so the modulo check is skipped and proxCrypted_only applies
        /// instead of codeBarreCrypted_only.
        /// </summary>
        private void checkbadge(string badgeLu, bool isNum)
        {
            _BadgeLu = badgeLu;
            if (isNum)
            {
                setBadgeAsBadgeNum(badgeLu);
                return;
            }
            // When this returns true it has already set _num and _site from the reading, and no
            // type or function is computed here.
            if (isBadgeSYTEL_On_STIDProx125())
            {
                return;
            }
            else if (badgeLu.Length > 2 && badgeLu[1] == 'A')
            {
                badgeLu = proxToQUAMERA(badgeLu);
                checkbadge(badgeLu, isNum, true);
                return;
            }
            else
            {
                checkbadge(badgeLu, isNum, false);
                return;
            }
        }
        /// <summary>
        /// Validates a reading, writing _site, _num, _Type and _Fonction, and throws AccesException
        /// when any rule fails. isProx only decides which encryption flag applies and whether the
        /// modulo is checked; a second character 'A' forces it to true.
        /// </summary>
        private void checkbadge(string badgeLu, bool isNum, bool isProx)
        {
            try
            {
                _BadgeLu = badgeLu;

                if (isNum)
                {
                    setBadgeAsBadgeNum(badgeLu);
                    return;
                }

                if (isBadgeSYTEL_On_STIDProx125())
                {
                    return;
                }

                if (badgeLu.Length > 2 && badgeLu[1] == 'A')
                {
                    isProx = true;
                    badgeLu = proxToQUAMERA(badgeLu);
                }

                // Every parameter-driven rule below is gated on this. Without badgeParams only the
                // length, numeric and number-range checks remain.
                bool controleParameters = badgeParams != null;
                bool isOk = false;

                // ValidSiteID throws for any length other than 10 or 12 or for non-numeric fields,
                // which goes straight to the catch. Decryption is tried only when the raw value
                // parses but its site is not accepted, and the decrypted value then overwrites
                // _site and _num.
                if (!ValidSiteID(badgeLu))
                {
                    _BadgeDecrypt = Cryptage.Decrypte(badgeLu);
                    isOk = true;
                    if (!ValidSiteID(_BadgeDecrypt))
                    {
                        throw new AccesException(codeAcces.Badge_Invalide,"Code site invalide");
                    }
                }
                // Maps the parsed _num to a type and function, e.g. 900045 becomes a BadgeJetable
                // with _num 45.
                GetBadgeTypeFonction();

                if (Fonction == BadgeFonction.FB_Inconnue || _Type == BadgeType.NoBadge)
                {
                    throw new AccesException(codeAcces.Badge_Invalide);
                }
                else
                {

                    // Technical badges are exempt from the site 0 rule, so the built-in readings
                    // from GetBadgeForcerRefusOK, whose site is 0, pass even when autoriser_site_0
                    // is off.
                    if (controleParameters)
                    {
                        //Interdiction des sites à 0
                        if (!badgeParams.autoriser_site_0 && _Type != BadgeType.BadgeTechnique && _site == 0)
                        {
                            throw new AccesException(codeAcces.Badge_Invalide, "Site 0 non accepté");
                        }
                    }

                    // A reading counts as unencrypted only if nothing was decrypted here and
                    // _BadgeDecrypt was not already filled, as the ModeleBadge overload does when
                    // it decrypts before calling in.
                    if (!isOk && string.IsNullOrEmpty(_BadgeDecrypt))
                    {
                        if (controleParameters)
                        {
                            if (_Type == BadgeType.BadgeClient)
                            {
                                if (!isProx && badgeParams.codeBarreCrypted_only)
                                {
                                    throw new AccesException(codeAcces.Badge_Invalide, "Badge code barre client non crypté interdit");
                                }
                                else if (isProx && badgeParams.proxCrypted_only)
                                {
                                    throw new AccesException(codeAcces.Badge_Invalide, "Badge de prox client non crypté interdit");
                                }
                            }
                        }
                    }

                    if (controleParameters)
                    {
                        if (badgeParams.controler_modulo)
                        {
                            // The check digit is verified on the decrypted value when one exists,
                            // otherwise on the raw reading, and proximity readings are never
                            // checked. For "000009999923" the first eleven digits give check digit
                            // 3, so it passes.
                            if (!isProx)
                            {
                                string valToControl = badgeLu;
                                if (_BadgeDecrypt != string.Empty)
                                {
                                    valToControl = _BadgeDecrypt;
                                }
                                if (!checkModuloQUAMERA(valToControl))
                                {
                                    throw new AccesException(codeAcces.Badge_Invalide, "Modulo incorrect");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A failed reading equal to "314159" is accepted as a technical forced-refusal
                // badge instead of being rejected. With its 6 characters ValidSiteID always throws
                // for it, so this branch is where it is recognised. Every other failure is
                // rethrown unchanged.
                if (badgeLu == BADGE_forcerRefus_std)
                {
                    _Fonction = BadgeFonction.FB_ForcerRefus;
                    _Type = BadgeType.BadgeTechnique;
                    return;
                }
                throw;
            }
        }

        /// <summary>
        /// Verification du badge selon le MODELE BADGE
        /// </summary>
        /// <param name="v_badgeLu"></param>
        public void checkbadge(string v_badgeLu, bool isNum, ModeleBadge modelbadge)
        {
            try
            {
                if (isNum)
                {
                    setBadgeAsBadgeNum(v_badgeLu);
                    return;
                }

                // CRIC, Midi-Pyrénées and Lorraine readings have their own decoders, and the
                // SYTEL, QUAMERA barcode and prox models reuse checkbadge. Every model listed
                // without a body, and any other value, falls through to the generic check.
                switch (modelbadge)
                {
                    case ModeleBadge.ModeleSTID_CarteJeuneMidiPyr:
                        setBadgeMidiPyrenees(v_badgeLu);
                        break;

                    case ModeleBadge.ModeleSTID_LorraineMultipass:
                        setBadgeLorraineMultipass(v_badgeLu);
                        break;

                    case ModeleBadge.ModeleSYTEL:
                        // If isBadgeSYTEL_On_STIDProx125 does not accept the reading, it is
                        // validated like any other.
                        if (!isBadgeSYTEL_On_STIDProx125())
                        {
                            checkbadge(v_badgeLu, isNum);
                        }
                        break;

                    case ModeleBadge.ModeleCodeBarreQUAMERA:
                    case ModeleBadge.ModeleCodeBarreQUAMERA12:
                        // With a missing or empty site list ValidSiteID accepts every site, so the
                        // generic path would never decrypt. The reading is therefore decrypted
                        // first and the decrypted text is validated. Filling _BadgeDecrypt here
                        // also bypasses the unencrypted-client rejection.
                        if (badgeParams != null
                            && badgeParams.sitesID != null
                            && badgeParams.sitesID.Length > 0)
                        //s'il n'y a pas la table SITES, il faut crypter dans tous les cas
                        {
                            checkbadge(v_badgeLu, isNum);
                        }
                        else
                        {
                            _BadgeDecrypt = Cryptage.Decrypte(v_badgeLu);
                            checkbadge(_BadgeDecrypt, isNum);
                        }
                        break;


                    case ModeleBadge.ModeleProxQUAMERA:
                        // Validated as proximity: there is no modulo check, and proxCrypted_only
                        // applies.
                        checkbadge(v_badgeLu, false, true);
                        break;


                    case ModeleBadge.ModeleCRIC:
                        setBadgeCRIC(v_badgeLu);
                        break;


                    case ModeleBadge.ModeleCartePuce:
                    case ModeleBadge.ModeleHandKey:
                    case ModeleBadge.ModeleDCN:
                    case ModeleBadge.ModeleProxLattes:
                    case ModeleBadge.ModeleCodeBarreQUAMERA10:
                    case ModeleBadge.ModeleARD:
                    case ModeleBadge.ModeleSTID_MyFare:

                    default:
                        checkbadge(v_badgeLu, isNum);
                        break;
                }
            }
            catch { throw; }

        }



        /// <summary>
        /// Takes the reading as a decimal client number on site 0, e.g. "1234" gives _num 1234. An
        /// int.Parse failure (null, non-digits, beyond int range) becomes Badge_Invalide, with a
        /// separate message when there is no reading at all.
        /// </summary>
        private void setBadgeAsBadgeNum(string badgeLu)
        {
            _Fonction = BadgeFonction.FB_PassageClient;
            _Type = BadgeType.BadgeClient;
            _BadgeDecrypt = badgeLu;
            _IsCrypted = false;
            _site = 0;
            try { _num = int.Parse(badgeLu); }
            catch 
            {
                if (badgeLu != null)
                {
                    throw new AccesException(codeAcces.Badge_Invalide, "badge : " + badgeLu); 
                }
                else
                {
                    throw new AccesException(codeAcces.Badge_Invalide,"pas de badge");
                }
            }
        }

        public Badge(string badgeLu)
            : this(badgeLu, false)
        {}

        /// <summary>
        /// Blank client badge on site 0 with number 0, for callers that set the fields themselves.
        /// </summary>
        public Badge()
        {
            _Type = BadgeType.BadgeClient;
            _Fonction = BadgeFonction.FB_PassageClient;
            _site = 0;
        }

        /// <summary>
        /// Builds a badge from already known values without any validation.
        /// </summary>
        public Badge(string v_badgeLu, int v_num, BadgeFonction v_Fonction, BadgeType v_Type)
            : base(v_badgeLu, v_num, v_Fonction, v_Type) { }

        /// <summary>
        /// Wraps a raw reading as a BadgeOubli client-passage badge without parsing it, so num
        /// stays 0.
        /// </summary>
        public static Badge newBadgeOubliTicket(string v_badgelu)
        {
            Badge b = new Badge();
            b._BadgeLu = v_badgelu;
            b.Fonction = BadgeFonction.FB_PassageClient;
            b.Type = BadgeType.BadgeOubli;
            return b;
        }

        #endregion

        #region Méthodes publiques

        /// <summary>
        /// Splits the value into a five-digit site and a number and stores both in _site and _num,
        /// even when it then returns false. A 10-character value gives a four-digit number and a
        /// 12-character one a six-digit number; the last character, the check digit, is not parsed,
        /// so "000120001237" gives site 12 and number 123. Site 0 is always accepted, and so is
        /// every site when badgeParams or its site list is missing or empty; otherwise the site
        /// must be in sitesID.
        /// </summary>
        private bool ValidSiteID(string val)
        {
            string site;
            string num;

            if (val.Length == 10)
            {
                site = val.Substring(0, 5);
                num = val.Substring(5, 4);
            }
            else if (val.Length == 12)
            {
                site = val.Substring(0, 5);
                num = val.Substring(5, 6);
            }
            else
            {
                throw new AccesException(codeAcces.Badge_Invalide);
            }

            try { _site = int.Parse(site); _num = int.Parse(num); }
            catch { throw new AccesException(codeAcces.Badge_Invalide); }

            bool isValidSite = false;
            //site 0 est authorisée -> force d'acces

            if (_site == 0)
            {
                return true;
            }

            if (badgeParams == null)
            {
                return true;
            }

            if (badgeParams.sitesID == null || badgeParams.sitesID.Length == 0)
            {
                return true;
            }

            for (int i = 0; i < badgeParams.sitesID.Length; i++)
            {
                if (badgeParams.sitesID[i] == _site)
                {
                    isValidSite = true;
                }
            }
            return isValidSite;

        }

        /// <summary>
        /// Classifies _num by range. 0 to 899999 is a client; 900000 to 999899 is BadgeJetable with
        /// 900000 subtracted. 999900 to 999989 and 999990 to 999999 are technical, and the offset
        /// from the range start picks the function, so 999902 and 999992 both give FB_ForcerRefus,
        /// while offsets 8 to 89 give FB_Inconnue. A negative or larger number keeps NoBadge with
        /// FB_Inconnue, which checkbadge rejects.
        /// </summary>
        private void GetBadgeTypeFonction()
        {
            _Type = BadgeType.NoBadge;
            _Fonction = BadgeFonction.FB_PassageClient;

            if (num >= 0 & num <= 899999)
            {
                _Type = BadgeType.BadgeClient;
                return;
            }

            if (num >= 900000 & num <= 999899)
            {
                _Type = BadgeType.BadgeJetable;
                _num -= 900000;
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


        #endregion

        #region Méthodes statiques

        /// <summary>
        /// Appends the check digit from getModuloQUAMERA to num, e.g. "12" becomes "125".
        /// </summary>
        public static string AddModuloQUAMERA(string num)
        {
            int add = 0, mod;
            string digit;
            for (int i = num.Length - 1; i >= 0; i--)
            {
                digit = num[i].ToString();
                mod = int.Parse(digit) * ((i + 2) % 2 + 1);
                add += (mod % 10) + (mod / 10);
            }
            add = (10 - (add % 10)) % 10;
            return num + getModuloQUAMERA(num);
        }
        
        /// <summary>
        /// Counting from index 0 on the left, digits at even positions weigh 1 and those at odd
        /// positions weigh 2. Each product adds the sum of its decimal digits, and the result is
        /// what brings the total up to a multiple of 10. For "12": 1×1 = 1 and 2×2 = 4, so the
        /// total is 5 and the check digit 5. Any non-digit character makes int.Parse throw.
        /// </summary>
        public static int getModuloQUAMERA(string num)
        {
            int add = 0, mod;
            string digit;
            for (int i = num.Length - 1; i >= 0; i--)
            {
                digit = num[i].ToString();
                mod = int.Parse(digit) * ((i + 2) % 2 + 1);
                add += (mod % 10) + (mod / 10);
            }
            add = (10 - (add % 10)) % 10;
            return add;
        }

        /// <summary>
        /// Treats the last character as the check digit and recomputes it from the rest. The whole
        /// string must match, so "125" passes and "124" fails.
        /// </summary>
        public static bool checkModuloQUAMERA(string badgeWithModulo)
        {
            string baseNum = badgeWithModulo.Substring(0, badgeWithModulo.Length - 1);
            return AddModuloQUAMERA(baseNum) == badgeWithModulo;
        }

        /// <summary>
        /// Concatenates the site modulo 500 (omitted for site 0), the individual number padded to
        /// four digits, and a check digit computed over the full site followed by that padded
        /// number. Site 12 and badge 34 give a check over "120034" of 4, so the result is
        /// "1200344".
        /// </summary>
        public static string getBadgeProxQUAMERA(int site, int badgeIndividu)
        {
            int mod = site % 500;
            int pmod = getModuloQUAMERA(site + badgeIndividu.ToString().PadLeft(4, '0'));

            string strResult="";

            if (site != 0)
            {
                strResult = mod.ToString();
            }

            strResult += badgeIndividu.ToString().PadLeft(4, '0') + pmod.ToString();
            return strResult;

        }

        #endregion

        #region fonctions utiles

        /// <summary>
        /// Marks the badge technical; offsets 0 to 7 select a function and any other offset gives
        /// FB_Inconnue.
        /// </summary>
        private void SetFonctionBadgeTech(int vnum)
        {
            _Type = BadgeType.BadgeTechnique;
            _Fonction = GetDefaultFonction(vnum);
        }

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
        /// <summary>
        /// Inverse of GetDefaultFonction for the eight technical functions; any other function maps
        /// to 0, the FB_LaisserPasser offset.
        /// </summary>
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
        /// Raw reading that checkbadge turns into a forced-refusal technical badge when normal
        /// validation fails.
        /// </summary>
        public const string BADGE_forcerRefus_std = "314159";
        /// <summary>
        /// Excluded, like BADGE_forcerRefus_std, from the low-number test in
        /// isInferieurToMinNumBadge.
        /// </summary>
        public const string BADGE_config_defaut = "314160";

        /// <summary>
        /// Site "00000", number 99999 followed by function offset 2, then the check digit:
        /// "00000999992" gets 3, giving "000009999923". That reading parses as site 0 and number
        /// 999992, hence FB_ForcerRefus.
        /// </summary>
        public static string GetBadgeForcerRefusOK()
        {
            string result = "0000099999" + getNumBadgeTech(BadgeFonction.FB_ForcerRefus);
            return AddModuloQUAMERA(result);
        }

        /// <summary>
        /// Same layout with offset 0: "00000999990" gets check digit 5, giving "000009999905",
        /// which is read back as FB_LaisserPasser.
        /// </summary>
        public static string GetBadgeLaisserPasserOK()
        {
            string result = "0000099999" + getNumBadgeTech(BadgeFonction.FB_LaisserPasser);
            return AddModuloQUAMERA(result);
        }
        
        #endregion

        #region Prox

        /// <summary>
        /// A value under five characters is returned as is. With prox_badge_5_chiffres, the first
        /// four characters are dropped and the rest is left-padded with '0' to 12. Otherwise the
        /// result is "00", then '0' if characters 3 to 4 are "00" and '5' if not, then "0",
        /// character 4, "99" or "00" to match characters 5 to 6, then everything from character 5.
        /// So "0A00012345" becomes "000000012345", 12 characters as ValidSiteID needs. Any
        /// exception, as with 5 or 6 characters, returns the input unchanged.
        /// </summary>
        public static string proxToQUAMERA(string value)
        {
            string badgeLu = "";
            try
            {
                if (value.Length < 5)
                {
                    badgeLu = badgeLu = value;
                }
                else if (badgeParams != null && badgeParams.prox_badge_5_chiffres)
                {
                    badgeLu = value.Substring(4).PadLeft(12, '0');
                }
                else
                {
                    char car = '5';
                    if (value.Substring(3, 2) == "00")
                    {
                        car = '0';
                    }

                    if (value.Substring(5, 2) == "99")
                    {
                        badgeLu = "00" + car + "0" + value.Substring(4, 1) + "99" + value.Substring(5);
                    }
                    else
                    {
                        badgeLu = "00" + car + "0" + value.Substring(4, 1) + "00" + value.Substring(5);
                    }
                }
            }
            catch
            {
                badgeLu = value;
            }
            return badgeLu;
        }


        /// <summary>
        /// Keeps the last eight decimal digits of the value from HexToDec64 and splits them: the
        /// low five give the badge number and the upper three the site, e.g. 12345678 gives badge
        /// 45678 on site 123.
        /// </summary>
        public static BadgeNumSite badgeNumFromBadgeSytel_readOnProxSTID125Khz(string badgeLu)
        {
            long number = QUAMERA.QUAMERAConvert.HexToDec64(badgeLu);
            number = number % (long)Math.Pow(10, 8);

            BadgeNumSite badgeNumSite;
            badgeNumSite.badgeNum = (int)(number % (long)Math.Pow(10, 5));
            badgeNumSite.codesite = (int)(number / (long)Math.Pow(10, 5));

            return badgeNumSite;
        }

        /// <summary>
        /// Applies only when the reading's second character is 'A' and badgeParams reports SYTEL
        /// badges. A badge number of 0 is refused. Otherwise the number must lie in a SYTEL range,
        /// or in no range while the global model is SYTEL, and then _num and _site are set. Any
        /// exception gives false.
        /// </summary>
        private bool isBadgeSYTEL_On_STIDProx125()
        {
            bool badgeSYTEL = false;
            if (this._BadgeLu.Length > 2
                && _BadgeLu[1] == 'A'
                && Badge.badgeParams != null
                && Badge.badgeParams.haveBadgeSytel)
            {
                try
                {
                    BadgeNumSite badgenum = badgeNumFromBadgeSytel_readOnProxSTID125Khz(this._BadgeLu);
                    if (badgenum.badgeNum == 0)
                    {
                        return false;
                    }

                    ModeleBadge modelebadge = Badge.badgeParams.getModeleBadgeFromRange(badgenum.badgeNum);
                    if (modelebadge == ModeleBadge.ModeleSYTEL
                        || (modelebadge==ModeleBadge.ModeleUnknown && Badge.badgeParams.modelebadge==ModeleBadge.ModeleSYTEL))
                    {
                        this._num = badgenum.badgeNum;
                        this._site = badgenum.codesite;
                        badgeSYTEL = true;
                    }
                }
                catch { }
            }
            return badgeSYTEL;
        }


        #endregion


        #region  CRIC
        
		/// <summary>
		/// Looks at the last six characters. If the first of them is '6', the badge is a client
		/// whose number SetBadgeCRIC decodes from the last five; otherwise the reading goes through
		/// the generic check. A reading of fewer than six characters is invalid.
		/// </summary>
		private void setBadgeCRIC(string v_badgeLu)
		{
            string r = "";
			if(v_badgeLu.Length >= 6)
			{
				r = v_badgeLu.Substring(v_badgeLu.Length - 6);
            }
			else
			{
				throw new AccesException(codeAcces.Badge_Invalide);
			}
			if(r[0] != '6')
			{
                checkbadge(v_badgeLu, false);
				return;
			}
			_Fonction = BadgeFonction.FB_PassageClient;
			_Type = BadgeType.BadgeClient;
			_num = SetBadgeCRIC(v_badgeLu);
		}

        /// <summary>
        /// Converts the last five characters with HexToDec; a shorter reading passes an empty
        /// string, and any conversion failure becomes Badge_Invalide.
        /// </summary>
        public static int SetBadgeCRIC(string v_badgeLu)
        {
            string r = "";
            int num;

            if (v_badgeLu.Length >= 5)
            {
                r = v_badgeLu.Substring(v_badgeLu.Length - 5);
            }

            try 
            { 
                num = QUAMERA.QUAMERAConvert.HexToDec(r);
            }
            catch
            {
                throw new AccesException(codeAcces.Badge_Invalide);
            }
            return num;
        }

        #endregion

        #region midiPyrenees

        private void setBadgeMidiPyrenees(string v_badgeLu)
        {
            _Fonction = BadgeFonction.FB_PassageClient;
            _Type = BadgeType.BadgeClient;
            _num = SetBadgeMidiPyrenees(v_badgeLu);
        }

        /// <summary>
        /// Keeps only the characters 0 to 9 and a to f, in order and case-insensitively, stops at
        /// ten, and converts them with HexToDec, e.g. "12:ab-CD" gives "12abcd". A conversion
        /// failure becomes Badge_Invalide.
        /// </summary>
        public static int SetBadgeMidiPyrenees(string v_badgeLu)
        {
            string r = "";
            char car;
            int num;

            string tmp=v_badgeLu.ToLower();
            for(int i=0;i<tmp.Length;i++)
            {
                car=tmp[i];
                if (car >= '0' & car <= '9' || car >= 'a' & car <= 'f')
                {
                    r += car;
                }

                if (r.Length >= 10)
                {
                    break;
                }
            }

            try { num = QUAMERA.QUAMERAConvert.HexToDec(r); }
            catch
            {
                throw new AccesException(codeAcces.Badge_Invalide);
            }
            return num;
        }

        #endregion

        #region badgeTechnique, badgeClient

        /// <summary>
        /// Matches the trimmed name, case-insensitively, against fixed labels; any other name means
        /// an ordinary client passage.
        /// </summary>
        public static BadgeFonction badgeTechniqueFromNomIndividu(string nom)
        {
            string tmp = nom.ToUpper().Trim();
            if (tmp == "FORCER REFUS")
            {
                return BadgeFonction.FB_ForcerRefus;
            }
            else if (tmp == "LAISSER PASSER")
            {
                return BadgeFonction.FB_LaisserPasser;
            }
            else if (tmp == "CONTROLE DEBIT")
            {
                return BadgeFonction.FB_CleControleDebit;
            }
            else if (tmp == "CONTROLE ACCES")
            {
                return BadgeFonction.FB_CleControleAcces;
            }
            else if (tmp == "CONTROLE RESERVATION")
            {
                return BadgeFonction.FB_CleControleReservation;
            }
            else if (tmp == "ESSAI OUVERTURE")
            {
                return BadgeFonction.FB_EssaiOuverture;
            }
            else if (tmp == "COMPTEUR")
            {
                return BadgeFonction.FB_Compteur;
            }
            else
            {
                return BadgeFonction.FB_PassageClient;
            }
        }
        #endregion

        public static string midiPyrenees_badgeLuFromBadgeNum(int badgenum)
        {
            return QUAMERA.QUAMERAConvert.DecToHex(badgenum);
        }

        #region lorraine multipass

        private void setBadgeLorraineMultipass(string v_badgeLu)
        {
            _Fonction = BadgeFonction.FB_PassageClient;
            _Type = BadgeType.BadgeClient;
            _num = SetBadgeLorraineMultipass(v_badgeLu);
        }

        /// <summary>
        /// Same filtering as SetBadgeMidiPyrenees, but it stops at eight characters.
        /// </summary>
        public static int SetBadgeLorraineMultipass(string v_badgeLu)
        {
            string r = "";
            char car;
            int num;

            string tmp = v_badgeLu.ToLower();
            for (int i = 0; i < tmp.Length; i++)
            {
                car = tmp[i];
                if (car >= '0' & car <= '9' || car >= 'a' & car <= 'f')
                {
                    r += car;
                }

                if (r.Length >= 8)
                {
                    break;
                }
            }

            try { num = QUAMERA.QUAMERAConvert.HexToDec(r); }
            catch
            {
                throw new AccesException(codeAcces.Badge_Invalide);
            }
            return num;
        }

        #endregion

        #region badge oubli ticket

        /// <summary>
        /// A value starting with "77", raw or after Cryptage.Decrypte, carries num in characters 2
        /// to 6 and badgeIndividu in 7 to 11, e.g. "770012300045" gives 123 and 45. Short or
        /// non-numeric input returns false, and the outs may then be partly filled, since num is
        /// parsed before badgeIndividu.
        /// </summary>
        public static bool isbadgeOubli(string badgeLu,out string badgeDecrypt, out int num, out  int badgeIndividu)
        {
            num = 0;
            badgeIndividu = 0;
            badgeDecrypt = "";
            try
            {
                badgeDecrypt = badgeLu;
                if (badgeDecrypt.Substring(0, 2) != "77")
                {
                    badgeDecrypt = Cryptage.Decrypte(badgeLu);
                }
                if (badgeDecrypt.Substring(0, 2) == "77")
                {
                    num = int.Parse(badgeDecrypt.Substring(2, 5));
                    badgeIndividu = int.Parse(badgeDecrypt.Substring(7, 5));
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Builds the layout that isbadgeOubli reads: "77" followed by num and badgeIndiv, each
        /// passed through padLeftOrTrunc with width 5 and '0'.
        /// </summary>
        public static string badgeOubliNumToBadgeLu(int num, int badgeIndiv)
        {
            string val = "77" + QUAMERA.QUAMERAString.padLeftOrTrunc(num.ToString(), 5, '0')
                + QUAMERA.QUAMERAString.padLeftOrTrunc(badgeIndiv.ToString(), 5, '0');
            return val;
        }

        #endregion

        /// <summary>
        /// A length-only test: eight or more characters count as a badge reading, and six or fewer
        /// (isBadgeNum) as a typed number, so seven characters is neither.
        /// </summary>
        public static bool isBadge(string badgeLu)
        {
            return badgeLu.Length >= 8;
        }

        public static bool isDebugEndChar(char c)
        {
            return c == '*';
        }

        public static bool isBadgeNum(string badgeLu)
        {
            return badgeLu.Length <= 6;
        }

        /// <summary>
        /// Strips a leading "0A" and parses the rest as an integer; unparsable input returns false.
        /// The result is true below MIN_BADGE_NUM unless the value is one of the two special codes,
        /// e.g. "0A12345" gives true and "99900" false.
        /// </summary>
        public static bool isInferieurToMinNumBadge(string badge)
        {
            int i = 0;
            try
            {
                string s = badge;
                if (badge.IndexOf("0A") == 0)
                {
                    s = badge.Substring(2, badge.Length - 2);
                }
                i = int.Parse(s);
            }
            catch
            {
                return false;
            }

            if(i<MIN_BADGE_NUM
                && i.ToString()!=BADGE_forcerRefus_std
                && i.ToString() != BADGE_config_defaut)
            {
                return true;
            }

            return false;
        }

    }
}
