using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AudioPool : MonoBehaviour
{
    // The pool of sounds that are reproduced for specific events
    public AudioClip[] pool;

    AudioSource[] asources;

    int defaultClip;

    void Awake()
    {
        asources = GetComponents<AudioSource>();
    }

    // Selecciona el sonido por defecto
    public void SelectDefault(int index)
    {
        defaultClip = Mathf.Clamp(index, 0, pool.Length - 1);
    }

    // Reproduce un recurso, o el asset por defecto si no se indica ninguno
    public void Play(int index = -1)
    {
        // Inicia reproducción
        foreach (AudioSource asource in asources)
        {
            if (asource.isPlaying) continue;
            asource.clip = pool[index == -1 ? defaultClip : Mathf.Clamp(index, 0, pool.Length - 1)];
            asource.Play();
            break;
        }
    }
}
