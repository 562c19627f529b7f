/*
 * Drives the web security rules dialog. It loads the web security XML config for the selected
 * machine, binds it into the dialog's frames filtered by the chosen rule group, and edits that
 * XmlDocument in place. Every change mutates BaseDocument directly and then calls SaveToServer,
 * which uploads the whole document asynchronously. Changes include adding or removing list items,
 * adding, editing or deleting custom rules, and bulk check toggles. BaseDocument is loaded in
 * WindowLoad, so commands depend on it having run. The ruleType filter is shared by binding,
 * GetChkState and SetChkState.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Xml;
using GalaSoft.MvvmLight.Command;
using RenteVan.Mvvm;
using RenteVan.Controls;
using GalaSoft.MvvmLight.Ioc;
using System.Windows.Input;
using MessageBox = RenteVan.Mvvm.MessageBox;

namespace RenteVan.Web.Security.ViewModel
{
    public class MainViewModel : DialogViewModel
    {
        /// <summary>
        /// Current rule group filter: "all" or the name of a config child element, taken from the
        /// type ComboBox item's Tag. The XPath helpers turn "all" into "*", which includes every
        /// config child with group='rule'. A successful reset sets it back to "all".
        /// </summary>
        string ruleType = "all";

        /// <summary>
        /// Shown when the loaded config contains an active_defense_on element. WindowLoad switches
        /// it to Visible, and nothing here sets it back.
        /// </summary>
        public Visibility show_active_defense_on
        {
            get { return _show_active_defense_on; }
            set
            {
                if (_show_active_defense_on != value)
                {
                    _show_active_defense_on = value;
                    RaisePropertyChanged("show_active_defense_on");
                }
            }
        }
        private Visibility _show_active_defense_on = Visibility.Collapsed;

        /// <summary>
        /// Same rule as show_active_defense_on, keyed on a response_protect_on element.
        /// </summary>
        public Visibility show_response_protect_on
        {
            get { return _show_response_protect_on; }
            set
            {
                if (_show_response_protect_on != value)
                {
                    _show_response_protect_on = value;
                    RaisePropertyChanged("show_response_protect_on");
                }
            }
        }
        private Visibility _show_response_protect_on = Visibility.Collapsed;

        /// <summary>
        /// Tri-state summary of check_url over the items of the current group, filled in by
        /// GetChkState: true when all items are checked, false when none are, null when mixed.
        /// AllItemPowerChanged writes its value back to every item.
        /// </summary>
        public bool? IsUrlChecked
        {
            get
            {
                return isUrlChecked;
            }
            set
            {
                if (isUrlChecked != value)
                {
                    isUrlChecked = value;
                    RaisePropertyChanged("IsUrlChecked");
                }
            }
        }
        private bool? isUrlChecked = null;

        /// <summary>
        /// Same tri-state summary as IsUrlChecked, for the check_cookie attribute.
        /// </summary>
        public bool? IsCookieChecked
        {
            get
            {
                return isCookieChecked;
            }
            set
            {
                if (isCookieChecked != value)
                {
                    isCookieChecked = value;
                    RaisePropertyChanged("IsCookieChecked");
                }
            }
        }
        private bool? isCookieChecked = null;

        /// <summary>
        /// Same tri-state summary as IsUrlChecked, for the check_post attribute.
        /// </summary>
        public bool? IsPostChecked
        {
            get
            {
                return isPostChecked;
            }
            set
            {
                if (isPostChecked != value)
                {
                    isPostChecked = value;
                    RaisePropertyChanged("IsPostChecked");
                }
            }
        }
        private bool? isPostChecked = null;

        public RelayCommand<object> ResetDefaultCommand { get; private set; }
        
        public RelayCommand<object> AddCommand { get; private set; }
        public RelayCommand<object> EditCommand { get; private set; }
        public RelayCommand<MouseButtonEventArgs> ListViewDoubleClickCommand { get; private set; }
        public RelayCommand<object> DeleteCommand { get; private set; }
        public RelayCommand HttpHeaderSettingCommand { get; private set; }
        public RelayCommand<object> SelectionCommand { get; private set; }
        public RelayCommand<object> AddItemCommand { get; private set; }
        public RelayCommand<object> RemoveItemCommand { get; private set; }
        public RelayCommand<object> SelectionChangedCommand { get; private set; }
        public RelayCommand<object> AllItemPowerCommand { get; private set; }

        /// <summary>
        /// The element currently selected in the rule list, kept by SelectionChanged. Edit, delete
        /// and double-click act on it and require its parent to be rule_user_custom.
        /// </summary>
        XmlElement ListViewSelectItem { get; set; }

        public MainViewModel()
            : base()
        {
            MainViewModelEx(null);
        }

        public MainViewModel(string machineId)
            : base()
        {
            MainViewModelEx(machineId);
        }

        /// <summary>
        /// Shared body of both constructors. It records the target machine, resolves the config
        /// path for the web security function and wires the commands. BaseDocument is not loaded
        /// yet; WindowLoad loads it.
        /// </summary>
        void MainViewModelEx(string machineId)
        {
            ShowMask = true;
            OnSetMachine(machineId);

            xml_path = PublicResource.GetXmlPath(FunctionType.Web_Security);
            AddCommand = new RelayCommand<object>(Add);
            // Built-in rule groups are read-only here: edit and delete are enabled only when the
            // selected item's parent is rule_user_custom.
            EditCommand = new RelayCommand<object>(Edit, (e) =>
            {
                return ListViewSelectItem != null && ListViewSelectItem.ParentNode.Name == "rule_user_custom";
            });
            DeleteCommand = new RelayCommand<object>(Delete, (e) =>
            {
                return ListViewSelectItem != null && ListViewSelectItem.ParentNode.Name == "rule_user_custom";
            });
            SelectionChangedCommand = new RelayCommand<object>(TypeSelectionChanged);
            ListViewDoubleClickCommand = new RelayCommand<MouseButtonEventArgs>(ListViewDoubleClick);
            ResetDefaultCommand = new RelayCommand<object>(ResetDefault);
            AddItemCommand = new RelayCommand<object>(AddItem);
            RemoveItemCommand = new RelayCommand<object>(RemoveItem);
            SelectionCommand = new RelayCommand<object>(SelectionChanged);
            AllItemPowerCommand = new RelayCommand<object>(AllItemPowerChanged);
            // The dialog's save button only re-uploads the document, because each edit is already
            // applied to BaseDocument.
            SaveCommand = new RelayCommand<object>(AntiPower);
            HttpHeaderSettingCommand = new RelayCommand(HttpHeaderSetting);
        }

        /// <summary>
        /// Loads the document for this server. Without a document it clears the mask and finishes
        /// base loading at once, so the optional sections stay hidden and nothing is bound.
        /// </summary>
        protected override void WindowLoad(object e)
        {
            ShowMask = true;

            BaseXmlDocumentVM = XmlDocumentViewModel.CreateInstance(ServerKey);
            BaseDocument = BaseXmlDocumentVM.GetXmlDocument(xml_path);
            if (BaseDocument == null)
            {
                ShowMask = false;
                base.WindowLoad(e);
                return;
            }
            if (BaseDocument.SelectSingleNode("//config/active_defense_on") != null)
            {
                show_active_defense_on = Visibility.Visible;
            }
            if (BaseDocument.SelectSingleNode("//config/response_protect_on")!=null)
            {
                show_response_protect_on = Visibility.Visible;
            }
            // Binding is queued on the dispatcher, and the mask removal and base WindowLoad are
            // queued from inside it. They therefore run only after the binding pass has returned.
            Dispatcher.BeginInvoke(new Action
                (
                    delegate()
                    {
                        // Passing false reuses the document just fetched instead of fetching it
                        // again.
                        OnXmlDocumentChange(false);
                        Dispatcher.BeginInvoke(new Action
                                (
                                    () =>
                                    {
                                        ShowMask = false;
                                        base.WindowLoad(e);
                                    }
                                )
                            );
                    }
                )
            );
        }

        /// <summary>
        /// Reads the Tag of the ListBoxItem selected in the ComboBox that raised the event. It
        /// rebinds only ViewSource with that filter and then recomputes the three tri-state check
        /// boxes.
        /// </summary>
        void TypeSelectionChanged(object para)
        {
            ruleType = ((((para as RoutedEventArgs).OriginalSource as System.Windows.Controls.ComboBox).SelectedItem) as System.Windows.Controls.ListBoxItem).Tag.ToString();
            RenteVanXmlConfig.XmlConfigBinding(BaseDocument, ViewSource as System.Windows.Controls.Control, new XmlConfig.SpecialXmlConfigBinding(), ruleType);
            GetChkState();
        }

        /// <summary>
        /// Appends a value to the list element named by the event, stored as an item holding a
        /// CDATA section. Empty values and exact duplicates return without saving.
        /// </summary>
        void AddItem(object para)
        {
            JListBoxEventArgs args = para as JListBoxEventArgs;
            if (args.SelectValue == null || string.IsNullOrEmpty(args.SelectValue.ToString()))
            {
                return;
            }

            string name = args.Name;
            // The extended HTTP method list shares storage with anti_method_filter_on, and method
            // names are upper-cased first. Entering "get" therefore stores "GET", or is rejected
            // as a duplicate if "GET" is already listed.
            name = name == "anti_method_filter_on_ext" ? "anti_method_filter_on" : name;

            string value = args.SelectValue.ToString();
            value = name ==  "anti_method_filter_on" ? value.ToUpper() : value;

            XmlNode node = null;
            // The duplicate check compares InnerText exactly, so in the other lists "abc" and
            // "ABC" are both kept.
            foreach (XmlNode existing in BaseDocument.SelectNodes(string.Format("//config/{0}/item", name)))
            {
                if (existing.InnerText == value)
                {
                    node = existing;
                    break;
                }
            }
            if (node != null)
            {
                return;
            }
            XmlNode child = BaseDocument.CreateElement("item");
            child.AppendChild(BaseDocument.CreateCDataSection(value));
            // The target list is the first config child with that name, and the new item goes at
            // its end.
            node = BaseDocument.SelectSingleNode(string.Format("//config/{0}", name));
            node.AppendChild(child);
            SaveToServer();
        }

        void RemoveItem(object para)
        {
            JListBoxEventArgs args = para as JListBoxEventArgs;
            // SelectValue here is the XmlNode item itself, so removal just detaches it from its
            // parent before saving.
            var value = args.SelectValue as XmlNode;
            // POST and GET, in any letter case, cannot be removed from the extended method list;
            // the user is told and nothing changes.
            if (args.Name == "anti_method_filter_on_ext" && !string.IsNullOrEmpty(value.InnerText))
            {
                if (value.InnerText.ToUpper() == "POST" || value.InnerText.ToUpper() == "GET")
                {
                    MessageBox.Show(value.InnerText + "选择为系统默认项，不可删除。");
                    return;
                }
            }
            value.ParentNode.RemoveChild(value);
            SaveToServer();
        }

        /// <summary>
        /// param names the config child that receives the new rule. The dialog edits a detached
        /// default item directly. Cancelling or leaving the rule empty drops the item, and nothing
        /// is saved.
        /// </summary>
        void Add(object param)
        {
            XmlNode conf = BaseDocument.SelectSingleNode(string.Format("//config/{0}", param));
            XmlElement item = CreateEmptyRuleNode();
            RuleEditViewModel dlgVM = new RuleEditViewModel();
            dlgVM.item = item;
            DialogHelper.ShowDialog(dlgVM, new RuleEdit(), (dialogResult) =>
            {
                if (!dialogResult.HasValue || !dialogResult.Value)
                {
                    return;
                }
                if (string.IsNullOrEmpty(item["rule"].InnerText))
                {
                    return;
                }
                string ruleValue = item["rule"].InnerText;
                string description = item["description"].InnerText;
                // Reads the entered text, then clears and refills both children so the values are
                // stored as CDATA sections before the item is attached and the document saved.
                item["rule"].InnerText = string.Empty;
                item["description"].InnerText = string.Empty;
                item["rule"].AppendChild(BaseDocument.CreateCDataSection(ruleValue));
                item["description"].AppendChild(BaseDocument.CreateCDataSection(description));

                conf.AppendChild(item);
                SaveToServer();
            });
        }

        /// <summary>
        /// Same path as double-click; the command's CanExecute already limits it to custom rules.
        /// </summary>
        void Edit(object param)
        {
            edit_impl();    
        }

        void ListViewDoubleClick(MouseButtonEventArgs e)
        {
            // Repeats the custom-rule check because a double-click does not go through
            // EditCommand's CanExecute.
            if (ListViewSelectItem != null && ListViewSelectItem.ParentNode.Name.Equals("rule_user_custom"))
            {
                edit_impl();
            }
        }

        /// <summary>
        /// Removes the selected item after OK on a confirmation box. The check here does not
        /// restrict the group; DeleteCommand's CanExecute limits it to custom rules.
        /// </summary>
        void Delete(object param)
        {
            if (ListViewSelectItem == null)
            {
                return;
            }
            if (MessageBox.Show(PublicResource.GetBaseWindow(ViewSource), "是否确定要删除该数据？", MessageBoxButton.OKCancel, "", "") != MessageBoxResult.OK)
            {
                return;
            }
            XmlNode node = ListViewSelectItem;
            node.ParentNode.RemoveChild(node);
            SaveToServer();
        }

        /// <summary>
        /// Opens the HTTP header settings dialog; nothing here saves or reloads the rule document.
        /// </summary>
        void HttpHeaderSetting()
        {
            DialogHelper.ShowDialog(new HttpHeaderSettingUI());
        }

        /// <summary>
        /// Asks for confirmation, then has the server restore the default config file for the
        /// machines in hids through the RPC service.
        /// </summary>
        void ResetDefault(object para)
        {
            if (MessageBox.Show(PublicResource.GetBaseWindow(ViewSource), "是否确定需要重置规则？重置后所有的自定义规则将丢失。", MessageBoxButton.OKCancel, "", "") != MessageBoxResult.OK)
            {
                return;
            }
            ShowMask = true;

            var service = new JRpc.DataTransfer.DataTransfer();
            // The mask is cleared whatever the result. On success the cached XML for xml_path is
            // dropped and the group filter returns to "all". In both cases the document is
            // re-fetched and rebound through the dispatcher.
            service.restore_default_config_end += delegate(ECR ec, object user_param)
            {
                ShowMask = false;
                if ((bool)ec)
                {
                    BaseXmlDocumentVM.ClearCahceXml(xml_path);
                    ruleType = "all";
                }
                Dispatcher.BeginInvoke(new Action(() => { OnXmlDocumentChange(true); }));
            };
            service.call_restore_default_config_async(hids, "rentevan_config_web_secure.xml", null);
        }

        void SelectionChanged(object param)
        {
            // Only an object whose runtime type is exactly XmlElement counts as a selection; a
            // derived type, any other object or null clears it.
            if (param == null || param.GetType().Name != "XmlElement")
            {
                ListViewSelectItem = null;
            }
            else
            {
                ListViewSelectItem = param as XmlElement;
            }
        }

        /// <summary>
        /// para names the attribute to set. The matching tri-state property's current value is
        /// written to every item of the current group, as "1" for checked and "0" for unchecked.
        /// Unknown names do nothing.
        /// </summary>
        void AllItemPowerChanged(object para)
        {
            if (para.ToString() == "check_url")
            {
                SetChkState(para.ToString(), IsUrlChecked.Value ? "1" : "0");
            }
            if (para.ToString() == "check_cookie")
            {
                SetChkState(para.ToString(), IsCookieChecked.Value ? "1" : "0");
            }
            if (para.ToString() == "check_post")
            {
                SetChkState(para.ToString(), IsPostChecked.Value ? "1" : "0");
            }
        }

        /// <summary>
        /// Handler for SaveCommand; it uploads the document as it stands.
        /// </summary>
        void AntiPower(object para = null)
        {
            SaveToServer();
        }

        /// <summary>
        /// Does nothing when no item is selected.
        /// </summary>
        private void edit_impl()
        {
            if (ListViewSelectItem == null)
            {
                return;
            }
            edit_impl(ListViewSelectItem);
        }

        /// <summary>
        /// The dialog works on a deep clone, so cancelling leaves the document untouched. On OK,
        /// when rule and description are both non-empty, the three check attributes and both texts
        /// are copied back as CDATA. The id and any other attribute keep their original values.
        /// </summary>
        private void edit_impl(XmlElement item)
        {
            RuleEditViewModel dlgVM = new RuleEditViewModel();
            XmlElement item_copy = (XmlElement)item.Clone();
            dlgVM.item = item_copy;
            DialogHelper.ShowDialog(dlgVM, new RuleEdit(), (dialogResult) =>
            {
                if (!dialogResult.HasValue || !dialogResult.Value)
                {
                    return;
                }
                if (string.IsNullOrEmpty(item_copy["rule"].InnerText) || string.IsNullOrEmpty(item_copy["description"].InnerText))
                {
                    return;
                }
                item.SetAttribute("check_url", item_copy.GetAttribute("check_url"));
                item.SetAttribute("check_cookie", item_copy.GetAttribute("check_cookie"));
                item.SetAttribute("check_post", item_copy.GetAttribute("check_post"));
                item["rule"].InnerText = string.Empty;
                item["description"].InnerText = string.Empty;
                item["rule"].AppendChild(BaseDocument.CreateCDataSection(item_copy["rule"].InnerText));
                item["description"].AppendChild(BaseDocument.CreateCDataSection(item_copy["description"].InnerText));
                SaveToServer();
            });
        }

        /// <summary>
        /// Builds a new rule item that is not yet attached to the document. It gets check_url 1,
        /// check_cookie 0, check_post 1, the next custom id, and empty CDATA rule and description
        /// children. The edit dialog and the Add callback index into those children by name.
        /// </summary>
        XmlElement CreateEmptyRuleNode()
        {
            XmlElement el = BaseDocument.CreateElement("item");
            XmlAttribute att = BaseDocument.CreateAttribute("check_url");
            att.Value = "1";
            el.Attributes.Append(att);
            att = BaseDocument.CreateAttribute("check_cookie");
            att.Value = "0";
            el.Attributes.Append(att);
            att = BaseDocument.CreateAttribute("check_post");
            att.Value = "1";
            el.Attributes.Append(att);
            att = BaseDocument.CreateAttribute("id");
            att.Value = GetMaxID().ToString();
            el.Attributes.Append(att);

            XmlElement rule = BaseDocument.CreateElement("rule");
            rule.AppendChild(BaseDocument.CreateCDataSection(""));
            el.AppendChild(rule);

            rule = BaseDocument.CreateElement("description");
            rule.AppendChild(BaseDocument.CreateCDataSection(""));
            el.AppendChild(rule);

            return el;
        }

        /// <summary>
        /// Next custom rule id: the largest id among rule_user_custom items plus one, or 400 when
        /// there are none. With ids 400 and 403 the result is 404; a non-numeric id makes
        /// Convert.ToInt32 throw.
        /// </summary>
        int GetMaxID()
        {
            var list = new List<int>();
            XmlNodeList nodes = BaseDocument.SelectNodes("//config/rule_user_custom/item[@id]");

            if (nodes == null || nodes.Count == 0)
            {
                return 400;
            }

            foreach (XmlNode node in nodes)
            {
                list.Add(Convert.ToInt32(node.Attributes["id"].Value));
            }
            return list.Max() + 1; //返回当前自增ID
        }

        void SetChkState(string para, string value)
        {
            string xpath = string.Format("//config/{0}[@group='rule']/item", ruleType == "all" ? "*" : ruleType);
            if (BaseDocument == null)
            {
                return;
            }

            XmlNodeList nodes = BaseDocument.SelectNodes(xpath);
            // When no items match, nothing is written and nothing is saved.
            if (nodes == null || nodes.Count == 0)
            {
                return;
            }

            foreach (XmlNode childNode in nodes)
            {
                childNode.Attributes[para].Value = value;
            }

            SaveToServer();
        }

        /// <summary>
        /// Recomputes the three tri-state properties from attribute counts under the current group
        /// filter. With 5 items, 5 having check_url='1' gives true, 2 gives null and 0 gives false.
        /// An empty group counts 0 of 0 and so gives false for all three.
        /// </summary>
        void GetChkState()
        {
            if (BaseDocument == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(BaseDocument.InnerXml))
            {
                return;
            }
            string xpath = string.Format("//config/{0}[@group='rule']/item", ruleType == "all" ? "*" : ruleType);
            XmlNodeList nodesAll = BaseDocument.SelectNodes(xpath);
            if (nodesAll == null)
            {
                return;
            }
            int countAll = nodesAll.Count;

            XmlNodeList nodesIsUrlChecked = BaseDocument.SelectNodes(xpath + "[@check_url='1']");
            if (nodesIsUrlChecked == null)
            {
                return;
            }
            int countCUrl = nodesIsUrlChecked.Count;

            XmlNodeList nodesIsCookieChecked = BaseDocument.SelectNodes(xpath + "[@check_cookie='1']");
            if (nodesIsCookieChecked == null)
            {
                return;
            }
            int countCookie = nodesIsCookieChecked.Count;

            XmlNodeList nodesIsPostChecked = BaseDocument.SelectNodes(xpath + "[@check_post='1']");
            if (nodesIsPostChecked == null)
            {
                return;
            }
            int countPost = nodesIsPostChecked.Count;

            if (countCUrl == 0)
            {
                IsUrlChecked = false;
            }
            else if (countCUrl == countAll)
            {
                IsUrlChecked = true;
            }
            else
            {
                IsUrlChecked = null;
            }

            if (countCookie == 0)
            {
                IsCookieChecked = false;
            }
            else if (countCookie == countAll)
            {
                IsCookieChecked = true;
            }
            else
            {
                IsCookieChecked = null;
            }

            if (countPost == 0)
            {
                IsPostChecked = false;
            }
            else if (countPost == countAll)
            {
                IsPostChecked = true;
            }
            else
            {
                IsPostChecked = null;
            }
        }

        /// <summary>
        /// Uploads the whole document, and returns without saving when nothing is loaded. The mask
        /// comes off when the save completes, whatever the result.
        /// </summary>
        private void SaveToServer()
        {
            if (BaseXmlDocumentVM == null || BaseDocument == null)
            {
                return;
            }

            ShowMask = true;

            BaseXmlDocumentVM.AsyncSaveXmlDocument(xml_path, BaseDocument, (isSuccess) =>
            {
                ShowMask = false;
            });
        }

        /// <summary>
        /// With isResetXml true, the document is fetched again from BaseXmlDocumentVM, as after a
        /// reset; false keeps the current instance. Every registered frame is rebound with the
        /// current group filter, then the tri-states are recomputed.
        /// </summary>
        protected override void OnXmlDocumentChange(bool isResetXml = true)
        {
            if (isResetXml)
            {
                this.BaseDocument = this.BaseXmlDocumentVM.GetXmlDocument(this.xml_path);
            }
            if (DicFrames != null && DicFrames.Count > 0)
            {
                foreach (var item in DicFrames)
                {
                    RenteVanXmlConfig.XmlConfigBinding(this.BaseDocument, item.Value, new XmlConfig.SpecialXmlConfigBinding(), ruleType);
                }
            }
            GetChkState();
        }

        public override void Cleanup()
        {
            base.Cleanup();
        }
    }
}
