/*
 * Binds a WPF configuration view to an XML config document and forwards the user's edits to the
 * view model. SpecialXmlConfigBinding is passed in for each frame when
 * MainViewModel.OnXmlDocumentChange runs. It binds the header check box, and every control named
 * by an element under init, to attributes under config through one shared XmlDataProvider. The
 * CollapsarUI constructor gets the MainViewModel from the factory, makes it the DataContext and
 * sends list and slider edits to it. It also moves the slider when the document changes and saves
 * when the view unloads. LevelValueConverter and TimeConverter produce display text for levels and
 * show stored seconds as minutes.
 */
using System;
using System.Windows.Threading;
using RenteVan.Web.Collapsar.ViewModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Xml;
using RenteVan.Mvvm;
using RenteVan.Controls;
using System.Windows.Interactivity;
using GalaSoft.MvvmLight.Command;
namespace RenteVan.Web.Collapsar
{
    /// <summary>
    /// Extra binding step passed to RenteVanXmlConfig.XmlConfigBinding for each frame; it only acts
    /// on a CollapsarUI control.
    /// </summary>
    class SpecialXmlConfigBinding : IXmlConfigBinding
    {
        public void SpecialConfig(XmlDocument doc, Control control, object para = null)
        {
            // The check compares only the runtime type's simple name, so any other control, or a
            // subclass with a different name, returns without binding anything.
            if (control == null || control.GetType().Name != "CollapsarUI")
            {
                return;
            }
            // Every binding made below shares this provider; their paths start with //, so they
            // search from the document root.
            XmlDataProvider xml_data_provider = new XmlDataProvider();
            xml_data_provider.Document = doc;
            xml_data_provider.XPath = "rentevan_config";

            object o = control.FindName("jSubHeader1");
            Binding binding = new Binding();
            binding.Converter = new RenteVan.Mvvm.CheckBoxValueConverter();
            binding.Source = xml_data_provider;
            binding.XPath = string.Format("//config/config_power/@bool");
            // TwoWay writes the header's check state back into the config_power bool attribute
            // through the converter.
            binding.Mode = BindingMode.TwoWay;

            JSubHeader jSubHeader = o as JSubHeader;
            jSubHeader.SetBinding(JSubHeader.IsCheckedProperty, binding);

            // Each element under init names a control by its name attribute, and the same name
            // picks the config element to bind. For example, name="rule_anti_cc_deny_time" binds
            // that TextBox to //config/rule_anti_cc_deny_time/@value. Names that match no control,
            // or a control that is neither TextBox nor ComboBox, are skipped.
            XmlNodeList xml_node_list = doc.SelectNodes("//init/*");
            foreach (XmlNode node in xml_node_list)
            {
                string name = node.Attributes["name"].Value;
                o = control.FindName(name);
                if (o is TextBox)
                {
                    binding = new Binding();
                    binding.Source = xml_data_provider;
                    binding.XPath = string.Format("//config/{0}/@value", name);
                    binding.Mode = BindingMode.TwoWay;
                    // PropertyChanged writes every keystroke into the XML document instead of
                    // waiting for focus loss.
                    binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                    TextBox txt = o as TextBox;

                    // This field stores seconds in the XML but is edited in minutes; TimeConverter
                    // turns 300 into 5 and 5 back into 300.
                    if (txt.Name == "rule_anti_cc_deny_time")
                    {
                        binding.Converter = new TimeConverter();
                    }

                    txt.SetBinding(TextBox.TextProperty, binding);

                }
                else if (o is ComboBox)
                {
                    binding = new Binding();
                    binding.Source = xml_data_provider;
                    // The value attribute's text is used directly as the selected index, so value
                    // "2" selects the third entry.
                    binding.XPath = string.Format("//config/{0}/@value",name);
                    ComboBox comboBox = o as ComboBox;
                    comboBox.SetBinding(ComboBox.SelectedIndexProperty, binding);

                    // The SelectionChanged trigger that runs SaveCommand is added half a second
                    // later, through a timer that stops itself on its first tick so it fires only
                    // once.
                    DispatcherTimer tmr = new DispatcherTimer();
                    tmr.Interval = TimeSpan.FromSeconds(0.5);
                    tmr.Tick += (s, e) =>
                    {
                        tmr.Stop();

                        System.Windows.Interactivity.EventTrigger aa = new System.Windows.Interactivity.EventTrigger("SelectionChanged");
                        EventToCommand ab = new EventToCommand();
                        
                        // The command comes from the ComboBox's inherited DataContext, which the
                        // CollapsarUI constructor sets to the MainViewModel.
                        ab.Command = (comboBox.DataContext as MainViewModel).SaveCommand;
                        aa.Actions.Add(ab);
                        Interaction.GetTriggers(comboBox).Add(aa);
                    };
                    tmr.Start();
                }
            }
        }
    }

