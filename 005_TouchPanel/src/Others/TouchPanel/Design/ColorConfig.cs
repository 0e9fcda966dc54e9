using System.Drawing;

namespace ClientMIVENIXCommon
{
    /// <summary>
    /// Couleurs des messages affichés par le terminal.
    /// </summary>
    public static class ColorConfig
    {
        public static Color msgAccept = Color.Green;
        public static Color msgRefus = Color.Red;
        public static Color textFormMain = Color.Black;
    }
}
