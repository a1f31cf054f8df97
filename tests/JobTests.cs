/*
 * xUnit tests that rebuild the scene for each test and drive it with PlayerLoop frames, key
 * presses and button calls. They check positions, scores, labels and printed output. The
 * constructor redirects the console, loads the scene and runs one 0.2-second frame, and Dispose
 * destroys every object so the next test starts empty. Parallel runs are off, since the tests
 * share static state.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests : IDisposable
{
    StringWriter output = new StringWriter();

    public JobTests()
    {
        Console.SetOut(output);
        Scene.Load();
        // One frame runs the manager's LateUpdate, which starts both snakes and lays the first
        // fruit.
        PlayerLoop.Frame(0.2f);
    }

    public void Dispose()
    {
        // Passing true also takes in the inactive prefabs, and every object has a Transform, so
        // the scene list ends empty.
        foreach (Transform t in Object.FindObjectsOfType<Transform>(true))
        {
            Object.Destroy(t.gameObject);
        }
    }

    static Vector2 Head => Scene.host.snakePieces[0].transform.position;

    /// <summary>
    /// Distinct compares piece references, so a piece listed twice counts once.
    /// </summary>
    static Vector2[] Cells(SnakeController snake) => snake.snakePieces.Distinct().Select(p => (Vector2)p.transform.position).ToArray();

    static void Step(int moves = 1)
    {
        for (int i = 0; i < moves; i++)
        {
            // Waits out 0.2-second frames until the head changes cell; the gameOver check ends a
            // wait that would otherwise never finish.
            Vector2 head = Head;
            while (Head == head && !NetGameManager.instance.gameOver)
            {
                PlayerLoop.Frame(0.2f);
            }
        }
    }

    [Fact]
    public void MatchStartLaysBothSnakesAndAFruit()
    {
        foreach (SnakeController snake in new[] { Scene.host, Scene.other })
        {
            // Cells run left one unit apart from this start; for the host they are (10, 10), (9,
            // 10), (8, 10).
            Vector2 start = (Vector2)snake.transform.position - snake.startOffset;
            Assert.Equal(Enumerable.Range(0, snake.startingLength).Select(i => start - Vector2.right * i), Cells(snake));
        }
        Assert.Single(Object.FindObjectsOfType<Fruit>());
    }

    [Fact]
    public void HostTakesIsMasterAndClientSendsItsUserId()
    {
        Assert.Equal(PlayerType.Master, Scene.host.playerType);
        Assert.Null(Scene.host.userId);

        GameData.isMaster = false;
        // Each tuple gives an id, a bet and the allowed startOffset.y: the bet's owner gets 0,
        // another bettor gets -10, and with no bet the value lies between -20 and -1.
        foreach ((string user, BetData bet, float minY, float maxY) in new[] { ("a", new BetData { owner_id = "a" }, 0f, 0f), ("b", new BetData { owner_id = "a" }, -10f, -10f), ("c", null, -20f, -1f) })
        {
            GameData.user_id = user;
            GameData.betData = bet;
            SnakeController client = new GameObject("Client").AddComponent<SnakeController>();
            client.isLocalPlayer = true;
            PlayerLoop.Frame(0.2f);
            Assert.Equal(user, client.userId);
            Assert.InRange(client.startOffset.y, minY, maxY);
            Assert.Equal(PlayerType.Pawn, client.playerType);
        }
    }

    [Fact]
    public void ArrowKeyTurnsAndBodyFollows()
    {
        Input.Press(KeyCode.UpArrow);
        Step(2);
        // The turn applies on the first move, so the head rises twice from (10, 10).
        Assert.Equal(new[] { new Vector2(10, 12), new Vector2(10, 11), new Vector2(10, 10) }, Cells(Scene.host));
    }

    [Fact]
    public void UTurnIsRefusedAndQueuedTurnsTakeOneAMove()
    {
        Input.Press(KeyCode.LeftArrow);
        Step();
        // Left reverses the rightward start, so it is refused and the head goes on to (11, 10).
        Assert.Equal(new Vector2(11, 10), Head);

        Input.Press(KeyCode.UpArrow);
        // Keys are cleared at the end of each frame, so each key gets a frame of its own; the two
        // turns then apply one per move.
        PlayerLoop.Frame(0.05f);
        Input.Press(KeyCode.RightArrow);
        PlayerLoop.Frame(0.05f);
        Step();
        Assert.Equal(Vector2.up, Scene.host.curDirection);
        Step(3);
        Assert.Equal(Vector2.right, Scene.host.curDirection);

        Input.Press(KeyCode.UpArrow);
        PlayerLoop.Frame(0.05f);
        // Down just after up is a reversal and is dropped, so the snake keeps going up and stays
        // alive.
        Input.Press(KeyCode.DownArrow);
        PlayerLoop.Frame(0.05f);
        Step(3);
        Assert.Equal(Vector2.up, Scene.host.curDirection);
        Assert.False(Scene.host.isDead);
    }

    [Fact]
    public void OnScreenButtonTurns()
    {
        Scene.buttons.Down();
        Step();
        Assert.Equal(new Vector2(10, 9), Head);
    }

    [Fact]
    public void HeadWrapsAroundEachEdge()
    {
        // The field spans x -80 to 80 and y -45 to 45; a move past an edge lands on the opposite
        // one.
        foreach ((Vector2 from, Vector2 dir, Vector2 to) in new[]
        {
            (new Vector2(80, 0), Vector2.right, new Vector2(-80, 0)),
            (new Vector2(-80, 20), -Vector2.right, new Vector2(80, 20)),
            (new Vector2(0, 45), Vector2.up, new Vector2(0, -45)),
            (new Vector2(20, -45), -Vector2.up, new Vector2(20, 45)),
        })
        {
            Scene.host.snakePieces[0].transform.position = from;
            Scene.host.curDirection = dir;
            Step();
            Assert.Equal(to, Head);
        }
    }

    [Fact]
    public void StateIsSentAndCopyTakesItInHook()
    {
        FieldInfo state = typeof(SnakeController).GetField("currentState", BindingFlags.Instance | BindingFlags.NonPublic);
        Step();
        Assert.Equal(Scene.host.snakePieces.Select(p => (Vector2)p.transform.position), ((SnakeController.SnakeState)state.GetValue(Scene.host)).positions);

        Vector2[] moved = Cells(Scene.other).Select(p => p + Vector2.up).ToArray();
        // Writes a shifted state straight into the other snake; one frame later its pieces must
        // stand on those cells.
        state.SetValue(Scene.other, new SnakeController.SnakeState { positions = moved, directions = new Vector2[moved.Length] });
        PlayerLoop.Frame(0.2f);
        Assert.Equal(moved, Cells(Scene.other));
    }

    [Fact]
    public void EatingFruitGrowsScoresAndRespawnsFruit()
    {
        Fruit fruit = Object.FindObjectsOfType<Fruit>()[0];
        fruit.transform.position = Head + Vector2.right;
        Step();
        Assert.Equal(4, Cells(Scene.host).Length);
        Assert.Equal(1, Scene.host.Score);
        Assert.Equal("1", NetGameManager.instance.myScoreText.text);
        Assert.Contains("♪ crunch", output.ToString());
        // Destroy acts at once in this stub, so the eaten fruit is already gone.
        Assert.DoesNotContain(fruit, Object.FindObjectsOfType<Fruit>());
        Assert.Single(Object.FindObjectsOfType<Fruit>());

        Scene.other.Score = 2;
        PlayerLoop.Frame(0.2f);
        Assert.Equal("1", NetGameManager.instance.myScoreText.text);
        Assert.Equal("2", NetGameManager.instance.otherScoreText.text);
    }

    [Theory]
    [InlineData(PlayerType.Master, "Pawn wins")]
    [InlineData(PlayerType.Pawn, "Master wins")]
    public void CrashEndsTheGameForTheOtherPlayer(PlayerType type, string result)
    {
        Scene.host.playerType = type;
        Scene.buttons.Down();
        // Step returns once gameOver is set, even though the head no longer moves.
        Step(4);
        Assert.True(Scene.host.isDead);
        Assert.Equal(result, NetGameManager.instance.resultText.text);
        Assert.Contains("♪ death", output.ToString());

        Vector2 head = Head;
        // heard marks where new output starts, for the turn-sound check.
        int heard = output.ToString().Length;
        Input.Press(KeyCode.UpArrow);
        PlayerLoop.Frame(1);
        Assert.Equal(head, Head);
        Assert.DoesNotContain("♪ turn", output.ToString().Substring(heard));
    }

    [Fact]
    public void QueuedPieceGrowsAtTheOldTail()
    {
        Scene.host.queueNewPiece = true;
        Step();
        // The cells were (10, 10), (9, 10), (8, 10); the head moves to (11, 10), and the new piece
        // stays at the old tail.
        Assert.Equal(new Vector2(8, 10), Cells(Scene.host)[3]);
        Assert.Equal(1, Scene.host.Score);
        Assert.False(Scene.host.queueNewPiece);
    }

    [Fact]
    public void TurnPlaysItsSound()
    {
        Input.Press(KeyCode.UpArrow);
        PlayerLoop.Frame(0.2f);
        Assert.Contains("♪ turn", output.ToString());
    }

    [Fact]
    public void GizmosDrawFieldAndHeadCircle()
    {
        // Invoked by reflection because the method is private and the stub frame loop never sends
        // it.
        typeof(SnakeController).GetMethod("OnDrawGizmos", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Scene.host, null);
        Assert.Contains("wire cube (0, 0, 0) size (160, 90, 0)", output.ToString());
        Assert.Contains("wire sphere (10, 10, 0) radius 0.25", output.ToString());
    }
}
