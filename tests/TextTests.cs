/*
 * Checks that a StringPool reads its text tables once activated, then looks up lines by table name
 * and tag, returning a fallback string for unknown tags.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class TextTests : GameTest
{
	[Fact]
	public void StringPool_loads_its_text_tables_on_Awake()
	{
		var go = new GameObject("Strings");
		// Kept inactive so Awake runs only at SetActive(true), after the text asset list is set.
		go.SetActive(false);
		var pool = go.AddComponent<StringPool>();
		var asset = new TextAsset("tagButtonPlay=Play\ntagButtonExit=Exit\n") { name = "UI" };
		Set(pool, "textAssets", new List<TextAsset> { asset });
		go.SetActive(true);

		Assert.Equal("Play", Singleton<StringPool>.Instance.Get("UI", "tagButtonPlay"));
		Assert.Equal("Invalid tag nope", Singleton<StringPool>.Instance.Get("UI", "nope"));
	}
}
