/*
 * Backs the dialog that lists ignored optimization entries and lets the user reset all of them or
 * a single one. Reset gathers the keys, and ResetItem splits the matching items by category. It
 * starts one asynchronous ignore call per non-empty category on a shared Optimize_Option. Each
 * result callback appends the ids it keeps to a shared list, and each end callback counts down
 * through RestoreEnd. When the last pending call ends, RestoreEnd hands the collected ids to
 * OnItemSourceChanged listeners on the dispatcher, refreshes Count, hides the mask and closes the
 * dialog once the list is empty.
 */
using GalaSoft.MvvmLight.Command;
using JRpc.Optimize_Option;
using RenteVan.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RenteVan.Optimization;

namespace RenteVan.Optimization.ViewModel
{
    public class IgnoreSettingVM : DialogViewModel
    {        

        /// <summary>
        /// Collects ids from all category callbacks of the current reset. It is recreated at the
        /// start of each ResetItem call, so each reset starts with an empty list.
        /// </summary>
        private List<UInt32> tmp_lst_uids;

        /// <summary>
        /// Raised with the collected id list as the sender argument and an empty EventArgs.
        /// </summary>
        internal event EventHandler OnItemSourceChanged;

        #region 所有属性
        private int count;
        public int Count
        {
            get { return count; }
            set
            {
                if (count != value)
                {
                    count = value;
                    RaisePropertyChanged("Count");
                }
            }
        }      

        private ObservableCollection<SystemOptimizeItem> itemSource;
        public ObservableCollection<SystemOptimizeItem> ItemSource
        {
            get { return itemSource; }
            set { 
                if(itemSource!=value){
                    itemSource=value;
                    RaisePropertyChanged("ItemSource");
                }
            }
        }
        #endregion 所有属性



        /// <summary>
        /// Takes null to reset every listed item, or a SystemOptimizeItem to reset only that item.
        /// </summary>
        public RelayCommand<object> ResetCommand { get;private set; }

        public IgnoreSettingVM(string machineId)
        {
            this.OnSetMachine(machineId);
            this.DlgTitle = "已忽略列表";            
            this.ResetCommand = new RelayCommand<object>(this.Reset);
        }

        private void Reset(object para)
        {
            // A null parameter means reset all. A missing or empty list has nothing to reset, so
            // the dialog closes at once with a true result.
            if (para == null)
            {                
                if (this.ItemSource == null || this.ItemSource.Count == 0)
                {
                    this.DialogResult = true;
                    return;
                }
                this.ResetItem(this.ItemSource.Select((A)=>{
                    return A.Key;
                }).ToList<string>());
            }
            else
            {
                SystemOptimizeItem item = para as SystemOptimizeItem;
                // A parameter that is not a SystemOptimizeItem is ignored.
                if(para is SystemOptimizeItem)
                {
                    this.ResetItem(new List<string>(){item.Key});
                }
            }
        }

