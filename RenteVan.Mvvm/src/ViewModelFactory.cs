/*
 * Keeps a process-wide cache of view model instances keyed by a server key plus a type's full
 * name, so each pair resolves to one instance. Type-based lookups create and register an instance
 * on first request; string-based lookups only read the cache. The clear and reload methods walk
 * the cache to dispose or refresh the entries that hold DialogViewModel instances. The list is
 * created by whichever lookup touches it first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenteVan.Mvvm
{
    /// <summary>
    /// 视窗工厂，负责视窗对象的创建及释放
    /// </summary>
    public class ViewModelFactory
    {
        /// <summary>
        /// Cache entries; null until the first GetViewModel call creates the list.
        /// </summary>
        static List<JViewModel> LstView { get; set; }

        #region 创建并获取视窗对象
        public static object GetViewModel(Type vm_type)
        {
            // Uses the current CommonResource.ServerKey as the machine id.
            return GetViewModel(vm_type, CommonResource.ServerKey);
        }

        public static object GetViewModel(Type vm_type, string newMachineId)
        {
            if (LstView == null) LstView = new List<JViewModel>();
            if (vm_type == null) return null;

            // Both the machine id and the full type name must match; the first such entry wins.
            JViewModel rvm = LstView.Where(A => A.ServerKey == newMachineId && A.ViewName == vm_type.FullName).FirstOrDefault();

            if (rvm != null) return rvm.ViewModel;

            object obj = null;

            try
            {
                // The type needs a constructor taking the machine id string. If creation throws,
                // the error is logged and obj stays null.
                obj = Activator.CreateInstance(vm_type, newMachineId);
            }
            catch (Exception ex)
            {
                string msg = "错误信息：" + vm_type.FullName + "\r\n" + ex.Message + "\r\n堆栈信息：" + ex.StackTrace + "\r\n";
                FileOperate.ConsoleLog(msg);
            }

            // The entry is registered even when obj is null, so later requests for the same pair
            // return that null without trying to create the instance again.
            rvm = new JViewModel()
            {
                ViewName = vm_type.FullName,
                ServerKey = newMachineId,
                ViewModel = obj
            };

            LstView.Add(rvm);

            return rvm.ViewModel;
        }

        public static object GetViewModel(string typeName)
        {
            return GetViewModel(typeName, CommonResource.ServerKey);
        }

        public static object GetViewModel(string typeName, string machineId)
        {
            if (LstView == null) LstView = new List<JViewModel>();

            JViewModel rvm = LstView.Where(A => A.ServerKey == machineId && A.ViewName == typeName).FirstOrDefault();

            // Never creates an instance; an unknown pair gives null.
            return (rvm == null) ? null : rvm.ViewModel;
        }

        #endregion


        #region 清除视窗对象

        public static void ClearViewModel(List<string> typeNames = null)
        {
            // A null typeNames clears every entry of the current server key. If that key is empty,
            // the whole cache is cleared.
            ClearViewModel(typeNames, CommonResource.ServerKey);
        }

        public static void ClearViewModel(List<string> typeNames, string machineId = "")
        {
            if (LstView == null || LstView.Count == 0) return;

            // An empty machine id disposes every DialogViewModel in the cache and empties it,
            // ignoring typeNames.
            if (string.IsNullOrEmpty(machineId))
            {
                for (int i = LstView.Count - 1; i >= 0; i--)
                {
                    DialogViewModel vm = LstView[i].ViewModel as DialogViewModel;
                    if (vm != null) vm.Dispose();
                }

                LstView.Clear();
            }
            else
            {
                List<JViewModel> lst = null;
                // Both branches produce a separate list, so removing from LstView inside the loop
                // does not disturb the iteration.
                if (typeNames == null) lst = LstView.Where(A => A.ServerKey == machineId).ToList();
                else lst = LstView.Where(A => A.ServerKey == machineId && typeNames.Contains(A.ViewName)).ToList();

                if (lst == null || lst.Count == 0) return;

                for (int i = lst.Count - 1; i >= 0; i--)
                {
                    DialogViewModel vm = lst[i].ViewModel as DialogViewModel;
                    if (vm != null) vm.Dispose();
                    // Removal is by reference, so only the exact matched entries leave the cache.
                    LstView.Remove(lst[i]);
                }
            }
        }

        /// <summary>
        /// 根据机器码发送interface_list_refresh
        /// </summary>
        /// <param name="machineId">机器码</param>
        /// <param name="excepVMFullName">除去的类</param>
        public static void ReloadViewModel(string machineId, List<string> excepVMFullName = null)
        {
            if (LstView == null || LstView.Count == 0) return;

            for (int i = LstView.Count - 1; i >= 0; i--)
            {
                // Entries with no instance, or with one that is not a DialogViewModel, are
                // skipped.
                if (LstView[i].ViewModel == null || !(LstView[i].ViewModel is DialogViewModel)) continue;

                // With no machine id, every DialogViewModel reloads with a null argument and the
                // exclusion list is ignored.
                if (string.IsNullOrEmpty(machineId)) ((DialogViewModel)LstView[i].ViewModel).ReWindowLoad(null);
                else
                {
                    if (LstView[i].ServerKey != machineId) continue;

                    DialogViewModel curObj = ((DialogViewModel)LstView[i].ViewModel);

                    // Example: if excepVMFullName holds one type's full name, that instance is
                    // skipped and the machine's other instances get ReWindowLoad(false).
                    if (excepVMFullName == null || excepVMFullName.Count <= 0 || !excepVMFullName.Contains(curObj.GetType().FullName)) curObj.ReWindowLoad(false);
                }
            }
        }
        #endregion

        #region 获取全部视图对象
        /// <summary>
        /// 获取所有类型视图对象
        /// </summary>
        /// <param name="vm_type">视图类型</param>
        /// <returns>返回所有指定类型视图对象</returns>
        public static List<object> GetAllViewModel(Type vm_type)
        {
            // An empty cache returns null, not an empty list. Otherwise matches come from every
            // server key and may include null instances.
            if (LstView == null || LstView.Count == 0) return null;

            return LstView.Where(A => A.ViewName == vm_type.FullName).Select(A => A.ViewModel).ToList();
        }

        #endregion
    }

    /// <summary>
    /// One cache entry: the server key and type full name used as the lookup key, plus the
    /// instance, which may be null.
    /// </summary>
    internal class JViewModel
    {
        /// <summary>
        /// 机器码
        /// </summary>
        public string ServerKey { get; set; }
        /// <summary>
        /// 视窗类型全名
        /// </summary>
        public string ViewName { get; set; }
        /// <summary>
        /// 视窗
        /// </summary>
        public object ViewModel { get; set; }
    }
}
