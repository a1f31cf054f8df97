/*
 * Reads standard input one character at a time and turns each into an arrow key or an on-screen
 * button. It then runs 0.1-second frames until the host's head moves or the game ends, and prints
 * the state.
 */
using System;
using UnityEngine;

// u d l r 按方向鍵，U D L R 按畫面上的按鈕，. 什麼都不按；每個字跑到蛇移動一格或遊戲結束
Scene.Load();
PlayerLoop.Frame(0.1f);
Print();

int c;
while (!NetGameManager.instance.gameOver && (c = Console.Read()) != -1)
{
    switch ((char)c)
    {
        case 'u': Input.Press(KeyCode.UpArrow); break;
        case 'd': Input.Press(KeyCode.DownArrow); break;
        case 'l': Input.Press(KeyCode.LeftArrow); break;
        case 'r': Input.Press(KeyCode.RightArrow); break;
        case 'U': Scene.buttons.Up(); break;
        case 'D': Scene.buttons.Down(); break;
        case 'L': Scene.buttons.Left(); break;
        case 'R': Scene.buttons.Right(); break;
        case '.': break;
        // Other characters, such as newlines, skip both the frames and the print.
        default: continue;
    }

    Vector3 head = Scene.host.snakePieces[0].transform.position;
    // Polls until the head's position differs; the gameOver check ends the wait if the head never
    // moves again.
    do
    {
        PlayerLoop.Frame(0.1f);
    }
    while (Scene.host.snakePieces[0].transform.position == head && !NetGameManager.instance.gameOver);
    Print();
}

if (NetGameManager.instance.gameOver)
{
    Console.WriteLine(NetGameManager.instance.resultText.text);
}

static void Print()
{
    // Takes the first Fruit in the scene, so one must exist; the Vector2 cast drops z from the
    // print.
    Vector2 fruit = UnityEngine.Object.FindObjectsOfType<Fruit>()[0].transform.position;
    Vector2 head = Scene.host.snakePieces[0].transform.position;
    Console.WriteLine($"head {head}  fruit {fruit}  score {NetGameManager.instance.myScoreText.text} : {NetGameManager.instance.otherScoreText.text}");
}
