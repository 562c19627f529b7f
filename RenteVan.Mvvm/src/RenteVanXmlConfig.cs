using JRpc.DataTransfer;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Xml;

namespace RenteVan.Mvvm
{
    /// <summary>
    /// 服务端XML配置：从代理端取回配置文件，并把配置绑定到功能页面的控件上
    /// </summary>
    public static class RenteVanXmlConfig
    {
        /// <summary>
        /// 从代理端取回配置文件，保存到本地（localPath 为空时存到该服务器的数据目录），返回本地路径；失败时为null
        /// </summary>
        public static string RecvConfig(string machineId, string xml_path, string localPath)
        {
            MachineInfo server = CommonResource.GetServer(machineId);
            if (server == null || server.hids == null)
                return null;

            byte[] data;
            ECR ec = new DataTransfer().call_fast_small_data_transfer_read(server.hids, xml_path, out data, true);
            if (!ec || data == null)
            {
                FileOperate.ConsoleLog("获取配置文件 " + xml_path + " 失败：" + ec.Desc());
                return null;
            }

            string path = string.IsNullOrEmpty(localPath) ? PublicResource.GetFullPath(machineId, xml_path) : localPath;
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>
        /// 按配置节点名把 //config 下的值绑定到页面上同名的控件：开关（@bool）和列表（item 子节点），
        /// 其余交给功能模块的 IXmlConfigBinding
        /// </summary>
        public static void XmlConfigBinding(XmlDocument doc, Control frame, IXmlConfigBinding special, object para = null)
        {
            if (doc == null || frame == null)
                return;

            XmlDataProvider provider = new XmlDataProvider();
            provider.Document = doc;
            provider.XPath = "rentevan_config";

            foreach (XmlNode node in doc.SelectNodes("//config/*"))
            {
                DependencyObject element = frame.FindName(node.Name) as DependencyObject;
                if (element == null)
                    continue;

                Binding binding = new Binding();
                binding.Source = provider;
                if (element is ToggleButton)
                {
                    binding.XPath = string.Format("//config/{0}/@bool", node.Name);
                    binding.Converter = new CheckBoxValueConverter();
                    binding.Mode = BindingMode.TwoWay;
                    BindingOperations.SetBinding(element, ToggleButton.IsCheckedProperty, binding);
                    continue;
                }

                binding.XPath = string.Format("//config/{0}/item", node.Name);
                if (element is ItemsControl && !(element is ComboBox))
                {
                    BindingOperations.SetBinding(element, ItemsControl.ItemsSourceProperty, binding);
                    continue;
                }

                DependencyPropertyDescriptor itemsSource = DependencyPropertyDescriptor.FromName("ItemsSource", element.GetType(), element.GetType());
                if (itemsSource != null)
                    BindingOperations.SetBinding(element, itemsSource.DependencyProperty, binding);
            }

            if (special != null)
                special.SpecialConfig(doc, frame, para);
        }
    }
}