        private void ResetItem(List<string> keys)
        {
            this.ShowMask = true;
            this.tmp_lst_uids = new List<uint>();
            // Each category with at least one matching key increments this counter before its call
            // starts. All the end callbacks capture this same local, so the ref decrement in
            // RestoreEnd counts down one shared counter.
            int tmCount = 0;

            // One Optimize_Option instance serves all three categories, and each category
            // subscribes to its own pair of events.
            Optimize_Option opt = new Optimize_Option();           
            //首选项
            var list1 = this.ItemSource.Where(A => A.SysType == SystemOptimizeType.SystemOptimize_Option && keys.Contains(A.Key)).ToList<SystemOptimizeItem>();
            if (list1 != null && list1.Count > 0)
            {
                tmCount++;
                opt.ignore_other += (oids, ec, user_param) =>
                {
                    var i_keys = list1.Select((A) =>
                    {
                        return A.Key;
                    }).ToList<string>();
                    // Keys whose id appears in the returned oids are dropped, and only the rest
                    // are kept. For example, with keys "5" and "7" and oids {7}, only 5 is added
                    // to tmp_lst_uids.
                    i_keys.RemoveAll((A) => {
                        return oids.Select((U) => { return U.ToString(); }).ToList<string>().Contains(A);
                    });

                    // Each key must parse as Int32 before the cast to UInt32, and a non-numeric
                    // key throws FormatException.
                    var uids = i_keys.Select((A) => { return (UInt32)Convert.ToInt32(A); }).ToList<UInt32>();
                    if (uids != null && uids.Count > 0)
                    {
                        this.tmp_lst_uids.AddRange(uids);                        
                    }
                };
                opt.ignore_other_end += (ec, user_param) =>
                {
                    this.RestoreEnd(ref tmCount);
                };
                // The ids sent are the UInt32 values parsed from each item's Key, the same values
                // the callback compares against.
                opt.call_ignore_other_async(this.hids, list1.Select((A) => { return (UInt32)Convert.ToInt32(A.Key); }).ToArray(), false, null);               
            }

            //服务
            var list2 = this.ItemSource.Where(A => A.SysType == SystemOptimizeType.SystemOptimize_Service && keys.Contains(A.Key)).ToList<SystemOptimizeItem>();
            // Service entries follow the same steps as the option group, using the ignore_service
            // events.
            if (list2 != null && list2.Count > 0)
            {
                tmCount++;
                opt.ignore_service += (oids, ec, user_param) =>
                {
                    var i_keys = list2.Select((A) =>
                    {
                        return A.Key;
                    }).ToList<string>();
                    i_keys.RemoveAll((A) =>
                    {
                        return oids.Select((U) => { return U.ToString(); }).ToList<string>().Contains(A);
                    });

                    var uids = i_keys.Select((A) => { return (UInt32)Convert.ToInt32(A); }).ToList<UInt32>();
                    if (uids != null && uids.Count > 0)
                    {
                        this.tmp_lst_uids.AddRange(uids);                        
                    }
                };
                opt.ignore_service_end += (ec, user_param) =>
                {
                    this.RestoreEnd(ref tmCount);
                };
                opt.call_ignore_service_async(this.hids, list2.Select((A) => { return (UInt32)Convert.ToInt32(A.Key); }).ToArray(), false, null);
            }

            //注册表
            var list3 = this.ItemSource.Where(A => A.SysType == SystemOptimizeType.SystemOptimize_Register && keys.Contains(A.Key)).ToList<SystemOptimizeItem>();
            // Registry entries follow the same steps, using the ignore_reg events.
            if (list3 != null && list3.Count > 0)
            {
                tmCount++;
                opt.ignore_reg += (oids, ec, user_param) =>
                {
                    var i_keys = list3.Select((A) =>
                    {
                        return A.Key;
                    }).ToList<string>();
                    i_keys.RemoveAll((A) =>
                    {
                        return oids.Select((U) => { return U.ToString(); }).ToList<string>().Contains(A);
                    });

                    var uids = i_keys.Select((A) => { return (UInt32)Convert.ToInt32(A); }).ToList<UInt32>();
                    if (uids != null && uids.Count > 0)
                    {
                        this.tmp_lst_uids.AddRange(uids);                        
                    }
                };
                opt.ignore_reg_end += (ec, user_param) =>
                {
                    this.RestoreEnd(ref tmCount);
                };
                opt.call_ignore_reg_async(this.hids, list3.Select((A) => { return (UInt32)Convert.ToInt32(A.Key); }).ToArray(), false, null);
            }
        }

        /// <summary>
        /// Called from each end callback. It returns early until the last pending category has
        /// finished, so the follow-up runs once per reset.
        /// </summary>
        private void RestoreEnd(ref int tmCount)
        {
            tmCount--;
            if (tmCount > 0)
            {
                return;
            }
            // If no category kept any id, the mask is hidden and listeners are not notified.
            if (this.tmp_lst_uids == null || this.tmp_lst_uids.Count == 0)
            {
                this.ShowMask = false;
                return;
            }
            // The remaining updates are queued through the Dispatcher instead of running inside
            // the callback.
            this.Dispatcher.BeginInvoke((Action)(() => {
                if (this.OnItemSourceChanged != null)
                {
                    this.OnItemSourceChanged(this.tmp_lst_uids, new EventArgs());
                }
                // Count is read after the listeners have run, so it reflects any change they made
                // to ItemSource. A count of 0 closes the dialog with a true result.
                this.Count = this.ItemSource.Count;
                this.ShowMask = false;
                if(this.Count == 0)
                {
                    this.DialogResult = true;
                }
                
            }), new object[0]);
        }
    }
}
