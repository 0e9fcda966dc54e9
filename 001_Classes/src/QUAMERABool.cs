/*
 * A three-state boolean: -1 unset, 1 true, 0 false. Each state has two names.
 */
namespace QUAMERA
{
    public enum QUAMERABool
    {
        notDefined=-1, booltrue = 1, boolfalse = 0,
        Unset = notDefined, True = booltrue, False = boolfalse
    }

   

}
