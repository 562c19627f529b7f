/*
 * Code-behind for the memory view: it binds to the factory's memory view model, keeps a warning
 * line and its label at the slider's percentage over the memory chart, and saves through the view
 * model on every unload.
 */
using GalaSoft.MvvmLight.Command;
using System.Windows;
using System.Windows.Controls;
using RenteVan.MonitorSystem.ViewModel;
using RenteVan.Mvvm;
namespace RenteVan.MonitorSystem
{
    /// <summary>
    /// 内存监控界面。
    /// </summary>
    public partial class MonitorMemory : UserControl
    {
        /// <summary>
        /// The field initializer runs before the constructor body, so vm exists when it becomes the
        /// DataContext; the as-cast gives null if the factory returns another type.
        /// </summary>
        MonitorMemoryViewModel vm = ViewModelFactory.GetViewModel(typeof(MonitorMemoryViewModel)) as MonitorMemoryViewModel;
        private bool isInit;
        public MonitorMemory()
        {
            InitializeComponent();

            this.DataContext = vm;

            this.Loaded += (e, o) =>
                {
                    // Loaded fires each time the control enters the visual tree, so isInit keeps
                    // the slider handler from being attached twice.
                    if (isInit)
                    {
                        return;
                    }
                    isInit = true;
                    SetLineMargin(slider1.Value);
                    slider1.ValueChanged += (aj, ak) =>
                        {
                            SetLineMargin(slider1.Value);
                        };
                };
            this.Unloaded += (e, o) =>
                {
                    vm.SaveCommand.Execute(null);
                };
        }

        /// <summary>
        /// Places the warning line warningValue percent up the chart's plotted area, clamped to
        /// 0–100. Example: EffectHeight 200 and value 75 give 2 per percent, so top is 50 plus the
        /// chart's effect and outer top margins.
        /// </summary>
        private void SetLineMargin(double warningValue)
        {
            warningValue = warningValue < 0 ? 0 : warningValue;
            warningValue = warningValue > 100 ? 100 : warningValue;
            double onePercentHeight = this.jMemoryChart1.EffectHeight / 100;
            double left = this.jMemoryChart1.EffectMargin.Left + 1;
            double top = (100 - warningValue) * onePercentHeight + this.jMemoryChart1.EffectMargin.Top;
            top += this.jMemoryChart1.Margin.Top;
            if (warningValue == 0)
            {
                top -= 1;
            }
            else if (warningValue != 40 && warningValue != 100 && warningValue % 10 == 0)
            {
                top -= 1;
            }
            lineWarning.Margin = new Thickness(left, top, 1, 0);
            // Above 50 the label goes just below the line and otherwise just above it, so it stays
            // inside the chart near either end.
            if (warningValue > 50)
            {
                txtWarningMsg.Margin = new Thickness(0, top + 2, 3, 0);
            }
            else if (warningValue <= 50)
            {
                txtWarningMsg.Margin = new Thickness(0, top - txtWarningMsg.Height + 5, 3, 0);
            }
        }
    }
}
