/*
 * Holds a steering agent and a neutral speed; its Start and Update are empty, so it applies
 * nothing per frame.
 */
using UnityEngine;

public class SpeedDamageModifier : WeaponDamagesModifier
{
	public SteeringAgent agent;
	public float neutralSpeed = 2f;

	private void Start()
	{
	}

	private void Update()
	{
	}
}
