// Stand-in for the AudioController sound-manager asset: a behaviour in the scene holding named
// clips; Play looks an id up and plays its clip on the controller's AudioSource.
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AudioController : MonoBehaviour
{
    public AudioClip[] clips;

    public static AudioSource Play(string audioID)
    {
        var controller = FindObjectOfType<AudioController>();
        AudioClip clip = controller == null ? null : System.Array.Find(controller.clips, c => c.name == audioID);
        if (clip == null)
        {
            Debug.LogWarning("Audio item with name '" + audioID + "' not found");
            return null;
        }
        var source = controller.GetComponent<AudioSource>();
        source.clip = clip;
        source.Play();
        return source;
    }
}
