using System;
using UnityEngine;
using Xunit;

/// <summary>
/// Base of the menu tests: the start's scene 0 and its typed commands.
/// </summary>
public abstract class MenuTest : GameTest
{
	// What the start does on launch: scene 0's objects, then frames until the main menu is open.
	protected static void Boot()
	{
		Scene0.Build();
		Host.Run(0.5f);
	}

	// The screen as `show` prints it, a line each.
	protected static string[] Screen()
	{
		return Program.Show().Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
	}

	protected static void Type(params string[] commands)
	{
		foreach (string command in commands)
			Program.Run(command);
	}
}

public class MenuTests : MenuTest
{
	[Fact]
	public void Boot_adds_player_1_checks_Steam_and_opens_the_main_menu()
	{
		Boot();

		Assert.Equal("Player 1", Assert.Single(Singleton<GameManager>.Instance.Players).name);
		Assert.Contains("Steamworks initialized", log);
		Assert.Equal(new[] { "TALSALIX", "TALSALIX v1.08b", "[Play]", "[Leaderboards]", "[Stats]", "[Options]", "[Exit]" }, Screen());
	}

	[Fact]
	public void Main_menu_buttons_open_their_menus_and_cancel_goes_back_then_exits()
	{
		Boot();

		Type("click Options");
		Assert.Equal(new[] { "OPTIONS", "[Graphics]", "[Audio]", "[Controls]", "[Back]" }, Screen());
		// Cancel leaves Options for the main menu, and only that: the new menu does not take the same press.
		Type("key 33");
		Assert.Equal("[Exit]", Screen()[^1]);
		Assert.False(Application.quitRequested);

		Type("click Play");
		Assert.Equal(new[] { "[Normal]", "[Daily]", "[Weekly]", "[Back]" }, Screen());
		Type("click Back", "click Leaderboards");
		Assert.Equal(new[] { "LEADERBOARD", "[Global]", "[You]", "[Friends]", "[Back]" }, Screen());
		Type("click Back", "click Stats", "wait 2");
		Assert.Equal("RUNS", Screen()[0]);
		Type("click Back");

		// On the main menu cancel is Exit, which ends the program.
		Type("key 33");
		Assert.True(Application.quitRequested);
	}

	// Cancel does what the menu's Back does; menus that never set a cancel action ignore it.
	[Theory]
	[InlineData("click Leaderboards", "TALSALIX")]
	[InlineData("click Play", "[Normal]")]
	public void Cancel_goes_back_where_the_menu_has_a_cancel_action(string path, string after)
	{
		Boot();
		Type(path.Split('|'));

		Type("key 33");

		Assert.Equal(after, Screen()[0]);
		Assert.False(Application.quitRequested);
	}
}