    public partial class CollapsarUI : UserControl
    {
        public CollapsarUI()
        {
            this.InitializeComponent();

            // The TCP port panel is shown only when the selected server runs Linux.
            if (CommonResource.SelectServer.ServerOS == OSType.ePLANTFORM_LINUX)
            {
                panelTCP.Visibility = Visibility.Visible;
            }

            MainViewModel vm = ViewModelFactory.GetViewModel(typeof(MainViewModel)) as MainViewModel;
            // After each document load, the slider is moved to the stored rule_anti_cc_level.
            // Setting Value raises ValueChanged, which calls LevelChange, and LevelChange returns
            // without saving because the document already holds that level.
            vm.OnXmlSourceChanged += (e, q) =>
            {
                if (vm.BaseDocument == null)
                {
                    return;
                }

                XmlNode node = vm.BaseDocument.SelectSingleNode("//config/rule_anti_cc_level");
                if (node == null || node.Attributes["value"] == null)
                {
                    return;
                }

                double val = Convert.ToDouble(node.Attributes["value"].Value);
                if (this.rule_anti_cc_level.Value == val)
                {
                    return;
                }

                this.rule_anti_cc_level.Value = val;

            };


            // Child controls inherit this DataContext, and the ComboBox save triggers read their
            // command from it.
            this.DataContext = vm;
            // The TCP port list edits its config element through the view model's commands.
            this.rule_web_igno_send_out_tcp_port.AddItem += (s, args) => vm.AddItemCommand.Execute(args);
            this.rule_web_igno_send_out_tcp_port.RemoveItem += (s, args) => vm.RemoveItemCommand.Execute(args);
            this.rule_anti_cc_level.ValueChanged += (e, q) =>
            {
                // Convert.ToInt32 rounds a double to the nearest integer with ties to even, so 2.6
                // gives 3 and 2.5 gives 2.
                int lvl = Convert.ToInt32(this.rule_anti_cc_level.Value);
                vm.LevelChange(lvl);
            };

            this.Unloaded += (e, q) =>
            {
                // Leaving the view writes the current document back to the server.
                vm.SaveCommand.Execute(null);
            };
        }
    }

    /// <summary>
    /// With parameter "visibility" the value is read as a bool and becomes "Visible" or "Hidden".
    /// Otherwise levels "1" to "3" give a short label when the parameter is "0" and a long
    /// description when it is "1"; any other combination gives an empty string.
    /// </summary>
    public class LevelValueConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string result = string.Empty;
            if (value == null)
            {
                return result;
            }

            // From here on the parameter must be non-null.
            if (parameter.ToString() == "visibility")
            {
                if ((bool)value)
                {
                    return "Visible";
                }

                return "Hidden";
            }

            switch (value.ToString())
            {
                case "1":
                    if (parameter.ToString() == "0")
                    {
                        result = "低";
                    }
                    else if(parameter.ToString() == "1")
                    {
                        result = "智能验证模式，当请求数达到触发条件时，自动识别该IP是否为真实访客浏览行为，解决大部分CC攻击问题。";
                    }
                    break;
                case "2":
                    if (parameter.ToString() == "0")
                    {
                        result = "中";
                    }
                    else if (parameter.ToString() == "1")
                    {
                        result = "对每个IP的首次访问，自动识别该请求是否为真实访客浏览行为，无需访客参与验证，适用于网站处于间断性被攻击情况下。";
                    }
                    break;
                case "3":
                    if(parameter.ToString()=="0")
                    {
                        result = "高";
                    }
                    else if(parameter.ToString()=="1")
                    {
                        result = "对每个IP的首次访问，需要手动验证，用于识别是否为真实访客浏览行为，适用于网站长期处于被攻击的情况下。";
                    }
                    break;
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Values pass back unchanged.
            return value;
        }
    }

    public class TimeConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Integer division drops leftover seconds, so 90 shows as 1.
            int val = System.Convert.ToInt32(value.ToString());
            return val/60;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // Empty or non-numeric text falls back to 300 seconds; "7" is stored as 420.
            if (value == null || string.IsNullOrEmpty(value.ToString()))
            {
                return 300;
            }
            try
            {
                int val = System.Convert.ToInt32(value.ToString());
                return val*60;
            }
            catch
            {
                return 300;
            }
        }
    }
}
