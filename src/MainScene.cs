/*
 * Holds a reference to the cube holder object assigned in the scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainScene : MonoBehaviour
{
    
    
    public GameObject cubeHolder;
    

    
}
