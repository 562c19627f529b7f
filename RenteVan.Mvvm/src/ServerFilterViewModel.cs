/*
 * Tracks, for one server, whether a main drive zone, the IP blacklist driver and web-protection
 * modules for IIS, Apache, Nginx, Tengine and an "other" web server are present, and sends
 * install, uninstall, restart and reload requests for those modules over JRpc. The static
 * CreateInstance overloads cache one view model per machine id, and Remove drops entries from that
 * cache. AsyncLoaded starts seven independent RPC chains whose completions share one counter, and
 * the caller's callback runs on the UI dispatcher only after the seventh has reported. The IIS,
 * Apache, Nginx and Tengine operations read version fields that those chains fill, so they need a
 * finished load first. Every operation reports back through a JResult.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using JRpc;
using JRpc.AsveSecModelControl;
using JRpc.IpBlackListManager;
using JRpc.ServerBaseInfo;
using JRpc.WebServerManager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;

namespace RenteVan.Mvvm
{
	/// <summary>
	/// Bindable per-server state: each public property has a private setter that raises
	/// PropertyChanged only when the value actually changes, so repeated RPC replies carrying the
	/// same value cause no extra UI updates.
	/// </summary>
	public class ServerFilterViewModel : YSViewModelBase
	{
		#region 创建实例与异步加载
		/// <summary>
		/// 缓存的ViewModel集合
		/// </summary>
		private static List<ServerFilterViewModel> CacheInstance;
		/// <summary>
		/// 机器唯一编号
		/// </summary>
		public string machineId { get; private set; }
		/// <summary>
		/// 创建实例
		/// </summary>
		public ServerFilterViewModel() { }
		/// <summary>
		/// 创建实例
		/// </summary>
		private ServerFilterViewModel(MachineInfo tmp_server)
		{
			// A null server leaves machineId null; CreateInstance(MachineInfo) rejects null before
			// calling here, so this only matters for other callers.
			if (tmp_server == null)
			{
				return;
			}
			// The cache is searched by newMachineId, so this must be the same value CreateInstance
			// compares against.
			this.machineId = tmp_server.newMachineId;
		}
		/// <summary>
		/// 创建实例
		/// </summary>
		public static ServerFilterViewModel CreateInstance()
		{
			// Uses the id held in CommonResource.ServerKey; a null or empty key yields null rather
			// than an instance.
			return ServerFilterViewModel.CreateInstance(CommonResource.ServerKey);
		}
		/// <summary>
		/// 创建实例
		/// </summary>
		/// <param name="machineId">机器唯一编号</param>
		public static ServerFilterViewModel CreateInstance(string machineId)
		{
			// Without an id there is nothing to look up, so callers must be ready for a null
			// result.
			if (string.IsNullOrEmpty(machineId))
			{
				return null;
			}
			// Resolves the id to its MachineInfo; if that comes back null, the next overload
			// returns null as well.
			MachineInfo tmp_server = CommonResource.GetServer(machineId);
			return ServerFilterViewModel.CreateInstance(tmp_server);
		}
		/// <summary>
		/// 创建实例
		/// </summary>
		public static ServerFilterViewModel CreateInstance(MachineInfo server)
		{
			// The cache list is created lazily on first use, even when the server below turns out
			// to be unusable.
			if (CacheInstance == null)
			{
				CacheInstance = new List<ServerFilterViewModel>();
			}
			// A server is usable only with an id to key the cache and with hids, which every RPC
			// call in this class sends; if either is missing, null is returned and nothing is
			// cached.
			if (server == null || string.IsNullOrEmpty(server.newMachineId) || server.hids == null)
			{
				return null;
			}
			// At most one view model exists per newMachineId. A second request for the same server
			// returns the first object, along with whatever its earlier loads set, instead of a
			// new one.
			ServerFilterViewModel instance = CacheInstance.Where(A => A.machineId == server.newMachineId).FirstOrDefault();
			if (instance == null)
			{
				// Only the id is stored; each later RPC looks up the MachineInfo again through
				// CommonResource.GetServer(machineId).
				instance = new ServerFilterViewModel(server);
				CacheInstance.Add(instance);
			}
			return instance;
		}
		/// <summary>
		/// 异步加载
		/// </summary>
		public void AsyncLoaded(Action callBack = null)
		{
			//服务器实例
			MachineInfo tmp_server = CommonResource.GetServer(this.machineId);
			// If the server can no longer be resolved, the callback runs at once on the calling
			// thread and none of the seven queries is sent.
			if (tmp_server == null)
			{
				if (callBack != null)
				{
					callBack();
				}
				return;
			}
			//计数器
			int tmp_count = 0;
			//所有的盘符
			this.query_all_zones(tmp_server, () =>
			{
				// The chains below call their completion action once on every path.
				// Interlocked.Increment returns the new total atomically, so when completions
				// arrive on different threads, only the one that moves the counter from 6 to 7
				// triggers the caller's callback, whichever query that is.
				this.AsyncLoadedCompleted(Interlocked.Increment(ref tmp_count), callBack);
			});
			//服务器纯黑名单管理器服务是否安装
			this.query_ip_persis_blacklist(tmp_server, () =>
			{
				// The blacklist result shares the same captured counter; the order in which the
				// seven finish does not matter.
				this.AsyncLoadedCompleted(Interlocked.Increment(ref tmp_count), callBack);
			});
			//IIS网站接口安全防护模块是否安装
			this.iis_filter(tmp_server, () =>
			{
				// The IIS chain has up to three RPC steps but still adds only one to the counter.
				this.AsyncLoadedCompleted(Interlocked.Increment(ref tmp_count), callBack);
			});
			//Apache网站防护模块是否安装
			this.apache_filter(tmp_server, () =>
			{
				this.AsyncLoadedCompleted(Interlocked.Increment(ref tmp_count), callBack);
			});
			//Nginx网站防护模块是否安装
			this.nginx_filter(tmp_server, () =>
			{
				this.AsyncLoadedCompleted(Interlocked.Increment(ref tmp_count), callBack);
			});
			//Tengine网站防护模块是否安装
			this.tengine_filter(tmp_server, () =>
			{
				this.AsyncLoadedCompleted(Interlocked.Increment(ref tmp_count), callBack);
			});
			//Other网站防护模块是否安装
			this.other_filter(tmp_server, () =>
			{
				// The seventh chain; if any chain's end event never arrives, the total stays below
				// 7 and the callback is not invoked.
				this.AsyncLoadedCompleted(Interlocked.Increment(ref tmp_count), callBack);
			});
		}
		/// <summary>
		/// 异步加载完成
		/// </summary>
		/// <param name="tmp_count">计数达到了7个就全部加载完成了</param>
		/// <param name="callBack"></param>
		private void AsyncLoadedCompleted(int tmp_count, Action callBack = null)
		{
			// Fewer than 7 completions means other queries are still running. With no callback
			// there is nothing to notify, although the properties have already been updated by
			// then.
			if (tmp_count < 7 || callBack == null)
			{
				return;
			}
			//在UI线程中回调.
			Application.Current.Dispatcher.BeginInvoke(new Action(() =>
			{
				// BeginInvoke queues the callback on the WPF application dispatcher and returns at
				// once, so the caller's code runs on the UI thread whatever thread delivered the
				// last completion.
				callBack();
			}));
		}
		#endregion
		#region 盘符是否存在
		/// <summary>
		/// 主盘符是否创建成功
		/// </summary>
		private bool isInitDrive = false;
		/// <summary>
		/// 主盘符是否创建成功
		/// </summary>
		public bool IsInitDrive
		{
			get
			{
				return this.isInitDrive;
			}
			private set
			{
				// The equality guard keeps PropertyChanged silent when a reload reports the same
				// drive state again.
				if (this.isInitDrive != value)
				{
					this.isInitDrive = value;
					this.RaisePropertyChanged("IsInitDrive");
				}
			}
		}
		/// <summary>
		/// 获取盘符
		/// </summary>
		/// <param name="tmp_server">服务器实例</param>
		/// <param name="callBack">回调</param>
		private void query_all_zones(MachineInfo tmp_server, Action callBack)
		{
			AsveSecModelControl tmp_rpc = new AsveSecModelControl();
			tmp_rpc.query_all_zones += delegate(ZoneInfo[] zones, ECR ec, object user_param)
			{
				// True only when the reply carries at least one zone; a null or empty array sets
				// false. If this event never fires, the flag keeps its previous value, which
				// starts as false.
				this.IsInitDrive = (zones != null && zones.Length > 0);
			};
			// Completion is signalled by the end event, not the data event, so the counter still
			// advances when the query fails and no zones arrive.
			tmp_rpc.query_all_zones_end += delegate(ECR ec, object user_param)
			{
				//回掉方法
				callBack();
			};
			// Both handlers are attached before this call is issued.
			tmp_rpc.call_query_all_zones_async(tmp_server.hids);
		}
		#endregion
		#region 服务器纯黑名单是否存在
		/// <summary>
		/// Backing field for IpDriveExist; it stays false until the blacklist query answers.
		/// </summary>
		private bool ipDriveExist = false;
		/// <summary>
		/// 服务器纯黑名单是否存在
		/// </summary>
		public bool IpDriveExist
		{
			get
			{
				return this.ipDriveExist;
			}
			private set
			{
				if (this.ipDriveExist != value)
				{
					this.ipDriveExist = value;
					this.RaisePropertyChanged("IpDriveExist");
				}
			}
		}
		/// <summary>
		/// 查询服务器纯黑名单管理器状态
		/// </summary>
		/// <param name="tmp_server">服务器实例</param>
		/// <param name="callBack">回调</param>
		private void query_ip_persis_blacklist(MachineInfo tmp_server, Action callBack)
		{
			IpBlackListManager tmp_rpc = new IpBlackListManager();
			tmp_rpc.query_ip_persis_blacklist_end += delegate(ECR ecr, object user_param)
			{
				// Only the specific no-driver error code clears the flag. Success and every other
				// error code set it to true.
				if (ecr.Equals(ec.T_M_SERVER_AGENT.M_IP_BLACKLIST_MANAGER.I_IP_BLACKLIST_MANAGER.E_NO_DRIVE))
				{
					this.IpDriveExist = false;
				}
				else
				{
					this.IpDriveExist = true;
				}
				//回掉方法
				callBack();
			};
			// Only an end handler is attached; the reply is judged by its result code alone.
			tmp_rpc.call_query_ip_persis_blacklist_async(tmp_server.hids);
		}
		#endregion
		#region IIS网站接口安全防护模块是否安装
		/// <summary>
		/// IIS网站接口安全防护模块是否安装
		/// </summary>
		private bool? isIISFilter = null;
		/// <summary>
		/// IIS网站接口安全防护模块是否安装
		/// </summary>
		public bool? IsIISFilter
		{
			get
			{
				return this.isIISFilter;
			}
			private set
			{
				// The nullable comparison treats null, false and true as three distinct values, so
				// moving from null to false still raises PropertyChanged.
				if (this.isIISFilter != value)
				{
					this.isIISFilter = value;
					this.RaisePropertyChanged("IsIISFilter");
				}
			}
		}
		/// <summary>
		/// IIS版本
		/// </summary>
		private string iisVersion;
		/// <summary>
		/// IIS版本
		/// </summary>
		public string IISVersion
		{
			get
			{
				return this.iisVersion;
			}
			private set
			{
				if (this.iisVersion != value)
				{
					this.iisVersion = value;
					this.RaisePropertyChanged("IISVersion");
				}
			}
		}
		/// <summary>
		/// IIS网站接口安全防护模块是否安装
		/// </summary>
		/// <param name="tmp_server">服务器实例</param>
		/// <param name="callBack">回调</param>
		private void iis_filter(MachineInfo tmp_server, Action callBack)
		{
			// Flag and version are reset at the start of each load, so values from an earlier
			// AsyncLoaded on this cached instance are replaced.
			this.IsIISFilter = false;
			this.IISVersion = string.Empty;
			//Web网站管理器
			WebServerManager web = new WebServerManager();
			// IsIISFilter is then set to null and stays null until is_iis_filter_install replies.
			// On paths that end before the filter check, it therefore stays null, whereas the
			// other four servers stay false.
			this.IsIISFilter = null;
			web.is_iis_filter_install += delegate(bool is_install, ECR ec, object user_param)
			{
				this.IsIISFilter = is_install;
			};
			web.is_iis_filter_install_end += delegate(ECR d, object e)
			{
				//回掉方法
				callBack();
			};
			//检查IIS网站接口安全防护模块是否安装之前先获取IIS版本.
			this.IISVersion = string.Empty;
			// The version reply is stored as received; an empty string from the server has the
			// same effect as no reply.
			web.get_iis_version += delegate(string ver, ECR ec, object user_param)
			{
				this.IISVersion = ver;
			};
			// Second step: with no version the chain ends here. Otherwise the filter check is
			// started, and its end event calls the completion action instead, so the action fires
			// once either way.
			web.get_iis_version_end += delegate(ECR ec, object user_param)
			{
				//获取IIS版本号失败直接返回回调
				if (string.IsNullOrEmpty(this.IISVersion))
				{
					//回掉方法
					callBack();
				}
				else
				{
					// The filter check runs only once a version is known. A non-empty IISVersion
					// is also the precondition for the IIS operations further down.
					web.call_is_iis_filter_install_async(tmp_server.hids);
				}
			};
			//确认IIS是否安装
			bool is_iis = false;
			// The chain has three steps: installed, then version, then filter. Only this first
			// step is started directly by iis_filter; the other two are started from end handlers.
			ServerBaseInfo tmp_rpc = new ServerBaseInfo();
			tmp_rpc.is_server_installed_iis += delegate(bool exist, ECR ec, object user_param)
			{
				// The captured local carries the data event's answer over to the end handler of
				// the same request.
				is_iis = exist;
			};
			tmp_rpc.is_server_installed_iis_end += delegate(ECR ec, object user_param)
			{
				//如果IIS已安装则获取IIS版本.
				if ((bool)ec && is_iis)
				{
					// Requires both a successful result code, via the ECR's bool conversion, and a
					// true installed answer. The Apache, Nginx and Tengine chains check only the
					// answer.
					web.call_get_iis_version_async(tmp_server.hids);
				}
				else
				{
					//回掉方法
					callBack();
				}
			};
			//执行查询操作
			tmp_rpc.call_is_server_installed_iis_async(tmp_server.hids);
		}
		#endregion
		#region Apache网站防护模块是否安装
		/// <summary>
		/// Apache网站防护模块是否安装
		/// </summary>
		private bool? isApacheFilter = null;
		/// <summary>
		/// Apache网站防护模块是否安装
		/// </summary>
		public bool? IsApacheFilter
		{
			get
			{
				return this.isApacheFilter;
			}
			private set
			{
				if (this.isApacheFilter != value)
				{
					this.isApacheFilter = value;
					// Raised only on a real change, so resetting to false on a reload where it was
					// already false is silent.
					this.RaisePropertyChanged("IsApacheFilter");
				}
			}
		}
		/// <summary>
		/// Apache版本
		/// </summary>
		private string apacheVersion;
		/// <summary>
		/// Apache版本
		/// </summary>
		public string ApacheVersion
		{
			get
			{
				return this.apacheVersion;
			}
			private set
			{
				if (this.apacheVersion != value)
				{
					this.apacheVersion = value;
					this.RaisePropertyChanged("ApacheVersion");
				}
			}
		}
		/// <summary>
		/// Apache网站防护模块是否安装
		/// </summary>
		/// <param name="tmp_server">服务器实例</param>
		/// <param name="callBack">回调</param>
		private void apache_filter(MachineInfo tmp_server, Action callBack)
		{
			// Apache starts at false, not null, so a chain that ends before the filter check
			// leaves it reading as not installed.
			this.IsApacheFilter = false;
			this.ApacheVersion = string.Empty;
			//Web网站管理器
			WebServerManager web = new WebServerManager();
			web.is_apache_filter_install += delegate(bool is_install, ECR ec, object user_param)
			{
				this.IsApacheFilter = is_install;
			};
			web.is_apache_filter_install_end += delegate(ECR d, object e)
			{
				//回掉方法
				callBack();
			};
			//检查Apache网站防护模块是否安装之前先获取Apache版本.
			web.get_apache_version += delegate(string ver, ECR ec, object user_param)
			{
				// Placeholder-like replies are discarded. After trimming and lower-casing, an
				// empty value, "v", "apacheversion" or "apachearch" all leave ApacheVersion empty;
				// for example " ApacheArch " becomes "apachearch" and is rejected. Any other reply
				// is stored exactly as received, without the trim.
				if (string.IsNullOrEmpty(ver) || ver.Trim().ToLower() == "v" || ver.Trim().ToLower() == "apacheVersion".ToLower() || ver.Trim().ToLower() == "apacheArch".ToLower())
				{
					this.ApacheVersion = string.Empty;
				}
				else
				{
					this.ApacheVersion = ver;
				}
			};
			// An empty ApacheVersion at this point ends the chain with IsApacheFilter still false;
			// this covers both a missing reply and a rejected placeholder.
			web.get_apache_version_end += delegate(ECR ec, object user_param)
			{
				//获取Apache版本号失败直接返回回调(已经默认设置了FALSE)
				if (string.IsNullOrEmpty(this.ApacheVersion))
				{
					//回掉方法
					callBack();
				}
				else
				{
					web.call_is_apache_filter_install_async(tmp_server.hids);
				}
			};
			//确认Apache是否安装
			bool is_apache = false;
			ServerBaseInfo tmp_rpc = new ServerBaseInfo();
			tmp_rpc.is_server_installed_apache += delegate(bool exist, ECR ec, object user_param)
			{
				is_apache = exist;
			};
			tmp_rpc.is_server_installed_apache_end += delegate(ECR ec, object user_param)
			{
				//如果Apache已安装则获取Apache版本.
				if (is_apache)
				{
					// Only the installed answer decides this branch; the result code of the
					// installed query is not checked.
					web.call_get_apache_version_async(tmp_server.hids);
				}
				else
				{
					//回掉方法
					callBack();
				}
			};
			//执行查询操作
			tmp_rpc.call_is_server_installed_apache_async(tmp_server.hids);
		}
		#endregion
		#region Nginx网站防护模块是否安装
		/// <summary>
		/// Nginx网站防护模块是否安装
		/// </summary>
		private bool? isNginxFilter = null;
		/// <summary>
		/// Nginx网站防护模块是否安装
		/// </summary>
		public bool? IsNginxFilter
		{
			get
			{
				return this.isNginxFilter;
			}
			private set
			{
				if (this.isNginxFilter != value)
				{
					this.isNginxFilter = value;
					this.RaisePropertyChanged("IsNginxFilter");
				}
			}
		}
		/// <summary>
		/// Nginx版本
		/// </summary>
		private string nginxVersion;
		/// <summary>
		/// Nginx版本
		/// </summary>
		public string NginxVersion
		{
			get
			{
				return this.nginxVersion;
			}
			private set
			{
				if (this.nginxVersion != value)
				{
					this.nginxVersion = value;
					this.RaisePropertyChanged("NginxVersion");
				}
			}
		}
		/// <summary>
		/// Nginx网站防护模块是否安装
		/// </summary>
		/// <param name="tmp_server">服务器实例</param>
		/// <param name="callBack">回调</param>
		private void nginx_filter(MachineInfo tmp_server, Action callBack)
		{
			// Same three-step chain as Apache: installed, version, filter, with the flag starting
			// at false.
			this.IsNginxFilter = false;
			this.NginxVersion = string.Empty;
			//Web网站管理器
			WebServerManager web = new WebServerManager();
			web.is_nginx_filter_install += delegate(bool is_install, ECR ec, object user_param)
			{
				this.IsNginxFilter = is_install;
			};
			web.is_nginx_filter_install_end += delegate(ECR d, object e)
			{
				//回掉方法
				callBack();
			};
			//检查Nginx网站防护模块是否安装之前先获取Nginx版本
			web.get_nginx_version += delegate(string ver, ECR ec, object user_param)
			{
				// Unlike Apache, the version is stored unfiltered, so any non-empty reply enables
				// the filter check and the Nginx operations.
				this.NginxVersion = ver;
			};
			web.get_nginx_version_end += delegate(ECR ec, object user_param)
			{
				//获取Nginx版本号失败直接返回回调(已经默认设置了FALSE)
				if (string.IsNullOrEmpty(this.NginxVersion))
				{
					//回掉方法
					callBack();
				}
				else
				{
					// This end handler replaces the version step's direct callback, keeping the
					// completion count at one for this chain.
					web.call_is_nginx_filter_install_async(tmp_server.hids);
				}
			};
			//确认Nginx是否安装
			bool is_nginx = false;
			ServerBaseInfo tmp_rpc = new ServerBaseInfo();
			tmp_rpc.is_server_installed_nginx += delegate(bool exist, ECR ec, object user_param)
			{
				is_nginx = exist;
			};
			tmp_rpc.is_server_installed_nginx_end += delegate(ECR ec, object user_param)
			{
				//如果Nginx已安装则获取Nginx版本.
				if (is_nginx)
				{
					web.call_get_nginx_version_async(tmp_server.hids);
				}
				else
				{
					//回掉方法
					callBack();
				}
			};
			//执行查询操作
			tmp_rpc.call_is_server_installed_nginx_async(tmp_server.hids);
		}
		#endregion
		#region Tengine网站防护模块是否安装
		/// <summary>
		/// Tengine网站防护模块是否安装
		/// </summary>
		private bool? isTengineFilter = null;
		/// <summary>
		/// Tengine网站防护模块是否安装
		/// </summary>
		public bool? IsTengineFilter
		{
			get
			{
				return this.isTengineFilter;
			}
			private set
			{
				if (this.isTengineFilter != value)
				{
					this.isTengineFilter = value;
					this.RaisePropertyChanged("IsTengineFilter");
				}
			}
		}
		/// <summary>
		/// Tengine版本
		/// </summary>
		private string tengineVersion;
		/// <summary>
		/// Tengine版本
		/// </summary>
		public string TengineVersion
		{
			get
			{
				return this.tengineVersion;
			}
			private set
			{
				if (this.tengineVersion != value)
				{
					this.tengineVersion = value;
					this.RaisePropertyChanged("TengineVersion");
				}
			}
		}
		/// <summary>
		/// Tengine网站防护模块是否安装
		/// </summary>
		/// <param name="tmp_server">服务器实例</param>
		/// <param name="callBack">回调</param>
		private void tengine_filter(MachineInfo tmp_server, Action callBack)
		{
			// Same three-step chain as Nginx, starting from false with an empty version.
			this.IsTengineFilter = false;
			this.TengineVersion = string.Empty;
			//Web网站管理器
			WebServerManager web = new WebServerManager();
			web.is_tengine_filter_install += delegate(bool is_install, ECR ec, object user_param)
			{
				this.IsTengineFilter = is_install;
			};
			web.is_tengine_filter_install_end += delegate(ECR d, object e)
			{
				//回掉方法
				callBack();
			};
			//检查Tengine网站防护模块是否安装之前先获取Tengine版本
			web.get_tengine_version += delegate(string ver, ECR ec, object user_param)
			{
				// Stored unfiltered; any non-empty string counts as a known Tengine version.
				this.TengineVersion = ver;
			};
			web.get_tengine_version_end += delegate(ECR ec, object user_param)
			{
				//获取Tengine版本号失败直接返回回调(已经默认设置了FALSE)
				if (string.IsNullOrEmpty(this.TengineVersion))
				{
					//回掉方法
					callBack();
				}
				else
				{
					// The Tengine filter check runs only after a non-empty version, matching the
					// precondition of the Tengine operations.
					web.call_is_tengine_filter_install_async(tmp_server.hids);
				}
			};
			//确认Tengine是否安装
			bool is_tengine = false;
			ServerBaseInfo tmp_rpc = new ServerBaseInfo();
			tmp_rpc.is_server_installed_tengine += delegate(bool exist, ECR ec, object user_param)
			{
				is_tengine = exist;
			};
			tmp_rpc.is_server_installed_tengine_end += delegate(ECR ec, object user_param)
			{
				//如果Tengine已安装则获取Tengine版本.
				if (is_tengine)
				{
					web.call_get_tengine_version_async(tmp_server.hids);
				}
				else
				{
					//回掉方法
					callBack();
				}
			};
			//执行查询操作
			tmp_rpc.call_is_server_installed_tengine_async(tmp_server.hids);
		}
		#endregion
		#region Other网站防护模块是否安装
		/// <summary>
		/// Other网站防护模块是否安装
		/// </summary>
		private bool? isOtherFilter = null;
		/// <summary>
		/// Other网站防护模块是否安装
		/// </summary>
		public bool? IsOtherFilter
		{
			get
			{
				return this.isOtherFilter;
			}
			private set
			{
				if (this.isOtherFilter != value)
				{
					this.isOtherFilter = value;
					this.RaisePropertyChanged("IsOtherFilter");
				}
			}
		}
		/// <summary>
		/// Other名称
		/// </summary>
		private string otherName;
		/// <summary>
		/// Other名称
		/// </summary>
		public string OtherName
		{
			get
			{
				return this.otherName;
			}
			private set
			{
				if (this.otherName != value)
				{
					this.otherName = value;
					this.RaisePropertyChanged("OtherName");
				}
			}
		}
		/// <summary>
		/// Other网站防护模块是否安装
		/// </summary>
		/// <param name="tmp_server">服务器实例</param>
		/// <param name="callBack">回调</param>
		private void other_filter(MachineInfo tmp_server, Action callBack)
		{
			// Other has no version step: a single installed query returns both a flag and a name.
			this.IsOtherFilter = false;
			this.OtherName = string.Empty;
			//Web网站管理器
			WebServerManager web = new WebServerManager();
			web.is_other_filter_install += delegate(bool is_install, ECR ec, object user_param)
			{
				this.IsOtherFilter = is_install;
			};
			web.is_other_filter_install_end += delegate(ECR d, object e)
			{
				//回掉方法
				callBack();
			};
			//检查Other网站防护模块是否安装之前先获取Other名称
			bool is_other = false;
			string tmp_name = string.Empty;
			ServerBaseInfo tmp_rpc = new ServerBaseInfo();
			// The data handler stores both values in locals for the end handler; the name is not
			// published yet.
			tmp_rpc.is_server_installed_other += delegate(bool exist, string name, ECR ec, object user_param)
			{
				is_other = exist;
				tmp_name = name;
			};
			tmp_rpc.is_server_installed_other_end += delegate(ECR ec, object user_param)
			{
				//Other未安装直接返回回调(已经默认设置了FALSE)
				if (!is_other)
				{
					//回掉方法
					callBack();
				}
				else
				{
					// The name is published only when the server reports the module's host as
					// installed, and before the filter check starts, so OtherName stays empty
					// whenever the chain ends early.
					this.OtherName = tmp_name;
					web.call_is_other_filter_install_async(tmp_server.hids);
				}
			};
			//执行查询操作
			tmp_rpc.call_is_server_installed_other_async(tmp_server.hids);
		}
		#endregion
		#region IIS操作
		/// <summary>
		/// 安装IIS模块
		/// </summary>
		/// <param name="callBack">回调</param>
		public void InstallIIS(Action<JResult> callBack = null)
		{
			JResult tmp_result = new JResult();
			tmp_result.Result = false;
			// IISVersion is empty until a load found IIS with a version, so a call made before
			// AsyncLoaded has completed returns Result false with this message and sends nothing.
			// Here the callback runs synchronously on the caller's thread, unlike on the RPC path
			// below.
			if (string.IsNullOrEmpty(this.IISVersion))
			{
				if (callBack != null)
				{
					tmp_result.Message = "IIS未安装.";
					callBack(tmp_result);
				}
				return;
			}
			//服务器机器ID
			MachineInfo tmp_server = CommonResource.GetServer(this.machineId);
			WebServerManager web = new WebServerManager();
			// The end reply is passed to the dispatcher, so the property change and the callback
			// both happen on the UI thread.
			web.install_iis_module_end += delegate(ECR ec, object user_param)
			{
				Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					//如果全部成功，手动设置一个True.以免服务器响应不及时.
					if ((bool)ec)
					{
						// On success the flag is set locally rather than queried again, so the
						// view updates without waiting for the server's state; a failure leaves
						// the flag unchanged.
						this.IsIISFilter = true;
					}
					if (callBack != null)
					{
						// Result mirrors the ECR's bool conversion and Message its Desc() text,
						// for success and failure alike.
						tmp_result.Result = (bool)ec;
						tmp_result.Message = ec.Desc();
						callBack(tmp_result);
					}
				}));
			};
			// Each operation creates its own WebServerManager, so the handler attached above
			// belongs to this request's instance only.
			web.call_install_iis_module_async(tmp_server.hids);
		}
		/// <summary>
		/// 卸载IIS模块
		/// </summary>
		/// <param name="callBack">回调</param>
		public void UnInstallIIS(Action<JResult> callBack = null)
		{
			JResult tmp_result = new JResult();
			tmp_result.Result = false;
			// Uninstall has the same precondition as install: a known IIS version from a completed
			// load.
			if (string.IsNullOrEmpty(this.IISVersion))
			{
				if (callBack != null)
				{
					tmp_result.Message = "IIS未安装";
					callBack(tmp_result);
				}
				return;
			}
			//服务器机器ID
			MachineInfo tmp_server = CommonResource.GetServer(this.machineId);
			WebServerManager web = new WebServerManager();
			web.uinstall_iis_module_end += delegate(ECR ec, object user_param)
			{
				Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					//如果全部成功，手动设置一个False.以免服务器响应不及时.
					if ((bool)ec)
					{
						// Cleared only on success; after a failed uninstall the last known state
						// is kept.
						this.IsIISFilter = false;
					}
					if (callBack != null)
					{
						tmp_result.Result = (bool)ec;
						tmp_result.Message = ec.Desc();
						callBack(tmp_result);
					}
				}));
			};
			web.call_uinstall_iis_module_async(tmp_server.hids);
		}
		/// <summary>
		/// 重新初始化IIS模块
		/// </summary>
		/// <param name="callBack">回调</param>
		public void ResetIIS(Action<JResult> callBack = null)
		{
			JResult tmp_result = new JResult();
			tmp_result.Result = false;
			// Restart changes no flag; only the callback learns the outcome.
			if (string.IsNullOrEmpty(this.IISVersion))
			{
				if (callBack != null)
				{
					tmp_result.Message = "IIS未安装.";
					callBack(tmp_result);
				}
				return;
			}
			//服务器机器ID
			MachineInfo tmp_server = CommonResource.GetServer(this.machineId);
			WebServerManager web = new WebServerManager();
			web.restart_iis_server_end += delegate(ECR ec, object user_param)
			{
				Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					if (callBack != null)
					{
						tmp_result.Result = (bool)ec;
						tmp_result.Message = ec.Desc();
						callBack(tmp_result);
					}
				}));
			};
			web.call_restart_iis_server_async(tmp_server.hids);
		}
		#endregion
		#region Apache操作
		/// <summary>
		/// 安装Apache模块
		/// </summary>
		/// <param name="callBack">回调</param>
		public void InstallApache(Action<JResult> callBack = null)
		{
			JResult tmp_result = new JResult();
			tmp_result.Result = false;
			// ApacheVersion is non-empty only after a load passed the placeholder filter, so a
			// rejected version also blocks this operation.
			if (string.IsNullOrEmpty(this.ApacheVersion))
			{
				if (callBack != null)
				{
					tmp_result.Message = "Apache未安装.";
					callBack(tmp_result);
				}
				return;
			}
			//服务器机器ID
			MachineInfo tmp_server = CommonResource.GetServer(this.machineId);
			WebServerManager web = new WebServerManager();
			web.install_apache_module_end += delegate(ECR ec, object user_param)
			{
				Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					//如果全部成功，手动设置一个True.以免服务器响应不及时.
					if ((bool)ec)
					{
						// Set optimistically on success so the view does not wait for a fresh
						// query.
						this.IsApacheFilter = true;
					}
					if (callBack != null)
					{
						tmp_result.Result = (bool)ec;
						tmp_result.Message = ec.Desc();
						callBack(tmp_result);
					}
				}));
			};
			web.call_install_apache_module_async(tmp_server.hids);
		}
		/// <summary>
		/// 卸载Apache模块
		/// </summary>
		/// <param name="callBack">回调</param>
		public void UnInstallApache(Action<JResult> callBack = null)
		{
			JResult tmp_result = new JResult();
			tmp_result.Result = false;
			if (string.IsNullOrEmpty(this.ApacheVersion))
			{
				if (callBack != null)
				{
					tmp_result.Message = "Apache未安装.";
					callBack(tmp_result);
				}
				return;
			}
			//服务器机器ID
			MachineInfo tmp_server = CommonResource.GetServer(this.machineId);
			WebServerManager web = new WebServerManager();
			web.uninstall_apache_module_end += delegate(ECR ec, object user_param)
			{
				Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					//如果全部成功，手动设置一个False.以免服务器响应不及时.
					if ((bool)ec)
					{
						// Cleared on success only, mirroring the install path.
						this.IsApacheFilter = false;
					}
					if (callBack != null)
					{
						tmp_result.Result = (bool)ec;
						tmp_result.Message = ec.Desc();
						callBack(tmp_result);
					}
				}));
			};
			web.call_uninstall_apache_module_async(tmp_server.hids);
		}
		/// <summary>
		/// 重新初始化Apache模块
		/// </summary>
		/// <param name="callBack">回调</param>
		public void ResetApache(Action<JResult> callBack = null)
		{
			JResult tmp_result = new JResult();
			tmp_result.Result = false;
			if (string.IsNullOrEmpty(this.ApacheVersion))
			{
				if (callBack != null)
				{
					tmp_result.Message = "Apache未安装.";
					callBack(tmp_result);
				}
				return;
			}
			//服务器机器ID
			MachineInfo tmp_server = CommonResource.GetServer(this.machineId);
			WebServerManager web = new WebServerManager();
			web.restart_apache_server_end += delegate(ECR ec, object user_param)
			{
				Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					if (callBack != null)
					{
						// Restarting Apache leaves IsApacheFilter untouched; the result goes to
						// the callback alone.
						tmp_result.Result = (bool)ec;
						tmp_result.Message = ec.Desc();
						callBack(tmp_result);
					}
				}));
			};
			web.call_restart_apache_server_async(tmp_server.hids);
		}
		#endregion
		#region Nginx操作
		/// <summary>
		/// 安装Nginx模块
		/// </summary>
		/// <param name="callBack">回调</param>
		public void InstallNginx(Action<JResult> callBack = null)
		{
			JResult tmp_result = new JResult();
			tmp_result.Result = false;
			// NginxVersion is set from the unfiltered reply, so any non-empty version a load
			// received passes this guard.
			if (string.IsNullOrEmpty(this.NginxVersion))
			{
				if (callBack != null)
				{
					tmp_result.Message = "Nginx未安装.";
					callBack(tmp_result);
				}
				return;
			}
			//服务器机器ID
			MachineInfo tmp_server = CommonResource.GetServer(this.machineId);
			WebServerManager web = new WebServerManager();
			web.install_nginx_module_end += delegate(ECR ec, object user_param)
			{
				Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					//如果全部成功，手动设置一个True.以免服务器响应不及时.
					if ((bool)ec)
					{
						// Set on success only; a failed install keeps the previous value.
						this.IsNginxFilter = true;
					}
					if (callBack != null)
					{
						tmp_result.Result = (bool)ec;
						tmp_result.Message = ec.Desc();
						callBack(tmp_result);
					}
				}));
			};
			web.call_install_nginx_module_async(tmp_server.hids);
		}
		/// <summary>
		/// 卸载Nginx模块
		/// </summary>
		/// <param name="callBack">回调</param>
		public void UnInstallNginx(Action<JResult> callBack = null)
		{
			JResult tmp_result = new JResult();
			tmp_result.Result = false;
			if (string.IsNullOrEmpty(this.NginxVersion))
			{
				if (callBack != null)
				{
					tmp_result.Message = "Nginx未安装.";
					callBack(tmp_result);
				}
				return;
			}
			//服务器机器ID
			MachineInfo tmp_server = CommonResource.GetServer(this.machineId);
			WebServerManager web = new WebServerManager();
			web.uninstall_nginx_module_end += delegate(ECR ec, object user_param)
			{
				Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					//如果全部成功，手动设置一个False.以免服务器响应不及时.
					if ((bool)ec)
					{
						// Cleared on success only; Result and Message come from the same ECR in
						// either case.
						this.IsNginxFilter = false;
					}
					if (callBack != null)
					{
						tmp_result.Result = (bool)ec;
						tmp_result.Message = ec.Desc();
						callBack(tmp_result);
					}
				}));
			};
			web.call_uninstall_nginx_module_async(tmp_server.hids);
		}
		/// <summary>
		/// 重新初始化Nginx模块
		/// </summary>
		/// <param name="callBack">回调</param>
		public void ResetNginx(Action<JResult> callBack = null)
		{
			JResult tmp_result = new JResult();
			tmp_result.Result = false;
			if (string.IsNullOrEmpty(this.NginxVersion))
			{
				if (callBack != null)
				{
					tmp_result.Message = "Nginx未安装.";
					callBack(tmp_result);
				}
				return;
			}
			//服务器机器ID
			MachineInfo tmp_server = CommonResource.GetServer(this.machineId);
			WebServerManager web = new WebServerManager();
			web.restart_nginx_server_end += delegate(ECR ec, object user_param)
			{
				Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					if (callBack != null)
					{
						// No flag changes after a restart; the callback alone reports the outcome.
						tmp_result.Result = (bool)ec;
						tmp_result.Message = ec.Desc();
						callBack(tmp_result);
					}
				}));
			};
			web.call_restart_nginx_server_async(tmp_server.hids);
		}
		/// <summary>
		/// 重新加载Nginx插件模块
		/// </summary>
		/// <param name="callBack">回调</param>
		public void ReloadNginxPlugin(Action<JResult> callBack = null)
		{
			JResult tmp_result = new JResult();
			tmp_result.Result = false;
			if (string.IsNullOrEmpty(this.NginxVersion))
			{
				if (callBack != null)
				{
					tmp_result.Message = "Nginx未安装.";
					callBack(tmp_result);
				}
				return;
			}
			//服务器机器ID
			MachineInfo tmp_server = CommonResource.GetServer(this.machineId);
			// Starts false, so if the data event never fires, Result stays false.
			bool tmp_flag = false;
			WebServerManager web = new WebServerManager();
			web.reload_nginx_plugin += delegate(bool is_success, ECR ec, object user_param)
			{
				// Captured so that the end handler can report the server's own success value.
				tmp_flag = is_success;
			};
			web.reload_nginx_plugin_end += delegate(ECR ec, object user_param)
			{
				Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					if (callBack != null)
					{
						// Result comes from the is_success data value, not from the ECR, while
						// Message still carries ec.Desc(). The two can therefore disagree, for
						// example Result false alongside a success description.
						tmp_result.Result = tmp_flag;
						tmp_result.Message = ec.Desc();
						callBack(tmp_result);
					}
				}));
			};
			web.call_reload_nginx_plugin_async(tmp_server.hids);
		}
		#endregion
		#region Tengine操作
		/// <summary>
		/// 安装Tengine模块
		/// </summary>
		/// <param name="callBack">回调</param>
		public void InstallTengine(Action<JResult> callBack = null)
		{
			JResult tmp_result = new JResult();
			tmp_result.Result = false;
			// Requires a Tengine version recorded by a load, like the other Tengine operations.
			if (string.IsNullOrEmpty(this.TengineVersion))
			{
				if (callBack != null)
				{
					tmp_result.Message = "Tengine未安装.";
					callBack(tmp_result);
				}
				return;
			}
			//服务器机器ID
			MachineInfo tmp_server = CommonResource.GetServer(this.machineId);
			WebServerManager web = new WebServerManager();
			web.install_tengine_module_end += delegate(ECR ec, object user_param)
			{
				Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					//如果全部成功，手动设置一个True.以免服务器响应不及时.
					if ((bool)ec)
					{
						// Set on success so that bound views update at once.
						this.IsTengineFilter = true;
					}
					if (callBack != null)
					{
						tmp_result.Result = (bool)ec;
						tmp_result.Message = ec.Desc();
						callBack(tmp_result);
					}
				}));
			};
			web.call_install_tengine_module_async(tmp_server.hids);
		}
		/// <summary>
		/// 卸载Tengine模块
		/// </summary>
		/// <param name="callBack">回调</param>
		public void UnInstallTengine(Action<JResult> callBack = null)
		{
			JResult tmp_result = new JResult();
			tmp_result.Result = false;
			if (string.IsNullOrEmpty(this.TengineVersion))
			{
				if (callBack != null)
				{
					tmp_result.Message = "Tengine未安装.";
					callBack(tmp_result);
				}
				return;
			}
			//服务器机器ID
			MachineInfo tmp_server = CommonResource.GetServer(this.machineId);
			WebServerManager web = new WebServerManager();
			web.uninstall_tengine_module_end += delegate(ECR ec, object user_param)
			{
				Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					//如果全部成功，手动设置一个False.以免服务器响应不及时.
					if ((bool)ec)
					{
						// Cleared on success only.
						this.IsTengineFilter = false;
					}
					if (callBack != null)
					{
						tmp_result.Result = (bool)ec;
						tmp_result.Message = ec.Desc();
						callBack(tmp_result);
					}
				}));
			};
			web.call_uninstall_tengine_module_async(tmp_server.hids);
		}
		/// <summary>
		/// 重新初始化Tengine模块
		/// </summary>
		/// <param name="callBack">回调</param>
		public void ResetTengine(Action<JResult> callBack = null)
		{
			JResult tmp_result = new JResult();
			tmp_result.Result = false;
			if (string.IsNullOrEmpty(this.TengineVersion))
			{
				if (callBack != null)
				{
					tmp_result.Message = "Tengine未安装.";
					callBack(tmp_result);
				}
				return;
			}
			//服务器机器ID
			MachineInfo tmp_server = CommonResource.GetServer(this.machineId);
			WebServerManager web = new WebServerManager();
			web.restart_tengine_server_end += delegate(ECR ec, object user_param)
			{
				Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					if (callBack != null)
					{
						// Restart reports through the callback and leaves IsTengineFilter as it
						// was.
						tmp_result.Result = (bool)ec;
						tmp_result.Message = ec.Desc();
						callBack(tmp_result);
					}
				}));
			};
			web.call_restart_tengine_server_async(tmp_server.hids);
		}
		#endregion
		#region Other操作
		/// <summary>
		/// 安装Other模块
		/// </summary>
		/// <param name="callBack">回调</param>
		public void InstallOther(Action<JResult> callBack = null)
		{
			// The Other operations check no precondition: no version or name is required, so the
			// request is sent even before any load.
			JResult tmp_result = new JResult();
			tmp_result.Result = false;
			//服务器机器ID
			MachineInfo tmp_server = CommonResource.GetServer(this.machineId);
			WebServerManager web = new WebServerManager();
			web.install_other_module_end += delegate(ECR ec, object user_param)
			{
				Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					//如果全部成功，手动设置一个True.以免服务器响应不及时.
					if ((bool)ec)
					{
						// Set on success only, as with the other servers.
						this.IsOtherFilter = true;
					}
					if (callBack != null)
					{
						tmp_result.Result = (bool)ec;
						tmp_result.Message = ec.Desc();
						callBack(tmp_result);
					}
				}));
			};
			web.call_install_other_module_async(tmp_server.hids);
		}
		/// <summary>
		/// 卸载Other模块
		/// </summary>
		/// <param name="callBack">回调</param>
		public void UnInstallOther(Action<JResult> callBack = null)
		{
			JResult tmp_result = new JResult();
			tmp_result.Result = false;
			//服务器机器ID
			MachineInfo tmp_server = CommonResource.GetServer(this.machineId);
			WebServerManager web = new WebServerManager();
			web.uninstall_other_module_end += delegate(ECR ec, object user_param)
			{
				Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					//如果全部成功，手动设置一个False.以免服务器响应不及时.
					if ((bool)ec)
					{
						// Cleared on success only.
						this.IsOtherFilter = false;
					}
					if (callBack != null)
					{
						tmp_result.Result = (bool)ec;
						tmp_result.Message = ec.Desc();
						callBack(tmp_result);
					}
				}));
			};
			web.call_uninstall_other_module_async(tmp_server.hids);
		}
		/// <summary>
		/// 重新初始化Other模块
		/// </summary>
		/// <param name="callBack">回调</param>
		public void ResetOther(Action<JResult> callBack = null)
		{
			JResult tmp_result = new JResult();
			tmp_result.Result = false;
			//服务器机器ID
			MachineInfo tmp_server = CommonResource.GetServer(this.machineId);
			WebServerManager web = new WebServerManager();
			web.restart_other_server_end += delegate(ECR ec, object user_param)
			{
				Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					if (callBack != null)
					{
						tmp_result.Result = (bool)ec;
						tmp_result.Message = ec.Desc();
						callBack(tmp_result);
					}
				}));
			};
			// The restart is sent with the hids of the server currently resolved for machineId.
			web.call_restart_other_server_async(tmp_server.hids);
		}
		#endregion
		#region 整机操作
		/// <summary>
		/// 重启服务器
		/// </summary>
		/// <param name="callBack">回调</param>
		public void ResetSystem(Action<JResult> callBack = null)
		{
			JResult tmp_result = new JResult();
			tmp_result.Result = false;
			//服务器机器ID
			MachineInfo tmp_server = CommonResource.GetServer(this.machineId);
			// Unlike the module operations, this checks that the server still resolves, and
			// reports "server not found" otherwise.
			if (tmp_server == null)
			{
				if (callBack != null)
				{
					tmp_result.Message = "服务器未找到.";
					callBack(tmp_result);
				}
				return;
			}
			// The restart goes through ServerBaseInfo, not WebServerManager, and also passes the
			// server's session.
			ServerBaseInfo serverBaseInfoPublic = new ServerBaseInfo();
			serverBaseInfoPublic.restart_computer_end += delegate(ECR ec, object user_param)
			{
				Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					//如果重启成功，发送服务器重启的消息.
					if ((bool)ec)
					{
						// The restart notification is sent only on success and only for main
						// window types 2 and 3. Subscribers registered with the CloudServerRestart
						// token receive user_param both as the message content and, through
						// ToString(), as its text. The callback still runs in every case.
						if (CommonResource.MainWindowType == 2 || CommonResource.MainWindowType == 3)
						{
							//发一个服务器重启成功的消息.
							Messenger.Default.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage(this, user_param, user_param.ToString()), eNotifyType.CloudServerRestart.ToString());
						}
					}
					if (callBack != null)
					{
						tmp_result.Result = (bool)ec;
						tmp_result.Message = ec.Desc();
						callBack(tmp_result);
					}
				}));
			};
			// Only the end event is handled; the user_param it delivers is what the restart
			// notification forwards.
			serverBaseInfoPublic.call_restart_computer(tmp_server.hids, true, false, tmp_server.session);
		}
		#endregion

		/// <summary>
		/// 移除机器
		/// </summary>
		/// <param name="machineId"></param>
		public static void Remove(string machineId = "")
		{
			// With nothing cached there is nothing to remove.
			if (CacheInstance == null || CacheInstance.Count == 0)
			{
				return;
			}
			if (string.IsNullOrEmpty(machineId))
			{
				// An empty or omitted id, which is the default, clears every cached instance.
				CacheInstance.Clear();
				return;
			}
			// Removes the instance with this id, plus any cached entry whose id is empty; for
			// example, Remove("B") on cached ids "A" and "B" leaves only "A". A later
			// CreateInstance for "B" then builds a fresh instance that needs a new AsyncLoaded.
			CacheInstance.RemoveAll(A => string.IsNullOrEmpty(A.machineId) || A.machineId == machineId);
		}
	}
}
