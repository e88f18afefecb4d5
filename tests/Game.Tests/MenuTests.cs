using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// The menu screens, each as the player loads its scene, reached after the real boot, driven by the HUD taps
// their buttons send.
public class MenuTests : GameTest
{
	/// <summary>
	/// Reads the file again on each call, so it sees what the last save wrote. TrimEnd drops
	/// trailing NUL padding so the last field compares cleanly, and the tests index the
	/// ':'-separated fields by position.
	/// </summary>
	string[] Config()
	{
		return File.ReadAllText(DataFile("gameconfig.cfg")).TrimEnd('\0').Split(':');
	}

	/// <summary>
	/// Dropping " (Instance)" lets an instanced material compare equal to the asset name the test
	/// expects.
	/// </summary>
	static string Material(GameObject obj)
	{
		return obj.renderer.sharedMaterial.name.Replace(" (Instance)", "");
	}

	[Fact]
	public void GameSelection_CancelToTheTutorialQuestion_SavesTutorialOff()
	{
		Boot();
		Tap("TitleButtonTap2Start_Tap", 2);
		// A fresh DataPath holds no save, so this is the first start's coin count.
		Assert.Equal("100", GameObject.Find("GameSelection").GetComponent<GameSelection>().textOwnCoins.text);
		Assert.Equal("Do you want to try\nthe Tutorial track ?", UnityEngine.Object.FindObjectOfType<UIMessageBox>().textContent.text);

		Tap("MessageBoxCancel_Tap");

		// Field 13 now holds 99, the same value Boot(tutorialOver: true) sets with SetTutorStatus.
		// Cancelling therefore ends the tutorial as though it had been declined.
		Assert.Equal("99", Config()[13]);
		Assert.False(TheGame.Instance.IsTutorActive());
		AssertNoException();
	}

	[Fact]
	public void GameSelection_OkToTheTutorialQuestion_LeavesOnlySingleRace()
	{
		Boot();
		Tap("TitleButtonTap2Start_Tap", 2);
		Tap("MessageBoxOK_Tap");
		// With OK, field 11 becomes 1 and field 13 becomes 0, the tutorial's starting status.
		Assert.Equal(new[] { "1", "0" }, new[] { Config()[11], Config()[13] });
		GameSelection menu = GameObject.Find("GameSelection").GetComponent<GameSelection>();
		Assert.True(menu.buttonSingle.allowInputs);
		Assert.False(menu.buttonChamp.allowInputs || menu.buttonChallenge.allowInputs || menu.buttonGoBack.allowInputs);

		// While the tutorial runs, these taps are ignored: the scene stays GameSelection, and only
		// the single race button carries a TutorialIndicator.
		Tap("GameButtonChamp_Tap");
		Tap("GameButtonChallenge_Tap");
		Tap("GameButtonShop_Tap");
		Assert.Equal("GameSelection", Application.loadedLevelName);
		Assert.Single(GameObject.Find("B02_GoSingle").GetComponentsInChildren<TutorialIndicator>());

		Tap("GameButtonSingle_Tap");
		Assert.Equal("TrackSelection", Application.loadedLevelName);
		// Choosing the single race moves the tutorial on to step 2.
		Assert.Equal(2, TheGame.Instance.GetTutorID());
		AssertNoException();
	}

	[Fact]
	public void TutorialOverlay_ClosesOnAClick_AndTheScreenGoesOn()
	{
		Boot(tutorialOver: true);
		Tap("TitleButtonTap2Start_Tap", 2);
		Tap("GameButtonSingle_Tap");
		TrackSelection screen = GameObject.Find("TrackSelection").GetComponent<TrackSelection>();
		TutorialExOverlay overlay = UnityEngine.Object.FindObjectOfType<TutorialExOverlay>();
		Assert.True(overlay.gameObject.activeSelf);
		// The overlay holds the screen's inputs until a click closes it.
		Assert.False(screen.arrowRight.allowInputs);

		Click();

		Assert.False(overlay.gameObject.activeSelf);
		Assert.True(screen.arrowRight.allowInputs);
		// shown again, it waits for its own click
		overlay.Show(TutorialEnums.TTEx.E01_ShowTrackSelect);
		// The overlay is shown again with no click, so after a second it is still up.
		Engine.Wait(1f);
		Assert.True(overlay.gameObject.activeSelf);
		AssertNoException();
	}

