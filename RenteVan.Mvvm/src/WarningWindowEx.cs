namespace RenteVan.Mvvm
{
    /// <summary>
    /// 告警信息（代理端告警加上来源、功能与建议）
    /// </summary>
    public class WarningWindowEx
    {
        public string type { get; set; }

        public string time { get; set; }

        public string desc { get; set; }

        /// <summary>
        /// 来源说明
        /// </summary>
        public string from { get; set; }

        public string FromIP { get; set; }

        /// <summary>
        /// 处理建议
        /// </summary>
        public string propose { get; set; }

        public bool IsShowNav { get; set; }

        public bool IsShowRemind { get; set; }

        public MachineInfo Server { get; set; }

        public FunctionType FuncType { get; set; }
    }
}
