/*
 * Drives a player character in a 2D Unity scene. Update latches the attack key, and FixedUpdate
 * runs a string-keyed state machine that walks, jumps and fires shots aimed by facing. After each
 * physics step, the hero's position is mapped onto a grid of blocks held by a SlideBlocks
 * component, and the hero is parented to the block under it. Four text meshes then show hp, pow,
 * shots and kills. Trigger callbacks apply pickups and enemy hits, and falling onto a reset point
 * or reaching zero hp asks the block manager to reset its tiles.
 */
using UnityEngine;
using System.Collections.Generic;

public class heroCtrl : MonoBehaviour {
	
	
	/// attributes
	public int kills = 0;
	public int maxHp = 2;
	public int curHp = 2;
	public int pow = 1;
	/// <summary>
	/// Remaining shot count: each shot fired lowers it by one, and pickups add their spark value to
	/// it.
	/// </summary>
	public int shoot = 20;
		
	// state machine
	public string state;
	
	// walk
	public Animator ani;
	
	// attack
	public GameObject shootPrefab;
	public GameObject shootPoolObj;
	
	
	/// <summary>
	/// Facing, used to place and aim shots; only the ground states (idle, walk) change it, while A
	/// and D in the air just push.
	/// </summary>
	public bool left;
	
	// The attack key went down in a frame since the last physics step. Each branch that takes a press
	// leaves for a state that reads no press, so the same press is not taken twice.
	bool atkDown;
	
	public GameObject blockMgr;
	/// <summary>
	/// World corner of the block grid; each block is 4 units square, and rows count downward from
	/// here.
	/// </summary>
	public Vector3 tileOrigin = new Vector3(-2f, 3.5f, 0.0f);
	
	public GameObject hpText;
	public GameObject powText;
	public GameObject sparkText;
	public GameObject killText;
	
	// STATIC VARIABLES
	static Dictionary<string, int> ah;
	
	
	
	// Use this for initialization
	void Start () {
		// Overrides any curHp set in the inspector, so play starts at full health.
		curHp = maxHp;
		
		state = "idle";
	}
	
	
	
	
	// Update is called once per frame
	void Update () {
		// A key press lasts one frame, and a frame can pass with no physics step: keep it for the next one.
		if(Input.GetKeyDown(KeyCode.E))
			atkDown = true;
	}
	
	
	
	
	
