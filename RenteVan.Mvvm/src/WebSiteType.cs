/*
 * Web server kinds; IIS is zero and so is the default value.
 */
namespace RenteVan.Mvvm
{
    public enum WebSiteType
    {
        IIS,
        Apache,
        Nginx,
        Tengine,
        Other,
    }
}
