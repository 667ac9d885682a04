/*
 * Internal enumeration of three parser states, Start, Title and Values, fixed to the numbers 0 to
 * 2.
 */
namespace Galvira.EBICS
{
    internal enum EbicsParseDisplayFileState
    {
        Start = 0,
        Title = 1,
        Values = 2
    }
}
