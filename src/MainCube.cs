/*
 * Counts a cube as stacked when it first hits a frozen cube without having fallen more than two
 * units below its spawn height. It then retags itself frozen so that later cubes can land on it.
 */
using UnityEngine;

public class MainCube : MonoBehaviour
{

    private CubeHolder cubeHolder;
    private Vector3 startPos;
    private bool hasCollided;
    private bool canCollide = true;
    

    void Start()
    {
        cubeHolder = GameObject.FindGameObjectWithTag("CubeHolder").GetComponent<CubeHolder>();
        startPos = transform.position;
    }

    void OnCollisionEnter(Collision other)
    {
        if (other.gameObject.tag == "FrozenCube" && !hasCollided)
        {
            if(transform.position.y - startPos.y > -2f)
            {
                cubeHolder.AddHeight();
                transform.tag = "FrozenCube";
                hasCollided = true;
            }
        }
    }
}
