// The host's part: makes scene 0's objects as the Unity player deserializes a scene (inactive,
// serialized fields set, then activated). It holds no game content: the art is blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Scene0
{
	const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	public static void Build()
	{
		var made = new List<GameObject>();

		// A scene object that DontDestroyOnLoad kept from the last visit is not made twice.
		if (!UnityEngine.Object.FindObjectOfType<StringPool>())
		{
			StringPool strings = Make<StringPool>("StringPool", made);
			var tables = new List<TextAsset>();
			foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Text"), "*.txt"))
				tables.Add(new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) });
			Set(strings, "textAssets", tables);
		}

		UIResources resources = Make<UIResources>("UIResources", made);
		foreach (FieldInfo field in typeof(UIResources).GetFields(Fields))
			if (field.GetValue(resources) == null && !typeof(Component).IsAssignableFrom(field.FieldType))
				field.SetValue(resources, Blank(field.FieldType));
		Set(resources, "slider", SliderPrefab(resources.transform));
		Set(resources, "controlMapper", Make<Rewired.UI.ControlMapper.ControlMapper>("ControlMapper", made));

		if (!UnityEngine.Object.FindObjectOfType<SteamManager>())
			Make<SteamManager>("SteamManager", made);
		Make<Canvas>("Canvas", made).gameObject.AddComponent<RectTransform>();
		Make<EventSystem>("EventSystem", made);
		if (!UnityEngine.Object.FindObjectOfType<GameManager>())
			Make<GameManager>("GameManager", made);

		foreach (GameObject go in made)
			go.SetActive(true);
	}

	static T Make<T>(string name, List<GameObject> made) where T : Component
	{
		var go = new GameObject(name);
		go.SetActive(false);
		made.Add(go);
		return go.AddComponent<T>();
	}

	public static void Set(object target, string field, object value)
	{
		target.GetType().GetField(field, Fields).SetValue(target, value);
	}

	// A blank asset: sprites, fonts, materials, clips and colour assets hold nothing.
	static object Blank(Type type)
	{
		if (typeof(ScriptableObject).IsAssignableFrom(type))
			return ScriptableObject.CreateInstance(type);
		if (type == typeof(Material))
			return new Material(Shader.Find("Blank"));
		return Activator.CreateInstance(type);
	}

	// A plain Slider prefab: the fill area with its fill, and a background, as HSlider reads them.
	static Slider SliderPrefab(Transform holder)
	{
		var go = new GameObject("Slider", typeof(RectTransform));
		go.transform.SetParent(holder, false);
		var background = new GameObject("Background").AddComponent<Image>();
		background.transform.SetParent(go.transform, false);
		var area = new GameObject("Fill Area", typeof(RectTransform));
		area.transform.SetParent(go.transform, false);
		var fill = new GameObject("Fill").AddComponent<Image>();
		fill.transform.SetParent(area.transform, false);
		Slider slider = go.AddComponent<Slider>();
		slider.fillRect = fill.rectTransform;
		return slider;
	}
}
