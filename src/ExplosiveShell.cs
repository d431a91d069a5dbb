/*
 * Empty component: Start and Update do nothing.
 */
using UnityEngine;

public class ExplosiveShell : MonoBehaviour {

	void Start () {
	
	}
	
	void Update () {
	
	}
}
