// A plain stand-in for the Unity engine's UI input field: it holds the text, it is not Unity.
namespace UnityEngine.UI
{
    public class InputField : Component
    {
        public string text = "";

        public void SetTextWithoutNotify(string _text)
        {
            text = _text;
        }
    }
}
