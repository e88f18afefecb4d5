/*
 * Checks startup and the event buses. Boot is expected to write six data files, start the save at
 * 100 coins and keep added coins across a restart, while LoadConfig writes defaults only when the
 * config file is missing. The bus tests register a private-method Listener on HudEventsManager or
 * EventsManager and count its handler calls.
 */
using System.IO;
using UnityEngine;
using Xunit;

// The start: Bootup, the event buses, the save files and the config.
public class StartTests : GameTest
{
	[Fact]
	public void BootWritesConfigAndSavesAndReachesTitle_ASecondRunReadsThemBack()
	{
		Boot();

		foreach (string file in new[] { "gameconfig.cfg", "gamesave.dat", "tracksave.dat", "challengesave.dat", "champ_easy.score", "single_extra.score" })
		{
			Assert.True(File.Exists(DataFile(file)), file);
		}
		Assert.DoesNotContain("CHAMPIONSAVE", File.ReadAllText(DataFile("gamesave.dat")));
		Assert.Equal(100, GameSaveData.Instance().GetCoins());

		// coins survive Save and Load through Encrypt/Decrypt
		GameSaveData.Instance().AddCoins(250);
		GameSaveData.Instance().Save();
		Restart();
		Boot();

		// 100 starting coins plus the 250 added gives 350, read back after the restart.
		Assert.Equal(350, GameSaveData.Instance().GetCoins());
		AssertNoException();
	}

	[Theory]
	[InlineData(null)]
	[InlineData("dustyanddirt:10000:0:3")]
	public void LoadConfigWithMissingOrShortFile(string content)
	{
		if (content != null)
		{
			File.WriteAllText(DataFile("gameconfig.cfg"), content);
		}

		bool loaded = TheGame.Instance.LoadConfig();

		// a missing file is written with the defaults; a short one is refused and left alone
		Assert.Equal(content == null, loaded);
		// The refused content splits into 4 fields, so an unchanged count shows nothing rewrote
		// it.
		Assert.Equal(content == null ? 15 : 4, File.ReadAllText(DataFile("gameconfig.cfg")).Split(':').Length);
	}
}

// The buses' dispatch rules, on the HUD bus and the events bus alike (one piece of code serves both).
public class BusTests : GameTest
{
	class Listener : MonoBehaviour
	{
		public int calls;
		public Component lastSender;

		void Ping(Component sender)
		{
			calls++;
			lastSender = sender;
		}

		void Bare()
		{
			calls++;
		}

		/// <summary>
		/// Swaps its own registration for Ping mid-dispatch, so the next AddOther event reaches no
		/// handler.
		/// </summary>
		void AddOther(Component sender)
		{
			calls++;
			HudEventsManager.Instance.AddListener(this, "Ping");
			HudEventsManager.Instance.RemoveListener(this, "AddOther");
		}
	}

	Listener NewListener()
	{
		return new GameObject("Listener").AddComponent<Listener>();
	}

	[Fact]
	public void DispatchCallsPrivateHandlerWithSenderOrWithoutParameter()
	{
		Listener a = NewListener();
		EventsManager.Instance.AddListener(a, "Ping");
		EventsManager.Instance.AddListener(a, "Bare");
		EventsManager.Instance.AddListener(a, "NoSuchHandler");

		EventsManager.Instance.Dispatch(a.transform, "Ping");
		EventsManager.Instance.Dispatch(null, "Bare");
		// NoSuchHandler names no method, so this dispatch must call nothing and raise nothing; the
		// count stays at 2.
		EventsManager.Instance.Dispatch(null, "NoSuchHandler");

		Assert.Equal(2, a.calls);
		Assert.Same(a.transform, a.lastSender);
		AssertNoException();
	}

	[Fact]
	public void ListenerAddedTwiceIsCalledOnce()
	{
		Listener a = NewListener();
		HudEventsManager.Instance.AddListener(a, "Ping");
		HudEventsManager.Instance.AddListener(a, "Ping");

		HudEventsManager.Instance.Dispatch(null, "Ping");

		Assert.Equal(1, a.calls);
	}

	[Fact]
	public void DestroyedListenerIsSkippedAndDropped()
	{
		Listener gone = NewListener();
		Listener kept = NewListener();
		HudEventsManager.Instance.AddListener(gone, "Ping");
		HudEventsManager.Instance.AddListener(kept, "Ping");
		Object.Destroy(gone.gameObject);
		// Object.Destroy takes effect only at the end of a frame, so a frame must run before the
		// listener counts as gone.
		Engine.RunFrame();

		HudEventsManager.Instance.RemoveRedundancies();
		HudEventsManager.Instance.Dispatch(null, "Ping");

		Assert.Equal(0, gone.calls);
		Assert.Equal(1, kept.calls);
		AssertNoException();
	}

	[Fact]
	public void HandlerMayAddAndRemoveListenersWhileDispatching()
	{
		Listener a = NewListener();
		HudEventsManager.Instance.AddListener(a, "AddOther");

		HudEventsManager.Instance.Dispatch(null, "AddOther");
		HudEventsManager.Instance.Dispatch(null, "AddOther");
		HudEventsManager.Instance.Dispatch(null, "Ping");

		// One AddOther call, none from the second AddOther dispatch, then one Ping call.
		Assert.Equal(2, a.calls);
	}
}
