// Plain stand-in of the Unity engine API for running these scripts without Unity (it renders nothing).
// Namespaces that src/ imports without using a member; each holds one type so that `using` finds it.

namespace UnityEngine.SceneManagement
{
    public static class SceneManager { }
}

namespace UnityEngine.Rendering
{
    public static class GraphicsSettings { }
}
