/*
 * Chooses the item template for the rules list. Items whose IsData flag is set get
 * RulesDataTemplate, and all others get AddDataTemplate.
 */
using System.Windows;
using System.Windows.Controls;

using RenteVan.LoginRestrict.ViewModel;
using RenteVan.Mvvm;
using RenteVan.LoginRestrict.Model;


namespace RenteVan.LoginRestrict_
{
    /// <summary>
    /// 规则列表DataTemplate
    /// </summary>
    public class RuleSelectedTemplate : DataTemplateSelector
    {
        /// <summary>
        /// 添加规则模板
        /// </summary>
        public DataTemplate AddDataTemplate { get; set; }

        /// <summary>
        /// 规则模板
        /// </summary>
        public DataTemplate RulesDataTemplate { get; set; }


        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            UserRestrictInfo_UI ctrl = item as UserRestrictInfo_UI;
            // Each item is expected to be a UserRestrictInfo_UI, and its IsData flag alone decides
            // which of the two templates is returned.
            if (ctrl.IsData)
            {
                return RulesDataTemplate;
            }
            else
            {
                return AddDataTemplate;
            }
        }
    }
}
