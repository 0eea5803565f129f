/*
 * Moves an enemy in random hops around its spawn point: every changeDur seconds FixedUpdate picks
 * a random point within radius, then slides toward it in equal fixed-step increments. die shows an
 * effect and destroys the object a second later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class enemyCtrl : MonoBehaviour
{
    public int hp = 5;
    public int power = 1;
    public float radius = 2.5f;
    public Vector3 patrolCenter;
    public float changeDur = 3f;
    public float lastChangeTime;
    public GameObject dieEff;

    public Vector3 dest;
    public Vector3 finalDir;
    public Vector3 speedPerFrame;


    // Start is called before the first frame update
    void Start()
    {
        patrolCenter = this.transform.position;
        // Far in the past, so the first FixedUpdate picks a destination at once.
        lastChangeTime = -100;

    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void FixedUpdate()
    {
        if (Time.time - lastChangeTime > changeDur)
        {
            Vector2 newPos = new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f));
            newPos.Normalize();
            float randomRadius = Random.Range(0, radius);
            dest = (Vector3)(newPos * randomRadius) + patrolCenter;
            finalDir = dest - transform.position;
            // Spreads the offset over three seconds of fixed steps; with 0.02 s steps that is 150
            // increments.
            speedPerFrame = finalDir / (3 / Time.fixedDeltaTime);
            finalDir.Normalize();
            lastChangeTime = Time.fixedTime;
        }
        else
        {
            this.transform.position += speedPerFrame;
        }
    }

    public IEnumerator die()
    {
        Debug.Log("die in Monster");
        dieEff.SetActive(true);
        // Runs only when started as a coroutine.
        yield return new WaitForSeconds(1f);
        Destroy(this.gameObject);
    }
}
