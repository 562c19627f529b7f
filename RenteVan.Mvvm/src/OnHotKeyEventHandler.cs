namespace RenteVan.Mvvm
{
    /// <summary>
    /// 快捷键事件委托
    /// </summary>
    /// <param name="resultVO"></param>
    public delegate void OnHotKeyEventHandler(HotKeyVO resultVO);
}
