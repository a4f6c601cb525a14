// A plain stand-in for TextMeshPro (Unity.TextMeshPro): a text is a graphic that holds no text here.
using UnityEngine.UI;

namespace TMPro;

public class TMP_Text : Graphic
{
}
