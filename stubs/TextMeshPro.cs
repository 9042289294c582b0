// Stand-in for TextMeshPro (TMPro): text components that keep their text, colour, size and alignment (nothing is drawn).
using UnityEngine;

namespace TMPro
{
	public enum TextAlignmentOptions { Left, Center, Right }

	public class TMP_Text : MonoBehaviour
	{
		public string text = "";
		public Color color = Color.white;
		public float fontSize = 36;
		public TextAlignmentOptions alignment;
	}

	public class TextMeshProUGUI : TMP_Text { }

	public class TextMeshPro : TMP_Text { }
}
