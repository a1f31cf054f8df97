/*
 * Each method raises its static event, so every subscriber hears any ButtonSet instance; with no
 * subscriber nothing happens.
 */
using System;
using UnityEngine;

// 畫面上的方向按鈕
public class ButtonSet : MonoBehaviour
{
    public static event Action OnUp;
    public static event Action OnDown;
    public static event Action OnLeft;
    public static event Action OnRight;

    public void Up() => OnUp?.Invoke();
    public void Down() => OnDown?.Invoke();
    public void Left() => OnLeft?.Invoke();
    public void Right() => OnRight?.Invoke();
}
