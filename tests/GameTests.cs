using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    private static readonly string folder = Directory.CreateTempSubdirectory().FullName;

    /// <summary>
    /// Starts the example's scene with its save file in a temporary folder, removed first unless kept.
    /// </summary>
    private static GameManager Start(bool keepSave = false)
    {
        Application.persistentDataPath = Path.Combine(folder, "save");
        if (!keepSave)
        {
            File.Delete(Application.persistentDataPath + "game_data.gd");
        }
        return Program.StartScene();
    }

    [Fact]
    public void StartWithoutSaveShowsInspectorValues()
    {
        GameManager game = Start();
        Assert.Equal("1000$", game.moneyCounter.text);
        Assert.Equal("next shipment: 0/10", game.gunsCounter.text);
        Assert.Equal("0 shipments", game.shipmentsCounter.text);
        Assert.Equal("Profit: 1000$", game.profitCounter.text);
        Assert.Equal("-factory opened\n-assemble goods\n-ship them\n-sell at your risk", game.log.text);
    }
}
