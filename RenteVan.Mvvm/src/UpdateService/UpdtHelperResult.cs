/*
 * Holds a Boolean result and a message, which default to false and null.
 */
using System;

namespace RenteVan.Mvvm.UpdateService
{
    public class UpdtHelperResult
    {
        public Boolean Result { get; set; }
        public String Message { get; set; }
    }
}
