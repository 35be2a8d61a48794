/*
 * Keeps a single Loader as Instance across scene loads and loads scenes by build index for callers
 * such as Btn.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Loader : MonoBehaviour {

    public static Loader Instance;

    void Awake()
    {
        if(Object.FindObjectsOfType<Loader>().Length > 1)
        {
            Destroy(gameObject);
        }

        if (Instance != null)
            return;

        Instance = this;
        DontDestroyOnLoad(this);
    }

    public void LoadScene(int i)
    {
        Application.LoadLevel(i);
    }
}
