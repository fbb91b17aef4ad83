/*
 * Plays the level through the Level helper and checks what the GameManager and InputManager do.
 * The checks cover analytics calls recorded in CxApi.Analytics, the UI panels and menu buttons
 * that are active, PlayerPrefs counters, character health and registry lists, and bodies'
 * velocities. Each test starts from a level built afresh by the LevelTest constructor. The
 * engine's objects, the analytics call list and PlayerPrefs are all static, so the tests run one
 * at a time.
 */
using System.Collections.Generic;
using System.Linq;
using CoreX;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays the example's level, built afresh.
public abstract class LevelTest
{
    protected LevelTest()
    {
        // The list is static and outlives each test, so it is emptied before the build and first
        // run record the level-start calls that LevelStartIsTracked expects.
        CxApi.Analytics.calls.Clear();
        Level.Build();
        Level.Run("wait 1");
    }

    protected static GameManager Gm
    {
        get { return GameManager.instance; }
    }

    protected static List<string> Calls
    {
        get { return CxApi.Analytics.calls; }
    }

    protected static CharacterControl Character(string name)
    {
        return GameObject.Find(name).GetComponent<CharacterControl>();
    }

    protected static string[] Menu()
    {
        // GetComponentsInChildren skips objects that are not active in the hierarchy, so a hidden
        // menu gives an empty list.
        return GameObject.Find("UI/Canvas/InteractionUI").GetComponentsInChildren<Button>().Select(b => b.gameObject.name).ToArray();
    }
}

public class GameManagerTests : LevelTest
{
    [Fact]
    public void LevelStartIsTracked()
    {
        Assert.Equal(new[] { "TrackEvent(mx.level-start)", "TrackGameProgress(Start, classic, main, l-1, 0)" }, Calls);
        Assert.Null(GameObject.Find("WalkthroughButton"));
    }

    [Fact]
    public void LevelCompleteShowsItsPanelAndCountsOnce()
    {
        // PlayerPrefs keeps its values between tests, so counters are checked against their value
        // before the run.
        int before = PlayerPrefs.GetInt("Level1.completed", 0);
        Level.Run("LevelComplete");
        Level.Run("LevelComplete");
        Assert.NotNull(GameObject.Find("UI/Canvas/LevelCompleteUI"));
        Assert.Single(Calls, c => c.StartsWith("TrackEvent(mx.level-complete, scene=Level1"));
        Assert.Single(Calls, c => c == "TrackGameProgress(Complete, classic, main, l-1, 0)");
        Assert.Equal(before + 1, PlayerPrefs.GetInt("Level1.completed", 0));
    }

    [Fact]
    public void GameOverShowsItsPanelAndTheWalkthroughButtonCountsOnceAndCancels()
    {
        int before = PlayerPrefs.GetInt("Level1.failed", 0);
        Level.Run("GameOver");
        Level.Run("GameOver");
        Assert.NotNull(GameObject.Find("UI/Canvas/GameOverUI"));
        Assert.NotNull(GameObject.Find("WalkthroughButton"));
        Assert.Single(Calls, c => c == "TrackGameProgress(Fail, classic, main, l-1, 0)");
        Assert.Equal(before + 1, PlayerPrefs.GetInt("Level1.failed", 0));
        Level.Run("CancelGameOver");
        Assert.False(Gm.IsGameOver());
        Assert.Null(GameObject.Find("UI/Canvas/GameOverUI"));
    }

    [Fact]
    public void CountedNameDropsLdAndNoProgressWithoutTrackLevel()
    {
        // The counter key drops the [ld] suffix: a completion of Level1[ld] is counted under
        // Level1.completed.
        Application.loadedLevelName = "Level1[ld]";
        Gm.trackLevel = 0;
        int before = PlayerPrefs.GetInt("Level1.completed", 0);
        Level.Run("LevelComplete");
        Assert.Equal(before + 1, PlayerPrefs.GetInt("Level1.completed", 0));
        Assert.DoesNotContain(Calls, c => c.StartsWith("TrackGameProgress(Complete"));
    }

    [Fact]
    public void NoWalkthroughButtonWithoutAWalkthroughScene()
    {
        Gm.walkThroughScene = "";
        Level.Run("GameOver");
        Assert.Null(GameObject.Find("WalkthroughButton"));
    }

