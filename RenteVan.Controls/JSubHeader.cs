using System.Windows.Controls;

namespace RenteVan.Controls
{
    /// <summary>
    /// 功能页头部的开关：IsChecked 为功能的开启状态，Content 为功能名称
    /// </summary>
    public class JSubHeader : CheckBox
    {
    }
}
