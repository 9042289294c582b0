/*
 * Runs a sliding-merge puzzle on a square isometric grid: it builds the board, reads arrow keys,
 * slides and merges tiles, spawns new ones, and saves or restores the game. Tiles are pooled
 * objects whose pool id is a theme base (0, 100 … 500) plus the tile level, and the isotiles array
 * holds the logical board while transforms and tweens only show it. A successful move sets state
 * to CheckingMatches. The next Update starts ProcessNewTile, which waits kAnimationSpeed, spawns a
 * tile, clears merge flags and reopens input behind a short lastAction cooldown. Theme buttons,
 * purchase callbacks, panels, sound, a thunder power that removes tiles, and analytics calls all
 * work on this same shared state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;

public class GameController : MonoBehaviour {

    const string occupiedTag    = "Tile";
    /// <summary>
    /// Storage keys passed to ES2. They share one file and differ only by tag, so the board, grid
    /// size, theme set, score and thunder charges are stored side by side.
    /// </summary>
    const string mapPath        = "save.es?encrypt=true&password=YOUR_SAVE_PASSWORD&tag=map";
    const string mapSize        = "save.es?encrypt=true&password=YOUR_SAVE_PASSWORD&tag=mapSize";
    const string mapSet         = "save.es?encrypt=true&password=YOUR_SAVE_PASSWORD&tag=mapSet";                 
    const string mapPop         = "save.es?encrypt=true&password=YOUR_SAVE_PASSWORD&tag=mapPop";                  
    const string mapThunder     = "save.es?encrypt=true&password=YOUR_SAVE_PASSWORD&tag=mapThunder";

    /// <summary>
    /// Never assigned, so it stays null. Comparisons with it act as null checks, and UpgradeIsoTile
    /// writes it to clear a cell.
    /// </summary>
    GameObject empty;
    /// <summary>
    /// Seconds ProcessNewTile waits after a move before spawning, so the slide tweens have time to
    /// play.
    /// </summary>
    public static float kAnimationSpeed = 0.25f;
    public GameObject tutorial;
    public GameObject rain;
    public GameObject snow;
    /// <summary>
    /// One of these per-theme values is copied into currentTileSet. UpgradeIsoTile compares a
    /// merging tile's level with it: below it the pair upgrades, at or above it both tiles vanish.
    /// </summary>
    public int tilePrefabs;
    public int cartoonTilePrefabs;
    public int modernTilePrefabs;
    public int farmTilePrefabs;
    public int twentyFirstPrefabs;
    public int ageOfEmprePrefabs;
    /// <summary>
    /// Board size. The grid-size buttons keep the two equal at 4, 5 or 6, and Load sets rows from
    /// cols because only cols is saved.
    /// </summary>
    private int rows = 4;
    private int cols = 4;
    /// <summary>
    /// Background cell objects from pool 9998, one per cell. They are kept so SetupGrid can return
    /// them when the grid is rebuilt.
    /// </summary>
    List<GameObject> tiles;
    /// <summary>
    /// Logical board indexed [column x, row y], where null means an empty cell. Moves, merges,
    /// spawns and saves all read this array rather than the transforms.
    /// </summary>
    GameObject[,] isotiles;
    /// <summary>
    /// Highest level merged this game. Raising it unlocks art, refreshes the bubble, and past 4
    /// tries to grant a thunder charge.
    /// </summary>
    int maxLevel;
    public GameObject highBubbleObj;
    public TextMeshProUGUI highBubble;
    MyAnalytics anal;
    Image highBubbleObjImg;
    RectTransform highBubbleRect;
    /// <summary>
    /// Spawn levels. On 4x4 and 5x5 boards about 9 percent of new tiles are maxTileLevel, and the
    /// rest are minTileLevel.
    /// </summary>
    int minTileLevel = 1;
    int maxTileLevel = 2;
    /// <summary>
    /// Cooldown put into lastAction after each spawn. CanMove refuses moves until Update has
    /// counted it down, so a held arrow key does not fire again the instant input reopens.
    /// </summary>
    private float delay = 0.08f;
    /// <summary>
    /// WaitingForInput accepts keyboard moves. CheckingMatches is set by a move and consumed on the
    /// next Update. PendingNewTile covers the spawn coroutine, and GameOver stops Update from
    /// reading keys.
    /// </summary>
    enum States
    {
        WaitingForInput,
        CheckingMatches,
        GameOver,
        PendingNewTile
    }
    ScoreController score;
    States state;
    /// <summary>
    /// Seconds left before CanMove allows a move. Update subtracts frame time every frame, so it
    /// goes negative while the player is idle.
    /// </summary>
    float lastAction;
    private Color starColor;
    
    /// <summary>
    /// Play time accumulated in Update and sent to analytics at game over, then reset.
    /// </summary>
    private float duration;
    SaveController save;
    /// <summary>
    /// Copy of the active theme's per-theme value, which UpgradeIsoTile uses as the merge cap.
    /// </summary>
    private int currentTileSet;
    /// <summary>
    /// Pool base of the tiles currently on the board. During a theme change it lags currentSet, so
    /// the old tiles go back to their own pools.
    /// </summary>
    private int existingSet;
    /// <summary>
    /// Pool base for new tiles. It is -1 until a theme is chosen or loaded, which stops
    /// ShowThemePanel from closing the panel.
    /// </summary>
    private int currentSet = -1;

    [SerializeField]
    private GameObject themePanel;
    [SerializeField]
    private TextMeshProUGUI theme1;
    [SerializeField]
    private TextMeshProUGUI theme2;
    [SerializeField]
    private TextMeshProUGUI theme3;
    [SerializeField]
    private TextMeshProUGUI theme4;
    [SerializeField]
    private TextMeshProUGUI theme5;
    [SerializeField]
    private TextMeshProUGUI theme6;      
    [SerializeField]
    private TextMeshProUGUI theme4Cost;
    [SerializeField]
    private TextMeshProUGUI theme5Cost;    
    [SerializeField]
    private TextMeshProUGUI theme6Cost;          
    [SerializeField]
    private GameObject gridSizePanel;
    [SerializeField]
    private GameObject unlockPanel;
    [SerializeField]
    private GameObject thunder;
    [SerializeField]
    private TextMeshProUGUI thunderCount;
    [SerializeField]
    InAudioNode high;
    [SerializeField]
    InAudioNode click;
    [SerializeField]
    InAudioNode spawn;
    [SerializeField]
    InMusicGroup music;
    [SerializeField]
    private GameObject thunderTutorial;
    [SerializeField]
    Image soundImage;
    [SerializeField]
    private GameObject gameoverFB;
    [SerializeField]
    private GameObject uiFB;
    [SerializeField]
    private GameObject scoresTop;
    [SerializeField]
    private GameObject unlocks;
    [SerializeField]
    private GameObject restartPanel;
    bool mute = false;
    /// <summary>
    /// Thunder charges. GrantThunder caps them at 3; they are saved with the map and reset by
    /// NewGame and GameOver.
    /// </summary>
    int godsMightCount = 0;
    [SerializeField]
    private GameObject quitPanel;
    [SerializeField]
    GameObject guianimPref;

    Purchase iap;
    /// <summary>
    /// Count of filled cells, kept in step with isotiles by spawn, merge, thunder and load.
    /// Spawning, GodsMight and the moves-left check rely on it instead of scanning the board.
    /// </summary>
    int activeTiles = 0;
    /// <summary>
    /// Set by UpdateTheme4 to UpdateTheme6. While a flag is false, the matching ChangeTo method
    /// starts a purchase instead of switching themes.
    /// </summary>
    bool purchasedTheme4;
    bool purchasedTheme5;
    bool purchasedTheme6;

    /// <summary>
    /// Caches sibling components before any Start runs. It creates the GUI animation system from
    /// its prefab if none exists, because Start uses GUIAnimSystem.Instance straight away.
    /// </summary>
    void Awake()
    {
        anal = gameObject.GetComponent<MyAnalytics>();
        save = GetComponent<SaveController>();
        iap = GetComponent<Purchase>();

        if (GUIAnimSystem.Instance == null)
        {
            Instantiate(guianimPref);
        }
    }
    // Use this for initialization
    void Start ()
    {
        // tiles and isotiles must exist before Load or SetupGrid touch them.
        tiles = new List<GameObject>();
        isotiles = new GameObject[cols, rows];
        currentTileSet = tilePrefabs;

        Application.targetFrameRate = 40;
        // Every panel starts hidden through MoveOut. Each later opens with SetActive(true)
        // followed by MoveIn.
        GUIAnimSystem.Instance.MoveOut(quitPanel.transform, true);

        score = GetComponent<ScoreController>();
        highBubbleObjImg = highBubbleObj.GetComponent<Image>();
        starColor = highBubbleObjImg.color;
        highBubbleRect = highBubbleObj.GetComponent<RectTransform>();

        // Show theme panel if first time
        int currentTheme = PlayerPrefs.GetInt("theme", -1);
        // The PlayerPrefs key "theme" holds 1 to 6 for the chosen theme, or -1 when nothing has
        // been stored yet.
        if (currentTheme == -1)
        {
            themePanel.SetActive(true);
            GUIAnimSystem.Instance.MoveIn(themePanel.transform, true);
        }
        else
        {
            GUIAnimSystem.Instance.MoveOut(themePanel.transform, true);
        }

        // Tells user about thunder tile on new game
        GUIAnimSystem.Instance.MoveOut(thunderTutorial.transform, true);

        GUIAnimSystem.Instance.MoveOut(gridSizePanel.transform, true);
        GUIAnimSystem.Instance.MoveOut(unlockPanel.transform, true);

        InAudio.Music.Play(music);

        // A saved game restores the grid, theme and tiles itself, so the fresh-board path below is
        // skipped.
        if (Load())
        {
            return;
        }

        // SET UP GRID
        SetupGrid();     

        // Reapplies the stored theme. The Load… log strings let the paid themes skip their
        // purchase check. A first run (-1) matches no case, so the theme panel stays up with
        // currentSet still -1.
        switch(currentTheme)
        {
            case 1:     ChangeToOriginal("LoadOriginalTheme");          break;
            case 2:     ChangeToCartoon("LoadCartoonTheme");            break;
            case 3:     ChangeToModern("LoadModernTheme");              break;
            case 4:     ChangeToFarm("LoadFarmTheme");                  break;
            case 5:     ChangeTo21st("Load21stTheme");                  break;
            case 6:     ChangeToAOE("LoadAOETheme");                    break;
        }          
    }

    /// <summary>
    /// Toggles the grid-size panel. Update also calls it to close the panel on Escape.
    /// </summary>
    public void ShowGridChange()
    {
        Click();
        if (!gridSizePanel.activeInHierarchy)
        {
            gridSizePanel.SetActive(true);
            GUIAnimSystem.Instance.MoveIn(gridSizePanel.transform, true);
        }
        else
        {
            GUIAnimSystem.Instance.MoveOut(gridSizePanel.transform, true);
        }
    }

    public void ShowUnlockPanel()
    {
        Click();
        if(!unlockPanel.activeInHierarchy)
        {
            unlockPanel.SetActive(true);
            GUIAnimSystem.Instance.MoveIn(unlockPanel.transform, true);
        }
        else
        {
            GUIAnimSystem.Instance.MoveOut(unlockPanel.transform, true);
        }
    }

    /// <summary>
    /// Returns every tile to its pool while cols and rows still match the old array, then resizes,
    /// rebuilds the grid and starts a new game with an ad. ChangeTo55 and ChangeTo66 follow the
    /// same steps for 5 and 6.
    /// </summary>
    public void ChangeTo44()
    {
        anal.LogClick("Grid44");
        // Destroy old tiles
        for (int i = 0; i < cols; i++)
        {
            for (int j = 0; j < rows; j++)
            {
                if (isotiles[i, j] != null)
                {
                    // The pool id is existingSet plus level; for example, a level 3 tile of set
                    // 200 goes back to pool 203.
                    FastPoolManager.GetPool(existingSet + isotiles[i, j].GetComponent<Tile>().level).FastDestroy(isotiles[i, j]);
                }

                isotiles[i, j] = null;
            }
        }

        cols = 4;
        rows = 4;
        SetupGrid();

        NewGame();
    }

    public void ChangeTo55()
    {
        anal.LogClick("Grid55");
        for (int i = 0; i < cols; i++)
        {
            for (int j = 0; j < rows; j++)
            {
                if (isotiles[i, j] != null)
                {
                    FastPoolManager.GetPool(existingSet +  isotiles[i, j].GetComponent<Tile>().level).FastDestroy(isotiles[i, j]);
                }

                isotiles[i, j] = null;
            }
        }

        cols = 5;
        rows = 5;
        SetupGrid();

        NewGame();
    }

    public void ChangeTo66()
    {
        anal.LogClick("Grid66");
        for (int i = 0; i < cols; i++)
        {
            for (int j = 0; j < rows; j++)
            {
                if (isotiles[i, j] != null)
                {
                    FastPoolManager.GetPool(existingSet + isotiles[i, j].GetComponent<Tile>().level).FastDestroy(isotiles[i, j]);
                }

                isotiles[i, j] = null;
            }
        }

        cols = 6;
        rows = 6;
        SetupGrid();

        NewGame();
    }

    void SetupGrid()
    {
        // Set camera pos based on size of grid
        Camera.main.transform.position = new Vector3(1.5f + (cols - 4) * 0.5f, 0.75f, -15);
        // Centres and zooms the orthographic camera for the grid size: 4x4 gives x 1.5 and size
        // 3.5, 6x6 gives x 2.5 and size 5.
        Camera.main.orthographicSize = 3.5f + (cols - 4) * 0.75f;

        // Clear tiles
        isotiles = new GameObject[cols, rows];

        // isotiles is freshly allocated just above, so any tiles in the old array must already
        // have been returned by the caller. Background cells go back to pool 9998, where they came
        // from.
        for (int i = 0; i < tiles.Count; i++)
        {
            FastPoolManager.GetPool(9998).FastDestroy(tiles[i]);
        }

        tiles.Clear();

        // Create new graph
        grid = new IsoGrid(cols, rows, 0.5f, 0.285f, 0f);

        // Spawn empty tiles
        for (int i = 0; i < cols; i++)
        {
            for (int j = 0; j < rows; j++)
            {
                // Background cells use 0 as the third position argument, while game tiles use 1.
                GameObject emptyTile = FastPoolManager.GetPool(9998).FastInstantiate();
                emptyTile.transform.position = IsoGrid.GetIsoWorldPositionFromGridPosition(i, j, 0, 1);
                tiles.Add(emptyTile);
            }
        }

    }

    public void Click()
    {
        InAudio.Play(Camera.main.gameObject, click);
    }

    /// <summary>
    /// Each ChangeTo method stores the theme index and shows only that theme's label. It sets
    /// currentSet to the pool base before NewGame, so fresh tiles use the new art, and sets
    /// existingSet only afterwards, so the wipe returns old tiles to the old set's pools.
    /// NewGame(false) skips the ad.
    /// </summary>
    public void ChangeToCartoon(string log = "CartoonTheme")
    {
        PlayerPrefs.SetInt("theme", 2);
        theme1.gameObject.SetActive(false);
        theme2.gameObject.SetActive(true);
        theme3.gameObject.SetActive(false);
        theme4.gameObject.SetActive(false);
        theme5.gameObject.SetActive(false);
        theme6.gameObject.SetActive(false);
        anal.LogClick(log);

        currentSet = 100;
        currentTileSet = cartoonTilePrefabs;
        NewGame(false);
        existingSet = 100;
        // ShowThemePanel toggles, so when the panel is open, as after picking from it, this call
        // closes it.
        ShowThemePanel();
        // Passes the set base and level 0 to the save component. UpgradeIsoTile makes the same
        // call with merged levels.
        save.Unlocked(100, 0);        
    }

    /// <summary>
    /// Same sequence as ChangeToCartoon, with theme 1 and pool base 0.
    /// </summary>
    public void ChangeToOriginal(string log = "OrignalTheme")
    {
        PlayerPrefs.SetInt("theme", 1);
        theme1.gameObject.SetActive(true);
        theme2.gameObject.SetActive(false);
        theme3.gameObject.SetActive(false);
        theme4.gameObject.SetActive(false);
        theme5.gameObject.SetActive(false);
        theme6.gameObject.SetActive(false);
        anal.LogClick(log);

        currentSet = 0;
        currentTileSet = tilePrefabs;
        NewGame(false);
        existingSet = 0;
        ShowThemePanel();
        save.Unlocked(0, 0);
    }

    /// <summary>
    /// Same sequence, with theme 3 and pool base 200, the only set that earns thunder charges.
    /// </summary>
    public void ChangeToModern(string log = "ModernTheme")
    {
        PlayerPrefs.SetInt("theme", 3);
        theme1.gameObject.SetActive(false);
        theme2.gameObject.SetActive(false);
        theme3.gameObject.SetActive(true);
        theme4.gameObject.SetActive(false);
        theme5.gameObject.SetActive(false);
        theme6.gameObject.SetActive(false);
        anal.LogClick(log);

        currentSet = 200;
        currentTileSet = modernTilePrefabs;
        NewGame(false);
        existingSet = 200;
        ShowThemePanel();
        save.Unlocked(200, 0);
    }

    /// <summary>
    /// Paid theme. Unless it is already purchased, a click starts the store purchase and returns.
    /// The "LoadFarmTheme" string passed from Start bypasses this so a stored choice is reapplied.
    /// </summary>
    public void ChangeToFarm(string log = "FarmTheme")
    {
        if(!purchasedTheme4 && log != "LoadFarmTheme")
        {
            iap.BuyTheme4();
            return;
        }

        PlayerPrefs.SetInt("theme", 4);
        theme1.gameObject.SetActive(false);
        theme2.gameObject.SetActive(false);
        theme3.gameObject.SetActive(false);
        theme4.gameObject.SetActive(true);
        theme5.gameObject.SetActive(false);
        theme6.gameObject.SetActive(false);
        anal.LogClick(log);

        currentSet = 300;
        currentTileSet = farmTilePrefabs;
        NewGame(false);
        existingSet = 300;
        ShowThemePanel();
        save.Unlocked(300, 0);
    }

    /// <summary>
    /// Paid theme with pool base 400, guarded the same way as ChangeToFarm.
    /// </summary>
    public void ChangeTo21st(string log = "21stTheme")
    {
        if(!purchasedTheme5 && log != "Load21stTheme")
        {
            iap.BuyTheme5();
            return;
        }

        PlayerPrefs.SetInt("theme", 5);
        theme1.gameObject.SetActive(false);
        theme2.gameObject.SetActive(false);
        theme3.gameObject.SetActive(false);
        theme4.gameObject.SetActive(false);
        theme5.gameObject.SetActive(true);
        theme6.gameObject.SetActive(false);        
        anal.LogClick(log);

        currentSet = 400;
        currentTileSet = twentyFirstPrefabs;
        NewGame(false);
        existingSet = 400;
        ShowThemePanel();
        save.Unlocked(400, 0);
    }

    /// <summary>
    /// Paid theme with pool base 500, guarded the same way as ChangeToFarm.
    /// </summary>
    public void ChangeToAOE(string log = "AOETheme")
    {
        if(!purchasedTheme6 && log != "LoadAOETheme")
        {
            iap.BuyTheme6();
            return;
        }

        PlayerPrefs.SetInt("theme", 6);
        theme1.gameObject.SetActive(false);
        theme2.gameObject.SetActive(false);
        theme3.gameObject.SetActive(false);
        theme4.gameObject.SetActive(false);
        theme5.gameObject.SetActive(false);
        theme6.gameObject.SetActive(true);        
        anal.LogClick(log);

        currentSet = 500;
        currentTileSet = ageOfEmprePrefabs;
        NewGame(false);
        existingSet = 500;
        ShowThemePanel();
        save.Unlocked(500, 0);
    }

    /// <summary>
    /// Receives purchase state. Bought hides the price label and allows switching; otherwise the
    /// label shows the price, or LOCKED when canPurchase is false. UpdateTheme5 and UpdateTheme6
    /// mirror this.
    /// </summary>
    public void UpdateTheme4(bool purchased, string price, bool canPurchase = true)
    {
        if(purchased)
        {
            purchasedTheme4 = true;
            theme4Cost.gameObject.SetActive(false);
        }
        else
        {
            if(!canPurchase)
            {
                theme4Cost.text = "LOCKED";
            }
            else
            {
                theme4Cost.text = price;
            }

            purchasedTheme4 = false;
            theme4Cost.gameObject.SetActive(true);
        }
    }

    public void UpdateTheme5(bool purchased, string price, bool canPurchase = true)
    {
        if(purchased)
        {
            purchasedTheme5 = true;
            theme5Cost.gameObject.SetActive(false);
        }
        else
        {
            if(!canPurchase)
            {
                theme5Cost.text = "LOCKED";
            }
            else
            {
                theme5Cost.text = price;
            }

            purchasedTheme5 = false;
            theme5Cost.gameObject.SetActive(true);
        }
    }

    public void UpdateTheme6(bool purchased, string price, bool canPurchase = true)
    {
        if(purchased)
        {
            purchasedTheme6 = true;
            theme6Cost.gameObject.SetActive(false);
        } 
        else
        {
            if(!canPurchase)
            {
                theme6Cost.text = "LOCKED";
            }
            else
            {
                theme6Cost.text = price;
            }

            purchasedTheme6 = false;
            theme6Cost.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Toggle. While currentSet is still -1 no theme has been chosen, so a visible panel is not
    /// dismissed here and the player must pick one.
    /// </summary>
    public void ShowThemePanel()
    {
        Click();
        if(!themePanel.activeInHierarchy)
        {
            anal.LogClick("ShowThemePanel");
            themePanel.SetActive(true);
            GUIAnimSystem.Instance.MoveIn(themePanel.transform, true);
        }
        else
        {
            if(currentSet != -1)
            {
                GUIAnimSystem.Instance.MoveOut(themePanel.transform, true);
            }            
        }
    }

    public void Quit()
    {
        anal.LogClick("Quit");
        Application.Quit();
    }

    /// <summary>
    /// Closes the quit panel without quitting.
    /// </summary>
    public void Cancel()
    {
        GUIAnimSystem.Instance.MoveOut(quitPanel.transform, true);
    }

    void Update ()
    {
        // duration counts play time and lastAction counts down the move cooldown, both in seconds.
        duration += Time.deltaTime;
        lastAction -= Time.deltaTime;

        // Escape closes the first open panel in the order quit, restart, theme, grid. With none
        // open, it opens the quit panel. The theme and grid panels close through their own
        // toggles.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (quitPanel.activeInHierarchy)
            {
                GUIAnimSystem.Instance.MoveOut(quitPanel.transform, true);
            }
            else if (restartPanel.activeInHierarchy)
            {
                GUIAnimSystem.Instance.MoveOut(restartPanel.transform, true);
            }
            else if (themePanel.activeInHierarchy)
            {
                ShowThemePanel();
            }
            else if (gridSizePanel.activeInHierarchy)
            {
                ShowGridChange();
            }
            else
            {
                quitPanel.SetActive(true);
                GUIAnimSystem.Instance.MoveIn(quitPanel.transform, true);
            }
        }

        // Keyboard moves run only on non-mobile platforms and only while waiting. GetKey reports
        // held keys, so the state change and CanMove's cooldown limit how often a move repeats.
        if (state == States.WaitingForInput && Application.isMobilePlatform == false)
        {
            if (Input.GetKey("up"))
            {
                MoveTilesUp();
            }
            else if (Input.GetKey("down"))
            {
                MoveTilesDown();
            }
            else if (Input.GetKey("left"))
            {
                MoveTilesLeft();
            }
            else if (Input.GetKey("right"))
            {
                MoveTilesRight();
            }
        }
        else if (state == States.CheckingMatches)
        {
            // Switching to PendingNewTile before starting the coroutine keeps later frames from
            // starting it again while it waits.
            state = States.PendingNewTile;
            InAudio.Play(Camera.main.gameObject, spawn);
            StartCoroutine("ProcessNewTile");
        }
    }

    /// <summary>
    /// Waits for move tweens, spawns one tile, clears upgraded flags, then reopens input with the
    /// lastAction cooldown. Keyboard input stays closed for the whole wait.
    /// </summary>
    IEnumerator ProcessNewTile()
    {
        yield return new WaitForSeconds(kAnimationSpeed);
        GenerateRandomTileIso();
        EndTurn();
        state = States.WaitingForInput;
        lastAction = delay;
    }

    /// <summary>
    /// Opens the restart panel only when asked and not already open. Any other call, including show
    /// = false, moves it out.
    /// </summary>
    public void ShowRestart(bool show)
    {
        if(!restartPanel.activeInHierarchy && show)
        {
            restartPanel.SetActive(true);
            GUIAnimSystem.Instance.MoveIn(restartPanel.transform, true);
        }
        else
        {
            GUIAnimSystem.Instance.MoveOut(restartPanel.transform, true);
        }
    }

    /// <summary>
    /// Deletes the saved map first so Load will not find the abandoned board. It then resets
    /// charges, the level bubble and the tile count, returns tiles to their existingSet pools,
    /// resets the score, optionally shows an ad, spawns a starting board and reopens input.
    /// </summary>
    public void NewGame(bool showAd = true)
    {
        DeleteMapData();

        state = States.GameOver;
        // Reset buttons
        godsMightCount = 0;
        HasThunder();

        // Reset brainbow
        maxLevel = 0;
        highBubbleObj.SetActive(false);

        activeTiles = 0;

        // Wipe board
        for (int i = 0; i < cols; i++)
        {
            for (int j = 0; j < rows; j++)
            {
                if (isotiles[i, j] != null)
                {
                    FastPoolManager.GetPool(existingSet + isotiles[i, j].GetComponent<Tile>().level).FastDestroy(isotiles[i, j]);
                }

                isotiles[i, j] = null;
            }
        }

        score.Reset();

        if(showAd)
        {
            AdManager.instance.ShowAd();
        }

        NewMap();

        state = States.WaitingForInput;

        // PlayerPrefs.GetInt returns 0 when the key is unset, so the tutorial appears until
        // KillTutorial writes 1.
        if (PlayerPrefs.GetInt("tutorial") != 1)
        {
            tutorial.SetActive(true);
        }
    }

    public void KillTutorial()
    {
        Destroy(tutorial);
        PlayerPrefs.SetInt("tutorial", 1);
    }

    /// <summary>
    /// Random.Range(0, 5) returns 0 to 4: 2 gives rain, 3 or 4 give snow, and 0 or 1 give clear
    /// weather, so snow is twice as likely as rain. Two starting tiles are then placed.
    /// </summary>
    void NewMap()
    {
        int rand = Random.Range(0, 5);

        if(rand == 2)
        {
            rain.SetActive(true);
            snow.SetActive(false);
        }
        else if (rand >= 3)
        {
            rain.SetActive(false);
            snow.SetActive(true);
        }
        else
        {
            rain.SetActive(false);
            snow.SetActive(false);
        }

        GenerateRandomTileIso();
        GenerateRandomTileIso();
    }

    void NewBlock()
    {

    }

    /// <summary>
    /// Deletes the saved map, clears charges and the bubble, tells the score component, blocks
    /// keyboard input, and logs and resets the session duration.
    /// </summary>
    void GameOver()
    {
        DeleteMapData();

        // Reset buttons
        godsMightCount = 0;
        HasThunder();

        score.GameOver();
        state = States.GameOver;

        maxLevel = 0;

        highBubbleObj.SetActive(false);

        anal.LogDuration(duration);
        duration = 0;
    }

    /// <summary>
    /// Collects the non-null cells column by column. DestroyThree draws its targets from this list.
    /// </summary>
    List<GameObject> GetListOfTiles()
    {
        List<GameObject> existing = new List<GameObject>();

        for (int i = 0; i < cols; i++)
        {
            for (int j = 0; j < rows; j++)
            {
                if(isotiles[i,j] != null)
                {
                    existing.Add(isotiles[i, j]);
                }
            }
        }
        return existing;
    }

    /// <summary>
    /// Places one new tile in a free cell. If activeTiles already equals the cell count, it logs
    /// and returns.
    /// </summary>
    void GenerateRandomTileIso()
    {
        if(activeTiles >= rows * cols)
        {
            Debug.Log("ERRROR");
            return;
        }

        // chance is a float from 0 to 0.99. Boards narrower than 6 get maxTileLevel at 0.9 or
        // above. 6x6 boards get level 2 or 3 at 0.8 or above, since Random.Range(2, 4) excludes 4.
        // Otherwise the tile is minTileLevel.
        int generatedTileLevel = minTileLevel;
        float chance = Random.Range(0f, 0.99f);


        // Get rand tile
        if (cols < 6 && chance >= 0.9f)
        {
            generatedTileLevel = maxTileLevel;
        }
        else if(cols == 6 && chance >= 0.8f)
        {
            generatedTileLevel = Random.Range(2, 4);
        }

        // Starts at a random cell and walks row by row, wrapping back to (0, 0), until it finds an
        // empty cell. On 4x4, starting at (3, 1), the next cells tried are (0, 2) and then (1, 2).
        int xpos = Random.Range(0, cols);
        int ypos = Random.Range(0, rows);

        bool isDone = false;
        int exitCounter = 0;
        while (!isDone)
        {
            if (isotiles[xpos, ypos] == null)
            {
                isDone = true;

                GameObject obj;
                Vector3 pos = IsoGrid.GetIsoWorldPositionFromGridPosition(xpos, ypos, 1, 1);
                // Fix position specific to theme


                if (currentSet == 200) // modern
                {
                    // The modern set's art sits 0.035 higher than the others.
                    pos.y += 0.035f;
                }

                // For example, a level 2 tile in the farm set comes from pool 302.
                obj = FastPoolManager.GetPool(currentSet + generatedTileLevel).FastInstantiate();

                obj.transform.position = pos;
                
                isotiles[xpos, ypos] = obj;

                activeTiles++;

                Tile tileRef = obj.GetComponent<Tile>();

                // Spawned tiles grow from zero to full size over 0.4 s with DOTween.
                tileRef.SpriteObj.transform.localScale = Vector3.zero;
                tileRef.SpriteObj.DOScale(Vector3.one, 0.4f);

                // A spawn above level 1 adds its level to the score and shows a points popup.
                if (generatedTileLevel > 1)
                {
                    score.UpdateScore(generatedTileLevel);
                    tileRef.ShowPoints(obj.transform.position, 5);
                }
            }
            xpos++;
            if (xpos >= cols)
            {
                ypos++;
                xpos = 0;
            }
            if (ypos >= rows)
            {
                ypos = 0;
            }
            exitCounter++;

            // Stops after 51 steps, more than the 36 cells of the largest board, so the walk
            // cannot run forever.
            if (exitCounter > 50)
            {
                Debug.Log("ERROR, exceed 50");
                isDone = true;
                break;
            }
        }
    }

    /// <summary>
    /// Any free cell means a move exists. On a full board it compares each tile with its right and
    /// upper neighbours, and equal levels mean a merge is still possible; otherwise it ends the
    /// game. The move methods call it before sliding and ignore its result.
    /// </summary>
    bool CheckForMovesLeft()
    {
        if(activeTiles < rows * cols)
        {
            return true;
        }

        for (int x = 0; x < cols; x++)
        {
            for (int y = 0; y < rows; y++)
            {
                GameObject obj = isotiles[x, y];

                // Check for empty
                if (obj == empty)
                {
                    return true;
                }

                GameObject right = x + 1 >= cols ? empty : isotiles[x + 1, y];
                GameObject up = y + 1 >= rows ? empty : isotiles[x, y + 1];
                Tile tile = obj.GetComponent<Tile>();

                if (x != cols - 1 && right != empty && tile.level == right.GetComponent<Tile>().level)
                {
                    return true;
                }

                else if (y != rows - 1 && up != empty && tile.level == up.GetComponent<Tile>().level)
                {
                    return true;
                }
            }
        }
        // No matches left
        GameOver();
        return false;
    }

    bool CanMove()
    {
        return lastAction <= 0;
    }

    /// <summary>
    /// Sweeps rows from the top edge downward, so tiles nearest the destination settle first and
    /// free room for those behind. Any slide or merge sets CheckingMatches, which Update turns into
    /// a spawn.
    /// </summary>
    public bool MoveTilesUp()
    {
        if (!CanMove())
        {
            return false;
        }

        CheckForMovesLeft();

        bool isMoved = false;

        for (int y = rows - 1; y >= 0; y--)
        {
            for (int x = 0; x < cols; x++)
            {
                GameObject obj = isotiles[x, y];

                if (MoveIsoTileVertical(obj, x, y, 1))
                {
                    isMoved = true;
                }
            }
        }

        if (isMoved)
        {
            state = States.CheckingMatches;
        }

        return isMoved;
    }

    /// <summary>
    /// Sweeps from row 1 upward; row 0 is the destination edge and cannot move further down.
    /// </summary>
    public bool MoveTilesDown()
    {
        if (!CanMove())
        {
            return false;
        }

        CheckForMovesLeft();

        bool isMoved = false;

        for (int y = 1; y < cols; y++)
        {
            for (int x = 0; x < cols; x++)
            {
                GameObject obj = isotiles[x, y];

                if (MoveIsoTileVertical(obj, x, y, -1))
                {
                    isMoved = true;
                }
            }
        }

        if (isMoved)
        {
            state = States.CheckingMatches;
        }

        return isMoved;
    }

    /// <summary>
    /// Sweeps from column 1 rightward, since column 0 is the left edge.
    /// </summary>
    public bool MoveTilesLeft()
    {
        if (!CanMove())
        {
            return false;
        }
        CheckForMovesLeft();

        bool isMoved = false;

        for (int x = 1; x < cols; x++)
        {
            for (int y = 0; y < rows; y++)
            {
                GameObject obj = isotiles[x, y];

                if (MoveIsoTileHorizontal(obj, x, y, -1))
                {
                    isMoved = true;
                }
            }
        }

        if (isMoved)
        {
            state = States.CheckingMatches;
        }

        return isMoved;
    }

    /// <summary>
    /// Sweeps from the rightmost column leftward, so tiles nearest that edge settle first.
    /// </summary>
    public bool MoveTilesRight()
    {
        if (!CanMove())
        {
            return false;
        }
        CheckForMovesLeft();

        bool isMoved = false;

        for (int x = cols - 1; x >= 0; x--)
        {
            for (int y = 0; y < rows; y++)
            {
                GameObject obj = isotiles[x, y];

                if (MoveIsoTileHorizontal(obj, x, y, 1))
                {
                    isMoved = true;
                }
            }
        }

        if (isMoved)
        {
            state = States.CheckingMatches;
        }

        return isMoved;
    }

    /// <summary>
    /// Scans from the neighbouring cell toward the edge for the first occupied cell. An equal-level
    /// blocker, with neither tile flagged upgraded, merges. A non-matching blocker farther than one
    /// cell stops the tile beside it, and an adjacent one means no move. With no blocker the tile
    /// reaches the edge. Moving right from x = 0, row [2,_,_,2] merges and row [2,_,_,3] stops the
    /// 2 at column 2.
    /// </summary>
    bool MoveIsoTileHorizontal(GameObject obj, int x, int y, int xDir)
    {
        if (obj == empty)
        {
            return false;
        }
        // Edge of screen
        if (xDir > 0 && x + 1 >= cols)
        {
            return false;
        }
        // Edge of screen
        if (xDir < 0 && x - 1 < 0)
        {
            return false;
        }

        bool foundBlocking = false;
        bool isMoved = false;
        int offset = x + xDir;
        do
        {
            // First collision found
            if (isotiles[offset, y] != null)
            {
                foundBlocking = true;
                GameObject blocker = isotiles[offset, y];

                if (blocker != obj)
                {
                    Tile blockerTile = blocker.GetComponent<Tile>();
                    Tile mainTile = obj.GetComponent<Tile>();

                    // Check for merge
                    if (blockerTile.level == mainTile.level && !mainTile.upgraded && !blockerTile.upgraded)
                    {
                        UpgradeIsoTile(obj, mainTile, blocker, blockerTile);
                        isMoved = true;
                    }

                    // Check for edge
                    else if (x + xDir != offset)
                    {
                        // offset - xDir is the free cell just before the blocker.
                        Vector3 nextPos = IsoGrid.GetIsoWorldPositionFromGridPosition(offset - xDir, y, 1, 1);

                        isotiles[x, y] = null;
                        isotiles[offset - xDir, y] = obj;
                        AnimateMove(obj, nextPos);
                        isMoved = true;
                    }
                }
                break;
            }

            offset += xDir;
        }
        while (offset >= 0 && offset < cols);

        // A blocker means the result was decided inside the loop. Only an open path reaches the
        // edge code below.
        if (foundBlocking)
        {
            return isMoved;
        }

        int off = xDir > 0 ? cols - 1 : 0;

        isotiles[x, y] = null;
        isotiles[off, y] = obj;
        AnimateMove(obj, IsoGrid.GetIsoWorldPositionFromGridPosition(off, y, 1, 1));
        return true;
    }

    /// <summary>
    /// Vertical counterpart of MoveIsoTileHorizontal, following the same rules along a column in
    /// direction yDir. Bounds are checked against cols, which equals rows on these square boards.
    /// </summary>
    bool MoveIsoTileVertical(GameObject obj, int x, int y, int yDir)
    {
        if (obj == empty)
        {
            return false;
        }
        // Edge of screen
        if (yDir > 0 && y + 1 >= cols)
        {
            return false;
        }
        // Edge of screen
        if (yDir < 0 && y - 1 < 0)
        {
            return false;
        }

        bool foundBlocking = false;
        bool isMoved = false;
        int offset = y + yDir;
        do
        {
            // First collision found
            if (isotiles[x, offset] != null)
            {
                foundBlocking = true;
                GameObject blocker = isotiles[x, offset];

                if (blocker != obj)
                {
                    Tile blockerTile = blocker.GetComponent<Tile>();
                    Tile mainTile = obj.GetComponent<Tile>();

                    // Check for merge
                    if (blockerTile.level == mainTile.level && !mainTile.upgraded && !blockerTile.upgraded)
                    {
                        UpgradeIsoTile(obj, mainTile, blocker, blockerTile);
                        isMoved = true;
                    }

                    // Check for edge
                    else if (y + yDir != offset)
                    {
                        Vector3 nextPos = IsoGrid.GetIsoWorldPositionFromGridPosition(x, offset - yDir, 1, 1);

                        isotiles[x, y] = null;
                        isotiles[x, offset - yDir] = obj;
                        AnimateMove(obj, nextPos);
                        isMoved = true;
                    }
                }
                break;
            }

            offset += yDir;
        }
        while (offset >= 0 && offset < cols);

        if (foundBlocking)
        {
            return isMoved;
        }

        int off = yDir > 0 ? cols - 1 : 0;

        isotiles[x, y] = null;
        isotiles[x, off] = obj;
        AnimateMove(obj, IsoGrid.GetIsoWorldPositionFromGridPosition(x, off, 1, 1));
        return true;
    }

    /// <summary>
    /// Puts the root transform at the target at once, so later world-to-cell lookups in
    /// UpgradeIsoTile and DestroyThree see the new cell. Child 0 is placed back at the old world
    /// position, and Tile.MoveTo receives the target.
    /// </summary>
    void AnimateMove(GameObject obj, Vector3 toMove)
    {
        Vector3 pos = obj.transform.position;
        obj.transform.position = toMove;
        obj.transform.GetChild(0).position = pos;
        obj.GetComponent<Tile>().MoveTo(toMove);
    }

    /// <summary>
    /// Scores the merged level, finds both cells from world positions, clears them and lowers
    /// activeTiles by two. Below currentTileSet, a tile one level higher from pool currentSet +
    /// level + 1 takes the blocker's cell and the count rises by one; two level 3 tiles in set 100
    /// yield pool 104. At or above it, both tiles vanish and the bubble counter rises.
    /// </summary>
    void UpgradeIsoTile(GameObject current, Tile currentTile, GameObject next, Tile nextTile)
    {
        score.UpdateScore(currentTile.level);

        Vector3 currPos = current.transform.position;
        Vector3 nextPos = next.transform.position;

        Vector3 curr = grid.GetIsoGridPositionFromWorldPosition(currPos);
        Vector3 nxt = grid.GetIsoGridPositionFromWorldPosition(nextPos);

        // empty is null, so these two writes clear both cells.
        isotiles[(int)curr.x, (int)curr.y] = empty;
        isotiles[(int)nxt.x, (int)nxt.y] = empty; // Clear block

        activeTiles--;
        activeTiles--;

        if (currentTile.level < currentTileSet)
        {
            GameObject newTile = FastPoolManager.GetPool(currentSet + currentTile.level + 1).FastInstantiate();
            newTile.transform.position = nextPos;
            newTile.transform.rotation = transform.rotation;

            Tile tile = newTile.GetComponent<Tile>();

            // UpgradeTo gets both old tiles, their pool ids, and points of level times five;
            // merging level 4 passes 20.
            tile.UpgradeTo(nextPos, currentSet + currentTile.level, current, currentSet + nextTile.level, next, currentTile.level * 5);

            isotiles[(int)nxt.x, (int)nxt.y] = newTile; // Set new tile

            activeTiles++;
        }
        else
        {
            // Flagging both keeps them out of further merges this turn until EndTurn clears the
            // flags.
            currentTile.upgraded = true;
            nextTile.upgraded = true;

            currentTile.VanishTo(nextPos, currentSet + currentTile.level, current, next, currentTile.level * 5);

            // The bubble text is parsed as the current count. Each vanish adds 1 and 0.04 opacity,
            // so going from 4 to 5 gives alpha 0.435.
            int bubbleCount = int.Parse(highBubble.text);
            highBubble.text = (bubbleCount + 1).ToString();
            starColor.a = 0.235f + (bubbleCount + 1) * 0.04f;
            highBubbleObjImg.color = starColor;
        }

        // A new highest level is passed to the save component and updates the bubble. From level 5
        // on, it also tries to grant a thunder charge.
        if (currentTile.level > maxLevel)
        {
            save.Unlocked(currentSet, nextTile.level);
            maxLevel = currentTile.level;

            UpdateHighLevel(currentTile.level);

            if(maxLevel > 4)
            {
                GrantThunder();
            }
        }
    }

    /// <summary>
    /// Shows the bubble with maxLevel and opacity 0.235 + 0.04 per level (level 5 gives 0.435),
    /// pulses it, and plays the high sound.
    /// </summary>
    void UpdateHighLevel(int level)
    {
        highBubbleObj.SetActive(true);
        highBubble.text = maxLevel.ToString();
        starColor.a = 0.235f + (level * 0.04f);
        highBubbleObjImg.color = starColor;

        StartCoroutine("ScaleBubbleUp");
        InAudio.Play(Camera.main.gameObject, high);
    }

    /// <summary>
    /// Grows the bubble by 4 each frame from 45, through 49, 53, 57 and 61 over four frames, then
    /// snaps it back to 45.
    /// </summary>
    IEnumerator ScaleBubbleUp()
    {
        int size = 45;
        while(size < 60)
        {
            size += 4;
            highBubbleRect.sizeDelta = new Vector2(size, size);
            yield return null;
        }

        highBubbleRect.sizeDelta = new Vector2(45, 45);
    }

    /// <summary>
    /// Clears every tile's upgraded flag once the turn's spawn is done, so every tile can merge
    /// next turn.
    /// </summary>
    void EndTurn()
    {
        for (int i = 0; i < cols; i++)
        {
            for (int j = 0; j < rows; j++)
            {
                GameObject obj = isotiles[i, j];

                if (obj != null)
                    obj.GetComponent<Tile>().upgraded = false;
            }
        }
    }



    /// <summary>
    /// Plays the click before flipping mute. Muting silences music, zeroes the three effect nodes,
    /// pauses AudioListener and dims the icon to alpha 0.1; unmuting reverses each step and sets
    /// alpha 0.3.
    /// </summary>
    public void ToggleSound()
    {
        InAudio.Play(Camera.main.gameObject, click);
        mute = !mute;

        if (mute)
        {

            anal.LogClick("Sound Off");
            InAudio.Music.Mute(music, true);
            InAudio.SetVolumeForNode(Camera.main.gameObject, click, 0);
            InAudio.SetVolumeForNode(Camera.main.gameObject, spawn, 0);
            InAudio.SetVolumeForNode(Camera.main.gameObject, high, 0);
            AudioListener.pause = true;
            AudioListener.volume = 0;

            Color color = Color.white;
            color.a = 0.1f;
            soundImage.color = color;
        }
        else
        {
            anal.LogClick("Sound On");
            InAudio.Music.Mute(music, false);
            InAudio.SetVolumeForNode(Camera.main.gameObject, click, 1);
            InAudio.SetVolumeForNode(Camera.main.gameObject, spawn, 1);
            InAudio.SetVolumeForNode(Camera.main.gameObject, high, 1);

            AudioListener.pause = false;
            AudioListener.volume = 1;

            Color color = Color.white;
            color.a = 0.3f;
            soundImage.color = color;
        }
    }

    /// <summary>
    /// Needs a charge and at least four tiles. It spends one charge, refreshes the counter and
    /// starts StopThunder, which removes tiles while the effect shows.
    /// </summary>
    public void GodsMight()
    {
        if (godsMightCount <= 0 || activeTiles < 4)
        {
            return;
        }

        anal.LogClick("Godsmight");
        godsMightCount--;
        HasThunder();
        thunder.SetActive(true);
        StartCoroutine("StopThunder");

    }

    /// <summary>
    /// Hides the counter's grandparent object at zero charges. Otherwise it shows the count, and
    /// while PlayerPrefs "thundertut" is still at its default of 1 it shows the thunder tutorial
    /// and stores 0 so it does not show again.
    /// </summary>
    void HasThunder()
    {
        if (godsMightCount <= 0)
        {
            thunderCount.transform.parent.parent.gameObject.SetActive(false);
        }
        else
        {
            thunderCount.transform.parent.parent.gameObject.SetActive(true);
            thunderCount.text = godsMightCount.ToString();

            if (PlayerPrefs.GetInt("thundertut", 1) == 1)
            {
                PlayerPrefs.SetInt("thundertut", 0);
                thunderTutorial.SetActive(true);
                GUIAnimSystem.Instance.MoveIn(thunderTutorial.transform, true);
            }
        }
    }

    /// <summary>
    /// Draws random tiles until three distinct ones are chosen, giving up after 200 draws. It then
    /// returns each to its pool, clears its cell by looking it up from its world position, and
    /// lowers activeTiles.
    /// </summary>
    void DestroyThree()
    {
        GameObject[] objsToDelete = new GameObject[3];

        List<GameObject> objs = GetListOfTiles();

        int deleteCounter = objs.Count < 3 ? objs.Count : 3;

        int i = 0;

        int exitc = 200;
        int exitCounter = 0;
        while (i <= deleteCounter)
        {
            GameObject obj = objs[Random.Range(0, objs.Count)];
            bool isDone = true;

            // A draw already chosen is rejected and drawn again.
            for (int j = 0; j < i; j++)
            {
                if (objsToDelete[j] == obj)
                {
                    isDone = false;
                    break;
                }
            }

            if (isDone)
            {
                objsToDelete[i] = obj;
                i++;

                if (i > 2)
                {
                    break;
                }
            }
            exitCounter++;

            if (exitCounter > exitc)
            {
                break;
            }
        }

        for (int j = 0; j < objsToDelete.Length; j++)
        {
            // Slots that were never filled are null and are skipped.
            if (!objsToDelete[j])
            {
                continue;
            }

            FastPoolManager.GetPool(existingSet + objsToDelete[j].GetComponent<Tile>().level).FastDestroy(objsToDelete[j]);
            Vector3 pos = grid.GetIsoGridPositionFromWorldPosition(objsToDelete[j].transform.position);
            isotiles[(int)pos.x, (int)pos.y] = null;

            activeTiles--;
        }
    }

    /// <summary>
    /// Adds a charge, up to 3, only while the set with pool base 200 is active.
    /// </summary>
    void GrantThunder()
    {
        if (godsMightCount < 3 && currentSet == 200)
        {
            godsMightCount++;
            HasThunder();
        }
    }

    public void KillThunderTutorial()
    {
        GUIAnimSystem.Instance.MoveOut(thunderTutorial.transform, true);
    }

    /// <summary>
    /// Removes tiles 0.65 s after the effect starts and hides the effect 3 s later.
    /// </summary>
    IEnumerator StopThunder()
    {
        yield return new WaitForSeconds(0.65f);
        DestroyThree();

        yield return new WaitForSeconds(3f);
        thunder.SetActive(false);
    }


    /// <summary>
    /// Opens a store page through Application.OpenURL.
    /// </summary>
    public void Brain()
    {
        if(Application.platform == RuntimePlatform.Android)
        {
            Application.OpenURL("market://details?id=com.talvoria.crossyheroes");
        }
        else
        {
            Application.OpenURL("market://details?id=com.talvoria.crossyheroes");
        }
    }

    /// <summary>
    /// Sets a promo flag in PlayerPrefs to 0, then opens a store page chosen by platform.
    /// </summary>
    public void PuzzleCastle()
    {
        PlayerPrefs.SetInt("puzzlecastle", 0);

        if (Application.platform == RuntimePlatform.Android)
        {
            Application.OpenURL("market://details?id=com.talvoria.puzzlecastle");
        }
        else
        {
            Application.OpenURL("https://itunes.apple.com/app/puzzle-castles/id1078131316?ls=1&mt=8");
        }
    }

    /// <summary>
    /// Sets the same promo flag to 0 without opening anything.
    /// </summary>
    public void RemovePromo()
    {
        PlayerPrefs.SetInt("puzzlecastle", 0);
    }

    /// <summary>
    /// Flattens the board row by row with index x + y * cols, writing -1 for an empty cell; on 4x4,
    /// cell (1, 2) is entry 9. It then stores the set, size, score and charges under their tags.
    /// </summary>
    public void Save()
    {
        int[] toSave = new int[cols * rows];

        for (int i = 0; i < cols; i++)
        {
            for (int j = 0; j < rows; j++)
            {
                toSave[i + (j * cols)] = isotiles[i, j] == null ? -1 : isotiles[i, j].GetComponent<Tile>().level;
            }
        }

        ES2.Save(toSave, mapPath);
        ES2.Save(currentSet, mapSet);
        ES2.Save(cols, mapSize);
        ES2.Save(score.currentScore, mapPop); 
        ES2.Save(godsMightCount, mapThunder);
    }

    // true if map save
    bool Load()
    {
        // A saved map means the size (rows copied from cols), pool base, grid, score, charges and
        // theme label are all restored before any tiles are placed.
        if (ES2.Exists(mapPath)) 
        {
            cols = ES2.Load<int>(mapSize);
            rows = cols;

            currentSet = ES2.Load<int>(mapSet);  
            existingSet = currentSet;

            isotiles = new GameObject[cols, rows];
            SetupGrid();

            score.currentScore = ES2.Load<int>(mapPop);
            score.SetScore();

            godsMightCount = ES2.Load<int>(mapThunder);
            HasThunder();

            // currentTileSet must match the loaded set so merges vanish at that theme's cap.
            if (currentSet == 0)
            {
                theme1.gameObject.SetActive(true);
                theme2.gameObject.SetActive(false);
                theme3.gameObject.SetActive(false);
                currentTileSet = tilePrefabs;
            }
            else if (currentSet == 100)
            {
                theme1.gameObject.SetActive(false);
                theme2.gameObject.SetActive(true);
                theme3.gameObject.SetActive(false);
                currentTileSet = cartoonTilePrefabs;
            }
            else if (currentSet == 200)
            {
                theme1.gameObject.SetActive(false);
                theme2.gameObject.SetActive(false);
                theme3.gameObject.SetActive(true);
                currentTileSet = modernTilePrefabs;
            }
            else if (currentSet == 300)
            {
                theme1.gameObject.SetActive(false);
                theme2.gameObject.SetActive(false);
                theme3.gameObject.SetActive(false);
                theme4.gameObject.SetActive(true);
                currentTileSet = farmTilePrefabs;
            }
            else if (currentSet == 400)
            {
                theme1.gameObject.SetActive(false);
                theme2.gameObject.SetActive(false);
                theme3.gameObject.SetActive(false);
                theme5.gameObject.SetActive(true);
                currentTileSet = twentyFirstPrefabs;
            }
            else if (currentSet == 500)
            {
                theme1.gameObject.SetActive(false);
                theme2.gameObject.SetActive(false);
                theme3.gameObject.SetActive(false);
                theme6.gameObject.SetActive(true);
                currentTileSet = ageOfEmprePrefabs;
            }

            activeTiles = 0;
            // Entries above 0 become tiles, and -1 marks an empty cell. Index i maps back as x = i
            // % cols and y = i / cols, so entry 9 on 4x4 is cell (1, 2).
            int[] map = ES2.LoadArray<int>(mapPath); 

            for (int i = 0; i < map.Length; i++)
            {
                if (map[i] > 0)
                {
                    activeTiles++;
                    int x = i % cols;
                    int y = Mathf.FloorToInt((float)i / cols);

                    // Each restored tile comes from pool currentSet plus its saved level.
                    GameObject obj = FastPoolManager.GetPool(currentSet + map[i]).FastInstantiate();
                    obj.transform.position = IsoGrid.GetIsoWorldPositionFromGridPosition(x, y, 1, 1);
                    isotiles[x, y] = obj;
                }
            }
            
            return true;
        }
        return false;
    }

    /// <summary>
    /// Removing mapPath is what makes Load report that no saved game exists.
    /// </summary>
    void DeleteMapData()
    {
        ES2.Delete(mapPath);
        ES2.Delete(mapSize);
        ES2.Delete(mapSet);
        ES2.Delete(mapPop);
    }

    /// <summary>
    /// Grid instance used for world-to-cell lookups, rebuilt by SetupGrid for each size. World
    /// positions come from the static IsoGrid method.
    /// </summary>
    IsoGrid grid;
    [SerializeField]
    GameObject isoTile;
}
