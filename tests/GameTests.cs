using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays the main scene that the example builds, through the stand-in player.
public class GameTests : IDisposable
{
	readonly StringWriter log = new StringWriter();
	readonly TextWriter console = Console.Out;
	readonly TextWriter errors = Console.Error;

	public GameTests()
	{
		Player.Reset();
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		UnityEngine.Random.InitState(7);
		// No ad server answers unless a test serves one.
		HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:1");
		StoreStandIn.Reset();
		typeof(AdManager).GetField("hasAds", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
		Console.SetOut(log);
		Console.SetError(log);
	}

	public void Dispose()
	{
		Console.SetOut(console);
		Console.SetError(errors);
		Player.Reset();
	}

	static GameController Start(Action before = null)
	{
		GameController gc = MainScene.Build();
		before?.Invoke();
		Program.Run(1f);
		// The ad settings request ends before the player acts.
		while (Player.Waiting) Program.Run(0.1f);
		return gc;
	}

	static void Do(string command) { Program.Run(Program.Command(command.Split(' '))); }

	// A 4x4 board saved as the game saves it, index x + y * 4, -1 for empty; cells not given are empty.
	static void SaveBoard(int set, int thunder, params int[] cells)
	{
		ES2.Save(cells.Concat(Enumerable.Repeat(-1, 16 - cells.Length)).ToArray(), "save.es?tag=map");
		ES2.Save(4, "save.es?tag=mapSize");
		ES2.Save(set, "save.es?tag=mapSet");
		ES2.Save(0, "save.es?tag=mapPop");
		ES2.Save(thunder, "save.es?tag=mapThunder");
		PlayerPrefs.SetInt("theme", set / 100 + 1);
	}

	static string Row(int y) { return MainScene.Board().Split('\n').Reverse().ElementAt(y); }
	static int Tiles() { return MainScene.Board().Split(' ', '\n').Count(c => c != "."); }
	static bool Shown(string name) { return MainScene.Active().Contains(name); }

	static void Restart()
	{
		Player.Pause(true);
		Player.Reset();
		Start();
	}

	[Fact]
	public void FirstStartShowsThemePanelOverEmptyBoardUntilAThemeIsPicked()
	{
		Start();
		Do("GameController.ShowThemePanel");
		Assert.True(Shown("ThemePanel"));
		Assert.Equal(0, Tiles());
		Assert.Equal(4, Row(0).Split(' ').Length);
	}

	[Fact]
	public void LaterStartWithoutSaveStartsFreshBoardInSavedTheme()
	{
		PlayerPrefs.SetInt("theme", 2);
		Start();
		Assert.Equal(new[] { "CartoonLabel" }, MainScene.Active().Where(n => n.EndsWith("Label") || n == "ThemePanel"));
		Assert.Equal(2, Tiles());
	}

	[Fact]
	public void ArrowKeyMergesEqualTilesAndAddsATileAQuarterSecondLater()
	{
		SaveBoard(0, 0, 1, 1);
		Start();
		Program.Command(new[] { "left" });
		Program.Run(0.15f);
		Assert.Equal(1, Tiles());
		Program.Run(0.25f);
		Assert.Equal(2, Tiles());
		Assert.StartsWith("2", Row(0));
		Assert.Equal("5", MainScene.Text("PopulationNumber"));
		Assert.Equal("1", MainScene.Text("LevelText"));
	}

	[Fact]
	public void TilesMergeOncePerMoveAndStopNextToTheirBlocker()
	{
		SaveBoard(0, 0, 1, 1, 2);
		Start();
		Do("left");
		Assert.StartsWith("2 2", Row(0));
	}

	[Fact]
	public void TopLevelTilesVanishAndBumpTheBubbleCounter()
	{
		SaveBoard(0, 0, 10, 10, -1, -1, 10, 10);
		Start();
		Do("left");
		Assert.Equal(1, Tiles());
		Assert.Equal("11", MainScene.Text("LevelText"));
	}

	[Fact]
	public void SwipeMovesTheBoardInTheTurnedDirection()
	{
		SaveBoard(0, 0, -1, -1, -1, 1);
		Start();
		Do("swipe -100 100");
		Assert.StartsWith("1", Row(0));
		// A rightward swipe just above the horizontal is nearer the up-right axis: grid up.
		Do("swipe 100 5");
		Assert.DoesNotContain("1", Row(0));
	}

	[Fact]
	public void FullBoardWithoutMergeEndsTheGameOnTheNextMove()
	{
		SaveBoard(0, 0, 1, 2, 1, 2, 2, 1, 2, 1, 1, 2, 1, 2, 2, 1, 2, 1);
		Start();
		Do("up");
		Program.Run(0.5f);
		Assert.True(Shown("GameOverPanel"));
		Assert.Equal("0", MainScene.Text("GameOverScore"));
		Assert.Contains("[leaderboard] leaderboard_best score 0", log.ToString());
		Assert.Contains("[analytics] gameDuration", log.ToString());
	}

	[Fact]
	public void FullBoardWithAMergeLeftIsNotGameOver()
	{
		SaveBoard(0, 0, 1, 1, 1, 2, 2, 1, 2, 1, 1, 2, 1, 2, 2, 1, 2, 1);
		Start();
		Do("up");
		Assert.False(Shown("GameOverPanel"));
	}

	[Fact]
	public void BestScoreIsWrittenOnlyWhenBeaten()
	{
		PlayerPrefs.SetInt("hs", 10);
		ScoreController score = Start().GetComponent<ScoreController>();
		score.UpdateScore(1);
		score.GameOver();
		Assert.Equal(10, PlayerPrefs.GetInt("hs"));
		score.Reset();
		score.UpdateScore(3);
		score.GameOver();
		Assert.Equal(15, PlayerPrefs.GetInt("hs"));
	}

	[Fact]
	public void FreeThemeStartsNewBoardShowsLabelAndIsSaved()
	{
		Start();
		Do("GameController.ChangeToCartoon");
		Assert.Equal(new[] { "CartoonLabel" }, MainScene.Active().Where(n => n.EndsWith("Label") || n == "ThemePanel"));
		Assert.Equal(2, Tiles());
		Assert.Equal(2, PlayerPrefs.GetInt("theme"));
		Assert.StartsWith("Tile10", UnityEngine.Object.FindObjectOfType<Tile>().name);
	}

	[Fact]
	public void UnpaidThemeOnlyStartsTheStorePurchase()
	{
		Start();
		Assert.Equal("$0.99", MainScene.Text("FarmPrice"));
		Do("GameController.ChangeToFarm");
		Assert.Contains("Purchase failed: theme4", log.ToString());
		Assert.False(Shown("FarmLabel"));
		Assert.Equal(-1, PlayerPrefs.GetInt("theme", -1));
	}

	[Fact]
	public void PaidPurchaseRecordsAndAppliesTheTheme()
	{
		Start();
		StoreStandIn.Paid = true;
		Do("GameController.ChangeTo21st");
		Assert.True(Shown("21stLabel"));
		Assert.Equal(5, PlayerPrefs.GetInt("theme"));
		Assert.StartsWith("Tile40", UnityEngine.Object.FindObjectOfType<Tile>().name);
	}

	[Fact]
	public void UnreachableStoreLocksPaidThemes()
	{
		StoreStandIn.Reachable = false;
		Start();
		Assert.Equal("LOCKED", MainScene.Text("AOEPrice"));
	}

	[Fact]
	public void GridSizeStartsNewBoardAndFitsCamera()
	{
		PlayerPrefs.SetInt("theme", 1);
		Start();
		Do("GameController.ChangeTo66");
		Assert.Equal(6, Row(0).Split(' ').Length);
		Assert.Equal(2, Tiles());
		Assert.Equal(5f, Camera.main.orthographicSize);
	}

	[Fact]
	public void NewHighestLevelLightsItsBuildingAndSurvivesARestart()
	{
		SaveBoard(400, 0, 10, 10);
		// A level recorded past the last image lights what there is.
		ES2.Save(new[] { -1, -1, -1, -1, -1, 11 }, "save.es?tag=unlocks");
		Start();
		Assert.DoesNotContain("Exception", log.ToString());
		Do("left");
		Assert.StartsWith("11", Row(0));
		Assert.True(Shown("21stLabel"));
		Assert.Contains(51 + 10, MainScene.Lit());
		Do("GameController.ShowUnlockPanel");
		Assert.True(Shown("UnlockPanel"));
		Do("GameController.ShowUnlockPanel");
		Assert.False(Shown("UnlockPanel"));
		Restart();
		Assert.Contains(51 + 10, MainScene.Lit());
	}

	[Fact]
	public void PauseSavesTheBoardAndTheNextStartRestoresIt()
	{
		PlayerPrefs.SetInt("theme", 1);
		Start();
		Do("GameController.ChangeTo55");
		Do("up");
		string board = MainScene.Board();
		string population = MainScene.Text("PopulationNumber");
		Restart();
		Assert.Equal(board, MainScene.Board());
		Assert.Equal(population, MainScene.Text("PopulationNumber"));
	}

	[Fact]
	public void NewGameFromRestartPanelClearsBoardAndShowsAnAd()
	{
		SaveBoard(0, 0, 3, 4);
		Start();
		Do("GameController.ShowRestart true");
		Assert.True(Shown("RestartPanel"));
		Do("GameController.NewGame");
		Assert.DoesNotContain("4", MainScene.Board());
		Assert.Contains("[ads] admob interstitial shown", log.ToString());
	}

	[Fact]
	public void ModernHighLevelGrantsThunderThatClearsThreeTiles()
	{
		SaveBoard(200, 0, 5, 5, -1, -1, 1, 2, 3);
		Start();
		Do("left");
		Assert.Equal("1", MainScene.Text("ThunderCount"));
		Assert.True(Shown("ThunderTutorialPanel"));
		Do("GameController.GodsMight");
		Assert.Equal(2, Tiles());
		Assert.False(Shown("ThunderButton"));
		Do("GameController.GodsMight");
		Assert.Equal(2, Tiles());
	}

	[Fact]
	public void SoundToggleMutesAndDimsTheButton()
	{
		Start();
		Do("GameController.ToggleSound");
		Assert.True(AudioListener.pause);
		Assert.Equal(0f, AudioListener.volume);
		Assert.Contains("[music] music muted", log.ToString());
		Do("GameController.ToggleSound");
		Assert.False(AudioListener.pause);
	}

	[Fact]
	public void EscapeClosesTopmostPanelOrOpensQuit()
	{
		PlayerPrefs.SetInt("theme", 1);
		Start();
		Do("GameController.ShowGridChange");
		Do("escape");
		Assert.False(Shown("GridSizePanel"));
		Do("escape");
		Assert.True(Shown("QuitPanel"));
		Do("GameController.Cancel");
		Assert.False(Shown("QuitPanel"));
		Do("GameController.Quit");
		Assert.True(Player.QuitRequested);
	}

	[Fact]
	public void TutorialShowsOnNewGamesUntilKilled()
	{
		PlayerPrefs.SetInt("theme", 1);
		Start();
		Assert.True(Shown("Tutorial"));
		Do("GameController.KillTutorial");
		Do("GameController.NewGame");
		Assert.False(Shown("Tutorial"));
	}

	[Fact]
	public void DayNightFilterSweepsFromPointThreeFive()
	{
		Start();
		Do("ColorChanger.Toggle");
		CC_PhotoFilter filter = Camera.main.GetComponent<CC_PhotoFilter>();
		Assert.True(filter.enabled);
		Assert.Equal(0.365f, filter.density, 3);
		Do("ColorChanger.Toggle");
		Assert.False(filter.enabled);
	}

	[Fact]
	public void AdsWithoutServerUseAdMobAndStopAfterNoAds()
	{
		// Off Android only the iOS AdMob units are read.
		Start(() => AdManager.instance.admobBanner = AdManager.instance.admobInterstitial = string.Empty);
		Assert.False(Shown("Title"));
		Do("AdManager.ShowAdMobBanner false");
		Assert.True(Shown("Title"));
		Do("AdManager.ShowAd");
		Assert.Contains("[ads] admob interstitial shown", log.ToString());
		Do("AdManager.ForceShowAd");
		Assert.Equal(1, AdManager.instance.GetViewedCount());
		Do("Purchase.BuyNoAds");
		StoreStandIn.Paid = true;
		Do("Purchase.BuyNoAds");
		log.GetStringBuilder().Clear();
		Do("AdManager.ShowAd");
		Do("AdManager.ForceShowAd");
		Assert.DoesNotContain("[ads]", log.ToString());
	}

	// Serves the ad settings to the game's WWW through a proxy on this machine.
	static TcpListener Serve(string settings)
	{
		TcpListener server = new TcpListener(IPAddress.Loopback, 0);
		server.Start();
		Task.Run(() =>
		{
			using (TcpClient client = server.AcceptTcpClient())
			{
				NetworkStream stream = client.GetStream();
				stream.Read(new byte[4096], 0, 4096);
				byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + settings.Length + "\r\nConnection: close\r\n\r\n" + settings);
				stream.Write(answer, 0, answer.Length);
			}
		});
		HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port);
		return server;
	}

	[Theory]
	[InlineData("0,1,0,1,1", "[ads] video shown", 10)]
	[InlineData("0,1,2,1,1", "[ads] vungle video shown", 10)]
	[InlineData("0,1,0,0,1000", "[ads] admob interstitial shown", 0)]
	public void ServedAdSettingsPickTypeAndChance(string settings, string shown, int expected)
	{
		using (Serve(settings).Server)
		{
			Start();
		}
		for (int i = 0; i < 10; i++) AdManager.instance.ShowAd();
		Assert.Equal(expected, log.ToString().Split('\n').Count(l => l.StartsWith(shown)));
	}

	[Fact]
	public void PromoLinksOpenStorePages()
	{
		Start();
		Do("GameController.Brain");
		Do("GameController.PuzzleCastle");
		Assert.Contains("[url] market://details?id=com.talvoria.crossyheroes", log.ToString());
		Assert.Contains("[url] https://itunes.apple.com/app/puzzle-castles", log.ToString());
		Assert.Equal(0, PlayerPrefs.GetInt("puzzlecastle", -1));
	}

	[Fact]
	public void Benchmark03SpawnsYellowLabels()
	{
		Program.Main(new[] { "Benchmark03", "1", "3" });
		Player.Reset();
		Program.Main(new[] { "Benchmark03", "0", "2" });
		string[] lines = log.ToString().Split('\n');
		Assert.Equal(3, lines.Count(l => l.StartsWith("TextMesh \"@\"") && l.Contains("font Arial")));
		Assert.Equal(2, lines.Count(l => l.StartsWith("TextMeshPro \"@\"") && l.Contains("RGBA(1, 1, 0, 1)")));
	}

	[Fact]
	public void IsoGridInvertsItsConversionToWholeCells()
	{
		IsoGrid grid = new IsoGrid(6, 6, 0.5f, 0.285f, 0f);
		Assert.Equal(new Vector3(1.5f, 0.285f, 1), IsoGrid.GetIsoWorldPositionFromGridPosition(1, 2, 1, 1));
		for (int x = 0; x < 6; x++)
			for (int y = 0; y < 6; y++)
				Assert.Equal(new Vector3(x, y, 0), grid.GetIsoGridPositionFromWorldPosition(IsoGrid.GetIsoWorldPositionFromGridPosition(x, y, 1, 1) + new Vector3(0, 0.035f, 0)));
	}
}