    [Fact]
    public void RestartMenuAndWalkthroughLoadTheirScenes()
    {
        var first = Gm;
        Level.Run("RestartLevel");
        // The old manager compares equal to null once destroyed, through the == of
        // UnityEngine.Object, while GameManager.instance then holds a live manager.
        Assert.True(first == null && Gm != null);
        Assert.Contains(Calls, c => c.StartsWith("TrackEvent(mx.level-abort, scene=Level1") && c.EndsWith("type=restart)"));
        Level.Run("ExitToMenu");
        Assert.Equal("MainMenu", Application.loadedLevelName);
        Assert.Contains(Calls, c => c.EndsWith("type=exit)"));
        Level.Build();
        Level.Run("wait 1");
        Level.Run("StartWalkthrough");
        Assert.Equal("Level1Walkthrough", Application.loadedLevelName);
    }

    [Fact]
    public void NoAbortOnceTheLevelIsOver()
    {
        Level.Run("LevelComplete");
        Level.Run("RestartLevel");
        Assert.DoesNotContain(Calls, c => c.Contains("mx.level-abort"));
    }

    [Fact]
    public void PauseShowsItsPanelAndBlocksTapsUntilResumed()
    {
        Level.Run("PauseGame");
        Assert.NotNull(GameObject.Find("UI/Canvas/PausedUI"));
        Level.Run("click 700 500");
        Assert.Empty(Menu());
        Level.Run("ResumeGame");
        Assert.Null(GameObject.Find("UI/Canvas/PausedUI"));
        Level.Run("click 700 500");
        Assert.Equal(new[] { "TakeDownInteraction", "Cancel" }, Menu());
    }

    [Fact]
    public void RegistryFollowsCharactersThroughDeathAndDestruction()
    {
        var guard = Character("Guard");
        Assert.Same(Character("Player"), Gm.GetCurrentPlayer());
        Assert.Equal(new[] { guard }, Gm.GetAliveNPCs());
        Gm.HitImpactObject(guard.GetComponent<Rigidbody>(), 0, 1, Vector3.zero, 100);
        Assert.Equal(new[] { guard }, Gm.GetDeadNPCs());
        Assert.Empty(Gm.GetAliveNPCs());
        // Object.Destroy acts at once and runs OnDestroy, so the character's OnCharacterDestroy
        // message has reached the manager before the next assert, with no frame run.
        Object.Destroy(guard.gameObject);
        Assert.Empty(Gm.GetDeadNPCs());
        Assert.Single(Gm.GetAllCharacters());
    }

    [Fact]
    public void ExplosionsPushBodiesAndHurtNearMoreThanFar()
    {
        var guard = Character("Guard");
        var crate = GameObject.Find("Crate").GetComponent<Rigidbody>();
        Gm.Explosion(10, 4, new Vector3(1, 0, 3), null, 10, 60);
        // Health falls from 100 to 90 after the first blast and from 90 to 30 after the second,
        // nearer one: a loss of 10 and then 60, the two values passed last.
        Assert.Equal(90, guard.health);
        Gm.Explosion(10, 4, new Vector3(4, 0, 1), null, 10, 60);
        Assert.Equal(30, guard.health);
        Level.Run("wait 0.2");
        float pushed = crate.velocity.x;
        // The Rigidbody here only adds each push to velocity and never moves the body, so pushes
        // add up and can be compared across blasts.
        Assert.True(pushed < 0);
        Gm.Explosion(crate.GetComponent<Collider>(), new[] { "Untagged" }, 10, 4, new Vector3(1, 0, 3), 5);
        Level.Run("wait 0.2");
        Assert.True(crate.velocity.x < pushed);
    }

    [Fact]
    public void ExplosionsSpareOtherTagsAndKinematicBodies()
    {
        var crate = GameObject.Find("Crate").GetComponent<Rigidbody>();
        Gm.Explosion(10, 4, new Vector3(1, 0, 3), new[] { "Player" });
        Gm.Explosion(crate.GetComponent<Collider>(), new[] { "Player" }, 10, 4, new Vector3(1, 0, 3), 5);
        Assert.Equal(100, Character("Guard").health);
        crate.isKinematic = true;
        Gm.Explosion(10, 4, new Vector3(1, 0, 3));
        Level.Run("wait 0.2");
        // AddExplosionForce here ignores isKinematic, and the same blast pushed the crate before,
        // so a zero velocity shows that the manager skipped the kinematic body.
        Assert.Equal(0, crate.velocity.x);
    }

