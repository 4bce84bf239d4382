/*
 * Records the camera's offset from the cube holder at scene start.
 */
using UnityEngine;

public class MainCamera : MonoBehaviour
{

    private Vector3 offset;
    public Transform cubeHolder;

    // Use this for initialization
    void Start()
    {
        offset = transform.position - cubeHolder.position;
    }
}
