using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using RenteVan.Mvvm;

namespace RenteVan.Controls
{
    /// <summary>
    /// 使用率曲线图：每2秒向服务端取一次当前值，画出最近60次的曲线。
    /// 绘图区在控件内的位置为 EffectMargin，高度为 EffectHeight，纵轴 0-100 每格 10。
    /// </summary>
    public abstract class JChart : Grid
    {
        protected const int MaxPoints = 60;

        private readonly Canvas canvas = new Canvas { ClipToBounds = true };
        private readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };

        /// <summary>
        /// 绘图区在控件内的边距
        /// </summary>
        public Thickness EffectMargin
        {
            get { return new Thickness(30, 10, 10, 10); }
        }

        /// <summary>
        /// 绘图区的高度
        /// </summary>
        public double EffectHeight
        {
            get { return Math.Max(0, ActualHeight - EffectMargin.Top - EffectMargin.Bottom); }
        }

        protected JChart()
        {
            MinHeight = 150;
            canvas.Margin = EffectMargin;
            Children.Add(canvas);
            canvas.SizeChanged += (s, e) => Draw();
            timer.Tick += (s, e) => { Sample(); Draw(); };
            Loaded += (s, e) => { Sample(); Draw(); timer.Start(); };
            Unloaded += (s, e) => timer.Stop();
        }

        /// <summary>
        /// 向服务端取一次当前值
        /// </summary>
        protected abstract void Sample();

        /// <summary>
        /// 要画的曲线（每条为颜色与数据）及纵轴最大值
        /// </summary>
        protected abstract IEnumerable<KeyValuePair<Brush, List<double>>> Series(out double maxValue);

        protected static void Push(List<double> values, double value)
        {
            values.Add(value);
            if (values.Count > MaxPoints) { values.RemoveAt(0); }
        }

        protected void Draw()
        {
            canvas.Children.Clear();
            double w = canvas.ActualWidth, h = canvas.ActualHeight;
            if (w <= 0 || h <= 0) { return; }

            double maxValue;
            var series = Series(out maxValue).ToList();
            for (int i = 0; i <= 10; i++)
            {
                double y = Math.Round(h * i / 10);
                canvas.Children.Add(new Line { X1 = 0, X2 = w, Y1 = y, Y2 = y, Stroke = Brushes.LightGray, StrokeThickness = 1 });
            }
            canvas.Children.Add(new TextBlock { Text = maxValue.ToString("0"), FontSize = 10, Margin = new Thickness(2, 0, 0, 0) });

            foreach (var line in series)
            {
                var points = new PointCollection();
                int offset = MaxPoints - line.Value.Count;
                for (int i = 0; i < line.Value.Count; i++)
                {
                    double v = Math.Min(Math.Max(line.Value[i], 0), maxValue);
                    points.Add(new Point(w * (offset + i) / (MaxPoints - 1), h - h * v / maxValue));
                }
                canvas.Children.Add(new Polyline { Points = points, Stroke = line.Key, StrokeThickness = 1.5 });
            }
        }
    }

    /// <summary>
    /// CPU 使用率(%)
    /// </summary>
    public class JCPUChart : JChart
    {
        private readonly List<double> values = new List<double>();

        protected override void Sample()
        {
            string[] hids = CommonResource.hids;
            uint usage = 0;
            if (hids != null && new JRpc.SystemResourcesAnomalyDetection.SystemResourcesAnomalyDetection().call_get_cur_cpu_usage(hids, ref usage, true))
            {
                Push(values, usage);
            }
        }

        protected override IEnumerable<KeyValuePair<Brush, List<double>>> Series(out double maxValue)
        {
            maxValue = 100;
            return new[] { new KeyValuePair<Brush, List<double>>(Brushes.SteelBlue, values) };
        }
    }

    /// <summary>
    /// 内存使用率(%)
    /// </summary>
    public class JMemoryChart : JChart
    {
        private readonly List<double> values = new List<double>();

        protected override void Sample()
        {
            string[] hids = CommonResource.hids;
            uint usage = 0;
            if (hids != null && new JRpc.SystemResourcesAnomalyDetection.SystemResourcesAnomalyDetection().call_get_cur_mem_usage(hids, ref usage, true))
            {
                Push(values, usage);
            }
        }

        protected override IEnumerable<KeyValuePair<Brush, List<double>>> Series(out double maxValue)
        {
            maxValue = 100;
            return new[] { new KeyValuePair<Brush, List<double>>(Brushes.SeaGreen, values) };
        }
    }

    /// <summary>
    /// 网络曲线的显示方式
    /// </summary>
    public enum NetworkType
    {
        /// <summary>上行与下行（纵轴 0-100，与预警值同一刻度）</summary>
        All,
        /// <summary>只看上行（纵轴随数据伸缩）</summary>
        Send,
        /// <summary>只看下行（纵轴随数据伸缩）</summary>
        Receive
    }

    /// <summary>
    /// 网络上行/下行流量(KB/s)，右上角可切换显示方式
    /// </summary>
    public class JNetworkChart : JChart
    {
        private readonly List<double> send = new List<double>();
        private readonly List<double> receive = new List<double>();
        private NetworkType currentType = NetworkType.All;

        public event EventHandler OnNetworkTypeChanged;

        public NetworkType CurrentType
        {
            get { return currentType; }
            set
            {
                if (currentType == value) { return; }
                currentType = value;
                Draw();
                if (OnNetworkTypeChanged != null) { OnNetworkTypeChanged(this, EventArgs.Empty); }
            }
        }

        public JNetworkChart()
        {
            var combo = new ComboBox
            {
                ItemsSource = new[] { "上行/下行", "上行", "下行" },
                SelectedIndex = 0,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, EffectMargin.Top, EffectMargin.Right, 0)
            };
            combo.SelectionChanged += (s, e) => CurrentType = (NetworkType)combo.SelectedIndex;
            Children.Add(combo);
        }

        protected override void Sample()
        {
            string[] hids = CommonResource.hids;
            uint up = 0, down = 0;
            if (hids != null && new JRpc.SystemResourcesAnomalyDetection.SystemResourcesAnomalyDetection().call_get_cur_net_flow(hids, ref up, ref down, true))
            {
                Push(send, up);
                Push(receive, down);
            }
        }

        protected override IEnumerable<KeyValuePair<Brush, List<double>>> Series(out double maxValue)
        {
            var result = new List<KeyValuePair<Brush, List<double>>>();
            if (currentType != NetworkType.Receive) { result.Add(new KeyValuePair<Brush, List<double>>(Brushes.DarkOrange, send)); }
            if (currentType != NetworkType.Send) { result.Add(new KeyValuePair<Brush, List<double>>(Brushes.SteelBlue, receive)); }
            maxValue = currentType == NetworkType.All ? 100 : Math.Max(10, result.SelectMany(A => A.Value).DefaultIfEmpty(0).Max());
            return result;
        }
    }
}
