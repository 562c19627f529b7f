/*
 * Code-behind for the network monitor view. It positions two warning lines over JNetworkChart1
 * from the numbers typed into upAlarm and downalarm. Both lines move again when either text
 * changes or the chart type switches. In the Send or Receive view the lines and their labels are
 * moved far off screen. When the view unloads, the view model's SaveCommand runs.
 */
using System;
using System.Windows;
using RenteVan.Controls;
using RenteVan.MonitorSystem.ViewModel;
using RenteVan.Mvvm;

namespace RenteVan.MonitorSystem
{
    /// <summary>
    /// MonitorNetwork.xaml 的交互逻辑
    /// </summary>
    public partial class MonitorNetwork
    {
        /// <summary>
        /// Used as the clamp limit and to decide which side of the line the label goes; the pixel
        /// formulas divide by a literal 100, so they match only while this stays 100.
        /// </summary>
        private double MaxValue = 100.0;

        public MonitorNetwork()
        {
            InitializeComponent();
            MonitorNetworkViewModel vm = ViewModelFactory.GetViewModel(typeof(MonitorNetworkViewModel)) as MonitorNetworkViewModel;
            DataContext = vm;
            // Whether the lines show depends on CurrentType, so a type switch repositions both of
            // them.
            JNetworkChart1.OnNetworkTypeChanged += (e, o) =>
            {
                SetUpLineMargin();
                SetDownLineMargin();
            };
            upAlarm.OnTextChangedEx += (e, o) =>
            {
                SetUpLineMargin();
            };
            downalarm.OnTextChangedEx += (e, o) =>
            {
                SetDownLineMargin();
            };
            this.Unloaded += (e, o) =>
            {
                // Runs SetConfig with no mask; it sends nothing if the values match the last saved
                // snapshot.
                vm.SaveCommand.Execute(null);
            };

        }

        /// <summary>
        /// 设置预警线的位置显示
        /// </summary>
        private void SetUpLineMargin()
        {
            if (JNetworkChart1.CurrentType == NetworkType.Send || JNetworkChart1.CurrentType == NetworkType.Receive)
            {
                // A top margin of -9999 pushes the line out of view; the label is set to top
                // alignment so its margin takes effect. The visible path below never resets that
                // alignment.
                lineUpWarning.Margin = new Thickness(0, -9999, 0, 0);
                txtUpWarningMsg.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                txtUpWarningMsg.Margin = new Thickness(0, -9999, 0, 0);
                return;
            }
            double WarningValue;
            // Text that is not a number leaves the line where it was.
            if (!double.TryParse(upAlarm.Text.Trim(), out WarningValue))
            {
                return;
            }
            WarningValue = WarningValue < 0 ? 0 : WarningValue;
            WarningValue = WarningValue > MaxValue ? MaxValue : WarningValue;
            double heightPix = JNetworkChart1.EffectHeight / 100;
            double lineLeftPix = JNetworkChart1.EffectMargin.Left + 1;
            // For example, a value of 30 with EffectHeight 300 gives 70 × 3 = 210 pixels, plus
            // both top margins.
            double lineTopPix = (100 - WarningValue) * heightPix + JNetworkChart1.EffectMargin.Top;
            lineTopPix += JNetworkChart1.Margin.Top;

            lineUpWarning.Margin = new Thickness(lineLeftPix, lineTopPix, 1, 0);
            // The label goes 2 pixels below the line in the upper half; otherwise it goes above
            // the line, offset by its height minus 5.
            if (WarningValue > MaxValue / 2)
            {
                txtUpWarningMsg.Margin = new Thickness(lineLeftPix, lineTopPix + 2, 3, 0);
            }
            else if (WarningValue <= MaxValue / 2)
            {
                txtUpWarningMsg.Margin = new Thickness(lineLeftPix, lineTopPix - txtUpWarningMsg.Height + 5, 3, 0);
            }
        }

        /// <summary>
        /// 设置预警线的位置显示
        /// </summary>
        private void SetDownLineMargin()
        {
            // Same steps as SetUpLineMargin, but for the downalarm value and the down line and its
            // label.
            if (JNetworkChart1.CurrentType == NetworkType.Send || JNetworkChart1.CurrentType == NetworkType.Receive)
            {
                lineDownWarning.Margin = new Thickness(0, -9999, 0, 0);
                txtDownWarningMsg.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                txtDownWarningMsg.Margin = new Thickness(0, -9999, 0, 0);
                return;
            }
            double WarningValue;
            if (!double.TryParse(downalarm.Text.Trim(), out WarningValue))
            {
                return;
            }
            WarningValue = WarningValue < 0 ? 0 : WarningValue;
            WarningValue = WarningValue > MaxValue ? MaxValue : WarningValue;
            double heightPix = JNetworkChart1.EffectHeight / 100;
            double lineLeftPix = JNetworkChart1.EffectMargin.Left + 1;
            double lineTopPix = (100 - WarningValue) * heightPix + JNetworkChart1.EffectMargin.Top;
            lineTopPix += JNetworkChart1.Margin.Top;

            lineDownWarning.Margin = new Thickness(lineLeftPix, lineTopPix, 1, 0);
            if (WarningValue > MaxValue / 2)
            {
                txtDownWarningMsg.Margin = new Thickness(lineLeftPix, lineTopPix + 2, 3, 0);
            }
            else if (WarningValue <= MaxValue / 2)
            {
                txtDownWarningMsg.Margin = new Thickness(lineLeftPix, lineTopPix - txtDownWarningMsg.Height + 5, 3, 0);
            }
        }
    }
}
