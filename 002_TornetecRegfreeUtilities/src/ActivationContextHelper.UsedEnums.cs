namespace Tornetec.Regfree.Utilities
{
    public enum ManifestCreationType
    {
        None,
        External,
        Internal,
        Never
    }

    /// <summary>
    /// Used to generate regasm or manifest names
    /// </summary>
    public enum RegAsmType
    {
        Register,
        Unregister,
        CreateRegfile
    }

    public enum MsilLevels
    {
        OsDefault,
        RegAsm,
        Manifest,
        ManifestUnregister
    }

    /// <summary>
    /// Assembly type
    /// </summary>
    public enum AssemblyType
    {
        Unknown,
        Dll,
        Exe
    }

    public delegate void NotificationHandler(string message);
    public delegate void ResultHandler(string message, ResultType type);
    /// <summary>
    /// result types whether informaion or an error is sent from Regasm
    /// </summary>
    public enum ResultType
    {
        None,
        Info,
        Warning,
        Error
    }
}
