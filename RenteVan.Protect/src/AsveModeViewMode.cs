using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Threading;
using System;
using System.Windows;
using System.Windows.Threading;
using RenteVan.Mvvm;
using GalaSoft.MvvmLight.Command;
using System.Windows.Data;

namespace RenteVan.Protect.ViewModel
{
	public class AsveModeViewMode : DialogViewModel, ISupportShortcutSet
	{
		public RelayCommand<object> ShortcutsLoadCommand { get; set; }
		public RelayCommand ShortcutsPowerClickCommand { get; set; }
		public Binding ShortcutsPowerDateBinding { get; set; }

		/// <summary>
		/// The <see cref="AsveModePower" /> property's name.
		/// </summary>
		public const string AsveModePowerPropertyName = "AsveModePower";

		private bool _asveModePower = false;

		/// <summary>
		/// Gets the AsveModePower property.
		/// Changes to that property's value raise the PropertyChanged event. 
		/// </summary>
		public bool AsveModePower
		{
			get
			{
				return _asveModePower;
			}

			set
			{
				// Skipping equal values avoids raising PropertyChanged when nothing changed.
				if (_asveModePower == value)
				{
					return;
				}

				_asveModePower = value;
				RaisePropertyChanged(AsveModePowerPropertyName);
			}
		}

		protected override void WindowLoad(object e)
		{
			// Only load data once unless we request reload...
			if (!HasAlreadyGetData)
			{
				//rpc
				uint mode = 0;
				rpc_instance.call_query_asve_mode(hids, ref mode, false);

				WindowLoadedImpl();

				// The property is set through the dispatcher so the change notification reaches
				// the bound switch on the UI thread.
				Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					// The service reports 0 when the mode is on, so 0 maps to the switch being on
					// and any other value to off.
					if (mode == 0)
					{
						AsveModePower = true;
					}
					else
					{
						AsveModePower = false;
					}
				}), new object[0]);
			}
			else
			{
				WindowLoadedImpl();
			}
		}

		private JRpc.AsveSecModelControl.AsveSecModelControl rpc_instance = new JRpc.AsveSecModelControl.AsveSecModelControl();
        public void Set()
        {
            // Inverse of the load mapping: switch on sends 0, off sends 1.
            uint mode = _asveModePower ? (uint)0 : (uint)1;
            rpc_instance.call_set_asve_mode(hids, mode, false);
        }
		/// <summary>
		/// Initializes a new instance of the AsveModeViewMode class.
		/// </summary>
		public AsveModeViewMode()
		{
			ShortcutsLoadCommand = LoadCommand;
			// Clicking the switch sends the current value of the field to the service.
			ShortcutsPowerClickCommand = new RelayCommand(Set);
			ShortcutsPowerDateBinding = new Binding();
			ShortcutsPowerDateBinding.Source = this;
			// The switch binds to AsveModePower by name, so the constant must match the property.
			ShortcutsPowerDateBinding.Path = new PropertyPath(AsveModePowerPropertyName);
		}

		/// <summary>
		/// Cleanup
		/// </summary>
		public override void Cleanup()
		{
			base.Cleanup();
		}
	}
}
