namespace RenteVan.Optimization.SystemLeak
{
    /// <summary>
    /// 漏洞修复状态
    /// </summary>
    public enum eVulFixStateType
    {
        /// <summary>
        /// 错误
        /// </summary>
        EVulfix_Error,

        /// <summary>
        /// 扫描开始
        /// </summary>
        EVulfix_ScanBegin,

        /// <summary>
        /// 扫描中进度
        /// </summary>
        EVulfix_ScanProgress,

        /// <summary>
        /// 补丁文件下载开始
        /// </summary>
        EVulfix_DownloadBegin,

        /// <summary>
        /// 补丁文件下载中
        /// </summary>
        EVulfix_DownloadProcess,

        /// <summary>
        /// 补丁文件下载完毕
        /// </summary>
        EVulfix_DownloadEnd,

        /// <summary>
        /// 补丁文件下载出错
        /// </summary>
        EVulfix_DownloadError,

        /// <summary>
        /// 补丁开始安装
        /// </summary>
        EVulfix_InstallBegin,

        /// <summary>
        /// 开始用户安装
        /// </summary>
        EVulfix_InstallBeginUser,

        /// <summary>
        /// 补丁安装结束
        /// </summary>
        EVulfix_InstallEnd,

        /// <summary>
        /// 补丁安装出错
        /// </summary>
        EVulfix_InstallError,

        /// <summary>
        /// 一个补丁修复任务结束
        /// </summary>
        EVulfix_Task_Complete,

        /// <summary>
        /// 一个补丁修复任务失败
        /// </summary>
        EVulfix_Task_Error,

        /// <summary>
        /// 文件下载MD5错误
        /// </summary>
        EVulfix_Download_Check_Error,

        /// <summary>
        /// 等待修复漏洞(在将漏洞加入客户端需修复列表时，UI判断是否弹出进度提示框)
        /// </summary>
        EVulfix_WAIT_REPAIRING,
    }
}
