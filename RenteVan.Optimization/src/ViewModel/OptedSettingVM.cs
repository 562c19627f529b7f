/*
 * Backs the dialog that lists already optimized items and restores them on request. ResetCommand
 * calls Reset, which chooses the keys and asks the user before one linked pair is restored.
 * ResetItem groups the matching items by SysType and starts one asynchronous restore call per
 * group. RestoreEnd waits for the last group to end, then on the dispatcher raises
 * OnItemSourceChanged with the returned ids, updates Count and closes the dialog once the list is
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Collections.ObjectModel;
using RenteVan.Mvvm;
using System.Windows.Controls;
using JRpc.Optimize_Option;

namespace RenteVan.Optimization.ViewModel
{
    public class OptedSettingVM : DialogViewModel
    {
        public OptedSettingVM(string machineId)
            : base()
        {
            OnSetMachine(machineId);
            base.DlgTitle = "已优化列表";
            ResetCommand = new GalaSoft.MvvmLight.Command.RelayCommand<object>(Reset);
        }

        #region Event
        /// <summary>
        /// Raised on the dispatcher after a restore run; its sender is the List&lt;uint&gt; of ids
        /// returned by the restore calls, not this view model.
        /// </summary>
        internal event EventHandler OnItemSourceChanged;
        #endregion

        #region Property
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
            set
            {
                if (itemSource != value)
                {
                    itemSource = value;
                    RaisePropertyChanged("ItemSource");
                }
            }
        }

        public GalaSoft.MvvmLight.Command.RelayCommand<object> ResetCommand { get; private set; }
        #endregion

        #region 方法
        /// <summary>
        /// A null parameter restores every listed item, or closes the dialog with a true result
        /// when the list is missing or empty; a SystemOptimizeItem restores that item alone, and
        /// any other parameter does nothing.
        /// </summary>
        private void Reset(object para)
        {
            if (para == null)
            {
                if (ItemSource == null || ItemSource.Count == 0)
                {
                    DialogResult = true;
                    return;
                }
                else
                {
                    ResetItem(ItemSource.Select(A => A.Key).ToList());
                }
            }
            else
            {
                SystemOptimizeItem Para = para as SystemOptimizeItem;
                if (para is SystemOptimizeItem)
                {
                    // Item 65 is not restored alone while item 66 is still listed: OK restores
                    // both in one run, and Cancel leaves both unchanged.
                    if (Para.Key == "65")
                    {
                        var pass64 = ItemSource.Where(A => A.Key == "66").FirstOrDefault();
                        if (pass64 != null)
                        {
                            var result = MessageBox.Show(PublicResource.GetBaseWindow(ViewSource), "还原该项需要先取消最小密码长度,是否立即取消?", System.Windows.MessageBoxButton.OKCancel, "", "");
                            if (result != System.Windows.MessageBoxResult.OK)
                            {
                                return;
                            }
                            else
                            {
                                ResetItem(new List<string>() { "66", "65" });
                                return;
                            }
                        }
                    }
                    // Reached for every other key, and for key 65 when 66 is not in the list.
                    ResetItem(new List<string>() { Para.Key });
                }
            }
        }

        private List<UInt32> tmp_lst_uids;
        /// <summary>
        /// tmCount counts the groups that start a call; for example, keys that match one service
        /// item and one registry item give 2, and each end callback takes one away.
        /// </summary>
        private void ResetItem(List<string> keys)
        {
            ShowMask = true;
            tmp_lst_uids = new List<uint>();
            int tmCount = 0;
            Optimize_Option optimize = new Optimize_Option();

            // Items with SysType 0 are matched through an int cast and restored through
            // restore_other, with their string keys converted to uint ids.
            List<SystemOptimizeItem> opties = this.ItemSource.Where(A => (int)A.SysType == 0 && keys.Contains(A.Key)).ToList();

            if (opties != null && opties.Count > 0)
            {
                tmCount++;
                var o = optimize as Optimize_Option;
                // The ids from every group's callbacks collect in tmp_lst_uids, which a new list
                // replaces at the start of each ResetItem call.
                o.restore_other +=
                    (uint[] oids, ECR ec, object user_param) =>
                    {
                        if (oids != null && oids.Length > 0)
                        {
                            tmp_lst_uids.AddRange(oids.ToList());
                        }
                    };
                o.restore_other_end +=
                    (ECR ec, object user_param) =>
                    {
                        // tmCount is a captured local, so passing it by ref lets RestoreEnd
                        // decrement the one counter shared by all three groups.
                        RestoreEnd(ref tmCount);
                    };
                o.call_restore_other_async(hids, opties.Select(A => (UInt32)Convert.ToInt32(A.Key)).ToArray(), null);
            }

            opties = this.ItemSource.Where(A => A.SysType == SystemOptimizeType.SystemOptimize_Service && keys.Contains(A.Key)).ToList();

            if (opties != null && opties.Count > 0)
            {
                tmCount++;
                var o = optimize as Optimize_Option;
                o.restore_service +=
                    (uint[] oids, ECR ec, object user_param) =>
                    {
                        if (oids != null && oids.Length > 0)
                        {
                            tmp_lst_uids.AddRange(oids.ToList());
                        }
                    };
                o.restore_service_end +=
                    (ECR ec, object user_param) =>
                    {
                        RestoreEnd(ref tmCount);
                    };
                o.call_restore_service_async(hids, opties.Select(A => (UInt32)Convert.ToInt32(A.Key)).ToArray(), null);
            }

            opties = this.ItemSource.Where(A => A.SysType == SystemOptimizeType.SystemOptimize_Register && keys.Contains(A.Key)).ToList();

            if (opties != null && opties.Count > 0)
            {
                tmCount++;
                var o = optimize as Optimize_Option;
                o.restore_reg +=
                    (uint[] oids, ECR ec, object user_param) =>
                    {
                        if (oids != null && oids.Length > 0)
                        {
                            tmp_lst_uids.AddRange(oids.ToList());
                        }

                    };
                o.restore_reg_end +=
                    (ECR ec, object user_param) =>
                    {
                        RestoreEnd(ref tmCount);
                    };
                o.call_restore_reg_async(hids, opties.Select(A => (UInt32)Convert.ToInt32(A.Key)).ToArray(), null);
            }




        }

        /// <summary>
        /// Returns until the last started group reports its end; if no ids came back, it only hides
        /// the mask.
        /// </summary>
        private void RestoreEnd(ref int tmCount)
        {
            tmCount--;
            if (tmCount != 0) return;
            if (tmp_lst_uids == null || tmp_lst_uids.Count == 0)
            {
                ShowMask = false;
                return;
            }
            // Subscribers run before Count is read, so Count includes any items they remove; a
            // count of zero closes the dialog.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (OnItemSourceChanged != null)
                {
                    OnItemSourceChanged(this.tmp_lst_uids, new EventArgs());
                }
                Count = ItemSource.Count;
                ShowMask = false;

                if (Count == 0)
                {
                    DialogResult = true;
                }

            }));
        }
        #endregion
    }
}
