// Stand-in for the agent RPC library's error constants (ec.*). Each module's stand-in adds its
// nested classes in its own partial file. Not the real library; see README.md (stubs/).
using System.Collections.Generic;

public static partial class ec
{
    internal static readonly Dictionary<uint, string> Texts = new Dictionary<uint, string>();

    /// <summary>Registers an error code with the text ECR.Desc() gives for it.</summary>
    internal static ECR Define(uint code, string text)
    {
        Texts[code] = text;
        return new ECR(code);
    }

    public static readonly ECR S_OK = Define(ECR.OK, "success");
    public static readonly ECR E_FAILED = Define(1, "operation failed");
    public static readonly ECR E_LOGIN_FAILED = Define(2, "user name or password is wrong");
    public static readonly ECR E_NOT_FOUND = Define(3, "item not found");
    public static readonly ECR E_EXISTS = Define(4, "item already exists");
    public static readonly ECR E_INVALID_ARG = Define(5, "invalid argument");

    public static partial class T_M_SERVER_AGENT
    {
    }
}
