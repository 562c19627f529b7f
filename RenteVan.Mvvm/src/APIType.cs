namespace RenteVan.Mvvm
{
    /// <summary>
    /// Names are lowercase so that ToString yields the text exactly; renaming a member changes that
    /// text.
    /// </summary>
    public enum APIType
    {
        client_error_log,             // 记录日志信息
        account_haspermission,        // 判断当前用户是否具有操作机器的权限
        machinegroupandmachine_list,  // 获取带机器信息的机器组列表
        machinegroup_insert,          // 插入机器组
        machinegroup_update,          // 更新机器组
        machinegroup_delete,          // 删除机器组
        machine_move,                 // 移动机器
        machine_register,             // 机器注册
        machine_updatename,           // 修改机器名
        machine_delete,               // 删除机器
        user_wlcountbyhour,           // 按小时统计/web攻击及流量下降
        user_listmhattackmost,        // 主机受攻击最多的列表
        user_wlallcount,              // （客户端）首页统计
        UploadImage,                  // 上传图片（服务端接口）
    }
}
