/*
 * Loads, migrates and saves the client's settings as one lazily cached object. The first read of
 * CacheConfig triggers ReadConfig, which loads the encrypted config file. If only the old login
 * record file exists, ReadConfig copies its login mode, close mode and skin code into a new
 * object, writes that object out encrypted and deletes the old file. SaveConfig writes the current
 * cached object back to the same path, creating defaults first if nothing is cached.
 */
using System.IO;

namespace RenteVan.Mvvm
{
    public static class ClientConfigOperate
    {
        /// <summary>
        /// 配置文件名
        /// </summary>
        private const string ConfigName = "YSClient.Config";

        /// <summary>
        /// 客户端配置对象缓存
        /// </summary>
        private static ClientConfigVO cacheConfig;

        /// <summary>
        /// 客户端配置信息属性
        /// </summary>
        public static ClientConfigVO CacheConfig
        {
            get
            {
                // Lazy load on first access. Every branch of ReadConfig leaves a non-null object
                // unless an exception escapes, so callers normally get a usable value.
                if (cacheConfig == null) ReadConfig();

                return cacheConfig;
            }
            private set { cacheConfig = value; }
        }

        #region ReadConfig 读取配置

        /// <summary>
        /// 读取配置，不存在则创建
        /// </summary>
        public static void ReadConfig()
        {
            string configPath = PublicResource.GetFullPath(null, ConfigName);
            string oldLoginPath = "login.xml";
            string oldFilePath = PublicResource.GetFullPath(null, oldLoginPath);//老版本上的登陆记录文件

            string fileContext = string.Empty;
            // Three cases: no file at all gives defaults; only the old file migrates it; otherwise
            // the new config file is read.
            if (!File.Exists(configPath) && !File.Exists(oldFilePath))
            {
                CacheConfig = new ClientConfigVO();
            }
            else if (!File.Exists(configPath) && File.Exists(oldFilePath))
            {
                CacheConfig = new ClientConfigVO();
                // The old values must be read before the old file is deleted below.
                CacheConfig.LoginMode = ClientConfig.read_loginmode();
                CacheConfig.CloseMode = ClientConfig.read_closemode();
                CacheConfig.SkinCode = ClientConfig.read_skincode();
                fileContext = JsonHelper.Encrypt(CacheConfig);

                FileOperate.Save(configPath, fileContext);
                // The old file is removed only after the new file has been saved, so the migrated
                // settings exist on disk first.
                File.Delete(oldFilePath);
            }
            else
            {
                // When both files exist, the new format wins and the old file is discarded unread.
                if (File.Exists(oldFilePath)) File.Delete(oldFilePath);

                fileContext = FileOperate.Read(configPath);
                cacheConfig = JsonHelper.Decrypt<ClientConfigVO>(fileContext);

                // Content that cannot be decrypted or parsed is deleted and replaced by defaults
                // in memory. The next SaveConfig writes a fresh file.
                if (cacheConfig == null)
                {
                    File.Delete(configPath);
                    CacheConfig = new ClientConfigVO();
                }
            }
        }
        #endregion

        #region SaveConfig 保存配置
        /// <summary>
        /// 保存配置
        /// </summary>
        public static void SaveConfig()
        {
            if (CacheConfig == null) CacheConfig = new ClientConfigVO();

            string configPath = PublicResource.GetFullPath(null, ConfigName);
            string fileContext = JsonHelper.Encrypt(CacheConfig);
            FileOperate.Save(configPath, fileContext);
        }
        #endregion
    }

}
