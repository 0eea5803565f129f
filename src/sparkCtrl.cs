using UnityEngine;

public class sparkCtrl : MonoBehaviour {
	
	public float startTime;
	public float duration = 1f;
	
	// Use this for initialization
	void Start () {
	
			// Lifetime is counted from spawn.
			startTime = Time.time;
	}
	
	// Update is called once per frame
	void Update () {
		// Removed once older than duration seconds.
		if(Time.time - startTime > duration)
		{
			Destroy(gameObject);
			return;
		}
	
	}
	
	void OnTriggerEnter2D(Collider2D other)
	{
		// hit enemy
		if(other.gameObject.layer == LayerMask.NameToLayer("enemy"))
		{
			// get enemy data
			enemyCtrl ec = other.gameObject.GetComponent<enemyCtrl>();
			
			// give energy to player
			GameObject player = GameObject.Find("hero");
			heroCtrl hd = player.GetComponent<heroCtrl>();
			
			// Already dead enemies are skipped, so one kill is counted once.
			if(ec.hp <= 0)
				return;
			ec.hp -= hd.pow;
			if(ec.hp <= 0)
			{
				ec.SendMessage("die");
				hd.kills++;
			}
				
		}
	}
	
}
