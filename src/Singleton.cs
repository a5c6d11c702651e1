using UnityEngine;

public class Singleton<T> : MonoSingleton<T> where T : MonoBehaviour
{
}
