/*
 * Runs a 6x6 sliding-tile board. Start fills it with random blocks, and FixedUpdate drives a
 * string state machine that turns held arrow keys into swaps of the selected block with a
 * neighbour, while a time bar limits how long the player may keep sliding. Swaps wait in a queue
 * and moveBlock animates them one at a time; the array slots and the selected tile position are
 * exchanged only when both blocks land. During the cooldown state, with no swap pending, rows and
 * columns are scanned for runs of three or more equal TileType values, which are then hidden. The
 * blocks array, heroPosTile and exchangeQueue are the state shared across these steps.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class SlideBlocks : MonoBehaviour {
    public GameObject[] blockPrefabs;
    public GameObject[] terrainPrefabs;
    
    /// <summary>
    /// Row-major grid of the 36 block objects, indexed y * 6 + x, where x is the column and y the
    /// row; a block's local position is (x * 4, y * -4), so rows run downward on screen.
    /// </summary>
    public GameObject[] blocks;
    public GameObject[] blocksBuffer;

    public bool isDraging = false;
    public Vector3 prevBlockPos;

    public Vector2 posInTile;
    public Vector2 curPosInTile;

    public Vector3 blockOrigin = new Vector3(-2.0f, 3.5f, 0.0f);

    public GameObject selectionRim;
    public GameObject lastPickTile;

    /// <summary>
    /// One queued swap: to holds the selected tile at the time of queueing and from the neighbour
    /// it swaps with; once the swap lands, the selected tile becomes from.
    /// </summary>
    public class TilesToExchange{
        public Vector2 to;
        public Vector2 from;
        public TilesToExchange(Vector2 to, Vector2 from){
            this.to = to;
            this.from = from;
        }
    }
    /// <summary>
    /// Swaps run strictly from the front, one at a time; in the sliding state a new one is queued
    /// only once this list is empty.
    /// </summary>
    public List<TilesToExchange> exchangeQueue;
    public int moveQueueSize;
    /// <summary>
    /// Column and row of the selected block that the arrow keys move; it starts at (0, 0), the
    /// top-left cell.
    /// </summary>
    public Vector2 heroPosTile;

    /// <summary>
    /// Its x scale shows the remaining turn time: 24 when full, shrinking while sliding, and 0
    /// during cooldown.
    /// </summary>
    public GameObject timeBar;
    /// <summary>
    /// Seconds used in sliding and thTime during the current turn; it is reset to zero only when
    /// the cooldown ends.
    /// </summary>
    public float curSlideTime;
    public float curCD;
    /// <summary>
    /// Fixed time of the most recent arrow-key press, from which thTime measures its pause limit.
    /// </summary>
    public float slideEndTime;

    /// <summary>
    /// One of idle, sliding, thTime or CD; for any other value no case of the switch in FixedUpdate
    /// runs, though queued swaps still animate.
    /// </summary>
    public string ctrlState = "idle";
    /// <summary>
    /// Seconds: slideTime caps a whole turn, and stopThTime is how long the player may pause
    /// between keys before the turn ends.
    /// </summary>
    public float slideTime = 6.0f;
    public float stopThTime = 0.8f;

    public bool sliding = true;
    /// <summary>
    /// Seconds the CD state lasts before the board returns to idle.
    /// </summary>
    public float stopCD = 2.0f;
    /// <summary>
    /// Grid positions (x, y) of tiles to clear; the scan fills it and the trim step empties it in
    /// the same FixedUpdate.
    /// </summary>
    public List<Vector2> matchList;
    public string match3State = "idle";
    // Use this for initialization
    void Start () {
        // Each call allocates fresh arrays and lists, so a rerun from resetTiles starts with no
        // queued swaps or pending matches.
        this.blocks = new GameObject[36];
        this.blocksBuffer = new GameObject[36];
        this.exchangeQueue = new List<TilesToExchange>();
        this.matchList = new List<Vector2>();
        for (int i = 0; i < 6; i++){
            for (int j = 0; j < 6; j++){
                // i is the column and j the row; the block prefab is picked uniformly from all
                // entries, while the terrain index 0 to 5 needs at least six terrainPrefabs.
                int t = Random.Range(0, blockPrefabs.GetLength(0));
                GameObject tempObj = Instantiate(blockPrefabs[t]) as GameObject;
                
                tempObj.transform.localPosition = new Vector3(i * 4, j * -4, 0.0f);
                tempObj.name = "B" + i.ToString() + "_" + j.ToString();
                tempObj.transform.parent = gameObject.transform;

                int t2 = Random.Range(0, 6);
                GameObject tempObj2 = Instantiate(terrainPrefabs[t2]) as GameObject;
                // As a child placed at the block's origin, the terrain moves with the block during
                // swaps and is destroyed with it in resetTiles.
                tempObj2.transform.parent = tempObj.transform;
                tempObj2.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);


                this.blocks[j * 6 + i] = tempObj;
            }
        }
        heroPosTile = new Vector2(0, 0);
    }

    // Update is called once per frame
    void Update () {

    }

    void FixedUpdate(){
        // Read once before the switch; heroPosTile changes only after a swap lands further down in
        // this method.
        int heroTileX = (int)heroPosTile.x;
        int heroTileY = (int)heroPosTile.y;
        Vector3 timeBarSz = timeBar.transform.localScale;
        // Turn cycle: idle waits for the first valid arrow key, sliding lets keys chain swaps
        // until slideTime runs out, thTime allows stopThTime seconds to press again, and CD holds
        // for stopCD seconds before idle. Keys are checked in the order Up, Down, Left, Right, so
        // only one direction is taken per step.
        switch(ctrlState){
            case "idle":
                timeBarSz.x = 24.0f;
                timeBar.transform.localScale = timeBarSz;
                if (Input.GetKey(KeyCode.UpArrow)){
                    int toTilePosX = heroTileX;
                    int toTilePosY = heroTileY - 1;
                    // Up lowers the row index, which is upward on screen; a move off the board is
                    // ignored and the state stays idle.
                    if (toTilePosY > -1){
                        exchangeQueue.Add(new TilesToExchange(new Vector2(heroTileX, heroTileY), new Vector2(toTilePosX, toTilePosY)));
                        slideEndTime = Time.fixedTime;
                        ctrlState = "sliding";
                    }
                }
                else if (Input.GetKey(KeyCode.DownArrow)){
                    int toTilePosX = heroTileX;
                    int toTilePosY = heroTileY + 1;
                    if (toTilePosY < 6){
                        exchangeQueue.Add(new TilesToExchange(new Vector2(heroTileX, heroTileY), new Vector2(toTilePosX, toTilePosY)));
                        slideEndTime = Time.fixedTime;
                        ctrlState = "sliding";
                    }
                }
                else if (Input.GetKey(KeyCode.LeftArrow)){
                    int toTilePosX = heroTileX - 1;
                    int toTilePosY = heroTileY;
                    if (toTilePosX > -1){
                        exchangeQueue.Add(new TilesToExchange(new Vector2(heroTileX, heroTileY), new Vector2(toTilePosX, toTilePosY)));
                        slideEndTime = Time.fixedTime;
                        ctrlState = "sliding";
                    }
                }
                else if (Input.GetKey(KeyCode.RightArrow)){
                    int toTilePosX = heroTileX + 1;
                    int toTilePosY = heroTileY;
                    if (toTilePosX < 6){
                        exchangeQueue.Add(new TilesToExchange(new Vector2(heroTileX, heroTileY), new Vector2(toTilePosX, toTilePosY)));
                        slideEndTime = Time.fixedTime;
                        ctrlState = "sliding";
                    }
                }
                break;
            case "sliding":
                // Example: with slideTime 6, after 3 seconds the bar is (1 - 3 / 6) * 24 = 12
                // wide.
                curSlideTime += Time.fixedDeltaTime;
                if (curSlideTime > slideTime){
                    curCD = 0.0f;
                    ctrlState = "CD";
                }
                else{
                    timeBarSz.x = (1.0f - curSlideTime / slideTime) * 24.0f;
                    timeBar.transform.localScale = timeBarSz;
                    // No key is read while a swap is still animating, so holding a key chains one
                    // swap after another rather than queueing many.
                    if (exchangeQueue.Count > 0){
                        break;
                    }
                    if (Input.GetKey(KeyCode.UpArrow)){
                        int toTilePosX = heroTileX;
                        int toTilePosY = heroTileY - 1;
                        // The press time is refreshed even when the move would leave the board, so
                        // pushing against an edge keeps the turn alive without moving.
                        slideEndTime = Time.fixedTime;
                        ctrlState = "sliding";
                        if (toTilePosY > -1){
                            exchangeQueue.Add(new TilesToExchange(new Vector2(heroTileX, heroTileY), new Vector2(toTilePosX, toTilePosY)));
                        }
                    }
                    else if (Input.GetKey(KeyCode.DownArrow)){
                        int toTilePosX = heroTileX;
                        int toTilePosY = heroTileY + 1;
                        slideEndTime = Time.fixedTime;
                        ctrlState = "sliding";
                        if (toTilePosY < 6){
                            exchangeQueue.Add(new TilesToExchange(new Vector2(heroTileX, heroTileY), new Vector2(toTilePosX, toTilePosY)));
                        }
                    }
                    else if (Input.GetKey(KeyCode.LeftArrow)){
                        int toTilePosX = heroTileX - 1;
                        int toTilePosY = heroTileY;
                        slideEndTime = Time.fixedTime;
                        ctrlState = "sliding";
                        if (toTilePosX > -1){
                            exchangeQueue.Add(new TilesToExchange(new Vector2(heroTileX, heroTileY), new Vector2(toTilePosX, toTilePosY)));
                        }
                    }
                    else if (Input.GetKey(KeyCode.RightArrow)){
                        int toTilePosX = heroTileX + 1;
                        int toTilePosY = heroTileY;
                        slideEndTime = Time.fixedTime;
                        ctrlState = "sliding";
                        if (toTilePosX < 6){
                            exchangeQueue.Add(new TilesToExchange(new Vector2(heroTileX, heroTileY), new Vector2(toTilePosX, toTilePosY)));
                        }
                    }
                    else{
                        // With no key held and no swap pending, the pause in thTime starts, timed
                        // from slideEndTime.
                        ctrlState = "thTime";
                    }
                }
                break;
            case "thTime":
                // Both timeouts are checked before the keys, so a key held in this same step sets
                // the state back to sliding and overrides them.
                if (Time.fixedTime - slideEndTime > stopThTime){
                    curCD = 0.0f;
                    ctrlState = "CD";
                }
                timeBarSz.x = (1.0f - curSlideTime / slideTime) * 24.0f;
                timeBar.transform.localScale = timeBarSz;
                // The turn clock keeps running during the pause, so pausing still uses up
                // slideTime.
                curSlideTime += Time.fixedDeltaTime;
                if (curSlideTime > slideTime){
                    curCD = 0.0f;
                    ctrlState = "CD";
                }
                if (Input.GetKey(KeyCode.UpArrow)){
                    int toTilePosX = heroTileX;
                    int toTilePosY = heroTileY - 1;
                    slideEndTime = Time.fixedTime;
                    ctrlState = "sliding";
                    if (toTilePosY > -1){
                        exchangeQueue.Add(new TilesToExchange(new Vector2(heroTileX, heroTileY), new Vector2(toTilePosX, toTilePosY)));
                    }
                }
                else if (Input.GetKey(KeyCode.DownArrow)){
                    int toTilePosX = heroTileX;
                    int toTilePosY = heroTileY + 1;
                    slideEndTime = Time.fixedTime;
                    ctrlState = "sliding";
                    if (toTilePosY < 6){
                        exchangeQueue.Add(new TilesToExchange(new Vector2(heroTileX, heroTileY), new Vector2(toTilePosX, toTilePosY)));
                    }
                }
                else if (Input.GetKey(KeyCode.LeftArrow)){
                    int toTilePosX = heroTileX - 1;
                    int toTilePosY = heroTileY;
                    slideEndTime = Time.fixedTime;
                    ctrlState = "sliding";
                    if (toTilePosX > -1){
                        exchangeQueue.Add(new TilesToExchange(new Vector2(heroTileX, heroTileY), new Vector2(toTilePosX, toTilePosY)));
                    }
                }
                else if (Input.GetKey(KeyCode.RightArrow)){
                    int toTilePosX = heroTileX + 1;
                    int toTilePosY = heroTileY;
                    slideEndTime = Time.fixedTime;
                    ctrlState = "sliding";
                    if (toTilePosX < 6){
                        exchangeQueue.Add(new TilesToExchange(new Vector2(heroTileX, heroTileY), new Vector2(toTilePosX, toTilePosY)));
                    }
                }
                break;
            case "CD":
                // Example: with stopCD 2, curCD grows by the fixed step until it reaches 2, and
                // the next step returns to idle and clears both timers.
                if (curCD < stopCD){
                    curCD += Time.fixedDeltaTime;
                }
                else{
                    ctrlState = "idle";
                    curCD = 0.0f;
                    curSlideTime = 0.0f;
                }
                timeBarSz.x = 0.0f;
                timeBar.transform.localScale = timeBarSz;
                break;
        }
        // Both blocks move toward each other's cell every step; the array slots and heroPosTile
        // are swapped only after both have landed, so until then indices still refer to the
        // pre-swap layout.
        if (exchangeQueue.Count > 0){
            Vector2 toTile = exchangeQueue[0].to;
            Vector2 fromTile = exchangeQueue[0].from;
            GameObject tileObj1 = blocks[(int)toTile.y * 6 + (int)toTile.x];
            GameObject tileObj2 = blocks[(int)fromTile.y * 6 + (int)fromTile.x];
            bool moveOver1 = moveBlock(tileObj1, fromTile);
            bool moveOver2 = moveBlock(tileObj2, toTile);
            if (moveOver1 && moveOver2){
                exchangeQueue.RemoveAt(0);
                GameObject tmp = blocks[(int)fromTile.y * 6 + (int)fromTile.x];
                blocks[(int)fromTile.y * 6 + (int)fromTile.x] = blocks[(int)toTile.y * 6 + (int)toTile.x];
                blocks[(int)toTile.y * 6 + (int)toTile.x] = tmp;
                // The selected block now sits in the neighbour's cell, so that cell becomes the
                // hero tile.
                heroPosTile = fromTile;
            }
        }
        else{
            // Matching runs only in cooldown with no swap pending, and it repeats on each such
            // step; hidden tiles have type -1 and cannot match again.
            if (this.ctrlState != "CD"){
                return;
            }
            // Row scan with i as the row and j as the column. h_sp to h_ep is the current run of
            // equal types, and combo counts its equal neighbour pairs, so combo 2 means three
            // tiles. A hidden tile or a change of type closes the run. Example: types 2,2,2,1,0,0
            // close a run from 0 to 2 with combo 2 when j reaches 2, adding (0, i), (1, i) and (2,
            // i); the trailing 0,0 has combo 1 and is dropped.
            if (this.match3State == "idle"){
                for (int i = 0; i < 6; i++){
                    int h_ep = 0;
                    int h_sp = 0;
                    bool b_inBlock = true;
                    int combo = 0;
                    for (int j = 0; j < 6 - 1;){
                        GameObject thisObj = blocks[i * 6 + j];
                        TileType thisT = thisObj.GetComponent<TileType>();
                        GameObject nexObj = blocks[i * 6 + j + 1];
                        TileType nexT = nexObj.GetComponent<TileType>();
                        if (thisT.type < 0){
                            j++;
                            h_sp = j;
                            h_ep = j;
                            combo = 0;
                        }
                        else if (thisT.type == nexT.type){
                            h_ep = j + 1;
                            j++;
                            combo++;
                        }
                        else{
                            if (combo >= 2){
                                for (int k = h_sp; k < h_ep + 1; k++){
                                    if (!matchList.Contains(new Vector2(k, i))){
                                        matchList.Add(new Vector2(k, i));
                                    }
                                }
                            }
                            j++;
                            h_sp = j;
                            h_ep = j;
                            combo = 0;
                        }
                    }
                    // A run that reaches the last column is never closed inside the loop, so it is
                    // added here.
                    if (combo >= 2){
                        for (int k = h_sp; k < h_ep + 1; k++){
                            if (!matchList.Contains(new Vector2(k, i))){
                                matchList.Add(new Vector2(k, i));
                            }
                        }
                    }
                }
                // Column scan, using the same logic with i as the column and j as the row; the
                // Contains check keeps a tile found by both scans from being listed twice.
                for (int i = 0; i < 6; i++){
                    int v_ep = 0;
                    int v_sp = 0;
                    bool b_inBlock = true;
                    int combo = 0;
                    for (int j = 0; j < 6 - 1;){
                        GameObject thisObj = blocks[j * 6 + i];
                        TileType thisT = thisObj.GetComponent<TileType>();
                        GameObject nexObj = blocks[(j + 1) * 6 + i];
                        TileType nexT = nexObj.GetComponent<TileType>();
                        if (thisT.type < 0){
                            j++;
                            v_sp = j;
                            v_ep = j;
                            combo = 0;
                        }
                        else if (thisT.type == nexT.type){
                            v_ep = j + 1;
                            j++;
                            combo++;
                        }
                        else{
                            if (combo >= 2){
                                for (int k = v_sp; k < v_ep + 1; k++){
                                    if (!matchList.Contains(new Vector2(i, k))){
                                        matchList.Add(new Vector2(i, k));
                                    }
                                }
                            }
                            j++;
                            v_sp = j;
                            v_ep = j;
                            combo = 0;
                        }
                    }
                    if (combo >= 2){
                        for (int k = v_sp; k < v_ep + 1; k++){
                            if (!matchList.Contains(new Vector2(i, k))){
                                matchList.Add(new Vector2(i, k));
                            }
                        }
                    }
                }
                // Switching to trim lets the block below hide the tiles in this same step.
                if (matchList.Count > 0){
                    match3State = "trim";
                }
            }
            if (match3State == "trim"){
                for (int i = 0; i < matchList.Count; i++){
                    int x = (int)matchList[i].x;
                    int y = (int)matchList[i].y;
                    // hideType sets the type to -1, which both scans treat as a break in any run.
                    TileType thisT = blocks[y * 6 + x].GetComponent<TileType>();
                    thisT.hideType();
                }
                matchList.Clear();
                match3State = "idle";
            }
        }
        
        // Until a swap lands, heroPosTile still names the old cell, whose block is the one moving,
        // so the rim rides with the selected block mid-swap, 1.5 units above its local position.
        selectionRim.transform.position = blocks[(int)heroPosTile.y * 6 + (int)heroPosTile.x].transform.localPosition + new Vector3(0.0f, 1.5f, 0.0f);
        // Exposes the queue length as a public field.
        moveQueueSize = exchangeQueue.Count;
    }

    /// <summary>
    /// Moves obj one step toward the local position of grid cell toPosTile at 25 units per second,
    /// and returns true once it snaps onto it. With a 0.02 s fixed step a block moves 0.5 units per
    /// call, so a 4-unit swap lands exactly after 8 steps, inside the 0.2 snap radius. A block
    /// already at its target gets a zero direction and returns true at once.
    /// </summary>
    private bool moveBlock(GameObject obj, Vector2 toPosTile){
        Vector3 toLocalPos = new Vector3(toPosTile.x * 4.0f, toPosTile.y * -4.0f, 0.0f);
        Vector3 direction = toLocalPos - obj.transform.localPosition;
        direction.Normalize();
        obj.transform.localPosition += direction * 25.0f * Time.fixedDeltaTime;
        if (Vector3.Distance(obj.transform.localPosition, toLocalPos) < 0.2){
            obj.transform.localPosition = toLocalPos;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Destroys every child of this object, including each block and its terrain, then reruns Start
    /// to build a new random grid with the hero at (0, 0). Destroy takes effect only after the
    /// current update, so childCount stays fixed while the loop runs. ctrlState, match3State and
    /// the timers are not reset here.
    /// </summary>
    private void resetTiles(){
        for (int i = 0; i < transform.childCount; i++){
            var child = transform.GetChild(i);
            Destroy(child.gameObject);
        }
        Start();
    }
}
