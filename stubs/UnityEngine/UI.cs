// Stand-in for the Unity engine: the UI components the scripts use.
namespace UnityEngine.UI
{
	public class Graphic : Behaviour
	{
		public Color color { get; set; } = Color.white;
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
	}

	public class Image : Graphic { }

	public class Text : Graphic
	{
		public string text { get; set; } = "";
	}

	public struct ColorBlock
	{
		public Color disabledColor { get; set; }
	}

	public class Selectable : Behaviour
	{
		public bool interactable { get; set; } = true;
		public ColorBlock colors { get; set; }
	}

	public class Button : Selectable { }

	public class Toggle : Selectable
	{
		public bool isOn { get; set; }
	}

	public class Dropdown : Selectable
	{
		public int value { get; set; }
	}

	public class Scrollbar : Selectable
	{
		/// <summary>
		/// Keeps any value, whereas Unity clamps a Scrollbar value to 0..1.
		/// </summary>
		public float value { get; set; }
		public float size { get; set; }
	}
}
