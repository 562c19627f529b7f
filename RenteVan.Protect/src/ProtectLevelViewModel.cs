/*
 * Holds a protection level that a view edits and a save command writes to an RPC service. The
 * constructor subscribes to the service's read-result and end events before starting the
 * asynchronous read. A successful result sets both the edited level and OldLevel, and the end
 * handler calls WindowLoadedImpl whether or not the read succeeded. Saving sends only a changed
 * level and moves OldLevel forward only after the set call succeeds.
 */
using System.Windows.Data;
using GalaSoft.MvvmLight.Command;
using RenteVan.Mvvm;

namespace RenteVan.Protect.ViewModel
{
    public class ProtectLevelViewModel : DialogViewModel
    {
        private JRpc.AsveSecModelControl.AsveSecModelControl rpc_instance = new JRpc.AsveSecModelControl.AsveSecModelControl();
        private uint protectLevel = 1;
        public ProtectLevelViewModel()
        {
            SaveCommand = new RelayCommand<object>(Set);
            // Two-way binding to this instance's ProtectLevel, updated on each change, for a view
            // to attach.
            PowerDateBinding = new Binding();
            PowerDateBinding.Source = this;
            PowerDateBinding.Mode = BindingMode.TwoWay;
            PowerDateBinding.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
            PowerDateBinding.Path = new System.Windows.PropertyPath(ProtectLevelPropertyName);

            rpc_instance.get_rentevan_protect_level += (uint level, ECR ec, object user_param) =>
            {
                // A failed read leaves both levels at their default of 1.
                if (!(bool)ec)
                    return;
                ProtectLevel = OldLevel = level;
            };
            rpc_instance.get_rentevan_protect_level_end += (ECR e, object p) =>
            {
                WindowLoadedImpl();
            };
            rpc_instance.call_get_rentevan_protect_level_async(hids, null);
        }

        public const string ProtectLevelPropertyName = "ProtectLevel";

        private uint OldLevel = 1;

        public uint ProtectLevel
        {
            get
            {
                return protectLevel;
            }

            set
            {
                if (protectLevel == value)
                {
                    return;
                }

                protectLevel = value;
                RaisePropertyChanged(ProtectLevelPropertyName);
            }
        }

        void Set(object para = null)
        {
            // Skips the service call when the level is unchanged since it was loaded or last
            // accepted, so repeated saves send nothing.
            if (ProtectLevel == OldLevel) return;
            ECR ec = rpc_instance.call_set_rentevan_protect_level(hids, ProtectLevel, 1, true, null);
            // On failure OldLevel keeps the last accepted value, so the next save sends the level
            // again.
            if ((bool)ec)
                OldLevel = ProtectLevel;
        }
    }
}
