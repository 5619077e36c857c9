/*
 * Runs the player side of the game: it holds the one Player, tracks which animal is under control,
 * and drives that animal's health, hunger, score and tutorial messages. StartGame walks through
 * the intro messages, waits for the seed button and spawns the first seed, which InitializeAnimal
 * turns into the controlled animal. The public hit callbacks change health, hunger or burrows.
 * When health reaches zero, Death hands control to the attacker or AfterNonAttackerDeath respawns
 * a fly. Planting goes through SpawnTreeAndSeed and SproutSeed to a new seed. Update drains hunger
 * and then health on timers, and most events end in a chain of MessageController calls whose order
 * sets which message wins.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Player : MonoBehaviour
{
    /// <summary>
    /// Local height at or above which holding jump stops lifting the animal, checked in
    /// UpdateControls.
    /// </summary>
    private const float JUMP_MAX_LIMIT = 14.5f;

    private static Player instance;
    /// <summary>
    /// Lazy accessor: if Awake has not run yet, the scene's Player is found and its Awake is called
    /// early so that instance gets set; with no Player in the scene it logs an error and returns
    /// null.
    /// </summary>
    public static Player Instance
    {
        get
        {
            if (instance == null)
            {
                Player foundPlayer = FindObjectOfType<Player>();
                if (foundPlayer == null)
                {
                    Debug.LogError("Couldn't find any Player instances in the scene");
                }
                else
                {
                    foundPlayer.Awake();
                }
            }
            return instance;
        }
    }

    /// <summary>
    /// Format string for this class's logs; {0} receives the message text.
    /// </summary>
    private const string PLAYER_RICH_LOG = "<color=blue>[PLAYER] {0}</color>";

    [SerializeField]
    public Animal currentControllingAnimal;
    [SerializeField]
    public Animal currentAttackableAnimal;
    [SerializeField]
    public Text scoreText;
    [SerializeField]
    private Text scoreMaxText;
    [SerializeField]
    private CameraPlayerFollower cameraPlayerFollower;
    [SerializeField]
    private UIMain uiMain;
    [SerializeField]
    private Animator trophicLevelAnimator;

    [SerializeField]
    private FoodWeb foodWeb;

    [SerializeField]
    private Animator blackFadeAnimator;

    /// <summary>
    /// Upper bound for currentHealth; UpdateHealth clamps to [0, BASE_HEALTH] and sends the UI the
    /// ratio.
    /// </summary>
    public static float BASE_HEALTH = 3;
    public static float BASE_HUNGER = 1; // both going from 0 to this value

    /// <summary>
    /// Type recorded alongside a new best score in InitializeAnimal.
    /// </summary>
    public Animal.AnimalType favAnimal = Animal.AnimalType.seed;
    public float playerScoreCurrent = 0;
    public float playerScoreMax = 0;
    /// <summary>
    /// Time.time of the last hunger tick; UpdateMeters compares against it with hungerTimeStep.
    /// </summary>
    private float hungerTimer = 0;
    /// <summary>
    /// Time.time of the last regeneration tick, compared with healthTimeStep.
    /// </summary>
    private float healthTimer = 0;
    [SerializeField]
    private float currentHealth = BASE_HEALTH;
    [SerializeField]
    private float currentHunger = BASE_HUNGER;
    [SerializeField]
    private float hungerTimeStep = 0.25f;
    [SerializeField]
    private float healthTimeStep = 0.5f;
    /// <summary>
    /// Hunger lost per 0.25 s tick: 0.0033 × 4 ≈ 0.0132 per second, so a full meter of 1 empties in
    /// about 303 ticks, roughly 76 seconds.
    /// </summary>
    [SerializeField]
    private float hungerValueStep = 0.0033f;
    /// <summary>
    /// Health moved per tick, both for starvation loss and regeneration; at 0.01 per 0.25 s,
    /// starving from 3 to 0 takes 300 ticks, about 75 seconds.
    /// </summary>
    [SerializeField]
    private float healthValueStep = 0.01f;
    [SerializeField]
    private Animal.AnimalType initialAnimal = Animal.AnimalType.seed;
    /// <summary>
    /// Fraction of BASE_HUNGER restored per meal: 1 × 0.33 adds 0.33, clamped to 1.
    /// </summary>
    [SerializeField]
    private float hungerRestoredRatio = 0.33f;
    /// <summary>
    /// A fly only eats a carcass while hunger is below this value.
    /// </summary>
    [SerializeField]
    public float hungerAttackThreshold = 0.75f;

    /// <summary>
    /// Types of the animals played so far, in order; CheckFoodWeb reads the last entry.
    /// </summary>
    private List<Animal.AnimalType> playedAnimalList = new List<Animal.AnimalType>();

    /// <summary>
    /// Fast-time ticket held across AfterNonAttackerDeath; kept non-null while held so an
    /// overlapping run does not request a second one.
    /// </summary>
    private TimescaleTicket timescaleTicket;
    public bool isPlayerDead = false;
    /// <summary>
    /// Burrows made from carcasses by the current fly; InitializeAnimal resets it to 0.
    /// </summary>
    private int flyBurrowCreatedCount = 0;
    [SerializeField]
    private int flyBurrowCreatedGoal = 3;
    [SerializeField]
    private CanvasGroup gameCanvasGroup;
    [SerializeField] private Button spawnSeedButton;
    /// <summary>
    /// Set by OnSpawnSeedButton and polled then cleared by StartGame and SproutSeed.
    /// </summary>
    private bool spawnSeedButtonPressed = false;
    private bool gameStarted = false;
    private bool hasEaten;
    /// <summary>
    /// Type eaten in the previous CauseDamage; it is set after the message check, so that check
    /// sees the meal before.
    /// </summary>
    private Animal.AnimalType lastAnimalEaten;
    /// <summary>
    /// Progress counter for the tutorial: 0 to 4 in ShowInitialMessages, then 5 and 6 in
    /// ShowFirstAnimalMessages.
    /// </summary>
    private int initialMessagesShown;
    /// <summary>
    /// Marks a hole death so CheckForMessagesOnDeath skips the waste message; cleared in
    /// InitializeAnimal.
    /// </summary>
    private bool holeHit;

    /// <summary>
    /// Keeps a single Player: a second one logs an error and destroys its GameObject, otherwise
    /// this one becomes instance.
    /// </summary>
    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Debug.LogError("Destroyed duplicate Player instance " + gameObject.name);
            Destroy(gameObject);
        }
        else
        {
            instance = this;
        }

        int blackLayerIndex = blackFadeAnimator.GetLayerIndex("black");
    }

    // Use this for initialization
    public void Start()
    {
        // Starts both meter timers from now so the first ticks come one step after start.
        hungerTimer = Time.time;
        healthTimer = Time.time;

        scoreText.text = "0m";
        scoreMaxText.text = "0m";
        spawnSeedButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Button entry point; the intro sequence runs as a coroutine so it can wait on messages and
    /// the button.
    /// </summary>
    public void OnPlayButton()
    {
        StartCoroutine(StartGame());
    }

    private IEnumerator StartGame()
    {
        // A second press after the game has started only shows the game canvas again.
        if (gameStarted)
        {
            gameCanvasGroup.alpha = 1;
            yield break;
        }

        // ShowInitialMessages advances only while no message is visible, so this waits one frame
        // at a time until all three intro messages are closed and the counter reaches 4.
        while (initialMessagesShown < 4)
        {
            ShowInitialMessages();
            yield return new WaitForEndOfFrame();
        }

        cameraPlayerFollower.SetPositionToShow(transform.position);

        Audio.Instance.PlayStartMusic(true);

        // 122 / 120 ≈ 1.017, so the pause below is about 1.525 seconds.
        float bpm = 122;
        float beat = bpm / 120;

        CheckForPhotosyntesisMessages();

        yield return new WaitForSeconds(beat * 1.5f);

        spawnSeedButton.gameObject.SetActive(true);

        // Polls each frame until OnSpawnSeedButton sets the flag, then clears it so the next wait
        // in SproutSeed starts fresh.
        while (!spawnSeedButtonPressed)
        {
            yield return new WaitForEndOfFrame();
        }
        spawnSeedButtonPressed = false;

        UpdateKnoledge();

        SpawnFirstSeed();

    }

    public void OnSpawnSeedButton()
    {
        spawnSeedButtonPressed = true;
        spawnSeedButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Spawns the initial seed at x = 0, y = 0 on this object's z, facing a random side, then shows
    /// the game canvas, switches music and makes the seed the controlled animal.
    /// </summary>
    public void SpawnFirstSeed()
    {
        Animal.AnimalDirection newPlayerDirection;
        // Random.Range with ints excludes the upper bound, so this yields 0 or 1 with even chance.
        if (Random.Range(0, 2) == 0)
        {
            newPlayerDirection = Animal.AnimalDirection.right;
        }
        else
        {
            newPlayerDirection = Animal.AnimalDirection.left;
        }

        Vector3 spawnPos = new Vector3(0, 0, transform.position.z);
        Animal seedSpawned = AnimalSpawner.Instance.SpawnAnimal(initialAnimal, spawnPos, newPlayerDirection, false);
        Debug.LogWarningFormat(PLAYER_RICH_LOG, "Spawn seed from sprout");

        gameCanvasGroup.alpha = 1;
        gameStarted = true;

        Audio.Instance.PlayMainMusic(true);
        InitializeAnimal(seedSpawned);

        StartCoroutine(ShowFirstAnimalMessages());
    }

    /// <summary>
    /// Makes an animal the controlled one: stores a new best score, resets per-animal state,
    /// refills health and hunger, and plays the switch sound. lastControllingAnimalType covers the
    /// case where currentControllingAnimal was cleared, as SproutSeed does before spawning a new
    /// seed.
    /// </summary>
    public void InitializeAnimal(Animal animal, Animal.AnimalType lastControllingAnimalType = Animal.AnimalType.NONE)
    {
        Debug.LogWarningFormat(animal, PLAYER_RICH_LOG, "Initialize Animal " + animal.name);
        animal.playerCandidate = false;

        // An animal that died or was disabled during the hand-over cannot be taken over, so the
        // fly respawn path runs instead.
        if (animal.isDead || !animal.isActiveAndEnabled)
        {
            Debug.LogWarningFormat(animal, PLAYER_RICH_LOG, "Initializing animal " + animal.name + " " + (!animal.isActiveAndEnabled ? "disabled " : string.Empty) + (animal.isDead ? "died " : string.Empty) + "before the switch");

            StartCoroutine(AfterNonAttackerDeath());
            return;
        }

        // Save max score
        if (playerScoreCurrent > playerScoreMax)
        {
            playerScoreMax = playerScoreCurrent;
            // With no current animal, the best score is credited to the type passed in by the
            // caller.
            favAnimal = (currentControllingAnimal != null) ? currentControllingAnimal.animalType : lastControllingAnimalType;
            SaveManager.Instance.SaveMaxScore(playerScoreMax);
            scoreMaxText.text = Mathf.FloorToInt(playerScoreMax).ToString() + " m";
        }

        // Reset score
        playerScoreCurrent = 0;
        scoreText.text = "0m";

        // Seeds the animal's last-frame x with its current x, so movement is measured from here.
        animal.lastFramePosX = animal.transform.position.x;
        lastAnimalEaten = Animal.AnimalType.NONE;
        holeHit = false;

        // Assign animal as controllable
        AnimalSpawner.Instance.SetPlayerAnimal(animal);
        playedAnimalList.Add(currentControllingAnimal.animalType);
        cameraPlayerFollower.SetAnimalToFollow(currentControllingAnimal);
        uiMain.SetIcon(currentControllingAnimal.animalType);
        UpdateTrophicLevel();

        // Update on initialization
        UpdateHealth(BASE_HEALTH);
        UpdateHunger(BASE_HUNGER);

        // The physics layer change waits for the end of the frame; see SetLayerToPlayer.
        StartCoroutine(SetLayerToPlayer());
        isPlayerDead = false;
        // Each new animal needs its own flyBurrowCreatedGoal carcass burrows before a tree grows.
        flyBurrowCreatedCount = 0;

        switch (currentControllingAnimal.animalType)
        {
            case Animal.AnimalType.fly:
                Audio.Instance.PlaySFX(SFXType.animalSwitchFly);
                break;
            case Animal.AnimalType.seed:
                Audio.Instance.PlaySFX(SFXType.animalSwitchSeed);
                break;
            case Animal.AnimalType.rat:
                Audio.Instance.PlaySFX(SFXType.animalSwitchRat);
                break;
            case Animal.AnimalType.fox:
                Audio.Instance.PlaySFX(SFXType.animalSwitchFox);
                break;
            case Animal.AnimalType.cougar:
                Audio.Instance.PlaySFX(SFXType.animalSwitchCougar);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Maps animal type to the animator's trophicLevel value: fly 0, seed 1, rat 2, fox 3, cougar
    /// 4; other types leave it as it was.
    /// </summary>
    private void UpdateTrophicLevel()
    {
        switch (currentControllingAnimal.animalType)
        {
            case Animal.AnimalType.cougar:
                trophicLevelAnimator.SetInteger("trophicLevel", 4);
                break;
            case Animal.AnimalType.fox:
                trophicLevelAnimator.SetInteger("trophicLevel", 3);
                break;
            case Animal.AnimalType.rat:
                trophicLevelAnimator.SetInteger("trophicLevel", 2);
                break;
            case Animal.AnimalType.seed:
                trophicLevelAnimator.SetInteger("trophicLevel", 1);
                break;
            case Animal.AnimalType.fly:
                trophicLevelAnimator.SetInteger("trophicLevel", 0);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Clamps to [0, BASE_HEALTH] and sends the UI a 0–1 ratio; from 3 a spike hit gives 2 and a
    /// ratio of about 0.667. The comparison is with the unclamped value, so equal values skip the
    /// UI update.
    /// </summary>
    private void UpdateHealth(float value)
    {
        if (currentHealth != value)
        {
            currentHealth = Mathf.Clamp(value, 0, BASE_HEALTH);
            uiMain.UpdateHealth(currentHealth / BASE_HEALTH);
        }
    }

    /// <summary>
    /// Same as UpdateHealth for hunger, whose range is [0, 1], so the UI ratio equals the value.
    /// </summary>
    private void UpdateHunger(float value)
    {
        if (currentHunger != value)
        {
            currentHunger = Mathf.Clamp(value, 0, BASE_HUNGER);
            uiMain.UpdateHunger(currentHunger / BASE_HUNGER);
        }
    }

    private void UpdateKnoledge()
    {
        uiMain.AchievementObtainedHandle(AchievementManager.ObtainedCount, AchievementManager.Count());
    }

    private IEnumerator SetLayerToPlayer()
    {
        yield return new WaitForEndOfFrame();
        // Moves the collider object under the animal onto the Player layer, found as the first
        // AnimalMainCollider in its children.
        currentControllingAnimal.GetComponentInChildren<AnimalMainCollider>().gameObject.layer = LayerMain.Player;
    }

    public void AddPlayedAnimal(Animal.AnimalType type)
    {
        playedAnimalList.Add(currentControllingAnimal.animalType);
    }

    /// <summary>
    /// Reads the last played type, so the list must hold an entry; in the SproutSeed flow
    /// InitializeAnimal has added one. A fly there starts the food web display and returns true so
    /// the caller can wait for it.
    /// </summary>
    public bool CheckFoodWeb()
    {
        if (playedAnimalList[playedAnimalList.Count - 1] == Animal.AnimalType.fly)
        {
            StartCoroutine(ShowMessageAndFoodWeb());
            return true;
        }
        return false;
    }

    /// <summary>
    /// Shows the food web only after the message chosen by CheckForFoodWebMessages has been closed.
    /// </summary>
    private IEnumerator ShowMessageAndFoodWeb()
    {
        CheckForFoodWebMessages();
        while (MessageController.Instance.IsMessageVisible())
        {
            yield return new WaitForEndOfFrame();
        }

        foodWeb.ShowFoodWeb();
    }

    public List<Animal.AnimalType> GetPlayedAnimalList()
    {
        return playedAnimalList;
    }

    public void ClearList()
    {
        playedAnimalList.Clear();
    }

    /// <summary>
    /// Player eats otherAnimal: restores hunger, kills the prey, checks messages, then records the
    /// type as the last meal.
    /// </summary>
    private void CauseDamage(Animal otherAnimal)
    {
        Audio.Instance.PlaySFX(SFXType.playerAttack);
        Debug.LogWarningFormat(currentControllingAnimal, PLAYER_RICH_LOG, "Ate another an animal " + otherAnimal.name + " : " + currentControllingAnimal.name);

        GetFood(otherAnimal);
        otherAnimal.Die(true);
        CheckForMessagesOnCauseDamage(otherAnimal);

        lastAnimalEaten = otherAnimal.animalType;
    }

    /// <summary>
    /// Interaction table by player type. Fly and seed lose 4 from a rat, more than the 3 of full
    /// health, so one hit kills. A rat loses 1 to fox or cougar and eats fly or seed, a fox loses 1
    /// to a cougar and eats rats, and a cougar eats fox or rat and takes no damage here.
    /// </summary>
    public void AnimalHit(Animal otherAnimal)
    {
        // Message check runs before damage, so it sees both animals before anything dies.
        CheckForMessagesOnHit(otherAnimal);

        switch (currentControllingAnimal.animalType)
        {
            case Animal.AnimalType.fly:
                if (otherAnimal.animalType == Animal.AnimalType.rat)
                {
                    TakeDamage(otherAnimal, 4);
                }
                break;
            case Animal.AnimalType.seed:
                if (otherAnimal.animalType == Animal.AnimalType.rat)
                {
                    TakeDamage(otherAnimal, 4);
                }
                break;
            case Animal.AnimalType.rat:
                if (otherAnimal.animalType == Animal.AnimalType.fox || otherAnimal.animalType == Animal.AnimalType.cougar)
                {
                    TakeDamage(otherAnimal, 1);
                }
                if (otherAnimal.animalType == Animal.AnimalType.fly || otherAnimal.animalType == Animal.AnimalType.seed)
                {
                    CauseDamage(otherAnimal);
                }
                break;
            case Animal.AnimalType.fox:
                if (otherAnimal.animalType == Animal.AnimalType.cougar)
                {
                    TakeDamage(otherAnimal, 1);
                }
                if (otherAnimal.animalType == Animal.AnimalType.rat)
                {
                    CauseDamage(otherAnimal);
                }
                break;
            case Animal.AnimalType.cougar:
                if (otherAnimal.animalType == Animal.AnimalType.fox || otherAnimal.animalType == Animal.AnimalType.rat)
                {
                    CauseDamage(otherAnimal);
                }
                break;
            case Animal.AnimalType.NONE:
            default:
                break;
        }
    }

    public void SpikeHit()
    {
        Audio.Instance.PlaySFX(SFXType.hitSpikes);
        Debug.LogWarningFormat(currentControllingAnimal, PLAYER_RICH_LOG, "Hit by a Spike: " + currentControllingAnimal.name);
        TakeDamage(1);
    }

    public void HoleHit()
    {
        Debug.LogWarningFormat(currentControllingAnimal, PLAYER_RICH_LOG, "Hit a Hole: " + currentControllingAnimal.name);

        holeHit = true;

        // 3 damage equals BASE_HEALTH, so a hole kills even at full health.
        TakeDamage(3);
    }

    public void WallHit()
    {
        Debug.LogWarningFormat(currentControllingAnimal, PLAYER_RICH_LOG, "Hit a Wall: " + currentControllingAnimal.name);
        Audio.Instance.PlaySFX(SFXType.hitWall);
        TakeDamage(1);
    }

    /// <summary>
    /// A seed touching an unplanted burrow is replaced by a tree; the seed dies and its successor
    /// keeps the same direction.
    /// </summary>
    public void BurrowHit(Burrow burrow)
    {
        // If seed
        if (currentControllingAnimal.animalType == Animal.AnimalType.seed && !burrow.isPlanted)
        {
            SpawnTreeAndSeed(burrow, false, false);
        }
    }

    /// <summary>
    /// A hungry fly turns a carcass into a burrow and gains food. On reaching flyBurrowCreatedGoal
    /// a tree grows, the fly stays alive under AI and the new seed faces the other way. The check
    /// is for equality, so this fires once per animal.
    /// </summary>
    public void CarcassHit(Animal carcass)
    {
        // If fly and hungry

        if (currentControllingAnimal.animalType == Animal.AnimalType.fly && currentHunger < hungerAttackThreshold)
        {
            Debug.LogWarningFormat(currentControllingAnimal, PLAYER_RICH_LOG, "Ate the carcass of animal " + carcass.name + " : " + currentControllingAnimal.name);

            Burrow newBurrow = BurrowSpawner.Instance.CarcassToBurrow(carcass);

            GetFood(carcass);
            flyBurrowCreatedCount++;

            CheckForMessagesOnCarcassHit(carcass);

            CheckForMessagesOnCarcassHit(carcass);

            Audio.Instance.PlaySFX(SFXType.burrowFly);

            if (flyBurrowCreatedCount == flyBurrowCreatedGoal)
            {
                SpawnTreeAndSeed(newBurrow, true, true);
            }
        }
    }

    /// <summary>
    /// Attacker overload: passing the animal lets Death hand control to it.
    /// </summary>
    private void TakeDamage(Animal otherAnimal, float damage = 1f)
    {
        Audio.Instance.PlaySFX(SFXType.animalAttack);
        Debug.LogWarningFormat(currentControllingAnimal, PLAYER_RICH_LOG, "Was attacked by " + otherAnimal.name + ": " + currentControllingAnimal.name);
        UpdateHealth(currentHealth - damage);
        CheckDeath(otherAnimal);
    }

    /// <summary>
    /// Damage from the environment, such as spikes, holes or walls; death here leads to the fly
    /// respawn.
    /// </summary>
    private void TakeDamage(float value)
    {
        UpdateHealth(currentHealth - value);
        CheckDeath();
    }

    /// <summary>
    /// isPlayerDead stops a second Death coroutine for the same animal while the first still runs;
    /// InitializeAnimal clears it.
    /// </summary>
    private void CheckDeath(Animal attackerAnimal = null)
    {
        if (currentHealth <= 0 && !isPlayerDead)
        {
            isPlayerDead = true;
            Debug.LogWarningFormat(currentControllingAnimal, PLAYER_RICH_LOG, "Died without health: " + currentControllingAnimal.name);
            StartCoroutine(Death(attackerAnimal));
        }
    }

    private IEnumerator Death(Animal attackerAnimal = null)
    {
        // Wait as long as knockback is executing
        while (currentControllingAnimal.knockBackState != Animal.KnockBackState.off)
        {
            yield return new WaitForEndOfFrame();
        }

        // Clears the animal's movement type before calling Die.
        currentControllingAnimal.tempMovementType = Animal.AnimalMovement.NONE;
        currentControllingAnimal.Die((attackerAnimal != null));

        CheckForMessagesOnDeath(attackerAnimal);
        // Hunger is emptied after the death messages, which read it to tell starvation from other
        // deaths.
        UpdateHunger(0);

        if (attackerAnimal != null)
        {
            attackerAnimal.playerCandidate = true;
            Debug.LogWarning("[CANDIDATE] Animal " + attackerAnimal.name + " is a player candidate");
        }

        // WaitForSeconds uses scaled time, so under the slow timescale the 0.2 s pause lasts
        // longer in real time while the camera shows the attacker.
        if (attackerAnimal != null)
        {
            TimescaleTicket tsTicket = TimescaleController.SetTimeScale(TimescaleVelocity.SLOW);

            cameraPlayerFollower.SetPositionToShow(attackerAnimal.transform.position);

            yield return new WaitForSeconds(0.2f);

            TimescaleController.ReleaseTimeScale(tsTicket);
        }
        else
        {
            yield return new WaitForSeconds(1);
        }

        if (attackerAnimal != null)
        {
            Debug.LogWarningFormat(currentControllingAnimal, PLAYER_RICH_LOG, "Was eaten by a " + attackerAnimal.name + ": " + currentControllingAnimal.name);
            // Control passes to the attacker; if it died or was disabled during the pause,
            // InitializeAnimal falls back to AfterNonAttackerDeath.
            InitializeAnimal(attackerAnimal);
        }
        else
        {
            StartCoroutine(AfterNonAttackerDeath());
        }
    }

    /// <summary>
    /// Respawn after a death with no attacker: fade to black, run fast time for 10 scaled seconds,
    /// spawn a fly near the dead animal and take control of it one second later.
    /// </summary>
    private IEnumerator AfterNonAttackerDeath()
    {
        blackFadeAnimator.SetBool("black", true);
        yield return new WaitForSeconds(0.5f);
        if (timescaleTicket == null)
        {
            timescaleTicket = TimescaleController.SetTimeScale(TimescaleVelocity.FAST);
        }
        // Scaled wait, so with the fast timescale active it passes in less real time.
        yield return new WaitForSeconds(10);
        TimescaleController.ReleaseTimeScale(timescaleTicket);
        timescaleTicket = null;
        blackFadeAnimator.SetBool("black", false);
        // The x is shifted by ten times the direction's integer value against the facing: a value
        // of 1 at x = 50 gives 40. y and z come from the spawner.
        Vector3 respawnPosition = new Vector3(currentControllingAnimal.transform.position.x - 10 * (int)currentControllingAnimal.AnimalDirectionProperty, AnimalSpawner.Instance.transform.position.y, AnimalSpawner.Instance.transform.position.z);
        Animal.AnimalDirection newPlayerDirection = currentControllingAnimal.AnimalDirectionProperty;

        // Directions are flipped by negating their integer value; a dead fly's successor keeps its
        // direction, any other type's is reversed.
        if (currentControllingAnimal.animalType != Animal.AnimalType.fly)
        {
            newPlayerDirection = (Animal.AnimalDirection)((int)currentControllingAnimal.AnimalDirectionProperty * (-1));
        }

        Animal newPlayer = AnimalSpawner.Instance.SpawnAnimal(Animal.AnimalType.fly, respawnPosition, newPlayerDirection, false);
        Debug.LogWarningFormat(currentControllingAnimal, PLAYER_RICH_LOG, "Spawn fly afterNonAttackerDeath: " + currentControllingAnimal.name);
        newPlayer.playerCandidate = true;
        yield return new WaitForSeconds(1f);
        InitializeAnimal(newPlayer);
    }

    /// <summary>
    /// Grows a tree on the burrow and sprouts a seed from the position of the tree's first child.
    /// If no tree is returned the error is logged and the current animal stays in control.
    /// </summary>
    private void SpawnTreeAndSeed(Burrow burrow, bool keepAnimalAsAi, bool changeDirection)
    {
        MapleTree spawnedTree = BurrowSpawner.Instance.SpawnTree(burrow);

        Audio.Instance.PlaySFX(SFXType.seedPlantAndTreeGrow);

        if (spawnedTree == null)
        {
            Debug.LogError("Unable to spawn tree");
            return;
        }

        CheckForMessagesOnSpawnTree();

        // Respawn seed on top of Tree
        Vector3 seedPos = spawnedTree.transform.GetChild(0).position;
        StartCoroutine(SproutSeed(seedPos, keepAnimalAsAi, changeDirection));
    }

    /// <summary>
    /// Ends the current animal's turn, either killing it or handing it to its AI.
    /// currentControllingAnimal is then set to null, which pauses the meters in Update and makes
    /// UpdateControls ignore input until the new seed is initialized.
    /// </summary>
    private IEnumerator SproutSeed(Vector3 seedPos, bool keepAnimalAsAI, bool changeDirection)
    {
        if (!keepAnimalAsAI)
        {
            Debug.LogWarningFormat(PLAYER_RICH_LOG, "Kill seed that was planted");
            currentControllingAnimal.Die(true);
        }
        else
        {
            currentControllingAnimal.animalAI.EnableAI();
        }

        cameraPlayerFollower.SetPositionToShow(seedPos);
        // Direction and type are read before the reference is cleared; the type later credits a
        // best score in InitializeAnimal.
        Animal.AnimalDirection newPlayerDirection = currentControllingAnimal.AnimalDirectionProperty;
        Animal.AnimalType lastAnimalType = currentControllingAnimal.animalType;
        currentControllingAnimal = null;

        yield return new WaitForSeconds(2.5f);

        if (changeDirection)
        {
            newPlayerDirection = (Animal.AnimalDirection)((int)newPlayerDirection * (-1));
        }

        // When the food web is shown, this waits for its first child to become active and then to
        // close, so the seed button does not appear over it.
        if (CheckFoodWeb())
        {
            while (!foodWeb.transform.GetChild(0).gameObject.activeInHierarchy)
            {
                yield return new WaitForEndOfFrame();
            }
            while (foodWeb.transform.GetChild(0).gameObject.activeInHierarchy)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        spawnSeedButton.gameObject.SetActive(true);

        while (!spawnSeedButtonPressed)
        {
            yield return new WaitForEndOfFrame();
        }
        spawnSeedButtonPressed = false;
        

        SpawnAnotherSeed(seedPos, newPlayerDirection, lastAnimalType);
    }

    /// <summary>
    /// New seed spawns on the tree top and is marked as a player candidate before it is
    /// initialized.
    /// </summary>
    private void SpawnAnotherSeed(Vector3 seedPos, Animal.AnimalDirection newPlayerDirection, Animal.AnimalType lastAnimalType)
    {
        Animal seedSpawned = AnimalSpawner.Instance.SpawnAnimal(Animal.AnimalType.seed, seedPos, newPlayerDirection, false);
        Debug.LogWarningFormat(PLAYER_RICH_LOG, "Spawn seed from sprout");

        seedSpawned.playerCandidate = true;
        InitializeAnimal(seedSpawned, lastAnimalType);
    }

    /// <summary>
    /// Every meal restores BASE_HUNGER × hungerRestoredRatio, whatever animal was eaten.
    /// </summary>
    private void GetFood(Animal otherAnimal)
    {
        UpdateHunger(currentHunger + BASE_HUNGER * hungerRestoredRatio);
    }

    public void Update()
    {
        // Meters run only once the game has started and while a live animal is controlled, so they
        // are paused during seed hand-overs.
        if (gameStarted && currentControllingAnimal != null && !currentControllingAnimal.isDead)
        {
            UpdateMeters();
        }
    }

    /// <summary>
    /// Hunger drops each hungerTimeStep; once it is empty the same tick takes health instead.
    /// Separately, each healthTimeStep regains health while hunger is at least a quarter. Timers
    /// are reset to now, not advanced by the step, so each interval is at least one step.
    /// </summary>
    private void UpdateMeters()
    {
        float timer = Time.time;

        // Hunger Meter
        if (timer > hungerTimer + hungerTimeStep)
        {
            // At 0 hunger, starvation damage replaces the hunger drop.
            if (currentHunger > 0)
            {
                UpdateHunger(currentHunger - hungerValueStep);
                if (currentHunger <= 0)
                {
                    Debug.LogWarningFormat(currentControllingAnimal, PLAYER_RICH_LOG, "Started starving: " + currentControllingAnimal.name);
                }
            }
            else
            {
                UpdateHealth(currentHealth - healthValueStep);
                // The starve message appears once, on the tick that empties health, before
                // CheckDeath sets isPlayerDead.
                if (currentHealth <= 0 && !isPlayerDead)
                {
                    CheckForMessageOnStarve();
                }
                CheckDeath();
            }
            hungerTimer = timer;
        }

        // Food overrides Health meter
        if (timer > healthTimer + healthTimeStep)
        {
            // Regeneration threshold: 1 × 0.25 = 0.25 hunger.
            if (currentHunger >= BASE_HUNGER * 0.25f)
            {
                UpdateHealth(currentHealth + healthValueStep);
            }
            healthTimer = timer;
        }
    }

    /// <summary>
    /// Holding jump below JUMP_MAX_LIMIT starts or continues the jump; at or above it the rise is
    /// interrupted; releasing stops the jump. Ignored while no animal is controlled.
    /// </summary>
    public void UpdateControls(bool jump)
    {
        if (currentControllingAnimal == null)
        {
            return;
        }

        if (jump)
        {
            if (currentControllingAnimal.transform.localPosition.y < JUMP_MAX_LIMIT)
            {
                currentControllingAnimal.JumpStart();
            } else
            {
                currentControllingAnimal.InterruptJumpingHigher();
            }

        }
        else
        {
            currentControllingAnimal.JumpStop();
        }
    }

    /// <summary>
    /// Accumulates distance; the text shows the floor, so 12.9 reads "12 m".
    /// </summary>
    public void AddScore(float meters)
    {
        playerScoreCurrent += meters;
        scoreText.text = Mathf.FloorToInt(playerScoreCurrent).ToString() + " m";

        CheckForMessagesInScore();
    }

    /// <summary>
    /// One step of the intro sequence per call while no message is visible: counter 0, 1 and 2 show
    /// a message each, and 3 moves to 4 with none, ending StartGame's loop.
    /// </summary>
    private void ShowInitialMessages()
    {
        // There is other message visible.
        if (MessageController.Instance.IsMessageVisible())
        {
            return;
        }

        if (initialMessagesShown == 0)
        {
            initialMessagesShown = 1;
            MessageController.Instance.ShowMessage("welcomeTitle", "welcomeMessage", true);
        }
        else if (initialMessagesShown == 1)
        {
            initialMessagesShown = 2;
            MessageController.Instance.ShowMessage("objectiveTitle", "objectiveMessage", true);
        }
        else if (initialMessagesShown == 2)
        {
            initialMessagesShown = 3;
            MessageController.Instance.ShowMessage("objectiveTitle", "objectiveBarMessage", true);
        }
        else
        {
            initialMessagesShown = 4;
        }
    }

    /// <summary>
    /// Three seconds after the first seed, shows two messages one after the other, waiting for the
    /// first to close.
    /// </summary>
    private IEnumerator ShowFirstAnimalMessages()
    {
        yield return new WaitForSeconds(3);

        initialMessagesShown = 5;
        MessageController.Instance.ShowMessage("livingThingTitle", "livingThingMessage", true);
        while (MessageController.Instance.IsMessageVisible())
        {
            yield return new WaitForEndOfFrame();
        }

        MessageController.Instance.ShowMessage("controlsTitle", "controlsMessage", true);
        initialMessagesShown = 6;
    }

    /// <summary>
    /// Hit messages: same-type contact offers the population message; different-type contact with
    /// no currentAttackableAnimal walks the community and ecosystem chain. Each chain stops at the
    /// first call that returns true, so the order sets priority.
    /// </summary>
    private void CheckForMessagesOnHit(Animal otherAnimal)
    {
        if (otherAnimal.isDead)
        {
            return;
        }

        if (otherAnimal.animalType == currentControllingAnimal.animalType && MessageController.Instance.ShowAchievementMessage("populationTitle", "populationMessage"))
        {
            return;
        }
        if (otherAnimal.animalType != currentControllingAnimal.animalType && currentAttackableAnimal == null)
        {
            if (MessageController.Instance.ShowAchievementMessage("communityTitle", "communityMessage") )
            {
                return;
            }
            if (MessageController.Instance.ShowAchievementMessage("ecosystemTitle", "ecosystemMessage"))
            {
                return;
            }
            if (MessageController.Instance.ShowAchievementMessage("ecosystemExamplesTitle", "ecosystemExamplesMessage"))
            {
                return;
            }
        }
    }

    private void CheckForMessagesOnCauseDamage(Animal otherAnimal)
    {
        // The first meal always shows the eating message instead of any achievement; hasEaten is
        // not reset here, so this happens once.
        if (!hasEaten)
        {
            MessageController.Instance.ShowMessage("eatingTitle", "eatingMessage", true);
            hasEaten = true;
            return;
        }

        if (otherAnimal.animalType == Animal.AnimalType.seed)
        {
            if (MessageController.Instance.ShowAchievementMessage("habitatTitle", "habitatAreaMessage"))
            {
                return;
            }
            if (MessageController.Instance.ShowAchievementMessage("herbivoresTitle", "herbivoresMessage"))
            {
                return;
            }
            if (MessageController.Instance.ShowAchievementMessage("energyTitle", "energyPlantsMessage"))
            {
                return;
            }
            if (MessageController.Instance.ShowAchievementMessage("primaryConsumersTitle", "primaryConsumersMessage"))
            {
                return;
            }
        }

        // Omnivore message needs a seed as the previous meal and a fly now.
        if (lastAnimalEaten == Animal.AnimalType.seed && otherAnimal.animalType == Animal.AnimalType.fly)
        {
            if (MessageController.Instance.ShowAchievementMessage("omnivoresTitle", "omnivoresMessage"))
            {
                return;
            }
        }

        // Rat and fox prey share one chain; the fox-only and rat-only chains below run when every
        // call before them returns false.
        if (otherAnimal.animalType == Animal.AnimalType.fox || otherAnimal.animalType == Animal.AnimalType.rat)
        {
            if (MessageController.Instance.ShowAchievementMessage("foodChainTitle", "foodChainModelMessage"))
            {
                return;
            }
            if (MessageController.Instance.ShowAchievementMessage("predatorsTitle", "predatorsMessage"))
            {
                return;
            }
            if (MessageController.Instance.ShowAchievementMessage("energyTitle", "energySunMessage"))
            {
                return;
            }
            if (MessageController.Instance.ShowAchievementMessage("habitatTitle", "habitatResourceMessage"))
            {
                return;
            }
        }

        if (otherAnimal.animalType == Animal.AnimalType.fox)
        {
            if (MessageController.Instance.ShowAchievementMessage("carnivoresTitle", "carnivoresMessage"))
            {
                return;
            }
            if(MessageController.Instance.ShowAchievementMessage("tertiaryConsumersTitle", "tertiaryConsumersMessage"))
            {
                return;
            }
        }

        if (otherAnimal.animalType == Animal.AnimalType.fox || otherAnimal.animalType == Animal.AnimalType.rat || otherAnimal.animalType == Animal.AnimalType.seed)
        {
            if (MessageController.Instance.ShowAchievementMessage("energyTitle", "energyTransferMessage"))
            {
                return;
            }
        }

        if (otherAnimal.animalType == Animal.AnimalType.rat)
        {
            if (MessageController.Instance.ShowAchievementMessage("secondaryConsumersTitle", "secondaryConsumersMessage"))
            {
                return;
            }
        }
    }

    /// <summary>
    /// With no attacker, remaining hunger means the death was not starvation, so the life cycle
    /// messages are offered. The waste message is offered to a dead fox, rat or cougar unless a
    /// hole killed it. With an attacker, predator and consumer messages follow, unless the attacker
    /// is already dead.
    /// </summary>
    private void CheckForMessagesOnDeath(Animal attackerAnimal)
    {
        if (attackerAnimal == null) //Si muere con hambre, y no por la mordida de otro animal
        {
            if (currentHunger > 0)
            {
                if (currentHunger > 0 && MessageController.Instance.ShowAchievementMessage("lifeCycleTitle", "lifeCycleStagesMessage"))
                {
                    return;
                }
                if (currentHunger > 0 && MessageController.Instance.ShowAchievementMessage("lifeCycleTitle", "lifeCycleDifferentMessage"))
                {
                    return;
                }
            }

            if (!holeHit)
            {
                if (currentControllingAnimal.animalType == Animal.AnimalType.fox || currentControllingAnimal.animalType == Animal.AnimalType.rat || currentControllingAnimal.animalType == Animal.AnimalType.cougar)
                {
                    if (MessageController.Instance.ShowAchievementMessage("wasteTitle", "wasteCreatedMessage"))
                    {
                        return;
                    }
                }
            }
            return;
        }

        if (attackerAnimal.isDead)
        {
            return;
        }

        if (currentControllingAnimal.animalType == Animal.AnimalType.fox || currentControllingAnimal.animalType == Animal.AnimalType.rat)
        {
            if (MessageController.Instance.ShowAchievementMessage("foodChainTitle", "foodChainOrderedMessage"))
            {
                return;
            }
            if (MessageController.Instance.ShowAchievementMessage("preyTitle", "preyMessage"))
            {
                return;
            }
        }

        if (MessageController.Instance.ShowAchievementMessage("consumersTitle", "consumersMessage"))
        {
            return;
        }
    }

    private void CheckForMessagesOnCarcassHit(Animal carcass)
    {
        if (MessageController.Instance.ShowAchievementMessage("wasteTitle", "wasteEnergyMessage"))
        {
            return;
        }
        if (MessageController.Instance.ShowAchievementMessage("scavengerTitle", "scavengerMessage"))
        {
            return;
        }
        if (MessageController.Instance.ShowAchievementMessage("scavengersTitle", "scavengersMessage"))
        {
            return;
        }
        if (MessageController.Instance.ShowAchievementMessage("decomposersTitle", "decomposersThingsMessage"))
        {
            return;
        }
        if (MessageController.Instance.ShowAchievementMessage("decomposersTitle", "decomposersCleanMessage"))
        {
            return;
        }
        if (MessageController.Instance.ShowAchievementMessage("decomposersTitle", "decomposersRecycleMessage"))
        {
            return;
        }
    }

    private void CheckForMessagesOnSpawnTree()
    {
        if (MessageController.Instance.ShowAchievementMessage("producersTitle", "producersMessage"))
        {
            return;
        }
        if (MessageController.Instance.ShowAchievementMessage("plantsTitle", "plantsDescriptionMessage"))
        {
            return;
        }
        if (MessageController.Instance.ShowAchievementMessage("plantsTitle", "plantsGrowthMessage"))
        {
            return;
        }
        if (MessageController.Instance.ShowAchievementMessage("plantsTitle", "plantsMatterMessage"))
        {
            return;
        }
    }

    private void CheckForMessageOnStarve()
    {
        if (MessageController.Instance.ShowAchievementMessage("energyTitle", "energySurviveMessage"))
        {
            return;
        }
        if (MessageController.Instance.ShowAchievementMessage("interdependencyTitle", "interdependencyMessage"))
        {
            return;
        }
        if (MessageController.Instance.ShowAchievementMessage("wasteTitle", "wasteCreatedMessage"))
        {
            return;
        }
        
        // Runs if every achievement call above returns false, showing the energy message through
        // ShowMessage instead.
        MessageController.Instance.ShowMessage("energyTitle", "energySurviveMessage", true);
    }

    private void CheckForFoodWebMessages()
    {
        if (MessageController.Instance.ShowAchievementMessage("systemTitle", "systemMessage"))
        {
            return;
        }
        if (MessageController.Instance.ShowAchievementMessage("foodWebTitle", "foodWebConnectedMessage"))
        {
            return;
        }
        if (MessageController.Instance.ShowAchievementMessage("foodWebTitle", "foodWebRelaMessagetionships"))
        {
            return;
        }
        if (MessageController.Instance.ShowAchievementMessage("foodWebTitle", "foodWebMatterMessage"))
        {
            return;
        }
    }

    /// <summary>
    /// Only the highest threshold passed is tried: a score of 950 tries resourceLivingMessage and
    /// none of the lower ones.
    /// </summary>
    private void CheckForMessagesInScore()
    {
        if (playerScoreCurrent > 1200)
        {
            MessageController.Instance.ShowAchievementMessage("resourceExampleTitle", "resourceNonlivingMessage");
            return;
        }
        if (playerScoreCurrent > 900)
        {
            MessageController.Instance.ShowAchievementMessage("resourceExampleTitle", "resourceLivingMessage");
            return;
        }
        if (playerScoreCurrent > 600)
        {
            MessageController.Instance.ShowAchievementMessage("resourcesTitle", "resourcesObtainMessage");
            return;
        }
        if (playerScoreCurrent > 300)
        {
            MessageController.Instance.ShowAchievementMessage("resourcesTitle", "resourcesDefinitionMessage");
            return;
        }
    }

    /// <summary>
    /// Called in StartGame after the start music begins and before the seed button shows.
    /// </summary>
    private void CheckForPhotosyntesisMessages()
    {
        if (MessageController.Instance.ShowAchievementMessage("energyTitle", "energyStartMessage"))
        {
            return;
        }
        if (MessageController.Instance.ShowAchievementMessage("photosynthesisTitle", "photosynthesisProcessMessage"))
        {
            return;
        }
        if (MessageController.Instance.ShowAchievementMessage("photosynthesisTitle", "photosynthesisGrowMessage"))
        {
            return;
        }
    }
}
