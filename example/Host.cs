// The host's part, standing in for the Unity scene and its prefabs: it builds in code what they would
// hold, as blank placeholders, runs frames with keys held and shows the screen as text.
using System.Linq;
using UnityEngine;

public class Host
{
    /// <summary>
    /// Root of every placed object that takes part in play; the prefabs are separate inactive
    /// roots, never under it.
    /// </summary>
    public GameObject prototype;
    public SlideBlocks board;
    public heroCtrl hero;
    public enemyCtrl enemy;
    public WaveMesh wave;
    /// <summary>
    /// Five inactive pickup prefabs, indexed by row of amounts; every block prefab shares this same
    /// array.
    /// </summary>
    public GameObject[] pickups;

    // Amounts of hp, pow and spark that the pickup of each tile type gives.
    static readonly int[,] amounts = { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 5 }, { 1, 1, 0 }, { 0, 0, 10 } };

    public Host(int seed, float? frameTime = null)
    {
        // Reset has to come first. It clears the scene's roots, and each new GameObject adds
        // itself there, so objects made before it would drop out of the scene.
        Engine.Reset(seed, frameTime);
        prototype = new GameObject("Prototype");
        // Type 2, for example, reads row { 0, 0, 5 }, so its pickupCtrl gets hp 0, pow 0 and spark
        // 5. Each pickup gets a 2 by 2 trigger box on the powerup layer.
        pickups = Enumerable.Range(0, 5).Select(type =>
        {
            GameObject pickup = Prefab("pickup" + type, "powerup", new Vector2(2f, 2f), true);
            pickupCtrl amount = pickup.AddComponent<pickupCtrl>();
            amount.hp = amounts[type, 0];
            amount.pow = amounts[type, 1];
            amount.spark = amounts[type, 2];
            return pickup;
        }).ToArray();

        board = Place("blockMgr", prototype, 0f, 0f).AddComponent<SlideBlocks>();
        board.blockPrefabs = Enumerable.Range(0, 6).Select(type =>
        {
            // A block prefab has no collider. Its sprite child lies inside the block, so
            // Instantiate points the copy's sprObj at the copied child, while pickUp keeps
            // pointing at the shared prefabs outside the block.
            GameObject block = Prefab("block" + type, "Default", null, false);
            TileType tile = block.AddComponent<TileType>();
            tile.type = type;
            tile.sprObj = Place("sprite", block, 0f, 0f);
            tile.pickUp = pickups;
            return block;
        }).ToArray();
        // Terrain prefabs get a solid 4 by 4 box on the ground layer, and bodies are pushed out of
        // it.
        board.terrainPrefabs = Enumerable.Range(0, 6).Select(type => Prefab("terrain" + type, "ground", new Vector2(4f, 4f), false)).ToArray();
        board.timeBar = Place("timeBar", prototype, 0f, 6f);
        board.timeBar.transform.localScale = new Vector3(24f, 1f, 1f);
        board.selectionRim = Place("selectionRim", prototype, 0f, 1.5f);

        GameObject shot = Prefab("spark", "Default", new Vector2(0.5f, 0.5f), true);
        shot.AddComponent<sparkCtrl>();
        // Gravity scale 0 keeps the spark from falling. The body also lets its trigger box fire
        // OnTriggerEnter2D against a box without a body, such as the enemy's.
        shot.AddComponent<Rigidbody2D>().gravityScale = 0f;

        GameObject heroObject = Place("hero", prototype, 0f, 2.25f);
        // Scale changes neither the hero's box nor child positions in this engine. The box is the
        // 0.5 by 0.5 size set below, and gravity drops it until a solid box stops it.
        heroObject.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
        heroObject.AddComponent<Rigidbody2D>();
        heroObject.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
        hero = heroObject.AddComponent<heroCtrl>();
        hero.ani = heroObject.AddComponent<Animator>();
        hero.shootPrefab = shot;
        hero.shootPoolObj = Place("sparks", prototype, 0f, 0f);
        hero.blockMgr = board.gameObject;
        hero.hpText = Text("hp");
        hero.powText = Text("pow");
        hero.sparkText = Text("spark");
        hero.killText = Text("kills");

        GameObject enemyObject = Place("enemy", prototype, 14f, 2.75f);
        // NameToLayer gives "enemy" the next free layer number on first use. The trigger has no
        // body, so it reports only objects with a Rigidbody2D, such as the hero or a spark.
        enemyObject.layer = LayerMask.NameToLayer("enemy");
        enemyObject.AddComponent<BoxCollider2D>().isTrigger = true;
        enemy = enemyObject.AddComponent<enemyCtrl>();
        enemy.radius = 0.2f;
        enemy.dieEff = Place("dieEffect", enemyObject, 0f, 0f);
        // While inactive, the effect is left out of Active, and so out of updates and physics.
        enemy.dieEff.SetActive(false);

        // Centred at (10, -30), the 200 by 2 trigger spans x from -90 to 110 and y from -31 to
        // -29. A body that falls there gets OnTriggerEnter2D with it.
        BoxCollider2D fall = Place("resetPnt", prototype, 10f, -30f).AddComponent<BoxCollider2D>();
        fall.size = new Vector2(200f, 2f);
        fall.isTrigger = true;

        GameObject visualiser = Place("visualiser", prototype, 0f, -40f);
        visualiser.AddComponent<AudioSource>();
        visualiser.AddComponent<MeshFilter>();
        // Start runs on an object's scripts in the order they were added, so MicRecording starts
        // before WaveMesh.
        visualiser.AddComponent<MicRecording>();
        wave = visualiser.AddComponent<WaveMesh>();
    }

    static GameObject Place(string name, GameObject parent, float x, float y)
    {
        var placed = new GameObject(name);
        // The new object starts at the scene's root. Setting parent moves it under that parent,
        // and localPosition then counts from the parent.
        placed.transform.parent = parent.transform;
        placed.transform.localPosition = new Vector3(x, y, 0f);
        return placed;
    }

    GameObject Text(string name) => Place(name, prototype, 0f, 8f).AddComponent<TextMesh>().gameObject;

    // Prefabs stay out of play: inactive, so no script runs on them; Instantiate makes active copies.
    static GameObject Prefab(string name, string layer, Vector2? box, bool trigger)
    {
        // NameToLayer registers layer names it has not seen. The prefab stays a root of the scene,
        // apart from the prototype.
        var prefab = new GameObject(name) { layer = LayerMask.NameToLayer(layer) };
        prefab.SetActive(false);
        if (box != null)
        {
            BoxCollider2D collider = prefab.AddComponent<BoxCollider2D>();
            collider.size = box.Value;
            collider.isTrigger = trigger;
        }
        return prefab;
    }

    // Keys are KeyCode names joined by +, or - for none.
    public void Run(string keys, int frames)
    {
        // "D+W" gives { D, W }, and a name that is not a KeyCode makes Enum.Parse throw. The same
        // keys are held in every frame, so GetKeyDown is true only in the first frame, and not
        // even then if the previous Run held the key too.
        KeyCode[] held = keys == "-" ? new KeyCode[0] : keys.Split('+').Select(System.Enum.Parse<KeyCode>).ToArray();
        for (int i = 0; i < frames; i++)
            Engine.Step(held);
    }

    public static string Hud(GameObject text) => text.GetComponent<TextMesh>().text;

    /// <summary>
    /// Blocks are read row by row, six to a row: x 2, y 1 is index 8.
    /// </summary>
    public int Type(int x, int y) => board.blocks[y * 6 + x].GetComponent<TileType>().type;

    public string Screen()
    {
        var screen = new System.Text.StringBuilder();
        screen.AppendLine($"slide {board.ctrlState}  cursor {board.heroPosTile}  time bar {board.timeBar.transform.localScale.x:F1}");
        for (int y = 0; y < 6; y++)
            screen.AppendLine(string.Concat(Enumerable.Range(0, 6).Select(x => $"{Type(x, y),3}")));
        screen.AppendLine($"hero {hero.transform.position} {hero.state} facing {(hero.left ? "left" : "right")} {(hero.ani.GetBool("Walk") ? "walking" : "standing")}  hp {Hud(hero.hpText)}  pow {Hud(hero.powText)}  spark {Hud(hero.sparkText)}  kills {Hud(hero.killText)}");
        // Only enemies among active objects are listed.
        foreach (enemyCtrl e in Engine.Active().Select(g => g.GetComponent<enemyCtrl>()).Where(e => e != null))
            screen.AppendLine($"enemy hp {e.hp}");
        Vector3[] vertices = wave.GetComponent<MeshFilter>().mesh.vertices;
        // This finds the index of the highest vertex, the first one on ties. Aggregate without a
        // seed throws if the mesh has no vertices.
        int peak = Enumerable.Range(0, vertices.Length).Aggregate((best, i) => vertices[i].y > vertices[best].y ? i : best);
        // With a GRID_SIZE_X of 32, say, index 70 prints column 6.
        screen.Append($"wave highest vertex {vertices[peak].y:F2} at column {peak % wave.GRID_SIZE_X}");
        return screen.ToString();
    }
}
