using UnityEngine;

/// <summary>
/// Plays, looping through its AudioSource, the clip that the scene gives each state.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public static AudioManager instance;
    /// <summary>
    /// One clip per AUDIOSTATES value, in its order.
    /// </summary>
    [SerializeField]
    private AudioClip[] clips;

    private void Awake()
    {
        instance = this;
    }

    public void SetState(AUDIOSTATES state)
    {
        AudioSource source = GetComponent<AudioSource>();
        source.clip = clips[(int)state];
        source.loop = true;
        source.Play();
    }
}
