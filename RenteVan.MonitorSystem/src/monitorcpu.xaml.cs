/*
 * Code-behind for the CPU monitor view. It takes its view model from ViewModelFactory, draws a
 * warning line over the chart at the height set by slider1, and saves the settings when the view
 * unloads.
 */
using System.Windows;
using RenteVan.MonitorSystem.ViewModel;
using RenteVan.Mvvm;

namespace RenteVan.MonitorSystem
{
    /// <summary>
    /// MonitorCpu.xaml 的交互逻辑
    /// </summary>
    public partial class MonitorCPU
    {
        private bool isInit = false;
        private MonitorCPUViewModel vm;
        public MonitorCPU()
        {
            InitializeComponent();
            vm = ViewModelFactory.GetViewModel(typeof(MonitorCPUViewModel)) as MonitorCPUViewModel;
            DataContext = vm;

            // WPF can raise Loaded more than once; isInit stops the ValueChanged handler from
            // being attached again.
            this.Loaded += (e, o) =>
            {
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
                // A null parameter saves without showing the mask.
                vm.SaveCommand.Execute(null);
            };
        }

        /// <summary>
        /// 设置预警线的位置显示
        /// </summary>
        private void SetLineMargin(double warningValue)
        {
            // Clamps to 0–100. For example, EffectHeight 200, an effect top margin of 10, a chart
            // top margin of 5 and a value of 80 give 20 × 2 + 10 + 5 = 35. Because 80 is a
            // multiple of 10, the top then becomes 34.
            warningValue = warningValue < 0 ? 0 : warningValue;
            warningValue = warningValue > 100 ? 100 : warningValue;
            double heightPix = jCPUChart1.EffectHeight / 100;
            double lineLeftPix = jCPUChart1.EffectMargin.Left + 1;
            double lineTopPix = (100 - warningValue) * heightPix + jCPUChart1.EffectMargin.Top;
            lineTopPix += jCPUChart1.Margin.Top;
            // Values 0 and every multiple of 10 except 40 and 100 move the line up one pixel.
            if (warningValue == 0)
            {
                lineTopPix = lineTopPix - 1;
            }
            else if (warningValue == 40 || warningValue == 100)
            {
            }
            else if (warningValue % 10 == 0)
            {
                lineTopPix = lineTopPix - 1;
            }


            lineWarning.Margin = new Thickness(lineLeftPix, lineTopPix, 1, 0);
            // Above 50 the label sits just below the line; otherwise it sits above the line,
            // offset by its own height minus 5.
            if (warningValue > 50)
            {
                txtWarningMsg.Margin = new Thickness(0, lineTopPix + 2, 3, 0);
            }
            else if (warningValue <= 50)
            {
                txtWarningMsg.Margin = new Thickness(0, lineTopPix - txtWarningMsg.Height + 5, 3, 0);
            }
        }
    }
}
