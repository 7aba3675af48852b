// Stand-in for the Unity engine's UI module (UnityEngine.UI): the Image and Text that the scripts set.
namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite;
    }

    public class Text : Behaviour
    {
        public string text = "";
    }
}
