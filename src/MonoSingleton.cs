/*
 * Generic base that gives each MonoBehaviour type T its own static instance and destroyed flag,
 * shared by every caller of Instance.
 */
using UnityEngine;

// Lazily initialized singleton: the instance is looked up in the scene on first access
// and created automatically if none exists. Once destroyed, Instance returns null.
public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T s_Instance;
    private static bool s_IsDestroyed;

    public static T Instance
    {
        get
        {
            if (s_IsDestroyed)
            {
                return null;
            }
            if (s_Instance == null)
            {
                s_Instance = FindObjectOfType(typeof(T)) as T;
                if (s_Instance == null)
                {
                    // if not object in scene ,then create one automatically
                    GameObject goSingleton = new GameObject(typeof(T).Name);
                    // An auto-created instance survives scene loads.
                    DontDestroyOnLoad(goSingleton);
                    s_Instance = goSingleton.AddComponent(typeof(T)) as T;
                }
            }
            return s_Instance;
        }
    }

    /// <summary>
    /// Destroying any T sets the static flag, which this class never resets, so Instance returns
    /// null for that type for the rest of the run.
    /// </summary>
    protected virtual void OnDestroy()
    {
        if (s_Instance)
        {
            Destroy(s_Instance);
        }
        s_Instance = null;
        s_IsDestroyed = true;
    }

    public bool IsLive()
    {
        return !s_IsDestroyed;
    }
}
