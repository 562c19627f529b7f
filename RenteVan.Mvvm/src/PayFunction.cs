/*
 * Lists features; its one member stands for computer resource monitoring.
 */
namespace RenteVan.Mvvm
{
    public enum PayFunction
    {
        pc_resourcemonitoring   // 电脑资源监控
    }
}
