// The host's part, as Unity plays it: builds the scene that the Inspector would hold (blank placeholder
// sprites and clips), plays frames, and turns typed commands into the clicks of the scene's controls.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Maps each typed command to the name of the button it clicks. Hire and fire share the
    /// Assembler Button and the Agent Button, so only the first word tells them apart and picks Buy
    /// or FireStaff.
    /// </summary>
    private static readonly Dictionary<string, string> buttons = new Dictionary<string, string>
    {
        ["activate assembler"] = "AssemblerActivateButton", ["activate agent"] = "AgentActivateButton",
        ["hire assembler"] = "Assembler Button", ["hire agent"] = "Agent Button", ["buy rifle"] = "Assault Rifle Button",
        ["buy shotgun"] = "Shotgun Button", ["fire assembler"] = "Assembler Button", ["fire agent"] = "Agent Button",
    };

    /// <summary>
    /// Printed at the start and after an unknown command; the keys come from buttons, and the rest
    /// are handled by Play's own branches.
    /// </summary>
    private static readonly string commands = "commands: " + string.Join(", ", buttons.Keys)
        + ", risk 0.7, autosell on, autosell off, sell, wait 12, quit";

    /// <summary>
    /// Starts the scene that the Inspector would hold and returns its GameManager.
    /// </summary>
    public static GameManager StartScene()
    {
        // Set inside the build callback, which Engine.StartScene runs before it returns, so the
        // GameManager is in place when this method returns it.
        GameManager game = null;
        Engine.StartScene(() =>
        {
            GameObject manager = new GameObject("GameManager");
            manager.AddComponent<AudioSource>();
            game = manager.AddComponent<GameManager>();
            game.shipmentSize = 10;
            game.profit = 1000;
            game.poolDelay = 0.5f;
            // With AnimationCurve's straight-line Evaluate, a risk of 0.57 lies halfway between
            // the keys and gives 1 + (5 − 1) × 0.42 / 0.84 = 3.
            game.profitScale = new AnimationCurve(new Keyframe(0.15f, 1), new Keyframe(0.99f, 5));
            game.gunSprites = new List<Sprite> { new Sprite() };
            game.sellSuccess = new AudioClip { name = "sell success" };
            game.sellFail = new AudioClip { name = "sell fail" };
            game.gameData = new GameManager.GameData { money = 1000, assemblers = 1, risk = 0.15f };
            game.log = Control<Text>("Log", null);
            game.log.text = "-factory opened\n-assemble goods\n-ship them\n-sell at your risk";
            game.moneyCounter = Control<Text>("Money Counter", null);
            game.gunsCounter = Control<Text>("Goods Counter", null);
            game.shipmentsCounter = Control<Text>("Shipments Counter", null);
            game.profitCounter = Control<Text>("Profit Counter", null);
            game.sellButton = Control<Button>("Sell Button", null);
            // The empty label still gives the slider a child Text of the same name, which the
            // tests read back as the risk percentage.
            game.riskSlider = Control<Slider>("Risk Slider", "");
            // Hire buttons carry their count and activate buttons their state as a child Text, and
            // Find<Text> with the control's name reaches that label because only the child holds a
            // Text.
            Control<Button>("Assembler Button", "1");
            Control<Button>("Agent Button", "0");
            Control<Button>("AssemblerActivateButton", "Activate");
            Control<Button>("AgentActivateButton", "Activate");
            Control<Button>("Assault Rifle Button", null).gameObject.AddComponent<Image>().sprite = new Sprite();
            Control<Button>("Shotgun Button", null).gameObject.AddComponent<Image>().sprite = new Sprite();
            Control<Toggle>("AutoSell Toggle", null);
            game.gunPool = Pool("Good");
            game.cratePool = Pool("Crate");
            // There are three belts, an odd count, and the tests expect the first two to scroll in
            // opposite directions while the third stays put.
            for (int i = 0; i < 3; i++)
            {
                Control<RawImage>("Conveyor Belt " + i, null);
            }
        });
        return game;
    }

    /// <summary>
    /// Makes an object holding a T and, unless label is null, a child Text of the same name.
    /// </summary>
    private static T Control<T>(string name, string label) where T : Component, new()
    {
        GameObject control = new GameObject(name);
        if (label != null)
        {
            new GameObject(name, control).AddComponent<Text>().text = label;
        }
        return control.AddComponent<T>();
    }

    private static Image[] Pool(string name)
    {
        // Makes five inactive images named "Good 0" to "Good 4" or "Crate 0" to "Crate 4", each
        // with an Animator on its object.
        Image[] pool = new Image[5];
        for (int i = 0; i < pool.Length; i++)
        {
            pool[i] = Control<Image>(name + " " + i, null);
            pool[i].gameObject.AddComponent<Animator>();
            pool[i].gameObject.SetActive(false);
        }
        return pool;
    }

    public static T Find<T>(string name) where T : Component
    {
        // Returns the first component of type T in scene creation order whose object has this
        // name, or null when none matches.
        return Array.Find(MonoBehaviour.FindObjectsOfType<T>(), c => c.name == name);
    }

    /// <summary>
    /// Sends what the scene's controls would send for one typed command; false for an unknown one.
    /// </summary>
    public static bool Play(GameManager game, string command)
    {
        string[] words = command.Split(' ');
        // Only a two-word command whose second word parses as a dotted number, whatever the
        // machine's culture, reaches the risk and wait branches; other two-word commands such as
        // "hire agent" fall through.
        if (words.Length == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float number))
        {
            if (words[0] == "risk")
            {
                game.riskSlider.value = number;
                // Sets the value first and then calls SetRisk, as the slider's change event would.
                game.SetRisk();
                return true;
            }
            if (words[0] == "wait")
            {
                // Runs frames until their summed deltaTime reaches the number. With 0.125 s
                // frames, "wait 12" runs 96 frames, "wait 0.2" runs 2, and zero or a negative
                // number runs none.
                for (float waited = 0; waited < number; waited += Time.deltaTime)
                {
                    Engine.Frame();
                }
                return true;
            }
        }
        if (buttons.TryGetValue(command, out string buttonName))
        {
            Button button = Find<Button>(buttonName);
            if (!button.interactable)
            {
                // A button that can't be clicked sends nothing.
            }
            else if (words[0] == "activate")
            {
                game.ToggleActivation(button);
            }
            else if (words[0] == "fire")
            {
                game.FireStaff(button);
            }
            else
            {
                game.Buy(button);
            }
            return true;
        }
        if (command == "autosell on" || command == "autosell off")
        {
            Toggle autoSell = Find<Toggle>("AutoSell Toggle");
            // Sets isOn before ToggleAutoSell reads it from the toggle it is passed.
            autoSell.isOn = command == "autosell on";
            game.ToggleAutoSell(autoSell);
            return true;
        }
        if (command == "sell" && game.sellButton.interactable)
        {
            game.Sell();
        }
        // "sell" counts as handled even when the button was not clickable, and a clicked but
        // unclickable hire, fire or buy button also returned true above. Any other command reaches
        // here unknown and gives false.
        return command == "sell";
    }

    public static void Main()
    {
        GameManager game = StartScene();
        Console.WriteLine(commands);
        // Starts empty so that the first pass prints the state without playing a command; blank
        // input lines do the same.
        string command = "";
        // ReadLine gives null at the end of input, which stops the loop like "quit" and still
        // reaches Engine.Quit.
        while (command != null && command != "quit")
        {
            if (command != "" && !Play(game, command))
            {
                Console.WriteLine(commands);
            }
            foreach (Text text in MonoBehaviour.FindObjectsOfType<Text>())
            {
                Console.WriteLine(text.name + ": " + text.text);
            }
            Console.WriteLine("Sell Button: " + (game.sellButton.interactable ? "clickable" : "not clickable"));
            command = Console.ReadLine();
        }
        Engine.Quit();
    }
}
