/*
 * Declares a plain record of a completed reservation (a passage ID, two decimal amounts and a
 * long) and an enum of grant types.
 */
namespace MIVENIX {
    using QUAMERA;


    public struct ReservationDone
   {
       public long IDpassage;
       public decimal montant;
       public decimal aide;
       public long porteMonnaie;
   }

    /// <summary>
    /// Each member has an explicit integer value, so reordering the list does not change the stored
    /// numbers.
    /// </summary>
    public enum TypeBourse
    {
        AutreBourse = 0,
        BourseNationale = 1,
        RemisePrincipe = 2,
        PrimeQualification = 3,
        PrimeEquipement = 4,
        PrimeEntree = 5,
        BourseMerite = 6,
        PrimeInternat = 7,
        Quotient_Bourses1 = 8,
        Quotient_Bourses2 = 9,
        Quotient_Bourses3 = 10,
        quotient_bourses4 = 11,
        Reduction_bourse = 12
    }




   
}