	/// <summary>
	/// Each step runs one state's branch, clears the attack latch, reparents the hero to its block,
	/// then refreshes the HUD.
	/// </summary>
	void FixedUpdate(){
		
		
		switch(state){
			case("idle"):
				if(Input.GetKey(KeyCode.W))
				{
					// A single step of upward force starts the jump; the jump state then caps the
					// vertical speed.
					rigidbody2D.AddForce(new Vector2(0, 350));
					
					state = "jump";
					
					ani.SetBool("Walk", true);
				}
				else if(Input.GetKey(KeyCode.A))
				{
					// Moves the transform directly at 5 units per second, outside the rigidbody's
					// velocity.
					transform.position += new Vector3(-5 * Time.fixedDeltaTime, 0, 0);
					
					// A negative x scale mirrors the sprite to face left.
					transform.localScale = new Vector3(-0.5f, 0.5f, 1.0f);
					
					left = true;
					
					state = "walk";
					
					ani.SetBool("Walk", true);
				}
				else if(Input.GetKey(KeyCode.D))
				{
					transform.position += new Vector3(5 * Time.fixedDeltaTime, 0, 0);
					
					transform.localScale = new Vector3(0.5f, 0.5f, 1.0f);
					
					left = false;
					
					state = "walk";
					
					ani.SetBool("Walk", true);
				}
				else if(Input.GetKeyDown(KeyCode.E) || atkDown)
				{
					ani.SetBool("ToATK", true);
					
					state = "atk";
					
					// With no shots left, the attack animation and atk state still happen, but
					// nothing spawns.
					if(shoot > 0)
					{
						
						GameObject shot = Instantiate(shootPrefab) as GameObject;
						
						float shootPosx;
						float shootVelx;
						float shootScalex;
						if(left == true)
						{
							// The shot spawns 0.5 units ahead on the facing side, flies at 20
							// units per second, and is flipped by its scale.
							shootPosx = transform.position.x - 0.5f;
							shootVelx = -20.0f;
							shootScalex = -1.0f;
						}
						else
						{
							shootPosx = transform.position.x + 0.5f;
							shootVelx = 20.0f;
							shootScalex = 1.0f;
						}
						
						shot.transform.localScale = new Vector3(shootScalex, 1f, 1f);
						shot.transform.position = new Vector3(shootPosx, transform.position.y, 0f);
						shot.rigidbody2D.velocity = new Vector2(shootVelx, 0f);
						
						shot.transform.parent = shootPoolObj.transform;
						
						shoot--;
					}
					
				}
				break;
			
			
			case ("jump"):
				// Limits rising speed to 8 and falling speed to 20 while airborne.
				rigidbody2D.velocity = new Vector2(rigidbody2D.velocity.x, Mathf.Clamp(rigidbody2D.velocity.y, -20.0f, 8.0f));
			
				
				// ground?
				Vector2 boxMax = rigidbody2D.collider2D.bounds.max;
				Vector2 boxMin = rigidbody2D.collider2D.bounds.min;
				// The line runs from the collider's top-right corner to 20% past its bottom-left
				// corner; for a box from (0,0) to (1,2) it ends at (-0.2,-0.4).
				Vector2 lineOfSight = boxMin - boxMax;
				Debug.DrawLine(boxMax, boxMax + 1.2f * lineOfSight);
				RaycastHit2D hit = Physics2D.Linecast(boxMax, boxMax + 1.2f * lineOfSight, 1 << LayerMask.NameToLayer("ground"));
				if(hit){
					state = "idle";
					rigidbody2D.velocity = new Vector2(0f, 0f);
					ani.SetBool("Walk", false);
					// On the landing step, air control and attack are skipped.
					break;
				}

				
				
				if(Input.GetKey(KeyCode.A))
				{
					rigidbody2D.AddForce(new Vector2(-7f, 0f));

				}
				if(Input.GetKey(KeyCode.D))
				{
					rigidbody2D.AddForce(new Vector2(7f, 0f));
				}
				// An air attack enters jumpATK, which keeps checking for ground, so landing
				// mid-attack still ends in idle.
				if(Input.GetKeyDown(KeyCode.E) || atkDown)
				{
					ani.SetBool("ToATK", true);
					
					state = "jumpATK";
					
					if(shoot > 0)
					{
						
						GameObject shot = Instantiate(shootPrefab) as GameObject;
						
						float shootPosx;
						float shootVelx;
						float shootScalex;
						if(left == true)
						{
							shootPosx = transform.position.x - 0.5f;
							shootVelx = -20.0f;
							shootScalex = -1.0f;
						}
						else
						{
							shootPosx = transform.position.x + 0.5f;
							shootVelx = 20.0f;
							shootScalex = 1.0f;
						}
						
						
						shot.transform.localScale = new Vector3(shootScalex, 1f, 1f);
						shot.transform.position = new Vector3(shootPosx, transform.position.y, 0f);
						shot.rigidbody2D.velocity = new Vector2(shootVelx, 0f);
						
						shot.transform.parent = shootPoolObj.transform;
						
						shoot--;
					}
				}
			break;
			
			
			case("walk"):
			{
				if(Input.GetKey(KeyCode.W))
				{
					rigidbody2D.AddForce(new Vector2(0, 350));
					
					state = "jump";
					
					ani.SetBool("Walk", true);
				}
				else if(Input.GetKey(KeyCode.A))
				{
					transform.position += new Vector3(-5 * Time.fixedDeltaTime, 0, 0);
					
					transform.localScale = new Vector3(-0.5f, 0.5f, 1.0f);
					
					left = true;
				}
				else if(Input.GetKey(KeyCode.D))
				{
					transform.position += new Vector3(5 * Time.fixedDeltaTime, 0, 0);
					
					transform.localScale = new Vector3(0.5f, 0.5f, 1.0f);
					
					left = false;
				}
				else if(Input.GetKey(KeyCode.E))
				{
					ani.SetBool("ToATK", true);
					
					state = "atk";
				}
				else
				{
					state = "idle";
					
					ani.SetBool("ToATK", false);
					
					ani.SetBool("Walk", false);
				}
			}
			break;
		
			case ("atk"):
				// The attack ends once base-layer animator transition starts; velocity is zeroed
				// so no drift carries over.
				if(ani.IsInTransition(0))
				{
					ani.SetBool("ToATK", false);
					
					state = "idle";
					
					
					rigidbody2D.velocity = new Vector2(0f, 0f);
				}
			break;
			
			
			
			
			case ("jumpATK"):
				// Returning to jump does not leave the branch: the ground check below still runs
				// in this step.
				if(ani.IsInTransition(0))
				{
					ani.SetBool("ToATK", false);
					
					state = "jump";
				}
				
				
				// ground?
				Vector2 boxMax2 = rigidbody2D.collider2D.bounds.max;
				Vector2 boxMin2 = rigidbody2D.collider2D.bounds.min;
				Vector2 lineOfSight2 = boxMin2 - boxMax2;
				RaycastHit2D hit2 = Physics2D.Linecast(boxMax2, boxMax2 + 1.2f * lineOfSight2, 1 << LayerMask.NameToLayer("ground"));
				if(hit2){
					state = "idle";
					rigidbody2D.velocity = new Vector2(0f, 0f);
					ani.SetBool("Walk", false);
					break;
				}
			
			
				if(Input.GetKey(KeyCode.A))
				{
					rigidbody2D.AddForce(new Vector2(-5f, 0f));

				}
				if(Input.GetKey(KeyCode.D))
				{
					rigidbody2D.AddForce(new Vector2(5f, 0f));
				}
			break;
			
			
			
			default:
			break;
		}
		// A latched press that the current state did not use is dropped here, not carried to later
		// steps.
		atkDown = false;
		
		
		
		
		
		// calc block position
		Vector3 heroPos = transform.position;
		Vector3 posVec = heroPos - tileOrigin;
		// Tile coordinates: x and y are divided by 4, with y negated. Hero at (7,-4.5) gives
		// posVec (9,-8) and tilePos (2.25,2).
		Vector3 tilePos = new Vector3(posVec.x/4f, posVec.y/-4f, 0);
		// to block
		SlideBlocks sb = blockMgr.GetComponent<SlideBlocks>();
		// valid? Not while a swap moves the tiles: blocks holds the old layout until it ends.
		if(sb.moveQueueSize == 0 && tilePos.x>0 && tilePos.x<6 && tilePos.y>0 && tilePos.y<6)
		{
			Debug.Log("pos: " + heroPos.ToString());
			Debug.Log("posVec :" + posVec.ToString());
			// Both values are positive here, so the cast floors them; in the example posx=2 and
			// posy=2.
			int posx = (int)tilePos.x;
			int posy = (int)tilePos.y;
			Debug.Log(posx.ToString()+ " " + posy.ToString());
			// Row-major, six blocks per row: the example picks index 2*6+2 = 14.
			GameObject heroBlock = sb.blocks[posy*6 + posx];
			
			// Parenting makes the hero ride along when its block slides; it is redone on every
			// valid step.
			transform.parent = heroBlock.transform;
		}
		
		
		// hp text
		TextMesh tm = hpText.GetComponent<TextMesh>();
		// All four HUD texts are rewritten on every physics step.
		tm.text = curHp.ToString();
		
		// pow text
		tm = powText.GetComponent<TextMesh>();
		tm.text = pow.ToString();
		
		// spark text
		tm = sparkText.GetComponent<TextMesh>();
		tm.text = shoot.ToString();
		
		// kill text
		tm = killText.GetComponent<TextMesh>();
		tm.text = kills.ToString();
		
		
		
	}
	
	
	
	
	
