/*
 * Runs one level's session: it tracks level start, completion, failure and aborts through CxApi
 * analytics and PlayerPrefs counters, and handles pause, restart and menu exits through the
 * timescale and scene loads. The OnCharacter handlers sort characters into alive and dead player
 * and NPC lists, which the getters hand out as copies. Explosions gather colliders in an overlap
 * sphere, pick a damage band for each hit, send OnWeaponHit and then push rigidbodies over several
 * physics steps from a coroutine. Awake must run before the other calls, because it caches the UI
 * manager that the completion, failure and pause paths use.
 */
using CoreX;
using CoreX.Analytics;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameManager : MonoBehaviour
{

    /// <summary>
    /// Filled by OnCharacterCreate with the first Player-tagged character registered while this is
    /// still null.
    /// </summary>
    [HideInInspector]
    public CharacterControl currentPlayer;

    public string mainMenu;
    /// <summary>
    /// Scene loaded by StartWalkthrough; while it is empty, GameOver leaves the walkthrough button
    /// hidden.
    /// </summary>
    public string walkThroughScene;
    public string campaign;
    /// <summary>
    /// Zero or less turns off the progression events; a positive value becomes the level id, so 4
    /// gives "l-4".
    /// </summary>
    public int trackLevel;

    private UiManager _ui;
    private CameraManager _camMan;

    /// <summary>
    /// Assigned in Awake and cleared in OnDestroy, so it is null before the manager wakes and after
    /// its scene unloads.
    /// </summary>
    public static GameManager instance;
    /// <summary>
    /// A registered character stays in this list until it is destroyed; it also sits in an alive
    /// list and moves to the matching dead list when it dies.
    /// </summary>
    private List<CharacterControl> allCharacters = new List<CharacterControl>();
    private List<CharacterControl> alivePlayers = new List<CharacterControl>();
    private List<CharacterControl> aliveNpc = new List<CharacterControl>();

    private List<CharacterControl> deadPlayers = new List<CharacterControl>();
    private List<CharacterControl> deadNpc = new List<CharacterControl>();

    /// <summary>
    /// Found by name in Awake and hidden there, then shown again by GameOver.
    /// </summary>
    private GameObject wtButton;

    private bool blockAllGameInput = false;

    /// <summary>
    /// Applied to Time.timeScale in Awake only; ResumeGame always sets 1.
    /// </summary>
    public float startTimescale = 1.0f;

    /// <summary>
    /// These latches make GameOver and LevelComplete act once each; CancelGameOver is the only
    /// place that clears the game-over one.
    /// </summary>
    private bool _gameOver;

    private bool _levelComplete;

    void Awake()
    {
        instance = this;

        // GameObject.Find skips inactive objects, so the button is looked up while still active
        // and only then hidden until a game over.
        wtButton = GameObject.Find("WalkthroughButton"); if (wtButton) wtButton.SetActive(false);
		

        _ui = FindObjectOfType<UiManager>();
        _camMan = FindObjectOfType<CameraManager>();

        // Time.timeScale survives scene loads, so without this a restart or menu exit made while
        // paused would keep the zero that PauseGame set.
        Time.timeScale = startTimescale;
	
		var analytics = CxApi.Analytics;
		analytics.TrackEvent("mx.level-start");
		
		if (trackLevel > 0) {
			analytics.TrackGameProgress(ProgressionStatus.Start, 
			    "classic", campaign, string.Concat("l-", trackLevel), 0);
		}

        // Stores the full scene name, including any "[ld]" part that the counters strip.
        PlayerPrefs.SetString("mx.last-level", Application.loadedLevelName);
    }

    void OnDestroy()
    {
        instance = null;
    }

    public void BlockAllGameInput(bool block)
    {
        blockAllGameInput = block;
    }

    public bool IsAllGameInputBlocked()
    {
        // A zero timescale from PauseGame also counts as blocked, so pausing stops input without a
        // call to BlockAllGameInput.
        return blockAllGameInput || Time.timeScale == 0f;
    }


    public UiManager GetUiManager()
    {
        return _ui;
    }

    public CameraManager GetCameraManager()
    {
        return _camMan;
    }

    public CharacterControl GetCurrentPlayer()
    {
        return currentPlayer;
    }
	
	public void LevelComplete() {
		// Returns at once on repeat calls, so the event and the counter are recorded only once per
		// level run.
		if (IsLevelComplete()) {
			return;
		}
		
		var analytics = CxApi.Analytics;
		
		if (trackLevel > 0) {
			analytics.TrackGameProgress(ProgressionStatus.Complete, 
			    "classic", campaign, string.Concat("l-", trackLevel), 0);
		}
		
        // time-spent is seconds since this scene loaded, so a restart counts from zero again.
        var args = new Dictionary<string, object>() {
            { "scene", Application.loadedLevelName },
            { "scene-number", Application.loadedLevel },
            { "time-spent", Time.timeSinceLevelLoad },
        };
		analytics.TrackEvent("mx.level-complete", args);

        var levelName = GetNonOptimizedLevelName();
        // Per-level counter: for scene "Forest[ld]" with 2 already stored, 3 is written to
        // "Forest.completed"; a missing key reads as 0.
        PlayerPrefs.SetInt(levelName + ".completed", PlayerPrefs.GetInt(levelName + ".completed", 0) + 1);

        _levelComplete = true;
        _ui.ShowLevelCompleteUI(true);
	}

    public bool IsPaused()
    {
        return Time.timeScale == 0f;
    }

    public bool IsGameOver()
    {
        return _gameOver;
    }

    public bool IsLevelComplete()
    {
        return _levelComplete;
    }

    private string GetNonOptimizedLevelName()
    {
        var sceneName = Application.loadedLevelName;
        // Replace removes every "[ld]", so "Cave[ld]" becomes "Cave" and both scene variants share
        // one counter key.
        if (sceneName.EndsWith("[ld]")) {
            return sceneName.Replace("[ld]", string.Empty);
        }
        return sceneName;
    }

    public void GameOver()
    {
        // The failure is counted once until CancelGameOver clears the flag; after that, a new
        // failure is tracked and counted again.
        if (IsGameOver())
            return;
		
		var analytics = CxApi.Analytics;
		
		if (trackLevel > 0) {
			analytics.TrackGameProgress(ProgressionStatus.Fail, 
			    "classic", campaign, string.Concat("l-", trackLevel), 0);
		}
		
        var args = new Dictionary<string, object>() {
            { "scene", Application.loadedLevelName },
            { "scene-number", Application.loadedLevel },
            { "time-spent", Time.timeSinceLevelLoad },
        };
		analytics.TrackEvent("mx.level-failed", args);

        var levelName = GetNonOptimizedLevelName();
        // Same counter scheme as completion, under a ".failed" key.
        PlayerPrefs.SetInt(levelName + ".failed", PlayerPrefs.GetInt(levelName + ".failed", 0) + 1);

        _gameOver = true;
        _ui.ShowGameOverUI(true);

        // The walkthrough button appears only when a walkthrough scene is set and Awake found the
        // button.
        if (!string.IsNullOrEmpty(walkThroughScene)){
            if (wtButton !=null)wtButton.SetActive(true);
        }
    }

    public void StartWalkthrough()
    {
        Application.LoadLevel(walkThroughScene);
    }

    public void CancelGameOver()
    {
        _gameOver = false;
        _ui.ShowGameOverUI(false);
    }

    public void RestartLevel()
    {
        // Finished runs were already reported as complete or failed, so only a run still in play
        // is tracked as an abort, tagged restart.
        if (!IsGameOver() && !IsLevelComplete()) {
            var analytics = CxApi.Analytics;
            var args = new Dictionary<string, object>() {
                { "scene", Application.loadedLevelName },
                { "scene-number", Application.loadedLevel },
                { "time-spent", Time.timeSinceLevelLoad },
                { "type", "restart" },
            };
            analytics.TrackEvent("mx.level-abort", args);
        }
        // Reloading by the current name runs Awake again, which starts a new tracked level.
        Application.LoadLevel(Application.loadedLevelName);
    }

    public void ExitToMenu()
    {
        // Same abort rule as RestartLevel, tagged exit.
        if (!IsGameOver() && !IsLevelComplete()) {
            var analytics = CxApi.Analytics;
            var args = new Dictionary<string, object>() {
                { "scene", Application.loadedLevelName },
                { "scene-number", Application.loadedLevel },
                { "time-spent", Time.timeSinceLevelLoad },
                { "type", "exit" },
            };
            analytics.TrackEvent("mx.level-abort", args);
        }
        Application.LoadLevel(mainMenu);
    }

    public void PauseGame()
    {
        // A zero timescale also makes IsPaused and IsAllGameInputBlocked report true.
        Time.timeScale = 0f;
        _ui.ShowPausedUI(true);
    }

    public void ResumeGame()
    {
        // Always resumes at scale 1, not at startTimescale.
        Time.timeScale = 1f;
        _ui.ShowPausedUI(false);
    }

    public int GetAliveNPCsCount()
    {
        return aliveNpc.Count;
    }

    public int GetDeadNPCsCount()
    {
        return deadNpc.Count;
    }

    public int GetAlivePlayersCount()
    {
        return alivePlayers.Count;
    }
    public int GetDeadPlayersCount()
    {
        return deadPlayers.Count;
    }
    public CharacterControl[] GetAllCharacters()
    {
        // ToArray returns a new array, so callers cannot change the manager's lists through the
        // result.
        return allCharacters.ToArray();
    }
    public CharacterControl[] GetAlivePlayers()
    {
        return alivePlayers.ToArray();
    }
    public CharacterControl[] GetAliveNPCs()
    {
        return aliveNpc.ToArray();
    }
    public CharacterControl[] GetDeadPlayers()
    {
        return deadPlayers.ToArray();
    }
    public CharacterControl[] GetDeadNPCs()
    {
        return deadNpc.ToArray();
    }


    //Event handling for character registering
    void OnCharacterCreate(CharacterControl cc)
    {
        allCharacters.Add(cc);
        // Only the Player tag makes a character a player; every other character counts as an NPC.
        if (cc.gameObject.CompareTag("Player"))
        {
            alivePlayers.Add(cc);

            // Only the first player registered becomes current; later players only join the alive
            // list.
            if (currentPlayer ==  null)
            {
                currentPlayer = cc;
            }
        }
        else
        {
            aliveNpc.Add(cc);
        }
    }

    void OnCharacterDie(CharacterControl cc)
    {
        // The tag is read at death time; List.Remove ignores a character that was never in the
        // alive list, but the dead list still gains it.
        if (cc.gameObject.CompareTag("Player"))
        {
            alivePlayers.Remove(cc);
            deadPlayers.Add(cc);
        }
        else
        {
            aliveNpc.Remove(cc);
            deadNpc.Add(cc);
        }
    }
    void OnCharacterDestroy(CharacterControl cc)
    {
        // Removes from every list because the character may be alive or dead; List.Remove ignores
        // lists that lack it.
        allCharacters.Remove(cc);
        aliveNpc.Remove(cc);
        alivePlayers.Remove(cc);
        deadNpc.Remove(cc);
        deadPlayers.Remove(cc);
    }

    void DebugStatus()
    {
        Debug.Log("~~~~~~~Character Indexing Server~~~~~~~~");

        Debug.Log("ALL: " + allCharacters.Count);
        Debug.Log("Alive Plr: " + alivePlayers.Count);
        Debug.Log("Alive Npc: " + aliveNpc.Count);

        Debug.Log("Dead Plr: " + deadPlayers.Count);
        Debug.Log("Dead Npc: " + deadNpc.Count);
        Debug.Log("~~~~~~~Character Indexing Server~~~~~~~~");
    }

    /// <summary>
    /// Single-collider hit: there is no distance falloff, the given damage is used as is, and the
    /// collider needs a Rigidbody and must pass the tag filter.
    /// </summary>
    public void Explosion(Collider col, string[] tags, float power, float radius, Vector3 position, int damage)
    {
        var rb = col.GetComponent<Rigidbody>();
        if (rb && TagCheck(tags, col.gameObject))
        {
            HitImpactObject(rb, power, radius, position, damage);
        }
    }

    public void HitImpactObject(Rigidbody rb, float power, float radius, Vector3 position, int damage)
    {
        ApplyForceToObject(rb, power, radius, position, damage);
    }

    public void Explosion(float power, float radius, Vector3 position)
    {
        // Defaults: any tag, and damage 1 both near and far.
        Explosion(power, radius, position, null, 1, 1);
    }
    public void Explosion(float power, float radius, Vector3 position, string[] tags)
    {
        Explosion(power, radius, position, tags, 1, 1);
    }
    /// <summary>
    /// Each overlapping collider that has a Rigidbody and passes the tag filter is hit. A ragdolled
    /// character is hit once, at its root Rigidbody, however many of its limbs overlap, and the
    /// distance is taken from the first limb found.
    /// </summary>
    public void Explosion(float power, float radius, Vector3 position, string[] tags, int damageFar, int damageNear)
    {
        List<CharacterControl> enclosedCharacters = new List<CharacterControl>();
        var cols = Physics.OverlapSphere(position, radius);
        foreach (var col in cols)
        {
            if (col && col.GetComponent<Rigidbody>() && TagCheck(tags, col.gameObject))
            {
                var c = CharacterUtil.GetCharacterRoot(col.gameObject);
                bool isRagdoll = false;
                if (c)
                {
                    isRagdoll = c.ragdolled;
                }

                if (isRagdoll && c)
                {
                    if (!enclosedCharacters.Contains(c))
                    {
                        float distance = Vector3.Distance(position, col.transform.position);
                        int d = CalcDamage(radius, distance, damageFar, damageNear);

                        ApplyForceToObject(c.GetComponent<Rigidbody>(), power, radius, position, d);
                        enclosedCharacters.Add(c);
                    }
                }
                else
                {
                    // Colliders that CharacterUtil.IsCharacterChild reports are skipped, so a
                    // character that is not ragdolled is hit only through its other colliders.
                    if (!CharacterUtil.IsCharacterChild(col.gameObject))
                    {
                        float distance = Vector3.Distance(position, col.transform.position);
                        int d = CalcDamage(radius, distance, damageFar, damageNear);

                        ApplyForceToObject(col.GetComponent<Rigidbody>(), power, radius, position, d);
                        if (c)
                        {
                            enclosedCharacters.Add(c);
                        }
                    }
                }
            }
        }
        enclosedCharacters = null; // garbage clear
    }

    /// <summary>
    /// Picks one of two damage bands. With radius 10, far 1 and near 5, distance 4 gives 5 and
    /// distance 6 gives 1, because 6 is beyond half the radius. Equal bands, or a radius of 1 or
    /// less, always give damageNear.
    /// </summary>
    private int CalcDamage(float radius, float distance, int damageFar, int damageNear)
    {
        var d = damageNear;
        if (damageFar == damageNear)
        {
            return damageNear;
        }

        if (radius <= 1.0f)
        {
            return damageNear;
        }

        if (distance > radius / 2)
        {
            d = damageFar;
        }
        return d;
    }

    public bool TagCheck(string[] tags, GameObject go)
    {
        // A null or empty tag list matches every object; otherwise one matching tag is enough.
        if (tags == null)
        {
            return true;
        }
        if (tags.Length == 0)
        {
            return true;
        }
        foreach (var tag in tags)
        {
            if (go.CompareTag(tag))
            {
                return true;
            }
        }
        return false;
    }

    protected GameObject GetOuterObject(Rigidbody rb)
    {
        var cc = CharacterUtil.GetCharacterRoot(rb.gameObject);
        if (cc)
        {
            return cc.gameObject;
        }
        return rb.gameObject;
    }

    /// <summary>
    /// Resolves to the character root's object when the rigidbody belongs to a character, and to
    /// the rigidbody's own object otherwise; cc reports that character or null.
    /// </summary>
    protected GameObject GetOuterObject(Rigidbody rb, out CharacterControl cc)
    {
        cc = CharacterUtil.GetCharacterRoot(rb.gameObject);
        if (cc)
        {
            return cc.gameObject;
        }
        return rb.gameObject;
    }

    /// <summary>
    /// OnWeaponHit reaches the outer object once per call, before any force. When the rigidbody is
    /// the character root, force goes to every non-kinematic rigidbody under it, the root included,
    /// so the whole body moves.
    /// </summary>
    void ApplyForceToObject(Rigidbody rb, float power, float radius, Vector3 position, int damage)
    {
        CharacterControl cc;
        var go = GetOuterObject(rb, out cc);
        go.SendMessage("OnWeaponHit", damage, SendMessageOptions.DontRequireReceiver);

        if (cc && rb.gameObject == cc.gameObject)
        {
            var rbs = cc.gameObject.GetComponentsInChildren<Rigidbody>();
            foreach (var item in rbs)
            {
                if (!item.isKinematic){
                    StartCoroutine(ApplyTheForceNextFrame(item, power, radius, position, damage));
                }

            }
        }
        else
        {
            StartCoroutine(ApplyTheForceNextFrame(rb, power, radius, position, damage));
        }
    }

    IEnumerator ApplyTheForceNextFrame(Rigidbody rb, float power, float radius, Vector3 position, int damage)
    {
        // Waits for the end of this frame and then for a physics step, so the first push lands in
        // a later physics step than the call.
        yield return new WaitForEndOfFrame();
        yield return new WaitForFixedUpdate();
        // The kinematic state is checked once, before the pushes start.
        if (!rb.isKinematic)
        {
            // Five pushes, one per physics step, each 10% weaker than the last: a power of 100
            // gives 100, 90, 81, 72.9 and 65.61.
            int i = 5;
            while (i > 0)
            {
                _ApplyForceToObject(rb, power, radius, position, damage);
                yield return new WaitForFixedUpdate();
                power -= power / 10;
                i -= 1;
            }
        }
        else
        {
            Debug.Log("Applying force to isKinematic RB");
        }
    }

    void _ApplyForceToObject(Rigidbody rb, float power, float radius, Vector3 position, int damage)
    {
        rb.AddExplosionForce(power, position, radius);
    }
}
