/*
 * Lists editions; Unknown comes first, so it takes value 0 and is the default.
 */
namespace DiagAndLicense
{
    public enum Edition
    {
        Unknown,
        Free,
        Standard,
        Developer
    }
}
