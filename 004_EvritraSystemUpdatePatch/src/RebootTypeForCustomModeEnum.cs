/*
 * Declares reboot and shutdown choices read for custom mode.
 */
namespace Evritra.SystemUpdatePatch
{
    enum RebootTypeForCustomModeEnum
    {
        NONE,
        NEEDREBOOT,
        NEEDSHUTDOWN,
        FORCEREBOOT,
        FORCESHUTDOWN
    }
}
