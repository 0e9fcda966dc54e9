/*
 * Holds a paper state as two tri-state flags that start and reset to notDefined, and derives from
 * them a French status text and an overall OK value; the block/warning policy is one static value
 * shared by every instance.
 */
using System;

namespace QUAMERA
{
    public class QUAMERAPaperStatut
    {
        public enum PaperKOAction : int
        {
            noAction,
            block,
            warning
        }
        /// <summary>
        /// Static, so assigning it changes blockIfPaperKO on every instance at once.
        /// </summary>
        public static PaperKOAction blockIfPaperKOCommon = PaperKOAction.block;
        public PaperKOAction blockIfPaperKO { get { return blockIfPaperKOCommon; } }

        public QUAMERABool paperLow = QUAMERABool.notDefined;
        public QUAMERABool paperEngaged = QUAMERABool.notDefined;

        public QUAMERAPaperStatut()
        {
            paperLow = QUAMERABool.notDefined;
            paperEngaged = QUAMERABool.notDefined;
        }

        public void reset()
        {
            paperLow = QUAMERABool.notDefined;
            paperEngaged = QUAMERABool.notDefined;
        }
        public override String ToString ()
        {
            if (paperEngaged == QUAMERABool.notDefined)
                return "statut papier inconnu";
            else if (paperEngaged == QUAMERABool.booltrue && paperLow == QUAMERABool.boolfalse)
                return "papier OK";
            else
            {
                string s = "";
                if (paperEngaged == QUAMERABool.boolfalse)  s = "pas de papier engagé";
                    if (paperLow == QUAMERABool.booltrue) s+= " - niveau papier bas ";

                return  s;
            }
        }
        public QUAMERABool OK
        {
            get
            {
                // notDefined while paperLow is unknown; otherwise true only when paper is not low
                // and not reported disengaged, so paperEngaged notDefined with paperLow false
                // still yields true.
                if (paperLow == QUAMERABool.notDefined) return QUAMERABool.notDefined;
                else if (paperLow != QUAMERABool.booltrue && paperEngaged != QUAMERABool.boolfalse) return QUAMERABool.booltrue;
                else return QUAMERABool.boolfalse;
            }
        }
    }
}
