/*
 * Keeps the best height and both skin lock flags in a JSON file under the persistent data path.
 * Loading in Awake puts the statics in place before Start methods read them.
 */
using System.IO;
using System;
using UnityEngine;



public class DataPersistence : MonoBehaviour
{

    
    public MainScene mainScene;


    void Awake()
    {
        LoadGame();
    }
    

    public void SaveGame()
    {
        PlayerData data = new PlayerData();
        data.record = CubeHolder.record;
        data.rubikBlock = Purchaser.rubikBlock;
        data.chessBlock = Purchaser.chessBlock;
        // Overwrites the whole file with the current static values.
        File.WriteAllText(Application.persistentDataPath + "/playerInfo.dat", JsonUtility.ToJson(data));
    }

    void LoadGame()
    {
        if (File.Exists(Application.persistentDataPath + "/playerInfo.dat"))
        {
            PlayerData data = JsonUtility.FromJson<PlayerData>(File.ReadAllText(Application.persistentDataPath + "/playerInfo.dat"));
            // If parsing yields null, the static defaults stay in place.
            if (data == null)
            {
                return;
            }

            CubeHolder.record = data.record;
            Purchaser.rubikBlock = data.rubikBlock;
            Purchaser.chessBlock = data.chessBlock;
        }
    }    


}

[Serializable]
class PlayerData
{
    public int record;
    public bool rubikBlock;
    public bool chessBlock;

}
