/*
 * Bit-flag helpers for TroopAttributes, with preset combinations for generic troops and for
 * attributes generic troops may not have.
 */
using UnityEngine;

public class TroopAttributesUtils
{
	public const TroopAttributes GenericAttributes = TroopAttributes.Ground | TroopAttributes.Crawler | TroopAttributes.Flying | TroopAttributes.Shooting | TroopAttributes.Teleport;
	public const TroopAttributes AllAttributes = TroopAttributes.Ground | TroopAttributes.Crawler | TroopAttributes.Flying | TroopAttributes.Shooting | TroopAttributes.Boss | TroopAttributes.Teleport | TroopAttributes.Companion | TroopAttributes.Trap | TroopAttributes.TopDown;
	public const TroopAttributes None = 0;
	public const TroopAttributes GenericForbidden = TroopAttributes.Boss | TroopAttributes.Companion | TroopAttributes.Trap;

	public TroopAttributesUtils()
	{
	}

	public static TroopAttributes GetComplimentary(TroopAttributes attributes)
	{
		// Flips every bit, including bits that match no defined attribute.
		return (TroopAttributes) ~attributes;
	}

	public static bool AreEqual(TroopAttributes a, TroopAttributes b)
	{
		return a == b;
	}

	public static bool Contains(TroopAttributes a, TroopAttributes b)
	{
		// True only when all bits of b are in a, so Contains(Ground | Flying, Ground) is true
		// while Contains(Ground, Ground | Flying) is false.
		return (a & b) == b;
	}

	public static bool ContainsAny(TroopAttributes a, TroopAttributes b)
	{
		// An empty b counts as a match; otherwise one shared bit is enough.
		return AreEqual(b, None) || (a & b) != 0;
	}
}
