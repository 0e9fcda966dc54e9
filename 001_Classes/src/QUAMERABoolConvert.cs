/*
 * Maps a bool onto the QUAMERABool values booltrue and boolfalse.
 */
namespace QUAMERA
{
    public static class QUAMERABoolConvert
    {
        public static QUAMERABool fromBool(bool val)
        {
            if (val) return QUAMERABool.booltrue;
            else return QUAMERABool.boolfalse;
        }
    }
}
