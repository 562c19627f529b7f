/*
 * Backs the rule edit dialog. The caller hands it an item element with rule and description
 * children, and the bound view edits that element. The save command closes the dialog with a
 * positive result once the input is valid.
 */
using System;
using System.Xml;
using RenteVan.Mvvm;
using GalaSoft.MvvmLight.Command;
using System.Text.RegularExpressions;

namespace RenteVan.Web.Security.ViewModel
{
    public class RuleEditViewModel : DialogViewModel
    {
        private Regex reg;

        /// <summary>
        /// Must have rule and description child elements, because the save checks index into both
        /// by name.
        /// </summary>
        public XmlLinkedNode item { get; set; }

        public RuleEditViewModel()
            : base()
        {
            // Save is enabled only when both texts are non-empty and the rule compiles as a .NET
            // regular expression. For example, "(abc" fails on the unclosed group and keeps the
            // button disabled.
            SaveCommand = new RelayCommand<object>(Save, (e) =>
            {
                if (item == null || string.IsNullOrEmpty(item["rule"].InnerText) || string.IsNullOrEmpty(item["description"].InnerText))
                {
                    return false;
                }
                else
                {
                    try
                    {
                        reg = new Regex(item["rule"].InnerText);
                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            });
            DlgTitle = "设置规则";
        }

        void Save(object param)
        {
            if (string.IsNullOrEmpty(item["rule"].InnerText))
            {
                MessageBox.Show(PublicResource.GetBaseWindow(ViewSource), "规则内容不能为空，请输入。");
                return;
            }
            // Setting this to true closes the dialog with OK, which the callers' handlers require
            // before they copy anything back.
            DialogResult = true;
        }

        public override void Cleanup()
        {
            base.Cleanup();
        }
    }
}
