/*
 * Signature for handlers told of a count change through CountChangeEventArgs.
 */
namespace MIVENIX
{
    public delegate void CountChangeEventDelegate(object sender, CountChangeEventArgs e);
}
