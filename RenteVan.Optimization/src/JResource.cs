/*
 * Adds an extension method that copies a SystemOptimizeItem by serializing it to a JSON string and
 * reading it back; a null input returns null.
 */
using System.Runtime.InteropServices.ComTypes;
using System.IO.Compression;
using RenteVan.Optimization.ViewModel;
using RenteVan.Mvvm;
using System.Windows;

namespace RenteVan.Optimization
{
    public static class JResource
    {
        public static SystemOptimizeItem Clone(this SystemOptimizeItem para)
        {
            if (para == null)
            {
                return null;
            }

            // The copy holds only what JsonHelper writes out, so any member it does not serialize
            // comes back with its default value.
            var str = JsonHelper.ToJsonString(para);
            SystemOptimizeItem value = JsonHelper.FromJsonString<SystemOptimizeItem>(str);
            return value;
        }
    }
}
