/*
 * Holds a block's match type, and on Start creates a hidden child named items that gets a random
 * pickup one time in three; hideType clears the tile by setting its type to -1, hiding its sprite
 * and showing the items holder.
 */
using UnityEngine;

public class TileType : MonoBehaviour {
    public int type;
    public GameObject sprObj;
    public GameObject[] pickUp;

    public GameObject itemHolder;
    // Use this for initialization
    void Start () {
        itemHolder = new GameObject();
        itemHolder.transform.parent = transform;
        itemHolder.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
        itemHolder.name = "items";
        itemHolder.SetActive(false);
        bool shouldAdd = false;
        // Random.Range with ints excludes the upper bound, so this yields 0, 1 or 2, and only 2
        // adds a pickup.
        int randLimit = Random.Range(0, 3);
        if (randLimit == 2){
            shouldAdd = true;
        }
        if (!shouldAdd){
            return;
        }
        // pickUp is indexed by type, so it needs an entry for each type from 0 to 4.
        if (type >= 0 && type < 5){
            Debug.Log(type);
            Debug.Log(pickUp.GetLength(0));
            GameObject tempObj = Instantiate(pickUp[type]) as GameObject;
            tempObj.transform.parent = itemHolder.transform;
            if (type != 3){
                tempObj.transform.localPosition = new Vector3(0.0f, 2.6f, 0.0f);
            }
            else{
                tempObj.transform.localPosition = new Vector3(0.0f, 1.2f, 0.0f);
            }
        }
        switch(type){
            case 0:
                break;
            case 1:
                break;
            case 2:
                break;
            case 3:
                break;
            case 4:
                break;
            case 5:
                break;
        }
    }

    // Update is called once per frame
    void Update () {

    }

    public void hideType(){
        type = -1;
        sprObj.SetActive(false);
        itemHolder.SetActive(true);
    }
}
