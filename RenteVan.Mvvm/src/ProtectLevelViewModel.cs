/*
 * Keeps one cached view model per machine id and reads or changes that machine's protection level
 * through asynchronous RPC calls whose results arrive in event handlers. A fetched level is kept
 * in ProtectLevel and returned without a new call while it is non-zero, and a successful change
 * updates it. Every change attempt ends in ExecProtectLevelChange, which calls the caller's
 * callback and broadcasts the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using JRpc;

namespace RenteVan.Mvvm
{
    /// <summary>
    /// 防护等级
    /// </summary>
    public class ProtectLevelViewModel : DialogViewModel
    {
        /// <summary>
        /// Entries are added once per machine id and never removed.
        /// </summary>
        static List<ProtectLevelViewModel> CacheInstance;

        /// <summary>
        /// Reached only through CreateInstance. The parameterless base constructor runs first, so
        /// the base ServerKey comes from the selected server, not from machineId.
        /// </summary>
        private ProtectLevelViewModel(string machineId)
        {
            if (string.IsNullOrEmpty(machineId))
                return;
            this.machineId = machineId;
        }

        public string machineId { get; private set; }

        public static ProtectLevelViewModel CreateInstance()
        {
            return CreateInstance(CommonResource.ServerKey);
        }

        /// <summary>
        /// Returns null for an empty id; otherwise it searches the cache linearly, so two calls
        /// with "A" return the same object and the second creates nothing.
        /// </summary>
        public static ProtectLevelViewModel CreateInstance(string machineId)
        {
            if (string.IsNullOrEmpty(machineId))
                return null;

            if (CacheInstance == null)
                CacheInstance = new List<ProtectLevelViewModel>();


            ProtectLevelViewModel pmodel = (from A
                                            in CacheInstance
                                            where A.machineId == machineId
                                            select A).FirstOrDefault();
            if(pmodel == null)
            {
                pmodel = new ProtectLevelViewModel(machineId);
                CacheInstance.Add(pmodel);
            }
            return pmodel;
        }

        /// <summary>
        /// 防护等级
        /// </summary>
        public uint ProtectLevel { get; private set; }

        /// <summary>
        /// 防护等级数据
        /// </summary>
        /// <param name="callBack"></param>
        public void GetProtectLevelAsync(Action<uint> callBack)
        {
            // Zero means not fetched yet; a stored non-zero level goes to the callback at once, on
            // the calling thread.
            if (this.ProtectLevel != (uint)0)
            {
                if (callBack == null) return;
                callBack(this.ProtectLevel);
                return;
            }

            MachineInfo fMachine = CommonResource.GetServer(machineId);
            if (fMachine == null)
            {
                // Without server data, the callback receives the current level, which is still
                // zero, synchronously.
                if (callBack != null) callBack(this.ProtectLevel);
                return;
            }

            uint tmp_level = 0;
            bool failed = false;
            JRpc.AsveSecModelControl.AsveSecModelControl fControl = new JRpc.AsveSecModelControl.AsveSecModelControl();
            fControl.get_rentevan_protect_level += (uint level, ECR ec, object user_param) =>
            {
                // A failed report marks the whole call failed, so the end handler does not store
                // its level.
                if (!ec) { failed = true; return; }
                tmp_level = level;
            };
            fControl.get_rentevan_protect_level_end += (ECR ec, object user_param) =>
            {
                // Zero, whether nothing was reported or the call failed, is reported as 1. Only a
                // successful completion stores the level, which is then never fetched again.
                tmp_level = tmp_level == 0 ? (uint)1 : tmp_level;
                if (ec && !failed) this.ProtectLevel = tmp_level;
                if (callBack == null) return;
                // Unlike the cached path, the result reaches the callback asynchronously through
                // the dispatcher.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    callBack(tmp_level);
                }));
            };

            fControl.call_get_rentevan_protect_level_async(fMachine.hids,null);
        }

        public void SetProtectLevelAsync(uint new_level, Action<bool> callBack)
        {
            // Requesting the level already stored skips the call and reports false, which still
            // broadcasts a message when the server is known.
            if (this.ProtectLevel == new_level)
            {
                ExecProtectLevelChange(callBack, false);
                return;
            }

            MachineInfo fMachine = CommonResource.GetServer(machineId);
            if (fMachine == null)
            {
                ExecProtectLevelChange(callBack, false);
                return;
            }

            JRpc.AsveSecModelControl.AsveSecModelControl fControl = new JRpc.AsveSecModelControl.AsveSecModelControl();
            fControl.set_rentevan_protect_level_end+= (ECR ec, object user_param) =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Runs on the dispatcher; the stored level changes only when ec is true, so a
                    // failed set keeps the old level and reports false.
                    this.ProtectLevel = ec ? new_level : this.ProtectLevel;
                    ExecProtectLevelChange(callBack, ec);
                }));
            };

            // The third argument is 0 when SystemVer is "1" and 1 otherwise; all other arguments
            // are the same.
            if (PublicResource.SystemVer == "1")
            {
                fControl.call_set_rentevan_protect_level_async(fMachine.hids, new_level, 0, true);
            }
            else
            {
                fControl.call_set_rentevan_protect_level_async(fMachine.hids, new_level, 1, true);
            }
            
        }

        /// <summary>
        /// The callback runs first; the message then carries the stored level, the success flag and
        /// the machine id. When the server is unknown, the message is skipped but the callback
        /// still runs.
        /// </summary>
        private void ExecProtectLevelChange(Action<bool> callBack, bool param = true)
        {
            if (callBack != null)
            {
                callBack(param);
            }

            MachineInfo fMachine = CommonResource.GetServer(machineId);
            if (fMachine == null) return;

            Messenger.Default.Send(new NotificationMessage(this.ProtectLevel, param, machineId),
                                     eNotifyType.OnProtectLevelChange.ToString());
        }
    }
}
