// Stand-in for the Unity engine, which can't be had here: only the members that the example script
// calls, with plain bodies, so that scripts written against the engine compile.
namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        public static Object Instantiate(Object original)
        {
            return new Object { name = original.name + "(Clone)" };
        }
    }

    public static class Resources
    {
        public static Object Load(string path)
        {
            return new Object { name = path };
        }
    }

    public static class Application
    {
        public static void CaptureScreenshot(string filename)
        {
        }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }
}
