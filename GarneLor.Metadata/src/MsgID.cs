/*
 * Message id strings held as static readonly fields rather than compile-time constants.
 */
namespace GarneLor.Metadata
{
    public static class MsgID
    {
        public static readonly string KB_A001_DISCONNECT = "A001";
    }
}
