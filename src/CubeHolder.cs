/*
 * Runs the stacking game. FixedUpdate sways the holder, with the active cube as its child, between
 * x -0.5 and 0.5. A touch drops the cube, and the holder and camera then rise one unit before
 * NewCube spawns the next cube. MainCube reports landings through AddHeight, and Cleaner reports a
 * fall through Death. Death reloads scene 0. The static fields (meters, record, matInt, sound,
 * fromDeath) outlive that reload, so the next Start can show the born panel and update the record.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class CubeHolder : MonoBehaviour
{

    private GameObject activeCube;
    public GameObject cube;

    public Transform mainCam;

    private float targetY;
    private bool moveUp;
    public Text metersText;
    /// <summary>
    /// Static so the count survives the reload in RestartGame; Start compares it with record and
    /// then resets it to 0.
    /// </summary>
    public static int meters;

    private bool movingLeft = true;
    private bool canMove = true;

    public GameObject deathPanel;

    /// <summary>
    /// Death sets this before the reload, and the next Start reads it. It stays true for every
    /// later reload.
    /// </summary>
    public static bool fromDeath;
    public GameObject bornPanel;

   
    public Text recordText;
    public static int record;
    public GameObject newRecordText;

    public AudioSource yeahAudio;
    public AudioSource whooshAudio;
    public AudioSource lockAudio;
    public static bool sound = true;

    public GameObject panel;
    private Renderer ren;
    public Material normalMat;
    public Material chessMat;
    public Material rubikMat;
    /// <summary>
    /// Skin index: 0 normal, 1 chess, 2 rubik. Any other value leaves the cube's prefab material.
    /// </summary>
    public static int matInt;
    public Purchaser pur;
    public DataPersistence dataPersistence;
    public Text soundText;

    void Start()
    {
        if (fromDeath)
        {
            bornPanel.SetActive(true);
            // The record only changes, and is only saved, when it is beaten, not when it is
            // equalled.
            if (meters > record)
            {
                record = meters;
                newRecordText.SetActive(true);
                yeahAudio.Play();
                dataPersistence.SaveGame();
            }
            meters = 0;
        }
        recordText.text = "Record: " + record + " m";      
        // The first cube is a child named "Cube" placed in the scene; later cubes come from
        // NewCube.
        activeCube = transform.FindChild("Cube").gameObject;
        ren = activeCube.GetComponent<Renderer>();
        // Each lift stops one unit above the current height, and FixedUpdate raises targetY by 1
        // after each lift.
        targetY = transform.position.y + 1;
        if (matInt == 0)
        {
            ren.material = normalMat;
        }
        else if (matInt == 1)
        {
            ren.material = chessMat;
        }
        else if (matInt == 2)
        {
            ren.material = rubikMat;
        }

        // Syncs the flag and label with the global pause state, which outlasts the scene reload.
        if (AudioListener.pause)
        {
            soundText.text = "Audio Off";
            sound = false;
        }

    }

    public void SoundButton()
    {
        if (sound)
        {
            AudioListener.pause = true;
            sound = false;
            soundText.text = "Audio Off";
        }
        else
        {
            AudioListener.pause = false;
            sound = true;
            soundText.text = "Audio On";
        }
    }

    public void SkinsButton()
    {
        canMove = false;
        // A time scale of 0 halts FixedUpdate, freezing the sway. Update still runs, so canMove is
        // what blocks drops.
        Time.timeScale = 0;
        panel.SetActive(true);
    }

    public void NormalSkin()
    {
        
        ren.material = normalMat;
        matInt = 0;
        panel.SetActive(false);
        Time.timeScale = 1;
        canMove = true;
    }

    public void ChessSkin()
    {
        // A locked skin starts a purchase instead; the panel stays open and time stays frozen
        // until a skin is chosen.
        if (!Purchaser.chessBlock)
        {
            matInt = 1;
            ren.material = chessMat;
            panel.SetActive(false);
            Time.timeScale = 1;
            canMove = true;
        }
        else
            pur.BuyChessSkin();

    }

    public void RubikSkin()
    {
        if(!Purchaser.rubikBlock)
        {
            matInt = 2;
            ren.material = rubikMat;
            panel.SetActive(false);
            Time.timeScale = 1;
            canMove = true;
        }
        else
            pur.BuyRubikSkin();


    }

    public void AddHeight()
    {
        lockAudio.Play();
        // MainCube calls this once per cube, on its first valid landing.
        meters++;
        metersText.text = meters + " m";
    }

    public void Death()
    {
        canMove = false;
        // The restart waits one second while the death panel shows.
        Invoke("RestartGame", 1f);
        deathPanel.SetActive(true);
        fromDeath = true;

    }

    private void RestartGame()
    {
        SceneManager.LoadScene(0, LoadSceneMode.Single);
    }

    public void NewCube()
    {
        // The new cube spawns at the holder and is parented to it, so it sways along until
        // dropped.
        activeCube = Instantiate(cube, transform.position, Quaternion.identity) as GameObject;
        activeCube.transform.SetParent(transform);
        ren = activeCube.GetComponent<Renderer>();
        if (matInt == 0)
        {
            ren.material = normalMat;
        }
        else if (matInt == 1)
        {
            ren.material = chessMat;
        }
        else if (matInt == 2)
        {
            ren.material = rubikMat;
        }

    }

    void FixedUpdate()
    {
        if (movingLeft)
        {
            // The holder moves 0.01 units per fixed step. At a 0.02 s step, crossing the 1-unit
            // span takes 100 steps, which is 2 seconds.
            if (transform.position.x > -0.5f)
            {
                transform.position += Vector3.left /100;
            }
            else
                movingLeft = false;
        }
        else
        {
            if (transform.position.x < 0.5f)
            {
                transform.position += Vector3.right /100;
            }
            else
                movingLeft = true;
        }


        if (moveUp)
        {
            // The lift is 0.025 per step, so one unit takes about 40 steps. The camera moves by
            // the same amount, keeping its framing.
            if (transform.position.y < targetY)
            {
                transform.position += Vector3.up /40;
                mainCam.position += Vector3.up /40;

            }
            else
            {
                moveUp = false;
                // targetY is raised before NewCube so the next lift aims one unit higher.
                targetY++;
                NewCube();
            }
        }
    }

    void Update()
    {
        foreach (Touch touch in Input.touches)
        {
            if (canMove)
            {
                if (touch.phase == TouchPhase.Began)
                {
                    // Maps the touch height in pixels to the range -4.5 to 4.5. For example, on a
                    // 1920-pixel screen, y=300 gives -3.09 and is ignored, while y=400 gives -2.63
                    // and drops the cube.
                    float touchY = -4.5f + (9f * touch.position.y / Screen.height);

                    if (touchY > -3f)
                    {
                        activeCube.GetComponent<Rigidbody>().useGravity = true;
                        whooshAudio.Play();
                        // Unparenting lets the rigidbody fall freely instead of following the
                        // sway.
                        activeCube.transform.parent = null;
                        moveUp = true;
                    }
                }

            }
        }
    }
}
