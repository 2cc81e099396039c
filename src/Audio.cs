using UnityEngine;

/// <summary>
/// Sound effects from Resources/Sounds, played through one AudioSource on an "Audio" object that
/// survives scene loads and is made again if it was destroyed.
/// </summary>
public static class Audio
{
    private static AudioSource source;

    public static void PlayButtonClickSound() { Play("ButtonClick"); }
    public static void PlayWalkSound() { Play("Walk"); }
    public static void PlayStealSound() { Play("Steal"); }
    public static void PlayDropSound() { Play("Drop"); }
    public static void PlayMoneySound() { Play("Money"); }
    public static void PlayMoveLeftRightSound() { Play("MoveLeftRight"); }

    private static void Play(string name)
    {
        if (source == null)
        {
            var go = new GameObject("Audio");
            GameObject.DontDestroyOnLoad(go);
            source = go.AddComponent<AudioSource>();
        }
        source.PlayOneShot(Resources.Load<AudioClip>("Sounds/" + name));
    }
}
