namespace Evritra.SystemUpdatePatch
{
    /// <summary>
    /// Specifying how to call SUP
    /// </summary>
    enum CallTypeEnum
    {
        AUTO,   // call it automatically
        MANUAL  // call it manually
    }
}
