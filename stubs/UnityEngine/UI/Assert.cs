// Stand-in for the Unity engine (UnityEngine.Assertions): the namespace is imported, no assertion is called.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
