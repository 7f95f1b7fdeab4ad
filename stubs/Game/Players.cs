// Stand-in for the game's own classes around players, the world and the network: the game
// manager and its roster, the local client, the player's movement and vitals, graves, the camera
// holder, the day cycle, the ping readout and the key bindings. Plain data, no game logic.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public static GameManager instance;
    public static Dictionary<int, PlayerManager> players = new();

    private void Awake() => instance = this;

    // Marks the player dead and places a grave where the player stands.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void KillPlayer(int id)
    {
        if (!players.TryGetValue(id, out PlayerManager pm) || pm == null) return;
        pm.dead = true;
        SpawnGrave(pm.transform.position, id, pm.username);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public GraveInteract SpawnGrave(Vector3 position, int playerId, string username)
    {
        var go = new GameObject("Grave");
        go.transform.position = position;
        GraveInteract grave = go.AddComponent<GraveInteract>();
        grave.playerId = playerId;
        grave.username = username;
        return grave;
    }
}

public class PlayerManager : MonoBehaviour
{
    public int id;
    public string username;
    public bool dead;
    public bool disconnected;
    public Color color;
    public OnlinePlayer onlinePlayer;
    public ulong steamId;   // the player's platform id
}

public class OnlinePlayer : MonoBehaviour
{
    public float hpRatio = 1f;
}

public class LocalClient : MonoBehaviour
{
    public static LocalClient instance;
    public static bool serverOwner;
    public int myId;

    private void Awake() => instance = this;
}

public class PlayerMovement : MonoBehaviour
{
    public static PlayerMovement Instance;

    private void Awake() => Instance = this;
}

public class PlayerStatus : MonoBehaviour
{
    public static PlayerStatus Instance;
    public float hp = 100f, maxHp = 100f, hunger = 100f, maxHunger = 100f;

    private void Awake() => Instance = this;

    public float GetHpRatio() => maxHp > 0f ? hp / maxHp : 0f;
    public float GetHungerRatio() => maxHunger > 0f ? hunger / maxHunger : 0f;
    public bool IsPlayerDead() => hp <= 0f;
}

// A dead player's grave: whose it is and the revive time left, counting down.
public class GraveInteract : MonoBehaviour
{
    public int playerId { get; set; }
    public string username { get; set; }
    public float timeLeft { get; set; } = 30f;

    private void Update() => timeLeft = Mathf.Max(0f, timeLeft - Time.deltaTime);
}

public class MoveCamera : MonoBehaviour
{
    private Camera mainCam;

    private void Awake() => mainCam = GetComponentInChildren<Camera>();
}

public class DayCycle : MonoBehaviour
{
    public static float time;          // 0..1 through the cycle, day below 0.5
    public static float dayDuration;   // seconds per cycle
}

public class NetStatus
{
    // The stand-in has no network to measure: the ping is whatever is set here.
    public static int ping;

    public static int GetPing() => ping;
}

public class InputManager : MonoBehaviour
{
    public static KeyCode forward = KeyCode.W, backwards = KeyCode.S, left = KeyCode.A, right = KeyCode.D;
    public static KeyCode jump = KeyCode.Space, sprint = KeyCode.LeftShift, interact = KeyCode.E;
    public static KeyCode inventory = KeyCode.Tab, map = KeyCode.M;
}
