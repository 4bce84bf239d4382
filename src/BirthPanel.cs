/*
 * Deactivates this panel's own game object whenever HideMe is called.
 */
using UnityEngine;

public class BirthPanel : MonoBehaviour
{

    public void HideMe()
    {
        gameObject.SetActive(false);
    }
   
}