	[Fact]
	public void TrackSelection_BrowsesTheLevelsTracks_AndGoesBack()
	{
		Boot(tutorialOver: true);
		Tap("TitleButtonTap2Start_Tap", 2);
		Tap("GameButtonSingle_Tap");
		TrackSelection screen = GameObject.Find("TrackSelection").GetComponent<TrackSelection>();
		// The first layout is the tutorial track, and one right tap moves to the desert track.
		Assert.Equal("ui_track_easy_tutorial01", Material(screen.trackLayout));

		Tap("TrackRightButton_Tap");
		Assert.Equal("ui_track_easy_desert01", Material(screen.trackLayout));

		Tap("TrackBackButton_Tap");
		Assert.Equal("GameSelection", Application.loadedLevelName);
		AssertNoException();
	}

	[Theory]
	[InlineData(0, "EASY NORMAL")]
	[InlineData(2, "EASY NORMAL HARD")]
	[InlineData(4, "EASY NORMAL HARD SUPER")]
	[InlineData(8, "EASY NORMAL HARD SUPER EXTRA")]
	public void LevelButtons_OfferTheLevelsTheUnlockBitsOpen(int unlocks, string levels)
	{
		Boot(tutorialOver: true);
		GameSaveData.Instance().SetUnlocks(unlocks);

		// Go loads the state and returns its root. For example, with unlocks 4 the label cycles
		// through four levels before coming back to EASY.
		Assert.Equal(levels, CycleLevels("TrackButtonLevel_Tap", Go("TrackSelection").GetComponent<TrackSelection>().textButtonLevel));
		Assert.Equal(levels, CycleLevels("ChampButtonLevel_Tap", Go("ChampionStartMenu").GetComponent<ChampionStartMenu>().textChampLevel));
		AssertNoException();
	}

	/// <summary>
	/// Starts from the shown label and taps until it comes back round. With five levels, taps 1 to
	/// 4 add NORMAL to EXTRA and tap 5 shows EASY again, which stops the loop. A label that never
	/// wraps would collect seven entries and fail the comparison.
	/// </summary>
	static string CycleLevels(string tap, TextMesh label)
	{
		List<string> seen = new List<string> { label.text };
		for (int i = 0; i < 6; i++)
		{
			Tap(tap, 0.1f);
			if (label.text == seen[0])
			{
				break;
			}
			seen.Add(label.text);
		}
		return string.Join(" ", seen);
	}

	[Fact]
	public void Options_BackSavesTheNewSettings_AndTheNextRunShowsThem()
	{
		Boot(tutorialOver: true);
		Tap("TitleButtonConfig_Tap");
		// Tapping each option once changes every setting from its start value.
		foreach (string button in new[] { "Controls", "Cameras", "Sensitives", "SpdoMeter", "Sounds", "Musics", "Tutor" })
		{
			Tap("OptionsButton" + button + "_Tap", 0.1f);
		}
		Tap("OptionsButtonBack_Tap");

		Assert.Equal("Title", Application.loadedLevelName);
		// controller, camera, sensitivity, sounds, music, km/h, tutorial on
		Assert.Equal("1 1 2 0 0 8 0", string.Join(" ", Config()[4], Config()[5], Config()[6], Config()[7], Config()[8], Config()[9], Config()[13]));

		// Restart keeps gameconfig.cfg, so this boot reads the saved options, and the button
		// materials show them.
		Restart();
		Boot();
		Tap("TitleButtonConfig_Tap");
		OptionsMenu options = GameObject.Find("OptionsMenu").GetComponent<OptionsMenu>();
		Assert.Equal("ui_options_camera_02", Material(options.buttonCameras.gameObject));
		Assert.Equal("ui_options_spdmeter_01", Material(options.buttonSpdMeter.gameObject));
		Assert.Equal("ui_options_sfx_00", Material(options.buttonSounds.gameObject));
		AssertNoException();
	}

	[Fact]
	public void Credits_ShowTheCredits_AndGoBackToOptions()
	{
		Boot(tutorialOver: true);
		Tap("TitleButtonConfig_Tap");
		Tap("OptionsButtonCredits_Tap");
		Assert.StartsWith("Game Planner", GameObject.Find("CreditsPage").GetComponent<CreditsPage>().textCredits.text);

		Tap("CreditsButtonBack_Tap");
		Assert.Equal("OptionsMenu", Application.loadedLevelName);
		AssertNoException();
	}

	[Fact]
	public void ChampionStart_NewWithoutSave_StartsTheChosenLevelAtItsFirstTrack()
	{
		Boot(tutorialOver: true);
		Tap("TitleButtonTap2Start_Tap", 2);
		Tap("GameButtonChamp_Tap");
		ChampionStartMenu menu = GameObject.Find("ChampionStartMenu").GetComponent<ChampionStartMenu>();
		// A fresh DataPath has no championship save.
		Assert.Equal("NO SAVE", menu.textContInfo.text);

		// One level tap moves off the first level, so the save records level 2 and the layout is
		// the normal tutorial track.
		Tap("ChampButtonLevel_Tap", 0.1f);
		Tap("ChampButtonNew_Tap");

		Assert.Equal("ChampionTrackInfo", Application.loadedLevelName);
		Assert.Equal(2, GameSaveData.Instance().GetChampLevel());
		Assert.Equal("ui_track_normal_tutorial01", Material(GameObject.Find("ChampionTrackInfo").GetComponent<ChampTrackInfo>().trackLayout));
		Tap("ChampTrackBackButton_Tap");
		Assert.Equal("ChampionStartMenu", Application.loadedLevelName);
		AssertNoException();
	}

