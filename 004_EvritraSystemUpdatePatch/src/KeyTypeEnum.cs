/*
 * Declares three key kinds as enum members, numbered 0 to 2.
 */
namespace Evritra.SystemUpdatePatch
{
    enum KeyTypeEnum
    {
        SUPSubkey,
        SUPPolicySubKey,
        SUPHisCrashInfokey
    }
}
