/*
 * Public result codes with fixed numbers, so callers that test the numeric value keep working when
 * members are reordered. The values 6 to 8 are not used, and UnexpectedError alone is negative; 0
 * means success, and 10 to 15 pair a successful update with a restart or shutdown demand.
 */
namespace Evritra.SystemUpdatePatch
{
    public enum RetCode
    {
        Success = 0,
        UserCancel = 1,
        FailAndReportWER = 2,
        ParamsInvalid = 3,
        SupDisabledByAD = 4,
        UACDenied = 5,
        FailAndSuppressWER = 9,
        SuccessAndRestartRequired = 10,
        SuccessForUpdate = 11,
        SuccessForUpdateAndRestartRequired = 12,
        SuccessForUpdateAndShutdownRequired = 13,
        SuccessForUpdateAndRestartForced = 14,
        SuccessForUpdateAndShutdownForced = 15,
        UserCancelForUpdate = 16,
        NoManifestFound = 17,
        NoUpdateFound = 18,
        ManifestDownloadFailed = 19,
        UpdateDownloadFailed = 20,
        UpdateInstallFailed = 21,
        InvokedByLimitUser = 22,
        ParamsInvalidForUpdate = 23,
        UnexpectedError = -1
    }
}
