/*
 * Declares two failure form kinds: ATUONOPATCH and MANUALNOPATCH.
 */
namespace Evritra.SystemUpdatePatch
{
    enum FailFormTypeEnum
    {
        ATUONOPATCH,
        MANUALNOPATCH
    }
}
