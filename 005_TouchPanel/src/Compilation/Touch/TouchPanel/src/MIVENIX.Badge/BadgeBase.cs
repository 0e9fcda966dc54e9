/*
 * Holds the decoded state of a badge: site, number, type, function, and the raw and decrypted
 * readings. Public properties cover number, reading, type and function. clone copies every field
 * from another instance, while Serialize and Deserialize exchange only number, raw reading, type
 * and function, in that order, so site, decrypted value and encryption flag do not pass through
 * the stream.
 */
using System;

namespace MIVENIX
{
    public class BadgeBase
    {
        #region Champs

        protected int _site;
        protected int _num;
        protected BadgeFonction _Fonction;
        protected BadgeType _Type;
        protected bool _IsCrypted = false;

        #endregion

        #region Proptietes

        public int num
        {
            get { return _num; }
            set { _num = value; }
        }

        public string BadgeLu
        {
            get { return _BadgeLu; }
            set { _BadgeLu = value; }
        }

        public BadgeType Type
        {
            get { return _Type; }
            set { _Type = value; }
        }
        
        public BadgeFonction Fonction
        {
            get { return _Fonction; }
            set { _Fonction = value; }
        }

        #endregion

        #region Constructeur

        protected string _BadgeLu = "";
        protected string _BadgeDecrypt = "";

        public BadgeBase()
        {
        }

        public BadgeBase(string v_badgeLu, int v_num, BadgeFonction v_Fonction, BadgeType v_Type)
        {
            _BadgeLu = v_badgeLu;
            _num = v_num;
            _Fonction = v_Fonction;
            _Type = v_Type;
        }

        #endregion


        public void clone(BadgeBase source)
        {
            _site = source._site; 
            _num = source._num; 
            _IsCrypted = source._IsCrypted;
            _Type = source._Type; 
            _Fonction = source._Fonction; 
            _BadgeLu = source._BadgeLu;
            _BadgeDecrypt = source._BadgeDecrypt;
        }


        #region Méthodes

        /// <summary>
        /// Writes an int, a length-prefixed string and two ints, and Deserialize must read them
        /// back in the same order. The writer is not disposed, so the caller's stream stays open.
        /// </summary>
        public void Serialize(System.IO.Stream stream)
        {
            System.IO.BinaryWriter Writer = new System.IO.BinaryWriter(stream);
            Writer.Write(num);
            Writer.Write(_BadgeLu);
            Writer.Write((int)_Type);
            Writer.Write((int)_Fonction);
        }
        public void Deserialize(System.IO.Stream stream)
        {
            System.IO.BinaryReader Reader = new System.IO.BinaryReader(stream);
            num = Reader.ReadInt32();
            _BadgeLu = Reader.ReadString();
            Type = (BadgeType)Reader.ReadInt32();
            Fonction = (BadgeFonction)Reader.ReadInt32();
        }
        /// <summary>
        /// Rebuilds the 12-character layout that ValidSiteID reads: a five-digit site, a six-digit
        /// number and a fixed '0' in the check-digit slot. Site 12 and number 345 give
        /// "000120003450"; wider values keep all their digits.
        /// </summary>
        public string getBadgeNumFormatQUAMERA()
        {
            return _site.ToString().PadLeft(5, '0') + _num.ToString().PadLeft(6, '0') + '0';
        }

        public string toLogInfos()
        {
            return "Num : " + _num.ToString() + " - Site : " + _site.ToString()
                + " - Type : " + _Type + " - " + _Fonction;
        }

        #endregion


    }
}
