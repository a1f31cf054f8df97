/*
 * Plays three clips through one AudioSource. Awake keeps the newest instance in a static field,
 * and the source must be set before any Play call.
 */
using UnityEngine;

public class SFXManager : MonoBehaviour
{
    public static SFXManager instance;

    public AudioSource audioSource;
    public AudioClip crunch;
    public AudioClip turn;
    public AudioClip death;

    void Awake()
    {
        instance = this;
    }

    public void PlayCrunch() => audioSource.PlayOneShot(crunch);
    public void PlayTurn() => audioSource.PlayOneShot(turn);
    public void PlayDeath() => audioSource.PlayOneShot(death);
}
