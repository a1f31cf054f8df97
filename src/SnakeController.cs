/*
 * Runs one player's snake over Mirror networking on a wrapping grid. The owning client steps the
 * snake every movingInterval seconds in Update: Move takes one queued turn, shifts each body piece
 * into the cell of the piece ahead, moves the head and wraps it at the field edges. After each
 * step, SyncStateToServer sends every piece's position and direction to the server. CmdSyncState
 * applies them there, stores them in currentState, whose hook repositions the snake on the other
 * clients, and runs CheckHead to detect crashes and fruit. Pieces are spawned on the server and
 * appended to each client's snakePieces list through RpcAddPiece, so list order matches spawn
 * order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class SnakeController : NetworkBehaviour
{
    /// <summary>
    /// Set on the server by CmdSetUserId and copied onto each piece this controller spawns.
    /// </summary>
    [SyncVar] public string userId;
    /// <summary>
    /// The hook fires on clients when the server changes Score, so only server-side changes reach
    /// the score display.
    /// </summary>
    [SyncVar(hook = nameof(OnScoreChange))] public int Score;

    public GameObject snakePiecePrefab;

    /// <summary>
    /// Unit step added to the head on each move, such as (1,0) or (0,-1).
    /// </summary>
    [SyncVar] public Vector2 curDirection = Vector2.right;
    /// <summary>
    /// Subtracted from transform.position to place the head: position (0,0) with offset (-10,-10)
    /// puts the head at (10,10) and the next pieces at (9,10) and (8,10).
    /// </summary>
    public Vector2 startOffset = new Vector2(-10, -10);

    public float movingInterval = 0.2f;
    float moveTimer;

    /// <summary>
    /// Index 0 is the head and the last entry is the tail.
    /// </summary>
    public List<SnakePiece> snakePieces = new List<SnakePiece>();
    /// <summary>
    /// Cells where the head turned, each with the direction a piece takes when it enters that cell;
    /// an entry is dropped once the tail reaches it.
    /// </summary>
    public List<BendData> bends = new List<BendData>();
    public int startingLength = 3;

    const float MAX_PREDICTION_TIME = 0.5f;  // 最大可預測時間

    // 預測相關
    List<Vector2> predictedPositions = new List<Vector2>();
    List<Vector2> predictedDirections = new List<Vector2>();
    float lastServerUpdateTime;

    /// <summary>
    /// Pending turns, consumed one per step, so several quick key presses between steps are kept in
    /// order.
    /// </summary>
    List<Vector2> moveInputQueue = new List<Vector2>();


    // 遊戲區域設定
    public Vector2 fieldSize = new Vector2(160, 90);  // 遊戲區域大小（格子數）


    // 遊戲區域的四個邊界
    public float topEdge => transform.position.y + fieldSize.y / 2;
    /// <summary>
    /// The field is centred on this object: with position (0,0) and size 160x90, x spans -80..80
    /// and y spans -45..45.
    /// </summary>
    public float botEdge => transform.position.y - fieldSize.y / 2;
    public float leftEdge => transform.position.x - fieldSize.x / 2;
    public float rightEdge => transform.position.x + fieldSize.x / 2;

    /// <summary>
    /// Written only by the server in CmdSyncState.
    /// </summary>
    [SyncVar(hook = nameof(OnSnakeStateChanged))]
    private SnakeState currentState;

    [SyncVar] public bool isKickstarted;
    public bool controlling;
    /// <summary>
    /// While true, each Move asks the server to add a piece at the old tail cell; the server clears
    /// it in CmdSpawnNewPiece.
    /// </summary>
    [SyncVar] public bool queueNewPiece = false;
    [SyncVar] public bool isDead = false;
    public PlayerType playerType;

    // 儲存蛇的狀態
    [Serializable]
    public struct SnakeState
    {
        public Vector2[] positions;
        public Vector2[] directions;
    }

    /// <summary>
    /// Every instance subscribes to the shared ButtonSet events, but ChangeDir ignores them unless
    /// this is the local player.
    /// </summary>
    void Start()
    {
        ButtonSet.OnUp += OnUp;
        ButtonSet.OnDown += OnDown;
        ButtonSet.OnLeft += OnLeft;
        ButtonSet.OnRight += OnRight;

        //這個用來擋掉master client
        if (!isServer)
        {
            if (isLocalPlayer)
            {
                // The host's own player skips this, so CmdSetUserId runs only for the local player
                // of a remote client.
                CmdSetUserId(GameData.user_id);
            }
        }

        if (isLocalPlayer)
        {
            lastServerUpdateTime = Time.time;
            playerType = GameData.isMaster ? PlayerType.Master : PlayerType.Pawn;
        }
    }




    /// <summary>
    /// Runs on the server and changes the server's startOffset before StartGame uses it. Without
    /// bet data, the integer Random.Range shifts y by -10 to 9. The owner gets +10, which moves its
    /// head 10 units down: offset (-10,-10) becomes (-10,0).
    /// </summary>
    [Command]
    void CmdSetUserId(string userId)
    {
        this.userId = userId;

        if (GameData.betData == null)
        {
            startOffset.y += UnityEngine.Random.Range(-10, 10);
            return;
        }

        if (userId == GameData.betData.owner_id)
        {
            startOffset.y += 10;
        }
        // playerType later decides which side CheckHead reports as the winner.
        playerType = userId == GameData.betData.owner_id ? PlayerType.Master : PlayerType.Pawn;
    }

    /// <summary>
    /// Unsubscribing keeps the static events from calling back into a destroyed object.
    /// </summary>
    void OnDestroy()
    {
        ButtonSet.OnUp -= OnUp;
        ButtonSet.OnDown -= OnDown;
        ButtonSet.OnLeft -= OnLeft;
        ButtonSet.OnRight -= OnRight;
    }

    /// <summary>
    /// Calls NetworkServer.Spawn, so it must run on the server. Lays startingLength pieces in a row
    /// extending left from the head.
    /// </summary>
    public void StartGame()
    {
        snakePieces = new List<SnakePiece>();

        for (int i = 0; i < startingLength; i++)
        {
            Vector3 pos = (Vector2)transform.position - startOffset - (Vector2.right * i);

            var go = Instantiate(snakePiecePrefab, pos, Quaternion.identity);
            NetworkServer.Spawn(go);
            SnakePiece sp = go.GetComponent<SnakePiece>();
            sp.userId = userId;
            snakePieces.Add(sp);
            RpcAddPiece(go.GetComponent<NetworkIdentity>());
        }

        isKickstarted = true;
        isDead = false;
    }

    /// <summary>
    /// On the host, the server list already holds the piece, so only remote clients append it here.
    /// </summary>
    [ClientRpc]
    void RpcAddPiece(NetworkIdentity identity)
    {
        // 主機上伺服器已經加過這一節
        if (isServer) return;

        GameObject go = identity.gameObject;

        snakePieces.Add(go.GetComponent<SnakePiece>());
    }

    /// <summary>
    /// Only the owning client moves the snake. When the timer reaches zero it is reset before the
    /// step, giving about one step per movingInterval.
    /// </summary>
    void Update()
    {
        if (NetGameManager.instance.gameOver) return;
        if (!isKickstarted) return;

        if (isLocalPlayer)
        {
            ProcessInput();

            if (moveTimer > 0)
            {
                moveTimer -= Time.deltaTime;
            }
            else
            {
                moveTimer = movingInterval;
                Move();
                SyncStateToServer();
            }
        }
    }

    /// <summary>
    /// At most one key is handled per frame, checked in the order right, left, up, down.
    /// </summary>
    void ProcessInput()
    {
        if (Input.GetKeyDown(KeyCode.RightArrow))
            OnRight();
        else if (Input.GetKeyDown(KeyCode.LeftArrow))
            OnLeft();
        else if (Input.GetKeyDown(KeyCode.UpArrow))
            OnUp();
        else if (Input.GetKeyDown(KeyCode.DownArrow))
            OnDown();
    }

    // 方向改變方法
    void OnRight() => ChangeDir(Vector2.right);
    void OnLeft() => ChangeDir(-Vector2.right);
    void OnUp() => ChangeDir(Vector2.up);
    void OnDown() => ChangeDir(-Vector2.up);

    /// <summary>
    /// On the server, RpcOnScore plays the sound on all clients; otherwise the sound plays only
    /// locally.
    /// </summary>
    public void AddScore(int amount = 1) 
    {
        Score += amount;

        if (isServer)
        {
            RpcOnScore();
        }
        else
        {
            OnScore();
        }
    }

    [ClientRpc]
    void RpcOnScore()
    {
        OnScore();
    }

    void OnScoreChange(int oldScore, int newScore)
    {
        // isLocalPlayer tells the manager whether the score belongs to this client's own snake.
        NetGameManager.instance.UpdateScore(isLocalPlayer, newScore);
    }

    void OnScore() 
    {
        SFXManager.instance.PlayCrunch();
    }

    /// <summary>
    /// The turn is queued locally for an immediate effect. A remote client also queues it on the
    /// server copy. The turn sound plays even when QueueDir rejects the turn.
    /// </summary>
    void ChangeDir(Vector2 newDir)
    {
        if (isLocalPlayer)
        {
            QueueDir(newDir);
            if (!isServer)
                CmdChangeDir(newDir);

            SFXManager.instance.PlayTurn();
        }
    }

    // 由本機玩家直接控制時才執行原本修改方向的方法(預測)
    void QueueDir(Vector2 newDir)
    {
        // 禁用掉頭功能（與最後排入的方向比較）
        Vector2 lastDir = moveInputQueue.Count > 0 ? moveInputQueue[moveInputQueue.Count - 1] : curDirection;
        // Checking against the last queued turn rather than curDirection: when moving right,
        // queuing up and then left is accepted, but left right after right is dropped.
        if (lastDir == -newDir) return;

        moveInputQueue.Add(newDir);
    }

    [Command]
    void CmdChangeDir(Vector2 newDir)
    {
        QueueDir(newDir);
    }

    /// <summary>
    /// Performs the same step as Move without growth, and also records each new head position and
    /// direction.
    /// </summary>
    void PredictMove()
    {
        if (moveInputQueue.Count > 0)
        {
            Vector2 bendDir = Vector2.zero;

            // Moving right (1,0) and turning up (0,1) gives bendDir (-1,1); moving up and turning
            // right (1,0) gives (1,-1).
            if (curDirection.x != 0)
                bendDir = new Vector2(-curDirection.x, moveInputQueue[0].y);
            else
                bendDir = new Vector2(moveInputQueue[0].x, -curDirection.y);

            curDirection = moveInputQueue[0];
            moveInputQueue.RemoveAt(0);

            // Recorded at the head's cell before the head moves, so the next piece to enter that
            // cell takes bendDir.
            bends.Add(new BendData
            {
                position = snakePieces[0].transform.position,
                direction = bendDir,
            });
        }

        Vector2 oldHead = snakePieces[0].transform.position;

        // Going from tail to head lets each piece copy its predecessor's position before the
        // predecessor moves; going the other way would copy positions that have already moved.
        for (int i = snakePieces.Count - 1; i > 0; i--)
        {
            // Direction toward the piece ahead, taken before the move; it is kept unless the new
            // cell holds a bend.
            Vector3 dir = (snakePieces[i - 1].transform.position - snakePieces[i].transform.position).normalized;

            snakePieces[i].direction = dir;
            snakePieces[i].isHead = false;
            snakePieces[i].transform.position = snakePieces[i - 1].transform.position;

            BendData tailBend = null;

            foreach(BendData bend in bends)
            {
                // Unity's Vector2 equality is approximate, so small float drift still matches.
                if(bend.position == snakePieces[i].transform.position)
                {
                    snakePieces[i].direction = bend.direction;

                    // Only the tail removes a bend, because no piece behind it will pass that cell
                    // again.
                    if (i != snakePieces.Count - 1)
                        break;

                    tailBend = bend;
                    break;
                }
            }

            if (tailBend != null)
                bends.Remove(tailBend);
        }

        // 頭部移動
        snakePieces[0].transform.position = oldHead + curDirection;
        snakePieces[0].direction = curDirection;
        snakePieces[0].isHead = true;

        // 邊界檢查
        if (snakePieces[0].transform.position.x > rightEdge)
            snakePieces[0].transform.position = new Vector2(leftEdge, snakePieces[0].transform.position.y);
        else if (snakePieces[0].transform.position.x < leftEdge)
            snakePieces[0].transform.position = new Vector2(rightEdge, snakePieces[0].transform.position.y);

        if (snakePieces[0].transform.position.y > topEdge)
            snakePieces[0].transform.position = new Vector2(snakePieces[0].transform.position.x, botEdge);
        else if (snakePieces[0].transform.position.y < botEdge)
            snakePieces[0].transform.position = new Vector2(snakePieces[0].transform.position.x, topEdge);

        // 儲存預測狀態
        predictedPositions.Add(snakePieces[0].transform.position);
        predictedDirections.Add(curDirection);
    }

    void Move()
    {
        if (isDead) return;

        if (moveInputQueue.Count > 0)
        {
            Vector2 bendDir = Vector2.zero;

            if (curDirection.x != 0) 
                bendDir = new Vector2(-curDirection.x, moveInputQueue[0].y);
            else
                bendDir = new Vector2(moveInputQueue[0].x, -curDirection.y);

            curDirection = moveInputQueue[0];
            moveInputQueue.RemoveAt(0);

            bends.Add(new BendData
            {
                position = snakePieces[0].transform.position,
                direction = bendDir,
            });
        }

        Vector2 oldHead = snakePieces[0].transform.position;  // 保存原本的頭部位置
        // Captured before the shift so a new piece can fill the cell the tail leaves.
        Vector2 oldTail = snakePieces[snakePieces.Count - 1].transform.position;  // 保存原本的尾部位置

        for (int i = snakePieces.Count - 1; i > 0; i--)
        {
            Vector3 dir = (snakePieces[i - 1].transform.position - snakePieces[i].transform.position).normalized;

            snakePieces[i].direction = dir;
            snakePieces[i].isHead = false;
            snakePieces[i].transform.position = snakePieces[i-1].transform.position;

            BendData tailBend = null;

            foreach (BendData bend in bends)
            {
                if (bend.position == snakePieces[i].transform.position)
                {
                    snakePieces[i].direction = bend.direction;

                    if (i != snakePieces.Count - 1)
                        break;

                    tailBend = bend;
                    break;
                }
            }

            if (tailBend != null)
                bends.Remove(tailBend);
        }


        if (queueNewPiece)
        {
            CmdSpawnNewPiece(oldTail);
        }


        snakePieces[0].transform.position = oldHead + curDirection;
        snakePieces[0].direction = curDirection;
        snakePieces[0].isHead = true;

        //邊界檢查
        // 檢查是否超過右邊界
        if (snakePieces[0].transform.position.x > rightEdge) 
            snakePieces[0].transform.position = new Vector2(leftEdge, snakePieces[0].transform.position.y);
        // 檢查是否超過左邊界
        else if (snakePieces[0].transform.position.x < leftEdge)
            snakePieces[0].transform.position = new Vector2(rightEdge, snakePieces[0].transform.position.y);

        // 檢查是否超過上邊界
        if (snakePieces[0].transform.position.y > topEdge)
            snakePieces[0].transform.position = new Vector2(snakePieces[0].transform.position.x, botEdge);
        // 檢查是否超過下邊界
        else if (snakePieces[0].transform.position.y < botEdge)
            snakePieces[0].transform.position = new Vector2(snakePieces[0].transform.position.x, topEdge);
    }

    /// <summary>
    /// Runs on the server: appends the piece on the server and on remote clients, clears the growth
    /// flag, and awards a point.
    /// </summary>
    [Command]
    void CmdSpawnNewPiece(Vector2 lastPosition)
    {
        var go = Instantiate(snakePiecePrefab, lastPosition, Quaternion.identity);
        NetworkServer.Spawn(go);
        SnakePiece sp = go.GetComponent<SnakePiece>();
        sp.userId = userId;
        snakePieces.Add(sp);
        RpcAddPiece(go.GetComponent<NetworkIdentity>());

        queueNewPiece = false;
        AddScore();
    }

    /// <summary>
    /// Called from CheckHead on the server. The new piece shares the tail's cell, so the snake
    /// visibly grows on the next step, once the old tail moves on.
    /// </summary>
    void spawnNewTailPiece()
    {
        Vector2 pos = snakePieces[snakePieces.Count - 1].transform.position;
        var go = Instantiate(snakePiecePrefab, pos, Quaternion.identity);
        NetworkServer.Spawn(go);
        SnakePiece sp = go.GetComponent<SnakePiece>();
        sp.userId = userId;
        snakePieces.Add(sp);
        RpcAddPiece(go.GetComponent<NetworkIdentity>());

        queueNewPiece = false;
        AddScore();
    }


    /// <summary>
    /// Sends a full snapshot of positions and directions every step, not a delta.
    /// </summary>
    void SyncStateToServer()
    {
        if (!isLocalPlayer) return;
        
        // 創建新的狀態
        Vector2[] newPositions = new Vector2[snakePieces.Count];
        Vector2[] newDirections = new Vector2[snakePieces.Count];

        for (int i = 0; i < snakePieces.Count; i++)
        {
            newPositions[i] = snakePieces[i].transform.position;
            newDirections[i] = snakePieces[i].direction;
        }

        SnakeState newState = new SnakeState
        {
            positions = newPositions,
            directions = newDirections
        };
        
        // 發送到服務器
        CmdSyncState(newState);
    }

    /// <summary>
    /// The loop stops at the shorter of the two lengths because the server's list and the sent
    /// snapshot can differ while a new piece is being added.
    /// </summary>
    [Command]
    void CmdSyncState(SnakeState newState)
    {
        // 服務器接收並更新狀態
        currentState = newState;
        // 服務器立即更新位置
        for (int i = 0; i < snakePieces.Count && i < newState.positions.Length; i++)
        {
            snakePieces[i].transform.position = newState.positions[i];
            snakePieces[i].direction = newState.directions[i];
            snakePieces[i].isHead = false;
        }
        snakePieces[0].isHead = true;

        // Collisions are judged only on the server, after the owner's reported positions are
        // applied.
        CheckHead();
    }


    void CheckHead() 
    {
        // With pieces one unit apart, a 0.25 radius catches only colliders in the head's own cell.
        Collider2D[] cols = Physics2D.OverlapCircleAll(snakePieces[0].transform.position, 0.25f);

        foreach (Collider2D col in cols)
        {
            //撞到蛇就死
            if (col.GetComponent<SnakePiece>() != null && col.transform != snakePieces[0].transform)
            {
                Debug.Log("Crashed into " + col.name, gameObject);
                isDead = true;
                // The opposite player type is reported to GameOver.
                NetGameManager.instance.GameOver(playerType == PlayerType.Master ? PlayerType.Pawn : PlayerType.Master);
                if (isServer)
                {
                    RpcPlayDeath();
                }
                else
                {
                    SFXManager.instance.PlayDeath();
                }
            }

            //撞到果就加
            if (col.GetComponent<Fruit>() != null)
            {
                // The piece is spawned at the tail cell and the fruit at the head's position is
                // removed through the manager.
                spawnNewTailPiece();
                NetGameManager.instance.DestroyFruit(col.transform.position);
                if (isServer)
                {
                    RpcPlayCrunch();
                }
                else
                {
                    SFXManager.instance.PlayCrunch();
                }
            }
        }
    }

    [ClientRpc]
    void RpcPlayCrunch() 
    {
        SFXManager.instance.PlayCrunch();
    }

    [ClientRpc]
    void RpcPlayDeath()
    {
        SFXManager.instance.PlayDeath();
    }

    /// <summary>
    /// The owning client skips this because it already placed its own pieces in Move.
    /// </summary>
    void OnSnakeStateChanged(SnakeState oldState, SnakeState newState)
    {
        // 當狀態在服務器端更新時被調用
        if (!isLocalPlayer) // 本地客戶端不需要響應
        {
            // 更新所有身體部分的位置
            for (int i = 0; i < snakePieces.Count && i < newState.positions.Length; i++)
            {
                snakePieces[i].transform.position = newState.positions[i];
                snakePieces[i].direction = newState.directions[i];
                snakePieces[i].isHead = false;
            }
            snakePieces[0].isHead = true;
        }
    }

    /// <summary>
    /// Outlines the field and the head's collision radius in the editor.
    /// </summary>
    void OnDrawGizmos()
    {
        // 畫出遊戲區域
        Gizmos.DrawWireCube(transform.position, new Vector3(fieldSize.x, fieldSize.y));
        
        // 畫出頭部的碰撞偵測範圍
        if (snakePieces.Count > 0)
        {
            Gizmos.DrawWireSphere(snakePieces[0].transform.position, 0.25f);
        }
    }
}
