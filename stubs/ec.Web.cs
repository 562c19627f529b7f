// Stand-in for the agent RPC library's error constants (ec.*): the agent's refusal codes named by
// anti-tamper (RenteVan.Web.AntiTamper). Not the real library; see README.md (stubs/).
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
                    public static readonly ECR ERR_SERVER_INH_EXT = Define(700, "the server does not have this protection extension");
                }
            }
        }
    }
}
