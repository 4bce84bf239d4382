/*
 * Keeps one music object alive across scene loads and destroys any duplicate that a reload brings.
 */
using UnityEngine;

public class Music : MonoBehaviour {

    public static Music instance;

	// Use this for initialization
	void Start () {
	    if(instance == null)
        {
            instance = this;
        } else if(instance != this)
        {
            Destroy(gameObject);
        }

        DontDestroyOnLoad(gameObject);
	}
}
