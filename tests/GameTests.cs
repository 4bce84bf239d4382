/*
 * Drives scene 0 through Program.Start and Program.Command as a player would, then checks texts,
 * active panels, positions, skins, the save file and the console log. Every test shares the game's
 * statics, so the constructor resets them and parallel runs are turned off for the assembly.
 * Sounds and store messages are checked in log, because AudioSource.Play and Debug.Log write to
 * the console, which the constructor redirects there. Calling Program.Start again inside a test
 * rebuilds the scene as a reload would, showing what survives in statics, kept objects and the
 * save file.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays scene 0 as host/ builds it, with the game's statics reset and a fresh data folder.
public class GameTests
{
    readonly StringWriter log = new();

    public GameTests()
    {
        // Each test gets a fresh temporary folder, so no test reads another's playerInfo.dat.
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        // Clearing the list also drops objects kept by DontDestroyOnLoad, which a reload would
        // otherwise keep.
        Engine.objects.Clear();
        CubeHolder.meters = CubeHolder.record = CubeHolder.matInt = 0;
        CubeHolder.fromDeath = false;
        CubeHolder.sound = true;
        AudioListener.pause = false;
        Time.timeScale = 1;
        // Both skins start locked unless a test unlocks one before Program.Start.
        Purchaser.chessBlock = Purchaser.rubikBlock = true;
        StandInStore.takesPayment = false;
        Music.instance = null;
        Console.SetOut(log);
    }

    static CubeHolder Holder => Program.holder;
    static string SaveFile => Path.Combine(Application.persistentDataPath, "playerInfo.dat");
    /// <summary>
    /// This throws when the holder has no child, so it is read only while a cube is held.
    /// </summary>
    static string Skin => Holder.transform.GetChild(0).GetComponent<Renderer>().material.name;
    static void Run(params string[] commands) => Array.ForEach(commands, c => Program.Command(c));

    [Fact]
    public void StartLoadsSavedDataBeforeShowingRecordAndPrices()
    {
        // The file is written before Start, so the first frame loads it: chess is unlocked and its
        // price label hidden, while rubik stays locked and shown. The prices come from
        // StandInStore's table.
        File.WriteAllText(SaveFile, "{\"record\":7,\"rubikBlock\":true,\"chessBlock\":false}");
        Program.Start();
        Assert.Equal("Record: 7 m", Holder.recordText.text);
        Assert.Equal("$0.99", Holder.pur.chessSkinPriceText.text);
        Assert.Equal("$1.99", Holder.pur.rubikSkinPriceText.text);
        Assert.False(Holder.pur.chessSkinPriceText.gameObject.activeSelf);
        Assert.True(Holder.pur.rubikSkinPriceText.gameObject.activeSelf);
    }

    [Fact]
    public void TapAboveTheBottomStripDropsTheCubeThenHolderAndCameraRiseAndANewCubeComes()
    {
        Program.Start();
        var cube = Holder.transform.GetChild(0);
        var cameraY = Holder.mainCam.position.y;
        // A tap at y 100 leaves the cube held; the bare tap below, at the default 480, releases
        // it.
        Run("tap 100", "wait 45");
        Assert.Same(Holder.transform, cube.parent);
        Run("tap");
        Assert.Null(cube.parent);
        Assert.True(cube.GetComponent<Rigidbody>().useGravity);
        Assert.Contains("Sound: whoosh", log.ToString());
        Run("wait 45");
        // After the landing the holder has risen from 2 to 3, the camera has risen by 1, and a new
        // cube with the normal skin is held.
        Assert.Equal(3, Holder.transform.position.y, 1);
        Assert.Equal(cameraY + 1, Holder.mainCam.position.y, 1);
        Assert.NotSame(cube, Holder.transform.GetChild(0));
        Assert.Equal("normal", Skin);
    }

    [Fact]
    public void ALandedCubeAddsAMetreAndFreezes()
    {
        Program.Start();
        var cube = Holder.transform.GetChild(0);
        // Under Engine.Physics a cube released at rest from y 2 gains 0.1962 of fall speed per
        // fixed step. It first overlaps Base on step 23, where it snaps to y 1, so 30 frames cover
        // the fall.
        Run("tap", "wait 30");
        Assert.Equal("1 m", Holder.metersText.text);
        Assert.Equal("FrozenCube", cube.tag);
        Assert.Contains("Sound: lock", log.ToString());
    }

    [Fact]
    public void ACubeOffTheStackEndsTheRunAndTheReloadedSceneKeepsTheNewRecord()
    {
        Program.Start();
        // These waits time the two drops; the death panel shows that the second one ended the run.
        Run("wait 44", "tap", "wait 103", "tap", "wait 60");
        Assert.True(Holder.deathPanel.activeSelf);
        var cube = Holder.transform.GetChild(0);
        // While the death panel is up, a tap keeps the cube held. Holder is read afresh from
        // Program.holder, so after a rebuild the checks below see the new scene's objects.
        Run("tap");
        Assert.Same(Holder.transform, cube.parent);
        Run("wait 45");
        Assert.True(Holder.bornPanel.activeSelf);
        Assert.True(Holder.newRecordText.activeSelf);
        Assert.False(Holder.deathPanel.activeSelf);
        Assert.Equal("Record: 2 m", Holder.recordText.text);
        Assert.Equal(0, CubeHolder.meters);
        Assert.Contains("Sound: yeah", log.ToString());
        Assert.Contains("\"record\":2", File.ReadAllText(SaveFile));
    }

    [Fact]
    public void TheBornPanelButtonHidesIt()
    {
        // Set before Start, so the newly built scene shows the born panel at once.
        CubeHolder.fromDeath = true;
        Program.Start();
        Assert.True(Holder.bornPanel.activeSelf);
        Run("hide");
        Assert.False(Holder.bornPanel.activeSelf);
    }

    [Fact]
    public void SavedDataIsReadBackAndNoFileOrAnEmptyOneMeansDefaults()
    {
        // A literal null must leave every default in place.
        File.WriteAllText(SaveFile, "null");
        Program.Start();
        Assert.Equal("Record: 0 m", Holder.recordText.text);
        Assert.True(Purchaser.chessBlock && Purchaser.rubikBlock);
        CubeHolder.record = 5;
        Purchaser.rubikBlock = false;
        // The statics are put back after saving, so only reading the file on the next Start can
        // restore 5 and the unlocked rubik skin.
        Holder.dataPersistence.SaveGame();
        CubeHolder.record = 0;
        Purchaser.rubikBlock = true;
        Program.Start();
        Assert.Equal("Record: 5 m", Holder.recordText.text);
        Assert.False(Purchaser.rubikBlock);
    }

    [Fact]
    public void SoundButtonTogglesAndAPausedStartShowsAudioOff()
    {
        Program.Start();
        Run("sound");
        Assert.True(AudioListener.pause);
        Assert.Equal("Audio Off", Holder.soundText.text);
        // The constructor does not run again, so AudioListener.pause stays true and the rebuilt
        // scene must show Audio Off.
        Program.Start();
        Assert.Equal("Audio Off", Holder.soundText.text);
        Run("sound");
        Assert.False(AudioListener.pause);
        Assert.Equal("Audio On", Holder.soundText.text);
    }

    [Fact]
    public void SkinsPanelPausesAndAnUnlockedSkinHoldsForEveryNewCube()
    {
        Purchaser.rubikBlock = false;
        Program.Start();
        var cube = Holder.transform.GetChild(0);
        // The open skins panel sets timeScale to 0, so each Frame adds nothing to the fixed clock
        // and no FixedUpdate or physics runs. The cube is still held after the tap.
        Run("skins", "tap", "wait 5");
        Assert.True(Holder.panel.activeSelf);
        Assert.Equal(0, Time.timeScale);
        Assert.Same(Holder.transform, cube.parent);
        Run("rubik");
        Assert.False(Holder.panel.activeSelf);
        Assert.Equal("rubik", Skin);
        Run("tap", "wait 45");
        Assert.Equal("rubik", Skin);
        Run("skins", "normal");
        Assert.Equal(1, Time.timeScale);
        Assert.Equal("normal", Skin);
    }

    [Fact]
    public void ALockedSkinStartsAPurchaseThatTheStoreAnswersUnpaid()
    {
        Program.Start();
        Run("skins", "chess");
        // StandInStore declines by default, so chess stays locked and the panel stays open.
        Assert.Contains("OnPurchaseFailed: FAIL", log.ToString());
        Assert.True(Purchaser.chessBlock);
        Assert.True(Holder.panel.activeSelf);
        Assert.Equal("normal", Skin);
    }

    [Fact]
    public void APaidSkinUnlocksIsSavedAndStaysUnlockedAndAnUnknownProductFails()
    {
        Program.Start();
        // StandInStore reads this flag at purchase time, and true routes the purchase to
        // ProcessPurchase.
        StandInStore.takesPayment = true;
        Run("skins", "chess");
        Assert.False(Purchaser.chessBlock);
        Assert.False(Holder.pur.chessSkinPriceText.gameObject.activeSelf);
        Assert.Contains("\"chessBlock\":false", File.ReadAllText(SaveFile));
        Run("chess");
        Assert.Equal("chess", Skin);
        Run("tap", "wait 45");
        Assert.Equal("chess", Skin);
        Program.Start();
        Assert.False(Purchaser.chessBlock);
        Assert.False(Holder.pur.chessSkinPriceText.gameObject.activeSelf);
        // A product id that matches nothing, sent straight to ProcessPurchase.
        var unknown = new Product { definition = new ProductDefinition { id = "Gold" } };
        Holder.pur.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = unknown });
        Assert.Contains("ProcessPurchase: FAIL. Unrecognized product: 'Gold'", log.ToString());
    }

    [Fact]
    public void RestoreIsNotSupportedHere()
    {
        Program.Start();
        Run("restore");
        // Application.platform is LinuxPlayer here.
        Assert.Contains("RestorePurchases FAIL. Not supported on this platform", log.ToString());
    }

    [Fact]
    public void MusicLivesOnAndTheReloadedSceneCopyIsDestroyed()
    {
        Program.Start();
        var music = Music.instance;
        // The second Start reloads the scene. Exactly one Music object must remain, and the
        // instance must still be the one from the first build.
        Program.Start();
        Assert.Same(music, Music.instance);
        Assert.Single(Engine.objects, o => o.GetComponent<Music>() != null);
    }
}