	[Fact]
	public void ChampionStart_NewWithASave_AsksFirst_ThenRenews()
	{
		Boot(tutorialOver: true);
		// Setting a track makes a save exist, so the menu shows its rank and track, and New asks
		// before renewing.
		GameSaveData.Instance().SetChampTrack(2);
		ChampionStartMenu menu = Go("ChampionStartMenu").GetComponent<ChampionStartMenu>();
		Assert.Equal("Rank:24, Track:Snow Field", menu.textContInfo.text);

		Tap("ChampButtonNew_Tap");
		UIMessageBox box = UnityEngine.Object.FindObjectOfType<UIMessageBox>();
		Assert.StartsWith("Start a new game", box.textContent.text);
		Tap("MessageBoxCancel_Tap");
		Assert.Equal("ChampionStartMenu", Application.loadedLevelName);
		// Cancelling leaves the scene and the renew flag as they were.
		Assert.False(GameSaveData.Instance().IsRenew());

		Tap("ChampButtonNew_Tap", 0.1f);
		Tap("MessageBoxOK_Tap");
		Assert.Equal("ChampionTrackInfo", Application.loadedLevelName);
		Assert.True(GameSaveData.Instance().IsRenew());
		Assert.Equal("CAR SELECT", GameObject.Find("ChampionTrackInfo").GetComponent<ChampTrackInfo>().textButtonNext.text);
		AssertNoException();
	}

	[Fact]
	public void ChallengeStart_ListsTheChallengesWithTheirState_AndGoesBack()
	{
		Boot(tutorialOver: true);
		// Item buttons count from 1, so ItemButton3 below is the challenge at index 2, the one set
		// in progress here.
		ChallengeSaveData.Instance().SetStatus(2, ChallengeSaveData.Status_WIP);
		Tap("TitleButtonTap2Start_Tap", 2);
		Tap("GameButtonChallenge_Tap", 2);
		ChallengeStartMenu menu = GameObject.Find("ChallengeStartMenu").GetComponent<ChallengeStartMenu>();
		// The fourth item text is empty.
		Assert.Equal(new[] { "First Steps", "Snow Trip", "Night\nMountains", "" }, menu.itemTexts.GetRange(0, 4).ConvertAll(t => t.text));
		Assert.Equal("Start", menu.textBtnNext.text);

		Tap("ItemButton2_Tap", 0.1f);
		Assert.Equal("LOCKED", menu.textBtnNext.text);
		Tap("ItemButton3_Tap", 0.1f);
		Assert.Equal("CONTINUE", menu.textBtnNext.text);

		Tap("ChallengeButtonBack_Tap", 2);
		Assert.Equal("GameSelection", Application.loadedLevelName);
		AssertNoException();
	}

	// A menu of two items a page: back from the car selection of the third challenge (none started yet), its page and item again.
	[Fact]
	public void ChallengeStart_BackFromTheCarSelection_ShowsTheChosenChallengesPage()
	{
		// Runs at each scene load. The fake-null bool skips scenes whose root has no
		// ChallengeStartMenu. Removing entries 2 to 5 of each list leaves two items per page.
		OnSceneLoaded(scene =>
		{
			ChallengeStartMenu items = GameObject.Find(scene).GetComponent<ChallengeStartMenu>();
			if (items)
			{
				items.itemButtons.RemoveRange(2, 4);
				items.itemTexts.RemoveRange(2, 4);
				items.itemSigns.RemoveRange(2, 4);
				items.itemMarks.RemoveRange(2, 4);
			}
		});
		Boot(tutorialOver: true);
		Tap("TitleButtonTap2Start_Tap", 2);
		Tap("GameButtonChallenge_Tap", 2);
		// Page 2's first item is the third challenge.
		Tap("ChallengeButtonRight_Tap", 0.1f);
		Tap("ItemButton1_Tap", 0.1f);
		Tap("ChallengeButtonNext_Tap", 2);
		Click();
		Tap("CarBackButton_Tap", 2);

		ChallengeStartMenu menu = GameObject.Find("ChallengeStartMenu").GetComponent<ChallengeStartMenu>();
		// Back from the car selection, the menu reopens on page 2 with the mark under that page's
		// first item.
		Assert.Equal("2/2", menu.pageText.text);
		Assert.Same(menu.itemMarks[0].transform, menu.markCurrent.transform.parent);
		Assert.StartsWith("- City Mirror (H)", menu.itemDetails.text);
		AssertNoException();
	}

