/*
 * Read-only, application-scoped string settings for the handwriting engine, each read through
 * ApplicationSettingsBase's indexer by a key equal to its property name. A key that is absent from
 * configuration yields its DefaultSettingValue. Because the indexer string and the property name
 * must match, renaming one means renaming the other.
 */
using System.Configuration;

namespace GarneLor.HWR.Properties
{
    /// <summary>
    /// 应用程序设置：手写引擎的授权信息。密钥、证书、密码和用户留空。
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// A single instance wrapped by Synchronized so that reads from several threads go through
        /// a thread-safe wrapper.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string AppId => (string)this["AppId"];

        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string PublicKey => (string)this["PublicKey"];

        [ApplicationScopedSetting, DefaultSettingValue("AlroLio")]
        public string BrandName => (string)this["BrandName"];

        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string OfflineCert => (string)this["OfflineCert"];

        [ApplicationScopedSetting, DefaultSettingValue("AlroLio")]
        public string Manufacturer => (string)this["Manufacturer"];

        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string UserId => (string)this["UserId"];

        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string BaseUrl => (string)this["BaseUrl"];

        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string CertPwd => (string)this["CertPwd"];

        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string CertPath => (string)this["CertPath"];

        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string NetworkVer => (string)this["NetworkVer"];

        [ApplicationScopedSetting, DefaultSettingValue("OnlineCert.dat")]
        public string OnlineCertPath => (string)this["OnlineCertPath"];

        /// <summary>
        /// The key keeps this exact spelling, and the indexer string must use the same one.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("RecFirstUse.dat")]
        public string RecFisrtUsePath => (string)this["RecFisrtUsePath"];

        [ApplicationScopedSetting, DefaultSettingValue("OfflineId.dat")]
        public string OfflineIdPath => (string)this["OfflineIdPath"];
    }
}
