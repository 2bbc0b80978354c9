/*
 * Runs a Unity idle game in which guns are assembled on a timer, bundled into shipments and sold
 * against a risk roll, with staff and blueprints bought from the earnings. All persistent state
 * sits in GameData, which Awake loads from JSON in persistentDataPath before the first UI refresh;
 * it is saved every 30 seconds and on quit. Assemble is scheduled by InvokeRepeating at the rate
 * of one gun per assembler per second. Update stops assembly when wages can't be paid and
 * auto-sells whenever a sale would net zero or more. A sale is worth profit scaled by profitScale
 * at the current risk, then adjusted for agents by CalculateNetProfit.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    #region Variables

    /// <summary>
    /// Guns per shipment; Assemble turns the gun count into a shipment once it reaches this value.
    /// </summary>
    public int shipmentSize;
    /// <summary>
    /// Base gross per sale, set in the Inspector; blueprint bonuses are added at runtime and on
    /// load, while only profitBonus is saved.
    /// </summary>
    public int profit;
    public Image[] gunPool;
    public Image[] cratePool;
    public Text moneyCounter;
    public Text gunsCounter;
    public Text shipmentsCounter;
    public Button sellButton;
    public List<Sprite> gunSprites;
    /// <summary>
    /// Its starting text becomes the saved log when no save file can be loaded.
    /// </summary>
    [HideInInspector] public Text log;
    public Slider riskSlider;
    /// <summary>
    /// Multiplies profit by the curve value at the current risk, e.g. profit 2000 at a curve value
    /// of 1.5 gives a gross of 3000.
    /// </summary>
    public AnimationCurve profitScale;
    public Text profitCounter;

    /// <summary>
    /// X indexes gunPool and Y indexes cratePool; both start at zero, so the first image used in
    /// each pool is index 1.
    /// </summary>
    private Vector2Int poolIndex = Vector2Int.zero;
    /// <summary>
    /// Animation cooldowns, x for guns and y for crates, counted down in Update and clamped to [0,
    /// poolDelay]; while one is above zero, assembly and shipping still count but play no
    /// animation.
    /// </summary>
    private Vector2 delay;
    public float poolDelay;
    public AudioClip sellSuccess;
    public AudioClip sellFail;
    private AudioSource src;
    /// <summary>
    /// Every RawImage found at Awake, scrolled in pairs as conveyor belts.
    /// </summary>
    private RawImage[] conveyorBelts;

    public GameData gameData;

    #endregion

    [Serializable]
    public class GameData
    {
        public int money;
        public int guns;
        public int shipments;
        /// <summary>
        /// The Range attribute limits only the Inspector; values read from a save are not clamped.
        /// </summary>
        [Range(0.15f, 0.99f)]
        public float risk;
        public bool autoSell;
        public string log;
        public int assemblers;
        public int agents;
        public int profitBonus;
        /// <summary>
        /// Names of bought blueprint buttons, matched against Button names when loading.
        /// </summary>
        public List<string> blueprints = new List<string>();
    }

    #region DataIO
    private void SaveData()
    {
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "game_data.gd"), JsonUtility.ToJson(gameData));
        Debug.Log("Data Saved");
    }

    private void LoadData()
    {
        // If the file is missing or fails to parse as JSON, the defaults stay and the scene's log
        // text is copied in, so GlobalUpdateUI does not blank the log.
        if (File.Exists(Path.Combine(Application.persistentDataPath, "game_data.gd")))
        {
            GameData loaded = null;
            try
            {
                loaded = JsonUtility.FromJson<GameData>(File.ReadAllText(Path.Combine(Application.persistentDataPath, "game_data.gd")));
            }
            catch (ArgumentException)
            {
            }
            if (loaded != null)
            {
                gameData = loaded;
                // Bought blueprints keep their profit, their goods and their spent buttons.
                profit += gameData.profitBonus;
                // Restores each bought blueprint by button name: the button is disabled and its
                // sprite joins the pool of gun images.
                foreach (Button b in FindObjectsOfType<Button>())
                {
                    if (gameData.blueprints.Contains(b.name))
                    {
                        b.interactable = false;
                        gunSprites.Add(b.image.sprite);
                    }
                }
                Debug.Log("Data Loaded");
            }
            else
            {
                gameData.log = log.text;
            }
        }
        else
        {
            gameData.log = log.text;
        }
    }
    #endregion

    #region MonoBehaviour
    private void Awake()
    {
        // Seeds Unity's random generator from the clock ticks truncated to int.
        UnityEngine.Random.InitState((int)DateTime.Now.Ticks);
        src = GetComponent<AudioSource>();
        // LoadData must run before GlobalUpdateUI because the UI is filled from gameData.
        conveyorBelts = FindObjectsOfType<RawImage>();
        LoadData();
        GlobalUpdateUI();
        // Invoked by method name, so renaming SaveData silently stops the autosave.
        InvokeRepeating("SaveData", 30.0f, 30.0f);
        Input.backButtonLeavesApp = true;
    }

    private void OnApplicationQuit()
    {
        SaveData();
    }

    private void Update()
    {
        // Wages are 100 per assembler; e.g. 3 assemblers need at least 300 money, or the running
        // timer is cancelled.
        if (gameData.money - 100 * gameData.assemblers < 0 && IsInvoking("Assemble"))
        {
            LogUpdate("-assemblers stopped due to insufficent wage");
            CancelInvoke("Assemble");
        }

        if (gameData.autoSell)
        {
            // Runs every frame while net profit is non-negative; Sell itself does nothing when
            // there are no shipments.
            if (CalculateNetProfit(Mathf.RoundToInt(profit * profitScale.Evaluate(gameData.risk))) >= 0)
            {
                Sell();
            }
        }

        // Steps through the belts two at a time, scrolling even indices left and odd ones right;
        // with an odd count, the last belt stays still.
        for (int i = 0; i < conveyorBelts.Length - 1; i += 2)
        {
            conveyorBelts[i].uvRect = new Rect(Time.time * -0.316f, 0, 1, 1);
            conveyorBelts[i + 1].uvRect = new Rect(Time.time * 0.316f, 0, 1, 1);
        }

        delay.Set(Mathf.Clamp(delay.x - Time.deltaTime, 0, poolDelay), Mathf.Clamp(delay.y - Time.deltaTime, 0, poolDelay));
    }
    #endregion

    public void ToggleActivation(Button b)
    {
        switch (b.name)
        {
            case ("AssemblerActivateButton"):
                if (IsInvoking("Assemble"))
                {
                    CancelInvoke("Assemble");
                }
                else
                {
                    if (gameData.money - 100 * gameData.assemblers >= 0)
                    {
                        // Starts assembly at an interval of 1 / assemblers seconds, e.g. 4
                        // assemblers give one gun every 0.25 s.
                        InvokeRepeating("Assemble", 1.0f / gameData.assemblers, 1.0f / gameData.assemblers);
                    }
                }
                LogUpdate(IsInvoking("Assemble") ? "-reactivated assemblers" : "-deactivated assemblers");
                b.GetComponentInChildren<Text>().text = IsInvoking("Assemble") ? "Deactivate" : "Activate";
                break;
            case ("AgentActivateButton"):
                break;

        }
    }

    #region Money4Guns
    public void Assemble()
    {
        gameData.guns++;
        // Animates a gun only when the gun cooldown has run out.
        if (delay.x == 0)
        {
            delay.x = poolDelay;
            // Advances and wraps the pool index; e.g. with 5 images the index cycles 1, 2, 3, 4, 0.
            poolIndex.x = Mathf.RoundToInt(Mathf.Repeat(poolIndex.x + 1, gunPool.Length));
            gunPool[poolIndex.x].sprite = gunSprites[UnityEngine.Random.Range(0, gunSprites.Count)];
            gunPool[poolIndex.x].gameObject.SetActive(true);
            gunPool[poolIndex.x].GetComponent<Animator>().SetTrigger("assemble");
        }
        // On reaching shipmentSize, the gun count resets, one shipment is added, and wages are
        // charged only while the timer runs, with money clamped at zero.
        if (gameData.guns >= shipmentSize)
        {
            if (delay.y == 0)
            {
                delay.y = poolDelay;
                poolIndex.y = Mathf.RoundToInt(Mathf.Repeat(poolIndex.y + 1, cratePool.Length));
                cratePool[poolIndex.y].gameObject.SetActive(true);
                cratePool[poolIndex.y].GetComponent<Animator>().SetTrigger("ship");
            }
            gameData.guns = 0;
            gameData.shipments++;
            if (IsInvoking("Assemble"))
            {
                gameData.money = Mathf.Clamp(gameData.money - 100 * gameData.assemblers, 0, int.MaxValue);
                if (gameData.assemblers > 0) LogUpdate("shipment created: -" + (100 * gameData.assemblers) + "$");
            }
            moneyCounter.text = gameData.money + "$";
        }
        // The sell button stays disabled under auto-sell, since Update sells on its own.
        sellButton.interactable = gameData.autoSell ? false : gameData.shipments > 0;
        gunsCounter.text = "next shipment: " + gameData.guns + "/" + shipmentSize;
        shipmentsCounter.text = gameData.shipments + " shipments";
    }

    public void Buy(Button b)
    {
        switch (b.name)
        {
            case ("Assembler Button"):
                if (gameData.money >= 5000)
                {
                    gameData.money -= 5000;
                    gameData.assemblers++;
                    moneyCounter.text = gameData.money + "$";
                    b.GetComponentInChildren<Text>().text = gameData.assemblers.ToString();
                    LogUpdate("-hired assembler for 5000$");
                    if (IsInvoking("Assemble"))
                    {
                        CancelInvoke("Assemble");
                    }
                    // The timer is cancelled first so that two repeating invokes don't stack; it
                    // then restarts at the new rate.
                    InvokeRepeating("Assemble", 1.0f / gameData.assemblers, 1.0f / gameData.assemblers);
                }
                break;

            case ("Agent Button"):
                if (gameData.money >= 30000)
                {
                    int moneyBefore = gameData.money;
                    // The fee is 25% of current money, not a fixed price, e.g. 40000 becomes 30000
                    // and 10000 is logged.
                    gameData.money = Mathf.RoundToInt(gameData.money * 0.75f); //25% finders fee
                    gameData.agents++;
                    moneyCounter.text = gameData.money + "$";
                    b.GetComponentInChildren<Text>().text = gameData.agents.ToString();
                    LogUpdate("-hired agent for " + (moneyBefore - gameData.money) + "$");
                }
                break;

            // A blueprint raises profit and the saved profitBonus, records the button name,
            // disables the button and adds its sprite to the random gun images.
            case ("Assault Rifle Button"):
                if (gameData.money >= 50000)
                {
                    profit += 2000;
                    gameData.profitBonus += 2000;
                    gameData.blueprints.Add(b.name);
                    gameData.money -= 50000;
                    b.interactable = false;
                    LogUpdate("-bought assault rifle blueprint:");
                    LogUpdate("  -50000$  profit: +2000$");
                    gunSprites.Add(b.image.sprite);
                    GlobalUpdateUI();
                }
                break;

            case ("Shotgun Button"):
                if (gameData.money >= 100000)
                {
                    profit += 5000;
                    gameData.profitBonus += 5000;
                    gameData.blueprints.Add(b.name);
                    gameData.money -= 100000;
                    b.interactable = false;
                    LogUpdate("-bought shotgun blueprint:");
                    LogUpdate("  -100000$  profit: +5000$");
                    gunSprites.Add(b.image.sprite);
                    GlobalUpdateUI();
                }
                break;
        }
    }

    /// <summary>
    /// A fired assembler restarts the timer at the slower rate, or leaves it stopped at zero;
    /// agents are clamped at zero, so firing with none still logs.
    /// </summary>
    public void FireStaff(Button b)
    {
        switch (b.name)
        {
            case ("Assembler Button"):
                if (gameData.assemblers > 0)
                {
                    gameData.assemblers--;
                    b.GetComponentInChildren<Text>().text = gameData.assemblers.ToString();
                    LogUpdate("-fired assembler");
                    if (IsInvoking("Assemble"))
                    {
                        CancelInvoke("Assemble");
                    }
                    if (gameData.assemblers > 0)
                    {
                        InvokeRepeating("Assemble", 1.0f / gameData.assemblers, 1.0f / gameData.assemblers);
                    }
                }
                break;

            case ("Agent Button"):
                gameData.agents = Mathf.Clamp(gameData.agents - 1, 0, int.MaxValue);
                b.GetComponentInChildren<Text>().text = gameData.agents.ToString();
                LogUpdate("-fired agent");
                break;
        }
    }
    #endregion

    #region RiskSelling
    public void SetRisk()
    {
        // Reads the slider and refreshes the percentage label and the scaled profit preview.
        gameData.risk = riskSlider.value;
        riskSlider.GetComponentInChildren<Text>().text = Mathf.RoundToInt(gameData.risk * 100) + "%";
        profitCounter.text = "Profit: " + Mathf.RoundToInt(profit * profitScale.Evaluate(gameData.risk)) + "$";
    }

    public void ToggleAutoSell(Toggle toggle)
    {
        gameData.autoSell = toggle.isOn;
    }

    private int CalculateNetProfit(int gross)
    {
        // Each agent adds 5% of the gross and takes 1000 per sale, e.g. gross 2000 with 3 agents
        // nets 2000 + 300 - 3000 = -700.
        gross += Mathf.RoundToInt(gross * gameData.agents * 0.05f) - 1000 * gameData.agents;
        if (gameData.money < 0) gameData.money = int.MaxValue;
        return gross;
    }

    public void Sell()
    {
        if (gameData.shipments > 0)
        {
            gameData.shipments--;
            // Each agent lowers the effective risk by 0.02; e.g. risk 0.5 with 5 agents succeeds
            // when the roll exceeds 0.4, about 60% of the time.
            if (UnityEngine.Random.value > gameData.risk - (gameData.agents * 0.02f))
            {
                // Money is clamped so a loss never takes it below zero, nor a gain past int.MaxValue.
                gameData.money = (int)Math.Clamp((long)gameData.money + CalculateNetProfit(Mathf.RoundToInt(profit * profitScale.Evaluate(gameData.risk))), 0, int.MaxValue);
                // A playing sound is stopped before the success clip; the failure clip plays over
                // whatever is already sounding.
                if (src.isPlaying)
                {
                    src.Stop();
                }
                src.PlayOneShot(sellSuccess);
                // Computes the same net value again for the log line.
                LogUpdate("-shipment net: " + CalculateNetProfit(Mathf.RoundToInt(profit * profitScale.Evaluate(gameData.risk))) + "$");
            }
            else
            {
                src.PlayOneShot(sellFail);
                LogUpdate("-shipment delivery failed");
            }
            shipmentsCounter.text = gameData.shipments + " shipments";
            moneyCounter.text = gameData.money + "$";
            sellButton.interactable = gameData.autoSell ? false : gameData.shipments > 0;
        }
    }
    #endregion

    public void LogUpdate(string newline)
    {

        // Drops everything up to and including the first newline, then appends the new line, so
        // the log keeps a fixed number of lines; text with no newline is kept whole.
        log.text = log.text.Substring(log.text.IndexOf("\n") + 1) + Environment.NewLine + newline;
        gameData.log = log.text;
    }

    /// <summary>
    /// Pushes all of gameData into the UI at once; it is used after loading and after a blueprint
    /// purchase changes profit.
    /// </summary>
    public void GlobalUpdateUI()
    {
        moneyCounter.text = gameData.money + "$";
        gunsCounter.text = "next shipment: " + gameData.guns + "/" + shipmentSize;
        shipmentsCounter.text = gameData.shipments + " shipments";
        sellButton.interactable = gameData.autoSell ? false : gameData.shipments > 0;
        riskSlider.value = gameData.risk;
        riskSlider.GetComponentInChildren<Text>().text = Mathf.RoundToInt(gameData.risk * 100) + "%";
        profitCounter.text = "Profit: " + Mathf.RoundToInt(profit * profitScale.Evaluate(gameData.risk)) + "$";
        log.text = gameData.log;
    }
}
