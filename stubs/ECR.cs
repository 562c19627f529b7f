// Stand-in for the agent RPC library's result type (ECR): an error code, 0 meaning success.
// Not the real library; see README.md (stubs/).
public sealed class ECR
{
    public const uint OK = 0;

    public uint Code { get; }

    public ECR(uint code)
    {
        Code = code;
    }

    /// <summary>The library's form with a flag (RenteVan.HomePage passes true); the stand-in keeps only the code.</summary>
    public ECR(uint code, bool flag) : this(code) { }

    public bool Succeeded => Code == OK;

    public string Desc()
    {
        string text;
        return ec.Texts.TryGetValue(Code, out text) ? text : "error " + Code;
    }

    public static implicit operator bool(ECR r) => r != null && r.Succeeded;
    public static implicit operator ECR(uint code) => new ECR(code);

    public override bool Equals(object obj)
    {
        return obj is ECR other && other.Code == Code;
    }

    public override int GetHashCode() => (int)Code;

    public override string ToString() => Desc();
}
