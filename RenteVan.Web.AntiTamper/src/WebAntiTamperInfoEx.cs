using System.Collections.ObjectModel;

namespace RenteVan.Web.AntiTamper
{
    /// <summary>
    /// A group of the list: the rules of one site (or of custom paths). Not the agent's rule type
    /// of the same name (JRpc.AsveSecModelControl.WebAntiTamperInfoEx), which the code names in full.
    /// </summary>
    public class WebAntiTamperInfoEx
    {
        public string Key { get; set; }

        public string SiteHost { get; set; }

        public object Tag { get; set; }

        public ObservableCollection<SubWebAnti> Items { get; set; }
    }
}
