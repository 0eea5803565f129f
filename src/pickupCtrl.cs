using UnityEngine;

public class pickupCtrl : MonoBehaviour {
	
	
	
	/// <summary>
	/// Amounts added to the hero's hp, pow and shoot on pickup.
	/// </summary>
	public int hp;
	public int pow;
	public int spark;
	
	
	
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
