/*
 * Holds the monitor-wide power switch as PowerState. Other views bind to it through
 * PowerDateBinding, as the disk view model does via the view-model factory. The first WindowLoad
 * reads the switch from the server while a mask is shown, sets PowerState on the dispatcher and
 * only then runs the base load step. Saving sends PowerState asynchronously and flips it back if
 * the server reports failure.
 */
using System;
using System.Collections.Generic;
using RenteVan.Mvvm;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;


using System.Windows;

using System.Windows.Controls;

using JRpc.SystemResourcesAnomalyDetection;


using RenteVan.Controls;
using System.Runtime.CompilerServices;
using JRpc;

namespace RenteVan.MonitorSystem.ViewModel
{
    public class MonitorSystemViewModel : DialogViewModel
    {
        const string PowerStatePropertyName = "PowerState";
        bool powerState = false;
        public bool PowerState
        {
            get
            {
                return powerState;
            }
            set
            {
                if (powerState != value)
                {
                    powerState = value;
                    RaisePropertyChanged(PowerStatePropertyName);
                }
            }
        }


        public RelayCommand<object> SelectionChangedCommand { get; private set; }

        UserControl ctrl_Page;
        public UserControl Ctrl_Page
        {
            get { return ctrl_Page; }
            set { if (ctrl_Page != value) { ctrl_Page = value; RaisePropertyChanged("Ctrl_Page"); } }
        }

        SystemResourcesAnomalyDetection monitor = new SystemResourcesAnomalyDetection();
        public MonitorSystemViewModel()
        {
            MonitorSystemViewModelEx(null);
        }
        public MonitorSystemViewModel(string machineId)
        {
            MonitorSystemViewModelEx(machineId);
        }
        void MonitorSystemViewModelEx(string machineId)
        {

            OnSetMachine(machineId);
            SelectionChangedCommand = new RelayCommand<object>(SelectionChanged);
            SaveCommand = new GalaSoft.MvvmLight.Command.RelayCommand<object>(SavePower);


            PowerDateBinding = new System.Windows.Data.Binding();
            PowerDateBinding.Source = this;
            PowerDateBinding.Path = new PropertyPath(PowerStatePropertyName);

        }
        /// <summary>
        /// Once data is present, the method just hides the mask and loads. Otherwise the power
        /// value is fetched synchronously into self_power. The property update, mask removal and
        /// base load are then queued on the dispatcher in that order, so the base step runs after
        /// PowerState holds the fetched value.
        /// </summary>
        protected override void WindowLoad(object e)
        {
            if (HasAlreadyGetData)
            {
                ShowMask = false;
                base.WindowLoad(e);
                return;
            }
            ShowMask = true;
            if (!HasAlreadyGetData)
            {
                bool self_power = false;
                monitor.call_get_system_monitor_power(hids, ref self_power, false);
                this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    PowerState = self_power;
                    ShowMask = false;
                    HandleRightCommand_Left(e);
                }));
            }

        }

        private static Dictionary<string, UserControl> _pages
            = new Dictionary<string, UserControl>();

        void SelectionChanged(object para)
        {
        }

        /// <summary>
        /// The completion handler is attached to a new detection instance, so repeated saves do not
        /// stack handlers on the shared monitor field. A false result from ec makes the handler
        /// invert PowerState, returning the switch to its prior value. The mask is hidden either
        /// way.
        /// </summary>
        private void SavePower(object para=null)
        {
            ShowMask = true;
            SystemResourcesAnomalyDetection monitor =
                new SystemResourcesAnomalyDetection();
            monitor.set_system_monitor_power_end+=
                (ECR ec, object user_param) =>
                {
                    this.Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        ShowMask = false;
                        if (!(bool)ec)
                        {
                            PowerState = !PowerState;
                        }
                    }));
                };
            monitor.call_set_system_monitor_power_async(hids, PowerState);
        }
        public override void Cleanup()
        {
            base.Cleanup();
        }


        /// <summary>
        /// Runs the base load step from inside the queued callback in WindowLoad.
        /// </summary>
        private void HandleRightCommand_Left(object e)
        {
            base.WindowLoad(e);
        }
    }
}
