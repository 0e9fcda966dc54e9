/*
 * Platform identifiers with fixed integer values, where zero means other.
 */
namespace QUAMERA
{
    public enum WinCEVersion
    {
        other = 0, WinCE5 = 1, WinCE6 = 2, Win32 = 3
    }
}
