namespace QUAMERA
{
    public enum QUAMERABool
    {
        notDefined=-1, booltrue = 1, boolfalse = 0
    }

   

}
