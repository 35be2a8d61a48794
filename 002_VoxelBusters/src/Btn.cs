/*
 * Loads the scene whose build index is set in the inspector when the Button on this GameObject is
 * clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


public class Btn : MonoBehaviour {

    public int scene;
    private Button m_button;
	// Use this for initialization
	void Start () {
        m_button = GetComponent<Button>();
        m_button.onClick.AddListener(ClickHandler);

	}
   
    public void ClickHandler()
    {
       Loader.Instance.LoadScene(scene);
    }

    
}
