/*
 * Version update kinds; None is zero, so it is the default value.
 */
namespace RenteVan.Mvvm
{
    /// <summary>
    /// 版本更新类型
    /// </summary>
    public enum VerUpdtType
    {
        None,
        Client,
        Server,
        All,
    }
}
