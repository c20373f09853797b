/*
 * Two option enums numbered from 1, so default zero names no member.
 */
namespace GarneLor.HWR
{
    public enum FractionType
    {
        Decimals = 1,
        Fraction = 2,
        MixedFraction = 3,
    }
    public enum RecognitionScope
    {
        All = 1,
        Compute = 2,
    }
}
