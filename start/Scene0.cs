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

		// Prefabs are not live scene objects: they wait under an inactive holder; a clone is not.
		var prefabs = new GameObject("Prefabs");
		prefabs.SetActive(false);
		UIResources resources = FillBlank(Make<UIResources>("UIResources", made));
		Set(resources, "slider", SliderPrefab(prefabs.transform));
		Set(resources, "controlMapper", ControlMapperPrefab(prefabs.transform));
		FillBlank(Make<Colors>("Colors", made));

		if (!UnityEngine.Object.FindObjectOfType<SteamManager>())
			Make<SteamManager>("SteamManager", made);
		Make<Canvas>("Canvas", made).gameObject.AddComponent<RectTransform>();
		Make<EventSystem>("EventSystem", made);
		// The settings apply to the mixer and to the menu camera's effects (after GameManager, whose
		// first player the input preset is given to). They sit on the GameManager's object, which
		// StartNewGame keeps, since scene 1 applies them again as it loads.
		if (!UnityEngine.Object.FindObjectOfType<GameManager>())
			FillBlank(Make<GameManager>("GameManager", made).gameObject.AddComponent<GameSettings>());
		Camera camera = Make<Camera>("Main Camera", made);
		camera.gameObject.tag = "MainCamera";
		camera.gameObject.AddComponent<AmplifyOcclusionEffect>();
		camera.gameObject.AddComponent<UnityStandardAssets.CinematicEffects.AntiAliasing>();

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

	// Gives the component's empty asset fields blank placeholders.
	static T FillBlank<T>(T component) where T : Component
	{
		foreach (FieldInfo field in typeof(T).GetFields(Fields))
			if (field.GetValue(component) == null && !typeof(Component).IsAssignableFrom(field.FieldType))
				field.SetValue(component, Blank(field.FieldType));
		return component;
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

	// A blank ControlMapper prefab with the plain parts the Bindings menu looks up: its Done
	// button, its main page group and a scroll view.
	static Rewired.UI.ControlMapper.ControlMapper ControlMapperPrefab(Transform holder)
	{
		var go = new GameObject("ControlMapper", typeof(RectTransform));
		go.transform.SetParent(holder, false);
		foreach (string part in new[] { "DoneButton", "MainPageGroup", "ScrollView" })
			new GameObject(part, typeof(RectTransform)).transform.SetParent(go.transform, false);
		go.transform.Find("ScrollView").gameObject.AddComponent<ScrollRect>();
		return go.AddComponent<Rewired.UI.ControlMapper.ControlMapper>();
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
