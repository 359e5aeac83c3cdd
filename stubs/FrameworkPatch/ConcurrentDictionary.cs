// Stand-in for FrameworkPatch.Collections.Concurrent (the vendor's .NET 2.0 back-port is not available): hands on to System.Collections.Concurrent.
namespace FrameworkPatch.Collections.Concurrent
{
    public class ConcurrentDictionary<TKey, TValue> : System.Collections.Concurrent.ConcurrentDictionary<TKey, TValue>
    {
    }
}
