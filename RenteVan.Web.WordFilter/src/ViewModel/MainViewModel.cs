/*
 * Backs the sensitive-word filter screen. It loads two XML documents through a per-server
 * XmlDocumentViewModel: the editable site config (BaseDocument, at xml_path) and a built-in word
 * library (docDef) that is only searched and counted. Custom words sit under
 * config/rule_adv_word_list and whitelisted words under config/rule_word_list. Imports, additions
 * and removals run on a BackgroundWorker against a clone of BaseDocument, then hand that clone to
 * SaveToServer on the dispatcher. After a reload, OnXmlDocumentChange rebinds the frames, recounts
 * the words and repeats the last custom-word search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenteVan.Controls;
using RenteVan.Mvvm;
using System.Xml;
using GalaSoft.MvvmLight.Command;
using System.Windows;
using System.IO;
using MessageBox = RenteVan.Mvvm.MessageBox;

namespace RenteVan.Web.WordFilter.ViewModel
{
    public class MainViewModel : DialogViewModel
    {
        #region 全局变量
        /// <summary>
        /// Relative path of the built-in library; WindowLoad loads it into docDef through the same
        /// document view model as the site config.
        /// </summary>
        private const string xml_library = "script/rentevan_config_web_def_sensitive.xml";
        private Visibility showIISMessage;
        private string message;
        private string desc;

        /// <summary>
        /// -1 means no count yet; SetWordCount replaces it with the library total plus the custom
        /// total.
        /// </summary>
        private int wordCount = -1;
        private string wordCountDesc = "0";
        private int searchCount = -1;
        /// <summary>
        /// The string "-1" means no library search has run yet, so SearchCountDesc shows the bare
        /// header without a count.
        /// </summary>
        private string earchCountDesc = "-1";

        private XmlNodeList _searchList;
        /// <summary>
        /// Last custom-word filter. It is kept so OnXmlDocumentChange can re-run the same search
        /// after the document is reloaded or saved.
        /// </summary>
        private string searchText = "";
        private int searchCountEx = -1;
        /// <summary>
        /// While this is "-1", SearchCountDescEx shows a count of zero instead of the raw value.
        /// </summary>
        private string earchCountDescEx = "-1";
        private XmlNodeList _searchListEx;
        #endregion

        #region Constractor
        public MainViewModel()
        {
            MainViewModelEx(null);
        }

        /// <summary>
        /// A null or empty machine id returns before MainViewModelEx runs, so the machine, the
        /// description and all the commands stay unset.
        /// </summary>
        public MainViewModel(string machineId)
        {
            if (string.IsNullOrEmpty(machineId))
            {
                return;
            }
            MainViewModelEx(machineId);
        }

        /// <summary>
        /// Shared setup for both constructors. It selects the machine first, then picks the
        /// server-OS hint text and creates the commands. The search commands can run only for a
        /// non-empty argument.
        /// </summary>
        private void MainViewModelEx(string machineId)
        {
            {
                OnSetMachine(machineId);
            }

            // Resolves the word-filter config path. WindowLoad, SaveToServer and
            // OnXmlDocumentChange all read and write the document at this path.
            xml_path = PublicResource.GetXmlPath(FunctionType.Web_WordFilter);

            if (Server.ServerOS == OSType.ePLANTFORM_WINDOWS)
            {
                Desc = "提示：如果IIS环境为IIS7.0及以上版本，在开启或关闭该功能后需要重启IIS使其生效.";
            }
            else
            {
                Desc = "如果开启GZIP，敏感词过滤将无效，建议关闭.";
            }

            SearchLibraryCommand = new RelayCommand<string>(SearchLibrary, (e) => { return !string.IsNullOrEmpty(e); });
            SearchWorderExCommand = new RelayCommand<string>(SearchLibraryEx, (e) => { return !string.IsNullOrEmpty(e); });
            AddExceptionCommand = new RelayCommand<object>(AddException);
            RestoreExceptionCommand = new RelayCommand<object>(RestoreException);
            // SaveCommand runs SaveToServer with a null argument, so it sends a fresh clone of
            // BaseDocument.
            SaveCommand = new RelayCommand<object>(SaveToServer);
        }
        #endregion

        #region Properties
       

        /// <summary>
        /// Built-in word library. SearchLibrary and SetWordCount read it; nothing here writes it
        /// back.
        /// </summary>
        private XmlDocument docDef { get; set; }

        public Visibility ShowIISMessage
        {
            get
            {
                return showIISMessage;
            }
            set
            {
                if (showIISMessage != value)
                {
                    showIISMessage = value;
                    RaisePropertyChanged("ShowIISMessage");
                }
            }
        }

        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                if (message != value)
                {
                    message = value;
                    RaisePropertyChanged("Message");
                }
            }
        }

        public string Desc
        {
            get
            {
                return desc;
            }
            set
            {
                if (desc != value)
                {
                    desc = value;
                    RaisePropertyChanged("Desc");
                }
            }
        }

        public int WordCount
        {
            get
            {
                return wordCount;
            }
            set
            {
                if (wordCount != value)
                {
                    wordCount = value;
                    RaisePropertyChanged("WordCount");

                    // Keeps the text form in step, so a single WordCount assignment updates both
                    // bound properties.
                    WordCountDesc = wordCount.ToString();
                }
            }
        }
        public string WordCountDesc
        {
            get
            {
                // The stored value is only the number; the getter wraps it in the display sentence
                // each time it is read.
                return string.Format("当前敏感词库共有敏感词{0}条", wordCountDesc);
            }
            private set
            {
                if (wordCountDesc != value)
                {
                    wordCountDesc = value;
                    RaisePropertyChanged("WordCountDesc");
                }
            }
        }

        public XmlNodeList SearchList
        {
            get { return _searchList; }
            set
            {
                if (_searchList == value) return;
                _searchList = value;
                RaisePropertyChanged("SearchList");
            }
        }

        public int SearchCount
        {
            get
            {
                return searchCount;
            }
            set
            {
                if (searchCount != value)
                {
                    searchCount = value;
                    RaisePropertyChanged("SearchCount");

                    // Storing the number as text also clears the "-1" state once a search sets a
                    // real count, even a count of 0.
                    SearchCountDesc = searchCount.ToString();
                }
            }
        }
        public string SearchCountDesc
        {
            get
            {
                if (earchCountDesc == "-1")
                {
                    return string.Format("搜索结果");
                }
                return string.Format("搜索结果({0}条)", earchCountDesc);
            }
            private set
            {
                if (earchCountDesc != value)
                {
                    earchCountDesc = value;
                    RaisePropertyChanged("SearchCountDesc");
                }
            }
        }

        public XmlNodeList SearchListEx
        {
            get { return _searchListEx; }
            set
            {
                if (_searchListEx == value) return;
                _searchListEx = value;
                RaisePropertyChanged("SearchListEx");
            }
        }

        public int SearchCountEx
        {
            get
            {
                return searchCountEx;
            }
            set
            {
                if (searchCountEx != value)
                {
                    searchCountEx = value;
                    RaisePropertyChanged("SearchCountEx");

                    SearchCountDescEx = searchCountEx.ToString();
                }
            }
        }
        public string SearchCountDescEx
        {
            get
            {
                if (earchCountDescEx == "-1")
                {
                    return "自定义敏感词（0条）";
                }
                return string.Format("自定义敏感词({0}条)", earchCountDescEx);
            }
            private set
            {
                if (earchCountDescEx != value)
                {
                    earchCountDescEx = value;
                    RaisePropertyChanged("SearchCountDescEx");
                }
            }
        }

        #endregion

        #region Command
        /// <summary>
        /// 敏感词库搜索
        /// </summary>
        public RelayCommand<string> SearchLibraryCommand { get; private set; }
        /// <summary>
        /// 自定义敏感词搜索
        /// </summary>
        public RelayCommand<string> SearchWorderExCommand { get; private set; }
        /// <summary>
        /// 添加敏感词白名单
        /// </summary>
        public RelayCommand<object> AddExceptionCommand { get; private set; }


        /// <summary>
        /// 恢复敏感词设置
        /// </summary>
        public RelayCommand<object> RestoreExceptionCommand { get; private set; }
        #endregion

        #region Event
        /// <summary>
        /// Loads both documents before any binding happens. Without a site config it only counts
        /// the library and finishes at once. Otherwise it queues the binding and counting on the
        /// dispatcher, which runs after this handler returns.
        /// </summary>
        protected override void WindowLoad(object e)
        {
            ShowMask = true;
            BaseXmlDocumentVM = XmlDocumentViewModel.CreateInstance(ServerKey);
            BaseDocument = BaseXmlDocumentVM.GetXmlDocument(xml_path);
            docDef = BaseXmlDocumentVM.GetXmlDocument(xml_library);

            if (BaseDocument == null)
            {
                SetWordCount();
                ShowMask = false;
                base.WindowLoad(e);
                return;
            }

            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Passes false because BaseDocument was just loaded above, so reloading it would
                // only repeat the fetch.
                OnXmlDocumentChange(false);
                ShowMask = false;
                base.WindowLoad(e);
            }));
        }

        /// <summary>
        /// 敏感词库搜索
        /// </summary>
        /// <param name="param"></param>
        public void SearchLibrary(string param)
        {
            if (docDef == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(param))
            {
                SearchList = null;
                SearchCount = 0;
                return;
            }

            // The term is placed inside a single-quoted XPath literal, so terms flagged by
            // IsXmlExcept are refused with a message and the current results are left unchanged.
            if (PublicResource.IsXmlExcept(param))
            {
                MessageBox.Show("搜索条件中含有特殊字符，无法进行搜索。");
                return;
            }

            // The search matches substrings anywhere in the library: searching "ab" finds an item
            // whose text is "cab".
            SearchList = docDef.SelectNodes(string.Format("//item[contains(text(),'{0}')]", param));
            SearchCount = SearchList.Count;
        }

        /// <summary>
        /// 添加敏感词搜索
        /// </summary>
        /// <param name="param"></param>
        public void SearchLibraryEx(string param)
        {
            if (BaseDocument == null)
            {
                return;
            }

            // Unlike SearchLibrary, a null or empty term is allowed here; it falls through to list
            // every custom word.
            if (param != null && PublicResource.IsXmlExcept(param.ToString()))
            {
                MessageBox.Show("搜索条件中含有特殊字符，无法进行搜索。");
                return;
            }

            // Remembered before searching, so a later document change repeats exactly this filter.
            searchText = param == null ? "" : param.ToString();

            if (string.IsNullOrEmpty(searchText))
            {
                SearchListEx = BaseDocument.SelectNodes("//config/rule_adv_word_list/item");
                SearchCountEx = SearchListEx.Count;
                return;
            }

            SearchListEx = BaseDocument.SelectNodes(string.Format("//config/rule_adv_word_list/item[contains(text(),'{0}')]", searchText));
            SearchCountEx = SearchListEx.Count;
        }

        /// <summary>
        /// 添加到白名单
        /// </summary>
        /// <param name="param"></param>
        private void AddException(object param)
        {
            // The selected node may come from either document. Only its text is copied, as a new
            // CDATA item in BaseDocument's rule_word_list.
            string strWord = (param as XmlNode).InnerText;
            XmlNode root = BaseDocument.SelectSingleNode("//config/rule_word_list");
            // A word already in the list, by exact text, is not added again and nothing is saved.
            if (root.SelectNodes("item").Cast<XmlNode>().Any(n => n.InnerText == strWord))
            {
                return;
            }
            XmlNode nodeValue = BaseDocument.CreateCDataSection(strWord);
            XmlNode itemNode = BaseDocument.CreateElement("item");
            itemNode.AppendChild(nodeValue);
            // Unlike the bulk edits, this changes BaseDocument in place before SaveToServer sends
            // a clone of it.
            root.AppendChild(itemNode);

            SaveToServer();
        }

        /// <summary>
        /// 恢复
        /// </summary>
        /// <param name="param"></param>
        private void RestoreException(object param)
        {
            // The removal reaches the server only when the node belongs to BaseDocument, because
            // SaveToServer sends a clone of BaseDocument.
            XmlNode item = param as XmlNode;
            XmlNode parent = item.ParentNode;

            parent.RemoveChild(item);
            SaveToServer();
        }
        #endregion

        #region 敏感词导入
        /// <summary>
        /// Imports one word per line from the first selected file, read with the encoding
        /// PublicResource detects for it. Blank lines and exact duplicates are dropped before
        /// anything else happens.
        /// </summary>
        public void ImportWord(object sender, JListBoxEventArgs args)
        {
            string tmpList = args.ImportFliesPath[0];
            var tmpFileEncoding = PublicResource.GetEncoding(tmpList);

            var tmpwords = File.ReadAllLines(tmpList, tmpFileEncoding).ToList<string>();

            List<string> wordsArr = tmpwords;

            if (wordsArr == null)
            {
                wordsArr = new List<string>();
            }
            //去除空格，空行，null
            wordsArr.RemoveAll(A => A == null || string.IsNullOrEmpty(A.Trim()));
            wordsArr = wordsArr.Distinct<string>().ToList();

            if (wordsArr == null || wordsArr.Count == 0)
            {
                return;
            }

            // The limit covers library plus custom words: with WordCount 99,500 and 600 new lines,
            // the sum 100,100 exceeds 100,000 and the user is asked to confirm; Cancel stops the
            // import.
            if ((wordsArr.Count + WordCount) > 100000)
            {
                if (MessageBox.Show(string.Format("现有敏感词{0}个，将要导入敏感词{1}个，敏感词数量过多可能会影响网站性能，是否确定继续？", WordCount, wordsArr.Count), MessageBoxButton.OKCancel, "", "") == MessageBoxResult.Cancel)
                {
                    return;
                }
            }

            ShowMask = true;
            Action action = new Action(() =>
            {
                //防止覆盖
                XmlDocument tmp_doc = BaseDocument.Clone() as XmlDocument;
                List<string> lstNodeValues = new List<string>();

                XmlNode root = tmp_doc.SelectSingleNode("//config/rule_adv_word_list");

                if (wordsArr != null)
                {
                    //自定义敏感词移出已存在的词
                    foreach (XmlNode node in root.ChildNodes)
                    {
                        lstNodeValues.Add(node.InnerText);
                    }
                    // Words already among the custom items, compared by exact text, are removed so
                    // they are not added twice.
                    wordsArr.RemoveAll(A => lstNodeValues.Contains(A));
                }

                // When every word was already present there is nothing to save, so the mask is
                // lowered here instead of in the save callback.
                if (wordsArr == null || wordsArr.Count == 0)
                {
                    ShowMask = false;
                    return;
                }

                for (int i = 0; i < wordsArr.Count; i++)
                {
                    Message = string.Format("正在导入数据{0}/{1}", i + 1, wordsArr.Count);
                    // Each word is trimmed and stored as CDATA inside its own item element.
                    XmlNode nodeValue = tmp_doc.CreateCDataSection(wordsArr[i].Trim());
                    XmlNode itemNode = tmp_doc.CreateElement("item");
                    itemNode.AppendChild(nodeValue);
                    root.AppendChild(itemNode);
                }
                // The save is sent back to the dispatcher thread, since the worker only builds the
                // document.
                Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SaveToServer(tmp_doc);
                    }));
            });

            System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker();
            bw.DoWork += new System.ComponentModel.DoWorkEventHandler((e, d) => { action(); });
            bw.RunWorkerAsync();
        }

        #endregion

        #region 敏感词编辑

        /// <summary>
        /// 新增敏感词
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void user_custom_list_AddItem(object sender, JListBoxEventArgs e)
        {
            if (e.SelectValue == null || string.IsNullOrEmpty(e.SelectValue.ToString()))
            {
                return;
            }

            //中文逗号分割法
            var tmpwords = e.SelectValue.ToString().Split(new char[2] { '，', ',' }, StringSplitOptions.RemoveEmptyEntries).ToList<string>();

            List<string> wordsArr = tmpwords;

            if (wordsArr == null || wordsArr.Count == 0)
            {
                return;
            }

            // Same 100,000 total check as ImportWord, using library plus custom counts.
            if ((wordsArr.Count + WordCount) > 100000)
            {
                if (MessageBox.Show(string.Format("现有敏感词{0}个，将要新增敏感词{1}个，敏感词数量过多可能会影响网站性能，是否确定继续？", WordCount, wordsArr.Count), MessageBoxButton.OKCancel, "", "") == MessageBoxResult.Cancel)
                {
                    return;
                }
            }

            ShowMask = true;
            Action action = new Action(() =>
                {
                    var tmp_doc = BaseDocument.Clone() as XmlDocument;
                    XmlNode root = tmp_doc.SelectSingleNode("//config/rule_adv_word_list");

                    // Removes words that already exist as custom items, so only new words are
                    // appended to the clone.
                    foreach (XmlNode item in root.ChildNodes)
                    {
                        wordsArr.RemoveAll(A => A == item.InnerText);
                    }
                    if (wordsArr.Count == 0)
                    {
                        ShowMask = false;
                        return;
                    }
                    for (int i = 0; i < wordsArr.Count; i++)
                    {
                        Message = string.Format("正在新增数据{0}/{1}", i + 1, wordsArr.Count);
                        XmlNode nodeValue = tmp_doc.CreateCDataSection(wordsArr[i]);
                        XmlNode itemNode = tmp_doc.CreateElement("item");
                        itemNode.AppendChild(nodeValue);
                        root.AppendChild(itemNode);
                    }
                    Dispatcher.BeginInvoke(new Action(() =>
                        {
                            SaveToServer(tmp_doc);
                        }));
                });



            System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker();
            bw.DoWork += new System.ComponentModel.DoWorkEventHandler((_e, d) => { action(); });
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// 删除敏感词
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">XmlNode</param>
        public void user_custom_list_RemoveItem(object sender, JListBoxEventArgs e)
        {
            System.Collections.IList ls = e.SelectedItems;

            if (ls == null || ls.Count == 0)
            {
                return;
            }

            ShowMask = true;
            Action action = new Action(() =>
                {
                    XmlDocument tmp_doc = BaseDocument.Clone() as XmlDocument;
                    XmlNode root = tmp_doc.SelectSingleNode("//config/rule_adv_word_list");
                    for (int i = 0; i < ls.Count; i++)
                    {
                        XmlNode node = ls[i] as XmlNode;
                        // Entries that are not nodes, or that have empty text, are skipped, but
                        // they still count in the progress total.
                        if (node == null || string.IsNullOrEmpty(node.InnerText))
                        {
                            continue;
                        }
                        Message = string.Format("正在删除数据{0}/{1}", i + 1, ls.Count);
                        // Finds the clone's node with the same text. A word that is no longer
                        // present is passed over without error.
                        XmlNode tmpnode = PublicResource.GetChildNodeByText(root, node.InnerText);
                        if (tmpnode != null && tmpnode.ParentNode != null)
                        {
                            root.RemoveChild(tmpnode);
                        }
                    }
                    Dispatcher.BeginInvoke(new Action(() =>
                        {
                            SaveToServer(tmp_doc);
                        }));
                });
            System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker();
            bw.DoWork += new System.ComponentModel.DoWorkEventHandler((_e, d) => { action(); });
            bw.RunWorkerAsync();
        }
        #endregion

        #region help
        /// <summary>
        /// Total is the built-in library items under the rentevan root plus the custom items.
        /// Whitelisted words are not subtracted.
        /// </summary>
        private void SetWordCount()
        {
            WordCount = 0;
            if (docDef != null)
            {
                // The relative path counts only item children of a root element named rentevan,
                // while SearchLibrary matches item elements at any depth.
                WordCount += docDef.SelectNodes("rentevan/item").Count;
            }
            if (BaseDocument != null)
            {
                // Each addition raises change notifications, so bound views briefly show the
                // partial total before the final sum.
                WordCount += BaseDocument.SelectNodes("//config/rule_adv_word_list/item").Count;
            }
        }

        /// <summary>
        /// Takes object so it can also serve as a RelayCommand handler. Given an XmlDocument, it
        /// saves that document; otherwise it saves a clone of BaseDocument. It needs both the
        /// document view model and a loaded document, and does nothing without them.
        /// </summary>
        private void SaveToServer(object para = null)
        {
            if (BaseXmlDocumentVM == null || BaseDocument == null)
            {
                return;
            }

            ShowMask = true;
            Message = "数据提交中...";
            XmlDocument tmp;
            if (para != null && para is XmlDocument)
            {
                tmp = para as XmlDocument;
            }
            else
            {
                tmp = BaseDocument.Clone() as XmlDocument;
            }


            // The save is asynchronous; the callback lowers the mask and clears the progress
            // message set by the bulk edits.
            BaseXmlDocumentVM.AsyncSaveXmlDocument(xml_path, tmp, (e) =>
            {
                Message = string.Empty;
                ShowMask = false;
            });
        }

        /// <summary>
        /// Runs after the document changes, and from WindowLoad with false. It can reload from
        /// xml_path, then binds each non-null frame with XmlBindidng, recounts and repeats the last
        /// custom search. Exceptions are logged and not rethrown.
        /// </summary>
        protected override void OnXmlDocumentChange(bool isResetXml = true)
        {
            try
            {
                if (isResetXml && BaseXmlDocumentVM != null)
                {
                    BaseDocument = BaseXmlDocumentVM.GetXmlDocument(xml_path);
                }

                if (DicFrames != null && DicFrames.Count > 0)
                {
                    foreach (var item in DicFrames)
                    {
                        if (item.Value != null)
                        {
                            RenteVanXmlConfig.XmlConfigBinding(this.BaseDocument, item.Value, new XmlBindidng());
                        }
                    }
                }
                SetWordCount();
                SearchLibraryEx(searchText);
            }
            catch (Exception ex)
            {
                FileOperate.ConsoleLog(ex);
            }
        }

        public override void Cleanup()
        {
            base.Cleanup();
        }
        #endregion
    }
}