	// The next button of a locked track or challenge is disabled: a click on it leads nowhere, one on an open one leads on.
	[Theory]
	[InlineData("GameButtonSingle_Tap", typeof(TrackSelection), "TrackRightButton_Tap", "TrackLeftButton_Tap", "TrackNextButton", "CarSelection")]
	[InlineData("GameButtonChamp_Tap ChampButtonNew_Tap", typeof(ChampTrackInfo), "ChampTrackRightButton_Tap", "ChampTrackLeftButton_Tap", "ChampTrackNextButton", "ChampionCarSelect")]
	[InlineData("GameButtonChallenge_Tap", typeof(ChallengeStartMenu), "ItemButton2_Tap", "ItemButton1_Tap", "ChallengeButtonNext", "CarSelection")]
	public void LockedTrackOrChallenge_DoesNotLeadOn(string taps, Type script, string toLocked, string toOpen, string nextButton, string next)
	{
		Boot(tutorialOver: true);
		Tap("TitleButtonTap2Start_Tap", 2);
		foreach (string tap in taps.Split(' '))
		{
			Tap(tap, 2);
		}
		string state = Application.loadedLevelName;
		Component screen = GameObject.Find(state).GetComponent(script);
		// Each script in the rows must have a public field named buttonNext holding a ButtonBasic,
		// or this line fails.
		ButtonBasic button = (ButtonBasic)script.GetField("buttonNext").GetValue(screen);
		// A click is sent before the item taps.
		Click();

		Tap(toLocked, 0.1f);
		// TapButton renames the button as the scene names it, so the screen sees the same object
		// name a real tap would give.
		TapButton(button, nextButton);
		Engine.Wait(1);
		// The locked entry's next button leads nowhere, so the state is unchanged.
		Assert.Equal(state, Application.loadedLevelName);

		Tap(toOpen, 0.1f);
		TapButton(button, nextButton);
		Engine.Wait(1);
		Assert.Equal(next, Application.loadedLevelName);
	}

	[Fact]
	public void UnlockBox_ShowsWhatWasUnlocked_AndOkGivesTheButtonsBack()
	{
		Boot(tutorialOver: true);
		TheGame.Instance.SetUnlockData("- Hard mode|- Car S.I.");
		GameSelection menu = Go("GameSelection").GetComponent<GameSelection>();
		UIUnlockBox box = UnityEngine.Object.FindObjectOfType<UIUnlockBox>();
		// The '|' separators become line breaks, and the text ends with a blank line.
		Assert.Equal("- Hard mode\n- Car S.I.\n\n", box.textContext.text);
		Assert.False(menu.buttonChamp.allowInputs);

		Tap("UnlockButtonOK_Tap");

		// The box is destroyed after OK, so it converts to false through Unity's fake null.
		Assert.False((bool)box);
		Assert.True(menu.buttonChamp.allowInputs);
		AssertNoException();
	}

	[Fact]
	public void ScoresView_PlayedOnItsOwn_TogglesTitles_AndBackGoesToGameSelection()
	{
		// Loaded on its own with no boot, so the singletons are in their first start state.
		Application.LoadLevel("ScoresView");
		Engine.RunFrame();
		ScoresView view = GameObject.Find("ScoresView").GetComponent<ScoresView>();

		Tap("ScoresButtonChamp_Tap", 0.1f);
		Assert.True(view.titleChampON.activeSelf && view.titleSingleOFF.activeSelf);
		Assert.False(view.titleChampOFF.activeSelf || view.titleSingleON.activeSelf);

		Tap("ScoresButtonBack_Tap");
		Assert.Equal("GameSelection", Application.loadedLevelName);
		AssertNoException();
	}

	[Fact]
	public void EncodeTool_PrintsTheItemCodeOfTheKey()
	{
		Application.LoadLevel("EncodeTool");
		Engine.RunFrame();

		// The last log line, decrypted with the item key, gives back the key string.
		Assert.Equal("YOUR_LICENSE_PUBLIC_KEY", Helpers.Decrypt(Logs[Logs.Count - 1], "YOUR_ITEM_ENCODE_KEY"));
	}

	[Fact]
	public void Test01_SaysItStarted()
	{
		Application.LoadLevel("Test01");
		Engine.RunFrame();

		Assert.Contains("Scene - Test01 started.", Logs);
	}
}
