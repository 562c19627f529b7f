using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;

namespace RenteVan.Web.AntiTamper
{
    /// <summary>
    /// One anti-tamper rule as the list shows it: the protected path, its allow flags and the
    /// excluded (still writable) paths.
    /// </summary>
    public class SubWebAnti : ObservableObject
    {
        private bool allowCreate;
        public bool AllowCreate { get { return allowCreate; } set { Set(ref allowCreate, value); } }

        private bool allowDel;
        public bool AllowDel { get { return allowDel; } set { Set(ref allowDel, value); } }

        public bool IsFolder { get; set; }

        public string Desc { get; set; }

        public string WebAntiPath { get; set; }

        private ObservableCollection<string> subItems;
        public ObservableCollection<string> SubItems { get { return subItems; } set { Set(ref subItems, value); } }
    }
}
