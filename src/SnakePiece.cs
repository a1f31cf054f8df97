/*
 * Per-piece state: a Mirror-synced owner id, a heading and a head flag.
 */
using UnityEngine;
using Mirror;

public class SnakePiece : NetworkBehaviour
{
    [SyncVar] public string userId;
    public Vector2 direction;
    public bool isHead;
}
