namespace Stores
{
    // C# only knows a namespace that holds a type, so `using Stores;` needs this placeholder.
    internal static class StoresPlaceholder
    {
    }
}
