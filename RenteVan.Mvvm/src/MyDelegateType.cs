using System;
using System.Runtime.InteropServices;

namespace RenteVan.Mvvm
{
    /// <summary>
    /// 单参数委托
    /// </summary>
    /// <param name="sender"></param>
    [Serializable]
    [ComVisible(true)]
    public delegate void EventHandlerEx(System.Object sender);

    /// <summary>
    /// 带双参数委托
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="sender2"></param>
    [Serializable]
    [ComVisible(true)]
    public delegate void EventHandlerEx2(System.Object sender, System.Object sender2);

    /// <summary>
    /// Json交互委托
    /// </summary>
    /// <param name="sender"></param>
    [Serializable]
    [ComVisible(true)]
    public delegate void JEventHandler(JResult sender);
}
