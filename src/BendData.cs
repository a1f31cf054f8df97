/*
 * Plain data holder with no logic; position keeps z, direction does not.
 */
using UnityEngine;

// 蛇身轉彎的位置與方向
public class BendData
{
    public Vector3 position;
    public Vector2 direction;
}
