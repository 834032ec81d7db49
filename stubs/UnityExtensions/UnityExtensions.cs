// Stand-in for UnityExtensions (helper namespace imported by Water.cs): nothing from it is called.
namespace UnityExtensions
{
    public static class UnityExtensionsInfo
    {
    }
}
