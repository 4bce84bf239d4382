/*
 * Ends the run when a main or frozen cube enters this trigger.
 */
using UnityEngine;

public class Cleaner : MonoBehaviour
{

    public CubeHolder cubeHolder;
    private bool death;

    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "MainCube" || other.tag == "FrozenCube")
        {
            // The latch makes Death run once per scene, even when several cubes enter.
            if (!death)
            {
                cubeHolder.Death();
                death = true;
            }
        }
    }
}
