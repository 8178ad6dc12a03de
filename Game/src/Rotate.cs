/*
 * Spins the object every frame, treating axis as degrees per second.
 */
using UnityEngine;

public class Rotate : MonoBehaviour
{
	public Vector3 axis;
	
	void Update()
	{
		transform.Rotate(axis * Time.deltaTime);
	}
}
