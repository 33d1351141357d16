/*
 * Declares patch severity levels; parsing matches the upper-case member names.
 */
namespace Evritra.SystemUpdatePatch
{
    public enum SeverityLevelEnum
    {
        CRITICAL,
        RECOMMENDED
    }
}
