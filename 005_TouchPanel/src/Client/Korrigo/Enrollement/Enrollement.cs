using MIVENIX;

namespace TouchPanel
{
    /// <summary>
    /// état de l'enregistrement d'une carte Korrigo sur la borne d'enrôlement
    /// (l'individu identifié par sa carte lycée, puis la carte Korrigo à lui associer par ENROLLER_BADGE)
    /// </summary>
    public class Enrollement
    {
        public enum State
        {
            nothing,
            acceuil,
            waitConfirmation,
            waitBadgeToSave
        }

        public State state = State.nothing;
        public IndivInfoBase individu;
        public string badgeToSave = "";
        public string msgErreur = "";
    }
}
