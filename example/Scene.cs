/*
 * Builds every object the game needs and spawns both snakes, filling the static host, other and
 * buttons fields that the example and tests read. Load must run before the first PlayerLoop.Frame.
 * Each call adds a full new set of objects to the scene list.
 */
using UnityEngine;
using UnityEngine.UI;
using Mirror;

// 建出 Unity 會載入的場景，再像 Mirror 的主機一樣生成兩位玩家的蛇
public static class Scene
{
    public static SnakeController host;
    public static SnakeController other;
    public static ButtonSet buttons;

    public static void Load()
    {
        SFXManager sfx = Add<SFXManager>("SFXManager");
        sfx.audioSource = sfx.gameObject.AddComponent<AudioSource>();
        sfx.crunch = new AudioClip { name = "crunch" };
        sfx.turn = new AudioClip { name = "turn" };
        sfx.death = new AudioClip { name = "death" };

        GameObject piecePrefab = Prefab<SnakePiece>("SnakePiece");
        NetGameManager manager = Add<NetGameManager>("NetGameManager");
        manager.isServer = true;
        manager.fruitPrefab = Prefab<Fruit>("Fruit");
        manager.myScoreText = Add<Text>("MyScore");
        manager.otherScoreText = Add<Text>("OtherScore");
        manager.resultText = Add<Text>("Result");
        // Both labels start at "0", so a print before any score change shows numbers rather than
        // nothing.
        manager.myScoreText.text = manager.otherScoreText.text = "0";
        buttons = Add<ButtonSet>("ButtonSet");

        GameData.isMaster = true;
        host = Spawn(piecePrefab, new Vector2(0, 0), true);
        other = Spawn(piecePrefab, new Vector2(0, -4), false);
    }

    static T Add<T>(string name) where T : Component, new() => new GameObject(name).AddComponent<T>();

    static GameObject Prefab<T>(string name) where T : Component, new()
    {
        GameObject go = new GameObject(name);
        go.AddComponent<T>();
        go.AddComponent<Collider2D>();
        go.AddComponent<NetworkIdentity>();
        // Inactive, so frames never start or update the template and FindObjectsOfType and
        // Physics2D skip it; the copies Instantiate makes are active.
        go.SetActive(false);
        return go;
    }

    // 另一位玩家的客戶端不在這個程序裡，所以它的蛇停在生成的地方
    static SnakeController Spawn(GameObject piecePrefab, Vector2 position, bool isLocalPlayer)
    {
        // AddComponent sends Awake at once, before the fields below are set; Start, sent by the
        // next frame, sees them.
        SnakeController snake = Add<SnakeController>("Player");
        snake.transform.position = position;
        snake.snakePiecePrefab = piecePrefab;
        snake.isServer = true;
        snake.isLocalPlayer = isLocalPlayer;
        return snake;
    }
}
