using CodePPC;
using System.Data;

namespace QUAMERA
{
    /// <summary>
    /// Allows to access to a SGBD
    /// </summary>
    public interface DMISQLInterface
    {
        /// <summary>
        /// Méthode permettant d'obtenir une DataTable en exécutant une requête sql
        /// </summary>
        /// <param name="sql">string</param>
        /// <returns>DataTable</returns>
        DataTable Select(string sql);

        /// <summary>
        /// Méthode permettant d'obtenir la première valeur en effectuant une requête de type SELECT.
        /// </summary>
        /// <param name="sql">string</param>
        /// <returns>object</returns>
        object SelectValue(string sql);

        /// <summary>
        /// Méthode permettant d'obtenir la première valeur en effectuant une requête de type SELECT.
        /// </summary>
        /// <param name="sql">string</param>
        /// <returns>int</returns>
        int SelectInt(string sql);

        /// <summary>
        /// Méthode permettant d'obtenir la première valeur en effectuant une requête de type SELECT.
        /// </summary>
        /// <param name="sql">string</param>
        /// <returns>string</returns>
        string SelectString(string sql);

        /// <summary>
        /// Méthode permettant d'executer une requête
        /// </summary>
        /// <param name="sql">string</param>
        /// <returns>int nombre de lignes affecteés</returns>
        int Exec(string sql);

        /// <summary>
        /// Every member receives finished SQL text or a table name, and there is no parameter
        /// binding, so values must already be in the string. getID returns a long, while SelectInt
        /// returns an int.
        /// </summary>
        long getID(string tableName);

        
    }

   
}