	// Collision
	// ///////////////////
	void OnTriggerEnter2D(Collider2D other)
	{
		
		// fall
		if(other.gameObject.name == "resetPnt")
			resetTiles();
		
		
		// collected item
		if(other.gameObject.layer == LayerMask.NameToLayer("powerup"))
		{
			// The pickup's values are added to the hero's stats, and the pickup is deactivated
			// rather than destroyed.
			pickupCtrl pc = other.gameObject.GetComponent<pickupCtrl>();
			
			curHp += pc.hp;
			pow += pc.pow;
			shoot += pc.spark;
			
	
			other.gameObject.SetActive(false);
			
		}
		
		
		// hit enemy
		if(other.gameObject.layer == LayerMask.NameToLayer("enemy"))
		{
			enemyCtrl ec = other.gameObject.GetComponent<enemyCtrl>();
			
			// Each entry into an enemy trigger costs one hp; at zero or below, the game resets.
			curHp -= 1;
			if(curHp <= 0)
				resetGame();
		}
		
		
	}
	
	
	// experimental restart
	void resetGame()
	{
		// Only hp is restored; pow, shots and kills keep their values.
		curHp = maxHp;
		resetTiles();
	}
	
	// experimental reset
	void resetTiles()
	{
		// Detaches the hero from its block, re-parenting it to the object named Prototype, before
		// the tiles reset, so it does not move with them.
		transform.parent = GameObject.Find("Prototype").transform;
		
		SlideBlocks sb = blockMgr.GetComponent<SlideBlocks>();
		// SendMessage invokes a method named resetTiles on the block manager object's components.
		sb.SendMessage("resetTiles");
	}
	
	
}
