using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SFQoL
{
	/// <summary>
	/// Small builders for overlay UI made in code: a canvas, rects, text and plain boxes.
	/// </summary>
	internal static class Ui
	{
		// P1 to P4, in the order the game numbers players.
		private static readonly Color[] Players = new Color[] {
			new Color(1f, 0.8f, 0.2f), new Color(0.3f, 0.55f, 1f), new Color(1f, 0.3f, 0.3f), new Color(0.35f, 0.85f, 0.35f) };

		/// <summary>A canvas of its own that survives scene loads, drawn in <paramref name="order"/> among the others.</summary>
		public static Canvas MakeCanvas(string name, int order)
		{
			GameObject go = new GameObject(name, typeof(RectTransform));
			Object.DontDestroyOnLoad(go);
			Canvas canvas = go.AddComponent<Canvas>();
			canvas.renderMode = RenderMode.ScreenSpaceCamera;
			canvas.sortingOrder = order;
			return canvas;
		}

		/// <summary>Keeps the canvas on the scene's camera; a scene load brings a new one.</summary>
		public static void Attach(Canvas canvas)
		{
			if (canvas.worldCamera == null) canvas.worldCamera = Camera.main;
		}

		public static RectTransform Rect(Transform parent, string name)
		{
			GameObject go = new GameObject(name, typeof(RectTransform));
			go.transform.SetParent(parent, false);
			return (RectTransform)go.transform;
		}

		public static TextMeshProUGUI Text(Transform parent, string name, string text, float size, Color colour, TextAlignmentOptions alignment)
		{
			TextMeshProUGUI t = Rect(parent, name).gameObject.AddComponent<TextMeshProUGUI>();
			t.text = text;
			t.fontSize = size;
			t.color = colour;
			t.alignment = alignment;
			t.raycastTarget = false;
			return t;
		}

		/// <summary>Stretches <paramref name="rect"/> over its parent, <paramref name="inset"/> in from each edge.</summary>
		public static void Fill(RectTransform rect, float inset)
		{
			rect.anchorMin = Vector2.zero;
			rect.anchorMax = new Vector2(1f, 1f);
			rect.offsetMin = new Vector2(inset, inset);
			rect.offsetMax = new Vector2(-inset, -inset);
		}

		public static Image Box(Transform parent, string name, Color colour, Vector2 position, Vector2 size, bool raycast)
		{
			Image box = Rect(parent, name).gameObject.AddComponent<Image>();
			box.color = colour;
			box.raycastTarget = raycast;
			box.rectTransform.anchoredPosition = position;
			box.rectTransform.sizeDelta = size;
			return box;
		}

		public static string Colored(string text, Color colour) =>
			string.Format("<color=#{0:X2}{1:X2}{2:X2}>{3}</color>", (int)(colour.r * 255f), (int)(colour.g * 255f), (int)(colour.b * 255f), text);

		public static Color PlayerColor(Controller controller) => Players[controller.playerID % Players.Length];
	}
}
