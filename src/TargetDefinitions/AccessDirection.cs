/*
 * Two access directions: Write is 0 and Read is 1.
 */
namespace TargetDefinitions
{
    internal enum AccessDirection
    {
        Write = 0,
        Read = 1
    }
}
