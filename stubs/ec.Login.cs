// Stand-in for the agent RPC library's login error constants that the login views (RenteVan.Login) check.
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
                    public static readonly ECR E_LOGIN_TOO_MANY = Define(401, "too many failed logins, the account is locked");
                }
            }
        }
    }

    public static partial class T_M_SERVER_AGENT
    {
        public static partial class M_LISTEN_MODULE
        {
            public static partial class C_LOGIN_VERIFY
            {
                public static partial class e
                {
                    public static readonly ECR E_NEED_VERIFY = Define(402, "the second password is needed");
                    public static readonly ECR E_VERIFY_FAIL = Define(403, "the second password is wrong");
                    public static readonly ECR E_VERIFY_RESET = Define(404, "the second password was reset");
                    public static readonly ECR E_IP_ERROR = Define(405, "login from this address is not allowed");
                    public static readonly ECR E_TIME_ERROR = Define(406, "login at this time is not allowed");
                    public static readonly ECR E_OTHER_ERROR = Define(407, "login is restricted");
                }
            }
        }
    }
}
