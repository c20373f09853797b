/// <summary>
/// Version parts held as internal compile-time constants; FullVersion joins Major, Minor, Build and
/// Revision with dots.
/// </summary>
internal static class RevisionClass
{
    public const string Major = "1";
    public const string Minor = "1";
    public const string Build = "1";
    public const string Revision = "094";
    public const string MainVersion = "1.1";
    public const string FullVersion = "1.1.1.094";
    public const string FullVersionInfo = "1.1.1.094.3fe4fa1e  built on 2023-02-15 14:32:52";
    public const string AssemblyDesc = "1.1.1.094.T3fe4fa1e";
}
