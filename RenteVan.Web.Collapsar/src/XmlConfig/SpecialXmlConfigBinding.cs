/*
 * Binds controls of a CollapsarUI view to values in an XML config document, so edits in the UI are
 * written back into that document. One XmlDataProvider wraps the document and serves as the source
 * for every binding. A header check box is bound to a power flag. Then each entry under the init
 * section names a control, and that control is bound to the matching config element's value
 * attribute, according to whether it is a text box, combo box or slider. Combo boxes also get a
 * delayed trigger that runs the view model's save command when the selection changes.
 */
using System;
using System.Xml;
using System.Windows.Controls;
using System.Windows.Data;
using RenteVan.Controls;
using RenteVan.Mvvm;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using RenteVan.Web.Collapsar.ViewModel;
using System.Windows.Interactivity;
using System.Windows.Threading;


namespace XmlConfig
{
    class SpecialXmlConfigBinding : IXmlConfigBinding
    {
        public void SpecialConfig(XmlDocument doc, Control control, object para = null)
        {
            // Any other control, or null, returns before anything is bound.
            if (control == null
                || control.GetType().Name != "CollapsarUI")
            {
                return;
            }
           
            // Every binding below shares this provider, so edits from any control land in the same
            // XmlDocument instance.
            XmlDataProvider xmlDataProvider = new XmlDataProvider();
            xmlDataProvider.Document = doc;
            xmlDataProvider.XPath = "rentevan_config";


            var tmpCtrl = control.FindName("jSubHeader1");
            var bindingOption = new Binding();
            // The converter maps between the check box state and the bool attribute text in both
            // directions, because the binding is two-way.
            bindingOption.Converter = new CheckBoxValueConverter();
            bindingOption.Source = xmlDataProvider;
            bindingOption.XPath = string.Format("//config/config_power/@bool");
            bindingOption.Mode = BindingMode.TwoWay;
           

            var jSubHeader = tmpCtrl as JSubHeader;
           
            jSubHeader.SetBinding(JSubHeader.IsCheckedProperty, bindingOption);

            // For an entry with name="port", the control named port is bound to
            // //config/port/@value.
            XmlNodeList attributeLst = doc.SelectNodes("//init/*");
            foreach (XmlNode node in attributeLst)
            {
           
                string name = node.Attributes["name"].Value;
                tmpCtrl = control.FindName(name);
               
                // A control of any other type, or a name that FindName cannot resolve, fails every
                // test and is skipped.
                if (tmpCtrl is System.Windows.Controls.TextBox)
                {
                    bindingOption = new Binding();
                    
                    bindingOption.Source = xmlDataProvider;
                    bindingOption.XPath = string.Format("//config/{0}/@value", name);
                    bindingOption.Mode = BindingMode.TwoWay;
                    // PropertyChanged writes each keystroke into the document instead of waiting
                    // for the text box to lose focus.
                    bindingOption.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

                    var textBox = tmpCtrl as TextBox;

                    textBox.SetBinding(System.Windows.Controls.TextBox.TextProperty, bindingOption);

                }
                else if (tmpCtrl is System.Windows.Controls.ComboBox)
                {
                   
                    bindingOption = new Binding();

                    bindingOption.Source = xmlDataProvider;
                    bindingOption.XPath = string.Format("//config/{0}/@value", name);

                    var comboBox = tmpCtrl as ComboBox;

                    // The attribute value is read as the zero-based index of the selected item.
                    comboBox.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedIndexProperty, bindingOption);

                    DispatcherTimer tmr = new DispatcherTimer();
                    tmr.Interval = TimeSpan.FromSeconds(.5);


                    // The delay lets the initial SelectedIndex from the binding settle before the
                    // save trigger is attached, so loading values does not fire SaveCommand;
                    // the lambda captures this iteration's comboBox and timer.
                    tmr.Tick += (s, e) =>
                    {
                        tmr.Stop();
                        var trigger = new System.Windows.Interactivity.EventTrigger("SelectionChanged");

                        var saveAllCmd = new EventToCommand();

                        // The view model is taken from the combo box's DataContext when the timer
                        // fires, not when the loop runs.
                        saveAllCmd.Command = (comboBox.DataContext as MainViewModel).SaveCommand;

                        trigger.Actions.Add(saveAllCmd);

                        Interaction.GetTriggers(comboBox).Add(trigger);


                    };
                    // Each combo box gets its own timer, which fires once because it stops itself
                    // on the first tick.
                    tmr.Start();




                }
                else if (tmpCtrl is System.Windows.Controls.Slider)
                {
                    bindingOption = new Binding();

                    bindingOption.Source = xmlDataProvider;
                    bindingOption.XPath = string.Format("//config/{0}/@value", name);
                    bindingOption.Mode = BindingMode.TwoWay;
                    bindingOption.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

                    var slider = tmpCtrl as Slider;

                    // The slider's numeric Value is pushed back as the attribute text on every
                    // change.
                    slider.SetBinding(System.Windows.Controls.Primitives.RangeBase.ValueProperty, bindingOption);
                }


            }

        }
    }
}
