internal static class RevisionClass
{
  public const string Major = "1"; 
  public const string Minor = "1"; 
  public const string Build = "1"; 
  public const string Revision = "094";

  /// <summary>
  /// Built from the string constants above, e.g. "1" + "." + "1" gives "1.1".
  /// </summary>
  public const string MainVersion = Major + "." + Minor;

  public const string FullVersion = MainVersion + "." + Build + "." + Revision;

  public const string FullVersionInfo = FullVersion + ".3fe4fa1e" + "  built on " + "2023-02-15" + " " + "14:32:41";

  public const string AssemblyDesc = FullVersion + ".T3fe4fa1e";
}
