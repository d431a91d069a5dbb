/*
 * Abstract component hook that decides whether a player gains a level.
 */
using UnityEngine;

public abstract class PlayerLevelDelegate : MonoBehaviour
{
	public abstract bool ShouldLevelUp(PlayerActionManager player, int currentLevel, int currentMaxLevel);
}
