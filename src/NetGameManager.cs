/*
 * Runs the match on the server and is reached through the static instance stored in Awake. When
 * two snakes exist, LateUpdate starts every snake and lays the first fruit. After that,
 * DestroyFruit swaps an eaten fruit for a new one, and the score and result labels are written on
 * request.
 */
using UnityEngine;
using UnityEngine.UI;
using Mirror;

public class NetGameManager : NetworkBehaviour
{
    public static NetGameManager instance;

    [SyncVar] public bool gameOver;
    public GameObject fruitPrefab;
    public Text myScoreText;
    public Text otherScoreText;
    public Text resultText;

    void Awake()
    {
        instance = this;
    }

    // 兩位玩家的蛇都進場後，由伺服器開始遊戲
    void LateUpdate()
    {
        SnakeController[] snakes = FindObjectsOfType<SnakeController>();
        // Only the flag on snakes[0] is checked, so the start repeats each frame until that snake
        // reports isKickstarted.
        if (!isServer || snakes.Length < 2 || snakes[0].isKickstarted) return;

        foreach (SnakeController snake in snakes)
        {
            snake.StartGame();
        }
        SpawnFruit();
    }

    // 在蛇的遊戲區域內隨機一格放水果
    void SpawnFruit()
    {
        SnakeController snake = FindObjectsOfType<SnakeController>()[0];
        // The int Range excludes its maximum, hence the +1: with edges -80 and 80, x runs from -80
        // to 80.
        Vector2 pos = new Vector2(Random.Range((int)snake.leftEdge, (int)snake.rightEdge + 1), Random.Range((int)snake.botEdge, (int)snake.topEdge + 1));
        NetworkServer.Spawn(Instantiate(fruitPrefab, pos, Quaternion.identity));
    }

    public void DestroyFruit(Vector2 position)
    {
        foreach (Fruit fruit in FindObjectsOfType<Fruit>())
        {
            if ((Vector2)fruit.transform.position == position)
            {
                NetworkServer.Destroy(fruit.gameObject);
            }
        }
        // A new fruit is spawned even when no fruit matched.
        SpawnFruit();
    }

    public void UpdateScore(bool isLocalPlayer, int score)
    {
        (isLocalPlayer ? myScoreText : otherScoreText).text = score.ToString();
    }

    public void GameOver(PlayerType winner)
    {
        gameOver = true;
        resultText.text = winner + " wins";
    }
}
