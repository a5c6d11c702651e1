/*
 * In Awake, moves its own object into the scene that SetupLoader recorded as main.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Subscene : MonoBehaviour
{
    void Awake()
    {
        SceneManager.MoveGameObjectToScene(gameObject, SetupLoader.mainScene);
    }
}
