namespace RenteVan.Optimization.SystemLeak
{
    /// <summary>
    /// 漏洞引擎状态
    /// </summary>
    public enum eVulEngineState
    {
        /// <summary>
        /// 无任务执行，没有在扫描
        /// </summary>
        ENUM_NO_RUNNING = 0,

        /// <summary>
        /// 扫描完毕
        /// </summary>
        ENUM_SCANNING_END = 1,

        /// <summary>
        /// 扫描结果已取消
        /// </summary>
        ENUM_SCANNING_CANCELING_END = 2,

        /// <summary>
        /// 修复完毕
        /// </summary>
        ENUM_REPAIRING_END = 3,

        /// <summary>
        /// 修复结果已取消
        /// </summary>
        ENUM_REPAIRING_CANCELING_END = 4,

        /// <summary>
        /// 忽略完毕
        /// </summary>
        ENUM_IGNORING_END = 5,

        /// <summary>
        /// 忽略结果已取消
        /// </summary>
        ENUM_IGNOREING_CANCELING_END = 6,

        /// <summary>
        /// 工作正在进行
        /// </summary>
        ENUM_WORKING = 100,

        /// <summary>
        /// 发起扫描中
        /// </summary>
        ENUM_SCANNING = 101,

        /// <summary>
        /// 取消扫描中
        /// </summary>
        ENUM_SCANNING_CANCELING = 102,

        /// <summary>
        /// 执行修复中
        /// </summary>
        ENUM_REPAIRING = 103,

        /// <summary>
        /// 取消修复中
        /// </summary>
        ENUM_REPAIRING_CANCELING = 104,

        /// <summary>
        /// 执行忽略中
        /// </summary>
        ENUM_IGNORING = 105,

        /// <summary>
        /// 取消忽略中
        /// </summary>
        ENUM_IGNOREING_CANCELING = 106,

        /// <summary>
        /// 错误
        /// </summary>
        ENUM_ERROR = 107,
    }
}
