/*
 * Declares three notification methods: balloon, dialog and quiet.
 */
namespace Evritra.SystemUpdatePatch
{
    enum NotificationMethodEnum
    {
        BALLOON,
        DIALOG,
        QUIET
    }
}
