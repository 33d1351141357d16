/*
 * Declares the two update modes that select which manifest fields are parsed.
 */
namespace Evritra.SystemUpdatePatch
{
    enum UpdateModeEnum
    {
        WERPatch,
        UpdatePatch
    }
}
