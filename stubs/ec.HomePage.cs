// Stand-in for the agent RPC library's error constants that the home page (RenteVan.HomePage) checks: the scan
// service cannot be invoked. Not the real library; see README.md (stubs/).
public static partial class ec
{
    public static partial class T_FWSERVER
    {
        public static partial class M_RPC_S_AGENT
        {
            public static partial class C_RPC_PACK_IMPL
            {
                public static partial class e
                {
                    public static readonly ECR ERR_SCAN_INVOKE = Define(500, "the scan service cannot be invoked");
                }
            }
        }
    }

    public static partial class T_M_SERVER_AGENT
    {
        public static partial class M_SCAN_WEB_SHELL_MODULE
        {
            public static partial class I_SCAN_WEB_SHELL
            {
                public static partial class e
                {
                    public static readonly ECR ERR_SCAN_INVOKE = Define(501, "the web shell scan module cannot be invoked");
                }
            }
        }
    }
}
