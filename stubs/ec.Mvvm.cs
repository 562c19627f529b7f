// Stand-in for the agent RPC library's error constants that the shared library (RenteVan.Mvvm) checks.
// Not the real library; see README.md (stubs/).
public static partial class ec
{
    public static partial class T_M_BASE
    {
        public static partial class M_USER_LOGIN
        {
            public static partial class C_USER_LOGIN_I
            {
                public static partial class e
                {
                    /// <summary>Wrong user name or password: the agent's login refusal (same code as E_LOGIN_FAILED).</summary>
                    public static readonly ECR ERROR_LOGIN = E_LOGIN_FAILED;
                }
            }
        }
    }

    public static partial class T_M_SERVER_AGENT
    {
        public static partial class M_IP_BLACKLIST_MANAGER
        {
            public static partial class I_IP_BLACKLIST_MANAGER
            {
                public static readonly ECR E_NO_DRIVE = Define(201, "the IP black list driver is not installed");
            }
        }
    }
}
