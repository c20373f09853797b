// 文件定义版本，软件的版本格式为 M3,m1,b1,分支，如M3.1000.1.std 。

/// <summary>
/// 文件版本类
/// </summary>
static class RevisionClass
{
    /// <summary>
    /// 主版本
    /// </summary>
    public const string Major = "1";

    /// <summary>
    /// 次版本
    /// </summary>
    public const string Minor = "1";

    /// <summary>
    /// 构建版本
    /// </summary>
    public const string Build= "1";

    /// <summary>
    /// 修订版本
    /// </summary>
    public const string Revision = "094";
    
    /// <summary>
    /// 主文件版本
    /// </summary>
    public const string MainVersion = Major + "." + Minor; // 文件定义的主版本

    /// <summary>
    /// 完整文件版本
    /// </summary>
    public const string FullVersion = MainVersion + "." + Build + "." + Revision;

    /// <summary>
    /// 完整文件版本信息
    /// </summary>
    public const string FullVersionInfo = FullVersion + ".3fe4fa1e" + "  built on 2023-02-15 14:32:52"; // 版本信息

    /// <summary>
    /// 程序集描述
    /// </summary>
    public const string AssemblyDesc = FullVersion + ".T3fe4fa1e";
}
