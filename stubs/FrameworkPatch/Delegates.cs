// Stand-in for FrameworkPatch.Delegates (the vendor's .NET 2.0 back-port is not available): the parameterless Action.
namespace FrameworkPatch.Delegates
{
    /// <summary>Same as System.Action.</summary>
    public delegate void Action();
}
