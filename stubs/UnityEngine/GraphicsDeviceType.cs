// Stand-in for the Unity engine: the graphics device kinds.
namespace UnityEngine.Rendering;

public enum GraphicsDeviceType
{
    Null,
    Direct3D11,
    OpenGLCore,
    Vulkan
}
