/*
 * Drives the live game scene frame by frame to check the world's rules: carcasses that a hungry
 * fly touches turn into burrows, seeds planted in burrows grow maple trees, the animal and burrow
 * spawners place and cap their instances, carcasses grow shrooms, NPCs move by type, and animals
 * age. Each test takes control of an animal through the GameTest base, adjusts private spawner
 * fields by name, and then advances frames until the expected state appears. Reads of private
 * lists such as animalInstancesList and treeInstancesList return the live collections, so a list
 * fetched once also shows later changes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using T = Animal.AnimalType;

/// <summary>Carcasses, burrows and trees, the spawners, shrooms, NPC behaviour and ageing.</summary>
public class WorldTests : GameTest
{
    /// <summary>
    /// Short aliases for the two facing directions, used in both test bodies and InlineData
    /// attributes.
    /// </summary>
    private const Animal.AnimalDirection R = Animal.AnimalDirection.right, L = Animal.AnimalDirection.left;

    /// <summary>
    /// Fetched again on each access, so it always shows the spawner's current pool list.
    /// </summary>
    private List<Animal> Spawned { get { return Get<List<Animal>>(scene.animalSpawner, "animalInstancesList"); } }

    /// <summary>
    /// The seed button counts as shown only while it is active in the hierarchy, so a hidden parent
    /// also makes this false.
    /// </summary>
    private bool SeedButton { get { return scene.buttons["SpawnSeed"].gameObject.activeInHierarchy; } }

    /// <summary>Runs frames, closing every message, until done or the seconds are up.</summary>
    private void PlayUntil(System.Func<bool> done, float seconds = 10)
    {
        // Counts a second as 50 frames, so the default of 10 allows at most 500 frames. The
        // condition is checked before each frame, so the loop can stop with no frames run, and a
        // condition that never holds runs the full count.
        for (int i = 0; i < seconds * 50 && !done(); i++)
        {
            CloseMessages();
            EngineHost.Frame();
        }
    }

    [Fact]
    public void HungryFlyTurnsCarcassesIntoBurrowsAndTheThirdGrowsATreeAndASeed()
    {
        Animal fly = Control(T.fly);
        GameScene.Set(scene.player, "currentHunger", 0.01f);
        Animal[] carcasses = { Spawn(T.rat, 305, L, true), Spawn(T.fox, 310, L, true), Spawn(T.rat, 315, L, true) };
        var trees = Get<List<MapleTree>>(scene.burrowSpawner, "treeInstancesList");
        // Plays until the middle carcass (the fox) is gone, then checks that no tree exists yet.
        // Only the third carcass eaten should plant a tree.
        PlayUntil(() => !carcasses[1].gameObject.activeSelf);
        Assert.Empty(trees);
        // Each burrow should sit at its carcass's x, compared to two decimal places, and only the
        // third one should be planted.
        PlayUntil(() => scene.foodWebPanel.activeSelf);
        var burrows = Get<List<Burrow>>(scene.burrowSpawner, "burrowInstancesList");
        for (int i = 0; i < 3; i++) Assert.Equal(carcasses[i].transform.position.x, burrows[i].transform.position.x, 2);
        Assert.All(carcasses, c => Assert.False(c.gameObject.activeSelf));
        Assert.True(burrows[2].isPlanted);
        Assert.Single(trees);
        // The seed button stays hidden while the food web panel is open. It is clicked only after
        // the panel is closed and one frame has run.
        Assert.False(SeedButton);
        Click("CloseFoodWeb");
        EngineHost.Frame();
        Click("SpawnSeed");
        Assert.Equal(T.seed, scene.player.currentControllingAnimal.animalType);
        // Once control passes to the new seed, the fly stays in the scene and its AI is turned
        // back on.
        Assert.True(fly.gameObject.activeSelf && fly.animalAI.enabled);
    }

    [Theory]
    [InlineData(T.fly, 0.75f)]
    [InlineData(T.rat, 0.01f)]
    public void CarcassIsLeftAloneUnlessAHungryFlyTouchesIt(T type, float hunger)
    {
        // The fly case fails because its hunger is too high, and the rat case fails because it is
        // not a fly. The rat still gets a low hunger of 0.01 so that species alone decides the
        // outcome.
        Control(type);
        GameScene.Set(scene.player, "currentHunger", hunger);
        Animal carcass = Spawn(T.rat, 305, L, true);
        // A condition that is never true runs the full 150 frames of three seconds.
        PlayUntil(() => false, 3);
        Assert.True(carcass.gameObject.activeSelf);
        Assert.Empty(Get<List<Burrow>>(scene.burrowSpawner, "burrowInstancesList"));
    }

    [Fact]
    public void SeedEnteringAnEmptyBurrowGrowsATreeAndANewSeedOnTop()
    {
        Animal seed = Control(T.seed);
        Burrow burrow = scene.burrowSpawner.SpawnBurrow(new Vector2(310, 0));
        // Runs up to 250 frames, stopping once the player controls nothing, which is when the seed
        // has entered the burrow.
        for (int i = 0; i < 250 && scene.player.currentControllingAnimal != null; i++) EngineHost.Frame();
        Assert.True(burrow.isPlanted);
        CloseMessages();
        // At 2.4 seconds the seed is gone but the button is still hidden. At 2.6 seconds the food
        // web panel has still not opened, yet a new seed can be spawned.
        Wait(2.4f);
        Assert.False(seed.gameObject.activeSelf);
        Assert.False(SeedButton);
        Wait(0.2f);
        Assert.False(scene.foodWebPanel.activeSelf);
        Click("SpawnSeed");
        Animal sprout = scene.player.currentControllingAnimal;
        // The tree's first child marks its top. The sprout must appear at that x and above it.
        Vector3 top = Get<MapleTree>(burrow, "plantedTree").transform.GetChild(0).position;
        Assert.Equal(T.seed, sprout.animalType);
        Assert.Equal(top.x, sprout.transform.position.x, 2);
        Assert.True(sprout.transform.position.y > top.y);
    }

    [Theory]
    [InlineData(T.seed, true)]
    [InlineData(T.rat, false)]
    public void BurrowGrowsNothingWhenPlantedOrEnteredByAnotherAnimal(T type, bool planted)
    {
        Animal animal = Control(type);
        Burrow burrow = scene.burrowSpawner.SpawnBurrow(new Vector2(308, 0));
        // The seed case uses a burrow that already has a tree, while the rat case uses an empty
        // burrow. In neither case may control change hands, and the tree count stays at 1 or 0.
        if (planted) scene.burrowSpawner.SpawnTree(burrow);
        PlayUntil(() => false, 2);
        Assert.Same(animal, scene.player.currentControllingAnimal);
        Assert.Equal(planted ? 1 : 0, Get<List<MapleTree>>(scene.burrowSpawner, "treeInstancesList").Count);
    }

    [Fact]
    public void TimedSpawnsComeAheadFacingThePlayerAndAnotherDirectionResetsThem()
    {
        Animal rat = Control(T.rat);
        // With the behind chance and the carcass chance both at zero, every timed spawn is a live
        // animal ahead of the player.
        GameScene.Set(scene.animalSpawner, "spawnBehindChange", 0f);
        GameScene.Set(scene.animalSpawner, "spawnAsCarcassChance", 0f);
        scene.animalSpawner.ActivateSpawner(true);
        // Nothing has spawned after 1.4 seconds. After that, up to 150 more frames are allowed for
        // the first spawn.
        Wait(1.4f);
        Assert.Empty(Spawned);
        for (int i = 0; i < 150 && Spawned.Count == 0; i++) EngineHost.Frame();
        Animal ahead = Assert.Single(Spawned);
        Assert.Equal(rat.transform.position.x + 50, ahead.transform.position.x, 2);
        Assert.Equal(L, ahead.AnimalDirectionProperty);

        Burrow burrow = scene.burrowSpawner.SpawnBurrow(new Vector2(1000, 0));
        // Taking control of a new rat renames it with the -PLAYER suffix and disables its AI. The
        // old rat gets its plain name back, regains its AI, and is appended to the pool after the
        // earlier spawn.
        Animal next = Spawn(T.rat, 295, R);
        scene.player.InitializeAnimal(next);
        Assert.True(rat.animalAI.enabled);
        Assert.Equal("rat(Clone)", rat.name);
        Assert.False(next.animalAI.enabled);
        Assert.Equal("rat(Clone)-PLAYER", next.name);
        Assert.Equal(new[] { ahead, rat }, Spawned);
        // Switching to the spawned rat, which faces left where the last one faced right, clears
        // the other rats and the burrow at 1000 after 0.1 seconds. Only the newly controlled
        // animal stays active.
        scene.player.InitializeAnimal(ahead);
        Wait(0.1f);
        Assert.False(rat.gameObject.activeSelf || next.gameObject.activeSelf || burrow.gameObject.activeSelf);
        Assert.True(ahead.gameObject.activeSelf);
    }

    [Theory]
    [InlineData(0, 0, 0, 0, 0, T.NONE)]
    [InlineData(1, 0, 0, 0, 0, T.fly)]
    [InlineData(0, 2, 0, 0, 0, T.seed)]
    [InlineData(0, 0, 3, 0, 0, T.rat)]
    [InlineData(0, 0, 0, 1, 0, T.fox)]
    [InlineData(0, 0, 0, 0, 2, T.cougar)]
    public void RandomSpawnsFollowTheFactorsAndAllButSeedsCanBeCarcasses(int fly, int seed, int rat, int fox, int puma, T only)
    {
        Control(T.rat);
        string[] names = { "flySpawnFactor", "seedSpawnFactor", "ratSpawnFactor", "foxSpawnFactor", "pumaSpawnFactor" };
        int[] factors = { fly, seed, rat, fox, puma };
        // Only the type whose factor is non-zero can be picked. In the first row every factor is
        // zero, so none of the five calls adds an animal.
        for (int i = 0; i < 5; i++) GameScene.Set(scene.animalSpawner, names[i], factors[i]);
        // A carcass chance of 1 makes every spawn dead, except seeds, which must stay alive.
        GameScene.Set(scene.animalSpawner, "spawnAsCarcassChance", 1f);
        for (int i = 0; i < 5; i++) scene.animalSpawner.SpawnRandomAnimal();
        Assert.Equal(only == T.NONE ? 0 : 5, Spawned.Count);
        Assert.All(Spawned, a => Assert.True(a.animalType == only && a.isDead == (only != T.seed)));
    }

    [Theory]
    [InlineData(R, 0f, 50, L)]
    [InlineData(R, 1f, -50, R)]
    [InlineData(L, 0f, -50, R)]
    [InlineData(L, 1f, 50, L)]
    public void RandomSpawnsComeAheadOrBehind(Animal.AnimalDirection playerDirection, float behindChance, float offset, Animal.AnimalDirection facing)
    {
        Animal player = Control(T.rat, 300, playerDirection);
        // Rows trace as follows: facing right with behind chance 0 puts the spawn 50 ahead, facing
        // left. Facing right with chance 1 puts it 50 behind, facing right. The left-facing rows
        // mirror this, so each spawn faces the player.
        GameScene.Set(scene.animalSpawner, "spawnBehindChange", behindChance);
        scene.animalSpawner.SpawnRandomAnimal();
        Assert.Equal(player.transform.position.x + offset, Spawned[0].transform.position.x, 2);
        Assert.Equal(facing, Spawned[0].AnimalDirectionProperty);
    }

    [Fact]
    public void SpawnPoolRecyclesTheOldestPastTenAnimals()
    {
        Control(T.rat);
        for (int i = 0; i < 10; i++) scene.animalSpawner.SpawnRandomAnimal();
        Animal oldest = Spawned[0], second = Spawned[1];
        // The eleventh spawn recycles the oldest animal. The pool stays at ten, and the former
        // second entry moves to index 0.
        scene.animalSpawner.SpawnRandomAnimal();
        Wait(0.1f);
        Assert.Equal(10, Spawned.Count);
        Assert.False(oldest.gameObject.activeSelf);
        Assert.Same(second, Spawned[0]);
    }

    [Fact]
    public void AnAnimalRecycledByAHoleAndHandedOutAgainIsListedOnceSoTheResetKeepsItWhenControlled()
    {
        Control(T.rat, 300, L);
        // Placed at the same spot the hole case of WallsAndHolesKillNpcs uses, so the rat dies and
        // is recycled within a second.
        Animal rat = Spawn(T.rat, 168.6f, R, y: -7);
        Wait(1);
        Assert.False(rat.gameObject.activeSelf);
        Animal again = Spawn(T.rat, 295, R);
        // The next spawn hands back that same instance. It must appear in the pool only once, or
        // the reset on taking control would clear it as another entry.
        Assert.Same(rat, again);
        Assert.Single(Spawned, a => a == again);
        scene.player.InitializeAnimal(again);
        Wait(0.1f);
        Assert.True(again.gameObject.activeSelf);
        Assert.Same(again, scene.player.currentControllingAnimal);
    }

    [Fact]
    public void BurrowSpawnerKeepsThreeTimedBurrowsAheadAndTheMenuBurrowGoesAfterTwoSeconds()
    {
        // The burrow that already exists under the spawner before any spawning is the menu burrow,
        // and it carries a tree.
        Burrow menu = scene.burrowSpawner.GetComponentInChildren<Burrow>();
        MapleTree menuTree = menu.GetComponentInChildren<MapleTree>();
        Animal rat = Control(T.rat);
        // Setting both bounds to one second makes the timed spawns steady.
        GameScene.Set(scene.burrowSpawner, "minSpawnTime", 1f);
        GameScene.Set(scene.burrowSpawner, "maxSpawnTime", 1f);
        scene.burrowSpawner.ActivateSpawner(true);
        var burrows = Get<List<Burrow>>(scene.burrowSpawner, "burrowInstancesList");
        for (int i = 0; i < 100 && burrows.Count == 0; i++) EngineHost.Frame();
        Burrow first = Assert.Single(burrows);
        // The first burrow sits 50 ahead of the rat at height 0 and depth -1.
        Assert.Equal(new Vector3(rat.transform.position.x + 50, 0, -1), first.transform.position);
        // The menu burrow and its tree are still active 0.9 seconds after the first timed burrow
        // and gone by 1.1 seconds.
        Wait(0.9f);
        Assert.True(menu.gameObject.activeSelf && menuTree.gameObject.activeSelf);
        Wait(0.2f);
        Assert.False(menu.gameObject.activeSelf || menuTree.gameObject.activeSelf);
        Wait(3);
        // Three seconds later, both the list and the active children hold exactly three burrows,
        // so extra burrows are removed rather than piling up.
        Assert.Equal(3, burrows.Count);
        Assert.Equal(3, scene.burrowSpawner.GetComponentsInChildren<Burrow>().Length);
    }

    [Fact]
    public void BurrowsAndTreesStayWhileOnScreenAndTreesAreCappedAtThree()
    {
        Burrow menu = scene.burrowSpawner.GetComponentInChildren<Burrow>();
        Burrow near = scene.burrowSpawner.SpawnBurrow(new Vector2(5, 0));
        // Four planted burrows far off-screen go past the cap. The list keeps the last three, at
        // 1010 to 1030.
        for (int i = 0; i < 4; i++) scene.burrowSpawner.SpawnTree(scene.burrowSpawner.SpawnBurrow(new Vector2(1000 + 10 * i, 0)));
        Wait(3);
        Assert.True(menu.gameObject.activeSelf && near.gameObject.activeSelf && near.transform.position.x == 5);
        Assert.Equal(new[] { 1010f, 1020f, 1030f }, Get<List<MapleTree>>(scene.burrowSpawner, "treeInstancesList").Select(t => t.transform.position.x));
        // GetComponentsInChildren without arguments skips inactive objects. The count of four
        // therefore fits the three listed trees plus the menu burrow's tree, which means the tree
        // at 1000 is no longer active.
        Assert.Equal(4, scene.burrowSpawner.GetComponentsInChildren<MapleTree>().Length);
    }

    [Fact]
    public void CarcassGrowsAShroomThatGoesWithItAndWithTheAnimals()
    {
        Animal rat = Control(T.rat);
        Animal carcass = Spawn(T.fox, 1000, L, true);
        Wait(1);
        // After a second the carcass holds a shroom at its x. Recycling the carcass deactivates
        // the shroom.
        Shroom shroom = Get<Shroom>(carcass, "spawnedShroom");
        Assert.True(shroom.gameObject.activeSelf);
        Assert.Equal(carcass.transform.position.x, shroom.transform.position.x, 2);
        Assert.Single(scene.shroomSpawner.GetComponentsInChildren<Shroom>());
        carcass.Recycle();
        Wait(0.1f);
        Assert.False(shroom.gameObject.activeSelf);

        rat.Die();
        Wait(1);
        shroom = Get<Shroom>(rat, "spawnedShroom");
        // The dead player rat's shroom is cleared by moving the camera to the origin and resetting
        // the animal list, followed by two seconds of play.
        scene.cameraFollower.SetPositionToShow(Vector3.zero);
        scene.animalSpawner.ResetAnimalInstanceList();
        Wait(2);
        Assert.False(shroom.gameObject.activeSelf);
    }

    [Fact]
    public void FliesAndSeedsHoverAndRatsJumpNearThePlayer()
    {
        Control(T.seed);
        // The fly and the seed are placed far away. Of the two rats, the one at 312 is near the
        // player and the one at 400 is not.
        Animal[] npcs = { Spawn(T.fly, 1000, R), Spawn(T.seed, 1020, R), Spawn(T.rat, 312, R), Spawn(T.rat, 400, R) };
        var heights = new List<float[]>();
        Wait(1.5f);
        for (int i = 0; i < 150; i++)
        {
            EngineHost.Frame();
            heights.Add(npcs.Select(a => a.transform.position.y).ToArray());
        }
        // Peak and lowest height for each animal over the 150 sampled frames, taken after 1.5
        // seconds of settling.
        float[] top = Enumerable.Range(0, 4).Select(k => heights.Max(h => h[k])).ToArray();
        float[] low = Enumerable.Range(0, 4).Select(k => heights.Min(h => h[k])).ToArray();
        Assert.InRange(top[0], 4, 9);
        Assert.InRange(low[0], -1.6f, 3);
        Assert.InRange(top[1], -1.1f, 0.5f);
        Assert.InRange(low[1], -1.6f, -0.7f);
        Assert.True(top[2] > 0);
        // The far rat never leaves -1.5, while the near rat rises above 0.
        Assert.Equal(-1.5f, top[3], 2);
    }

    [Theory]
    [InlineData(T.fox, 98, R, true)]
    [InlineData(T.cougar, 122, L, true)]
    [InlineData(T.fox, 108, R, false)]
    [InlineData(T.cougar, 112, L, false)]
    public void FoxesAndCougarsJumpOnlyAtWarningZonesTheyFace(T type, float x, Animal.AnimalDirection direction, bool jumps)
    {
        Animal animal = Spawn(type, x, direction, y: -5);
        Wait(0.5f);
        Assert.True(animal.OnGround);
        // Starts below any reachable height. A peak above 0 within 100 frames counts as a jump.
        float top = -10;
        for (int i = 0; i < 100; i++)
        {
            EngineHost.Frame();
            top = Mathf.Max(top, animal.transform.position.y);
        }
        // Each species jumps only from the position that faces its zone. Moving the x or reversing
        // the facing stops the jump.
        Assert.Equal(jumps, top > 0);
    }

    [Theory]
    [InlineData(57.5f)]
    [InlineData(168.6f)]
    public void WallsAndHolesKillNpcs(float x)
    {
        Animal rat = Spawn(T.rat, x, R, y: -7);
        Wait(1);
        Assert.True(rat.isDead);
    }

    [Theory]
    [InlineData(T.fox, 1f, 1f, 1f, 0.6f)]
    [InlineData(T.seed, 0.45f, 0.85f, 0.45f, 1f)]
    public void AnimalsGrowPaleAndSlowWithAge(T type, float r, float g, float b, float a)
    {
        Animal animal = Spawn(type, 1000, R);
        AnimalAge age = animal.GetComponent<AnimalAge>();
        Transform sprite = age.maskAnimalSprite.transform;
        Wait(1);
        float young = Get<float>(age, "age"), youngSpeed = animal.GetAnimalSpeed();
        // Scale follows age from 0.8 to 1.2. For example, an age of 0.25 gives 0.9.
        Assert.Equal(Mathf.Lerp(0.8f, 1.2f, young), sprite.localScale.x, 3);
        // A larger step lets the age reach its cap of 1 within 1.5 seconds.
        GameScene.Set(age, "ageStepValue", 0.05f);
        Wait(1.5f);
        Assert.Equal(1, Get<float>(age, "age"));
        Assert.Equal(1.2f, sprite.localScale.x, 3);
        Color color = age.maskAnimalSprite.color;
        // Channels are rounded to three decimals before comparing. At full age the fox ends
        // translucent and the seed ends tinted.
        Assert.Equal(new[] { r, g, b, a }, new[] { color.r, color.g, color.b, color.a }.Select(v => (float)System.Math.Round(v, 3)));
        // At full age the speed is three quarters of maxSpeed, and it is lower than it was when
        // young.
        Assert.Equal(Get<float>(animal, "maxSpeed") * 0.75f, animal.GetAnimalSpeed(), 2);
        Assert.True(youngSpeed > animal.GetAnimalSpeed());
    }
}
