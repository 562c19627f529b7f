/*
 * Callback types for engine state changes and for lists of LeakVO entries.
 */
using System.Collections.Generic;
using RenteVan.Mvvm;

namespace RenteVan.Optimization.SystemLeak
{
    public delegate void SysStateDelegate(eVulEngineState tmp_state); // 功能引擎状态
    public delegate void SysVulDelegate(List<LeakVO> para); // 漏洞
}
