using System.IO;
using System.Media;
using QUAMERA;

namespace TouchPanel
{
    /// <summary>
    /// Sons du terminal : fichiers wav à côté du programme
    /// (accesOK.wav, accesRefus.wav, voixDeposeCheque.wav).
    /// Sans fichier ou sans carte son, rien n'est joué.
    /// </summary>
    public class SoundTC
    {
        public void playSoundOK(bool accesOK)
        {
            if (accesOK)
                play("accesOK.wav");
            else
                play("accesRefus.wav");
        }

        public void playVoixDeposeCheque()
        {
            play("voixDeposeCheque.wav");
        }

        private void play(string wavFile)
        {
            string filename = QUAMERAFileNameFunctions.AddToApplicationPath(wavFile);
            if (!File.Exists(filename))
                return;
            try
            {
                new SoundPlayer(filename).Play();
            }
            catch
            {
            }
        }
    }
}
