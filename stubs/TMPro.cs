// Stand-in for TextMeshPro (TMPro): a text component that only holds its text. Not TextMeshPro's
// code; written from the game's calls.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : Behaviour
    {
        public string text = "";
    }
}
