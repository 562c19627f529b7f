/*
 * Pages the expired-leak list of the shared SystemLeakViewModel into Items: the constructor
 * fetches that view model from ViewModelFactory and copies the first 20 entries, and each AddItems
 * call appends the next 20 from the same source. ItemsCount holds the full source count, so a view
 * can compare it with Items.Count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

using GalaSoft.MvvmLight.Command;

using RenteVan.Mvvm;

namespace RenteVan.Optimization.SystemLeak
{
    public class LeakShieldedViewModel : DialogViewModel
    {
        const int UnitCount = 20; // 每次追加20个
        SystemLeakViewModel tmp_vm;

        ObservableCollection<LeakVO> items;
        public ObservableCollection<LeakVO> Items
        {
            get
            {
                return items;
            }
            set
            {
                if (items != value)
                {
                    items = value;
                    RaisePropertyChanged("Items");
                }
            }
        }

        int itemsCount;
        public int ItemsCount
        {
            get
            {
                return itemsCount;
            }
            set
            {
                if (itemsCount != value)
                {
                    itemsCount = value;
                    RaisePropertyChanged("ItemsCount");
                }
            }
        }

        public LeakShieldedViewModel()
        {
            // If the factory gives no SystemLeakViewModel, or ExpiredLeak is null or empty, Items
            // stays null, so AddItems returns at once.
            tmp_vm = ViewModelFactory.GetViewModel(typeof(SystemLeakViewModel)) as SystemLeakViewModel;
            if (tmp_vm == null ||
                tmp_vm.ExpiredLeak == null)
                return;

            ItemsCount = tmp_vm.ExpiredLeak.Items.Count;

            if (ItemsCount == 0)
            {
                ItemsCount = 0;
                return;
            }

            Items = new ObservableCollection<LeakVO>(tmp_vm.ExpiredLeak.Items.Take(UnitCount).ToList());
        }

        public void AddItems()
        {
            // Items.Count is the offset into the source: 45 entries give 20, then 40, then 45, and
            // the next call stops here.
            if (Items == null || Items.Count >= tmp_vm.ExpiredLeak.Items.Count)
                return;

            List<LeakVO> adds = (tmp_vm.ExpiredLeak.Items.Skip(Items.Count).Take(UnitCount)).ToList();
            if (adds == null ||
                adds.Count == 0)
                return;

            // Each Add raises its own collection change, so a bound list grows in place.
            adds.ForEach(A => { Items.Add(A); });
        }
    }
}
