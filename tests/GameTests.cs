/*
 * Drives the example's scene with xUnit through Program.Play and checks the counters, labels, log
 * and save file that result. Each test begins with Start, which points persistentDataPath at one
 * temporary folder, deletes or rewrites the save file there and rebuilds the scene into the shared
 * game field. Loading tests then call Engine.Quit and Program.StartScene again without Start, so
 * the save file survives into the second scene. The scene list, the save file and the random
 * generator are static and shared, which is why the assembly attribute runs the tests one at a
 * time.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test a job, through the example's scene and the stand-in's frame loop.
/// </summary>
public class GameTests
{
    private const string StartLog = "-factory opened\n-assemble goods\n-ship them\n-sell at your risk";
    private static readonly string dataPath = Directory.CreateTempSubdirectory().FullName;
    private static readonly string saveFile = Path.Combine(dataPath, "game_data.gd");
    private static GameManager game;

    /// <summary>
    /// Starts the example's scene with a fresh save file: none, or the given text.
    /// </summary>
    private static void Start(string save = null)
    {
        Application.persistentDataPath = dataPath;
        // File.Delete does nothing when the file is absent, so the first test needs no guard.
        File.Delete(saveFile);
        if (save != null)
        {
            File.WriteAllText(saveFile, save);
        }
        game = Program.StartScene();
    }

    private static void Play(params string[] commands)
    {
        foreach (string command in commands)
        {
            // Fails the test on any command that Play does not know. "sell" passes even when
            // nothing is sold.
            Assert.True(Program.Play(game, command));
        }
    }

    private static string Label(string control)
    {
        return Program.Find<Text>(control).text;
    }

    /// <summary>
    /// With no file, or with a file that is not JSON, the scene must keep the values that
    /// StartScene sets.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("not json")]
    public void StartWithoutUsableSaveShowsInspectorValues(string save)
    {
        Start(save);
        Assert.Equal("1000$", game.moneyCounter.text);
        Assert.Equal("next shipment: 0/10", game.gunsCounter.text);
        Assert.Equal("0 shipments", game.shipmentsCounter.text);
        Assert.Equal("Profit: 1000$", game.profitCounter.text);
        Assert.Equal(StartLog, game.log.text);
    }

    [Fact]
    public void QuitSavesAndNextStartLoads()
    {
        Start();
        Play("activate assembler", "wait 12", "risk 0.57");
        string log = game.log.text;
        Engine.Quit();
        // Rebuilds without Start, so the save file from Quit is kept for the new scene to read.
        game = Program.StartScene();
        Assert.Equal("900$", game.moneyCounter.text);
        Assert.Equal("next shipment: 2/10", game.gunsCounter.text);
        Assert.Equal("1 shipments", game.shipmentsCounter.text);
        Assert.Equal("57%", Label("Risk Slider"));
        Assert.Equal(log, game.log.text);
    }

    [Fact]
    public void FramesSaveEveryThirtySeconds()
    {
        Start();
        Play("wait 30");
        Assert.True(File.Exists(saveFile));
    }

    [Fact]
    public void AssemblersMakeGoodsAndShipmentsUntilDeactivated()
    {
        Start();
        Play("activate assembler", "wait 3");
        Assert.Equal("next shipment: 3/10", game.gunsCounter.text);
        // The first check showed 3 goods after 3 s, so 50 s in all give 50 goods: five full
        // shipments of 10 with none left over.
        Play("wait 47");
        Assert.Equal("5 shipments", game.shipmentsCounter.text);
        Assert.Equal("500$", game.moneyCounter.text);
        // All ten pooled images, five goods and five crates, are expected to be shown by now.
        Assert.All(game.gunPool.Concat(game.cratePool), image => Assert.True(image.gameObject.activeSelf));
        // The second "activate assembler" toggles assembly off, so the count must stay at 0 for
        // the next 2 s.
        Play("activate assembler", "wait 2");
        Assert.Equal("next shipment: 0/10", game.gunsCounter.text);
    }

    [Fact]
    public void AssemblyNeedsTheWage()
    {
        // Fields missing from the save text keep their GameData defaults. At 50$ activation is
        // expected to fail, so the button must still read Activate.
        Start("""{"money":50,"assemblers":1,"log":""}""");
        Play("activate assembler");
        Assert.Equal("Activate", Label("AssemblerActivateButton"));
        game.gameData.money = 100;
        Play("activate assembler", "wait 12");
        Assert.EndsWith("-assemblers stopped due to insufficent wage", game.log.text);
        Assert.Equal("next shipment: 0/10", game.gunsCounter.text);
    }

    [Fact]
    public void HiringTakesItsPrice()
    {
        Start();
        Play("hire assembler", "hire agent");
        Assert.Equal("1000$", game.moneyCounter.text);
        Assert.Equal("1", Label("Assembler Button"));
        Assert.Equal("0", Label("Agent Button"));
        game.gameData.money = 45000;
        Play("hire assembler", "wait 1");
        // 45000$ down to 40000$ puts an assembler at 5000$, and the next step puts an agent at
        // 10000$.
        Assert.Equal("40000$", game.moneyCounter.text);
        Assert.Equal("2", Label("Assembler Button"));
        Assert.Equal("next shipment: 2/10", game.gunsCounter.text);
        Play("hire agent");
        Assert.Equal("30000$", game.moneyCounter.text);
        Assert.Equal("1", Label("Agent Button"));
        Assert.EndsWith("-hired agent for 10000$", game.log.text);
    }

    [Fact]
    public void FiringLowersTheCountsToZero()
    {
        Start("""{"assemblers":1,"agents":2,"log":""}""");
        // Each fire removes one. The extra fires that follow must leave both counts at 0, not
        // below it.
        Play("fire assembler", "fire agent");
        Assert.Equal("0", Label("Assembler Button"));
        Assert.Equal("1", Label("Agent Button"));
        Play("fire assembler", "fire agent", "fire agent");
        Assert.Equal("0", Label("Assembler Button"));
        Assert.Equal("0", Label("Agent Button"));
    }

    [Fact]
    public void BlueprintsRaiseTheProfitOnce()
    {
        Start();
        Play("buy rifle");
        Assert.Equal("Profit: 1000$", game.profitCounter.text);
        game.gameData.money = 150000;
        Play("buy rifle", "buy shotgun", "buy rifle", "buy shotgun");
        Assert.Equal("Profit: 8000$", game.profitCounter.text);
        // 150000$ is expected to buy both blueprints exactly once, and the repeated buys must take
        // nothing more.
        Assert.Equal("0$", game.moneyCounter.text);
        Assert.False(Program.Find<Button>("Assault Rifle Button").interactable);
        Engine.Quit();
        game = Program.StartScene();
        Assert.Equal("Profit: 8000$", game.profitCounter.text);
        // One sprite comes from StartScene, plus one for each blueprint bought.
        Assert.Equal(3, game.gunSprites.Count);
        Assert.False(Program.Find<Button>("Shotgun Button").interactable);
    }

    [Fact]
    public void RiskShowsPercentAndProfitOnTheCurve()
    {
        Start();
        Play("risk 0.57");
        Assert.Equal("57%", Label("Risk Slider"));
        // 0.57 lies halfway between the curve keys 0.15 and 0.99, so the scale is 3 and 1000$
        // becomes 3000$.
        Assert.Equal("Profit: 3000$", game.profitCounter.text);
    }

    [Fact]
    public void SaleAddsNetProfitOrFails()
    {
        Start("""{"money":10000,"shipments":2,"agents":2,"risk":0.57,"log":""}""");
        // Seed 2 rolls 0.77, then 0.40, against a threshold of 0.53.
        UnityEngine.Random.InitState(2);
        Play("sell");
        Assert.Equal("11300$", game.moneyCounter.text);
        Assert.EndsWith("-shipment net: 1300$", game.log.text);
        Play("sell");
        Assert.Equal("11300$", game.moneyCounter.text);
        Assert.EndsWith("-shipment delivery failed", game.log.text);
        Assert.Equal("0 shipments", game.shipmentsCounter.text);
        // Called directly, past the button check, with no shipments left, the count must stay at
        // 0.
        game.Sell();
        Assert.Equal("0 shipments", game.shipmentsCounter.text);
        Start("""{"money":500,"shipments":1,"agents":3,"log":""}""");
        Play("sell");
        Assert.Equal("0$", game.moneyCounter.text);
    }

    [Fact]
    public void AutoSellSellsOnlyWithoutLoss()
    {
        Start("""{"money":10000,"shipments":2,"agents":1,"log":""}""");
        // "wait 1" runs 8 frames. With one agent both shipments are expected to sell and the sell
        // button to be disabled; with two agents none are sold.
        Play("autosell on", "wait 1");
        Assert.Equal("0 shipments", game.shipmentsCounter.text);
        Assert.Equal("10100$", game.moneyCounter.text);
        Assert.False(game.sellButton.interactable);
        Start("""{"money":10000,"shipments":2,"agents":2,"log":""}""");
        Play("autosell on", "wait 1");
        Assert.Equal("2 shipments", game.shipmentsCounter.text);
    }

    [Fact]
    public void LogDropsItsOldestLine()
    {
        Start();
        Play("activate assembler");
        // The log keeps four lines, so a fifth line pushes out the first.
        Assert.Equal("-assemble goods\n-ship them\n-sell at your risk\n-reactivated assemblers", game.log.text);
    }

    [Fact]
    public void BeltPairsScrollOppositeWaysAndAnOddOneStays()
    {
        Start();
        Play("wait 1");
        // FindObjectsOfType returns the belts in creation order, so index i is "Conveyor Belt i".
        RawImage[] belts = MonoBehaviour.FindObjectsOfType<RawImage>();
        Assert.Equal(-0.316f, belts[0].uvRect.x, 3);
        Assert.Equal(0.316f, belts[1].uvRect.x, 3);
        Assert.Equal(0, belts[2].uvRect.x);
    }
}
