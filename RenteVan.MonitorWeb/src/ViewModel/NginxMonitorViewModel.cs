/*
 * A view model for an Nginx server, showing one row of connection and request counts with its
 * alarm configuration. UseOldRpc reads the status and alarm settings through synchronous RPC
 * calls, stores the row in cacheSource, shows a clone in Source, and then starts polling.
 * GetStateAsyn polls the status every 2 seconds while the view model is active and not suspended,
 * and updates counts in both lists on the dispatcher. SaveConfig1 sends edited alarm settings
 * asynchronously, holding the mask and suspending polling until the reply arrives. On failure it
 * restores the edited row from the cache; on success it copies the edits into the cache.
 */
using System;
using System.Linq;

using JRpc.WebServerMonitor;
using RenteVan.MonitorSite.JRpc.WebSiteMonitor;

namespace RenteVan.MonitorWeb.ViewModel
{
    public class NginxMonitorViewModel : BaseWebsiteMonitorViewModel
    {
        public NginxMonitorViewModel()
            : base()
        {
        }

        public NginxMonitorViewModel(string machineId)
            : base(machineId)
        {
        }

        protected override void SetSitesMode()
        {
            sitesMode = 3;
        }

        protected override void UseOldRpc()
        {
            WebServerMonitor rpcSite = new WebServerMonitor();

            MonitorNginxView nginxView = null;
            bool isOk = rpcSite.call_get_nginx_sites_status(base.hids, ref nginxView, false, null);
            // When status cannot be read, no row is added, but polling still starts, so a later
            // successful poll can create the row.
            if (!isOk || nginxView == null)
            {
                base.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        this.ShowMask = false;
                        this.IsSuppend = false;

                        this.GetStateAsyn();
                    }));
                return;
            }

            MonitorNginxConf monitorNginxConf = null;
            // The result of this call is not checked. A null config leaves IsHasConfig and the
            // alarm fields unset on the row.
            rpcSite.call_get_nginx_alram_conf(base.hids, ref monitorNginxConf, false, null);

            CommSiteMonitor siteMontor = new CommSiteMonitor()
            {
                connections = nginxView.connections,
                request_per = nginxView.request_per,
            };

            if (monitorNginxConf != null)
            {
                siteMontor.IsHasConfig = true;
                siteMontor.Power = monitorNginxConf.power;
                siteMontor.Alarm_ConnectionsOrCpu_usage = monitorNginxConf.max_connections;
                siteMontor.Alarm_RequestsOrMem_usage = monitorNginxConf.max_request_per;
                // The alarm_method value is split into three flags through MonitorHelper.
                siteMontor.WinAlarm = MonitorHelper.IsAlarmBox(monitorNginxConf.alarm_method);
                siteMontor.MailAlarm = MonitorHelper.IsAlarmMail(monitorNginxConf.alarm_method);
                siteMontor.SmsAlarm = MonitorHelper.IsAlarmSMS(monitorNginxConf.alarm_method);
            }

            cacheSource.Add(siteMontor);

            base.Dispatcher.BeginInvoke(
                 new Action(() =>
                 {
                     // Source is bound to the UI, so it is changed only on the dispatcher thread,
                     // after cacheSource already holds the row. The shown row is a copy, so the
                     // cached one keeps the saved values while the row is edited.
                     this.Source.Add(cacheSource[0].Clone());

                     this.ShowMask = false;
                     this.IsSuppend = false;

                     this.GetStateAsyn();
                 })
            );

        }


        /// <summary>
        /// Runs only one timer, started only while the view model is active and not suspended. Each
        /// tick stops the timer during the blocking RPC and restarts it after the dispatcher
        /// update, so polls do not overlap. A tick that finds the view model suspended or inactive
        /// returns without stopping the timer, so it keeps checking every 2 seconds.
        /// </summary>
        private void GetStateAsyn()
        {
            if (IsSuppend || !IsActive)
                return;

            if (this.timer != null)
                return;

            timer = new System.Timers.Timer();
            timer.Interval = 2000;
            timer.Elapsed += (e, s) =>
            {
                if (this.IsSuppend || !this.IsActive)
                    return;

                if (timer == null)
                    return;

                timer.Stop();

                MonitorNginxView nginxView = null;
                JRpc.WebServerMonitor.WebServerMonitor rpcSite = new JRpc.WebServerMonitor.WebServerMonitor();
                bool tmp_isOk = rpcSite.call_get_nginx_sites_status(base.hids, ref nginxView, false, null);
                // If the view model was suspended or deactivated during the RPC, the result is
                // thrown away and the timer restarted, so it cannot overwrite a row that is being
                // saved.
                if (this.IsSuppend || !this.IsActive)
                {
                    if (timer != null)
                        timer.Start();
                    return;
                }

                base.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (!tmp_isOk || nginxView == null)
                    {
                        // A failed poll empties both lists. The next successful poll recreates the
                        // row as a new CommSiteMonitor that has only the counts, with no alarm
                        // settings.
                        cacheSource.Clear();
                        this.Source.Clear();
                    }
                    else
                    {
                        if (cacheSource.Count == 0)
                        {
                            cacheSource.Add(new CommSiteMonitor());
                        }

                        // Only the counts are updated in both lists, so alarm edits in progress in
                        // Source are left untouched.
                        cacheSource[0].connections = nginxView.connections;
                        cacheSource[0].request_per = nginxView.request_per;

                        if (this.Source.Count == 0)
                        {
                            this.Source.Add(new CommSiteMonitor());
                        }

                        this.Source[0].connections = nginxView.connections;
                        this.Source[0].request_per = nginxView.request_per;
                    }

                    if (timer != null)
                    {
                        timer.Start();
                    }
                }));


            };
            timer.Start();
        }


        /// <summary>
        /// Sends the edited row's settings as a MonitorNginxConf. ShowMask and IsSuppend stay set
        /// until the reply handler clears them, which also pauses the poll updates.
        /// </summary>
        protected override void SaveConfig1(RenteVan.MonitorWeb.CommSiteMonitor para)
        {
            var sourceSite = para as CommSiteMonitor;
            if (sourceSite == null)
                return;

            MonitorNginxConf tmp_paraQuery = new MonitorNginxConf();
            tmp_paraQuery.power = sourceSite.Power;
            tmp_paraQuery.alarm_method = sourceSite.GetMethodIntByMethod();
            tmp_paraQuery.max_connections = sourceSite.Alarm_ConnectionsOrCpu_usage;
            tmp_paraQuery.max_request_per = sourceSite.Alarm_RequestsOrMem_usage;

            this.ShowMask = true;
            IsSuppend = true;

            // The completion handler is attached before the async call is issued.
            WebServerMonitor rpcSite = new WebServerMonitor();
            ((WebServerMonitorImpl)rpcSite).set_nginx_alram_conf_end
                += ((ec, user_para) =>
                {
                    base.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            // The cached row is matched by Name. It holds the last saved values
                            // because Source shows a clone of it.
                            CommSiteMonitor tmp_siteCache = this.cacheSource.FirstOrDefault(A => A.Name == sourceSite.Name); ;
                            if (!ec)
                            {
                                //恢复原始值
                                sourceSite.Power = tmp_siteCache.Power;
                                sourceSite.Alarm_ConnectionsOrCpu_usage = tmp_siteCache.Alarm_ConnectionsOrCpu_usage;
                                sourceSite.Alarm_RequestsOrMem_usage = tmp_siteCache.Alarm_RequestsOrMem_usage;

                                sourceSite.max_net_in_per = tmp_siteCache.max_net_in_per;
                                sourceSite.max_net_out_per = tmp_siteCache.max_net_out_per;
                                sourceSite.WinAlarm = tmp_siteCache.WinAlarm;
                                sourceSite.MailAlarm = tmp_siteCache.MailAlarm;
                                sourceSite.SmsAlarm = tmp_siteCache.SmsAlarm;
                            }
                            else
                            {
                                // On success the cache takes the new values, so a later failed
                                // save rolls back to them.
                                tmp_siteCache.Power = sourceSite.Power;
                                tmp_siteCache.Alarm_ConnectionsOrCpu_usage = sourceSite.Alarm_ConnectionsOrCpu_usage;
                                tmp_siteCache.Alarm_RequestsOrMem_usage = sourceSite.Alarm_RequestsOrMem_usage;
                                tmp_siteCache.max_net_in_per = sourceSite.max_net_in_per;
                                tmp_siteCache.max_net_out_per = sourceSite.max_net_out_per;
                                tmp_siteCache.WinAlarm = sourceSite.WinAlarm;
                                tmp_siteCache.MailAlarm = sourceSite.MailAlarm;
                                tmp_siteCache.SmsAlarm = sourceSite.SmsAlarm;
                            }

                            // Clearing IsSuppend lets the timer, which kept running, start
                            // applying poll results again.
                            this.ShowMask = false;
                            this.IsSuppend = false;
                        }));

                });
            ((WebServerMonitorImpl)rpcSite).call_set_nginx_alram_conf_async(base.hids, tmp_paraQuery, null);

        }
    }
}
