using System;

namespace QUAMERA
{
    /// <summary>
    /// levée pour sortir d'un traitement (attrapée par l'appelant)
    /// </summary>
    public class ReturnException : Exception
    {
        public ReturnException()
        {
        }
    }
}