    [Fact]
    public void ARagdollIsPushedAsAWholeFromAnyPart()
    {
        var guard = Character("Guard");
        var arm = new GameObject("Arm");
        // The arm's centre sits 1.5 from the blast at (7, 0, 0), inside the 2.2 radius;
        // AddExplosionForce as defined here would push it by 10 × (1 − 1.5 / 2.2) ≈ 3.2 toward
        // negative x.
        arm.transform.position = new Vector3(5.5f, 0, 0);
        arm.transform.parent = guard.transform;
        arm.AddComponent<Collider>();
        var armBody = arm.AddComponent<Rigidbody>();
        Gm.Explosion(10, 2.2f, new Vector3(7, 0, 0));
        Level.Run("wait 0.2");
        Assert.Equal(0, armBody.velocity.x);
        Assert.Equal(100, guard.health);
        guard.Die();
        Gm.Explosion(10, 2.2f, new Vector3(7, 0, 0));
        Level.Run("wait 0.2");
        Assert.True(armBody.velocity.x < 0);
    }
}

public class InputManagerTests : LevelTest
{
    [Fact]
    public void TapOpensTheMenuOfWhatWasTappedAndCancelClosesIt()
    {
        var guard = GameObject.Find("Guard").AddComponent<Selection>();
        var floor = GameObject.Find("Floor").AddComponent<Selection>();
        Level.Run("click 700 500");
        Assert.Equal(new[] { "TakeDownInteraction", "Cancel" }, Menu());
        Assert.True(guard.selected);
        // another object within the double tap time is a tap of its own
        Level.Run("click 500 200");
        Assert.Equal(new[] { "MoveToInteraction", "Cancel" }, Menu());
        Assert.True(floor.selected && !guard.selected);
        var line = GameObject.Find("InputManager").GetComponent<LineRenderer>();
        Assert.True(line.enabled);
        // Each pixel of the Camera defined here is 0.02 units, so (500, 200) lies 300 pixels, or 6
        // units, toward negative z from the screen centre; that is the line's end when the camera
        // is over the origin.
        Assert.Equal("(0.00, 0.00, -6.00)", line.GetPosition(1).ToString());
        Level.Run("press Cancel");
        Assert.Empty(Menu());
    }

    [Fact]
    public void ChosenInteractionsAreCarriedOutOnArrival()
    {
        Level.Run("click 700 500");
        // The player first walks to the guard, so the guard is still alive right after the press.
        Level.Run("press TakeDownInteraction");
        Assert.True(Character("Guard").IsAlive());
        Level.Run("wait 3");
        Assert.False(Character("Guard").IsAlive());
        Level.Run("click 700 500");
        // Once dead, the guard offers DragInteraction instead of the take-down, because
        // DragInteraction's Check needs a dead, undragged body.
        Assert.Equal(new[] { "DragInteraction", "Cancel" }, Menu());
        Level.Run("press DragInteraction");
        Level.Run("wait 1");
        Level.Run("click 500 200");
        Level.Run("press MoveToInteraction");
        Level.Run("wait 3");
        Assert.Equal("(0.00, 0.00, -6.00)", Character("Player").GetPosition().ToString());
        // GetDestination stops the player one unit from the guard, and the dragged guard, now a
        // child of the player, keeps that offset as the player walks on.
        Assert.Equal(1, Vector3.Distance(Character("Guard").GetPosition(), Character("Player").GetPosition()), 3);
    }

    [Fact]
    public void DoubleTapDoesTheFirstInteraction()
    {
        Level.Run("click 700 500");
        // The second tap on the same point comes within the double-tap time, so the menu's first
        // interaction, the take-down, is ordered at once.
        Level.Run("click 700 500");
        Level.Run("wait 3");
        Assert.False(Character("Guard").IsAlive());
    }

    [Fact]
    public void RightClickForgetsTheLastTap()
    {
        Level.Run("click 700 500");
        // The right click clears the remembered tap, so the next click is a first tap that only
        // opens the menu.
        Level.Run("rclick");
        Level.Run("click 700 500");
        Level.Run("wait 3");
        Assert.True(Character("Guard").IsAlive());
    }

    [Fact]
    public void SelectObjectOffersTheObjectsInteractions()
    {
        GameObject.Find("InputManager").GetComponent<InputManager>().SelectObject(GameObject.Find("Guard"));
        Assert.Equal(new[] { "TakeDownInteraction", "Cancel" }, Menu());
    }

    [Fact]
    public void TapsOverUIOrEndingADragDoNothing()
    {
        EventSystem.current.pointerOverUI = true;
        Level.Run("click 700 500");
        Assert.Empty(Menu());
        EventSystem.current.pointerOverUI = false;
        // A press at one point and a release at another make a drag, and its release opens no
        // menu.
        Level.Run("drag 700 500 760 500");
        Assert.Empty(Menu());
    }
}

// Records the selection messages that the input manager sends.
public class Selection : MonoBehaviour
{
    public bool selected;

    void OnSelectUI()
    {
        selected = true;
    }

    void OnDeselectUI()
    {
        selected = false;
    }
}
