/*
 * Enumerations classifying enemy troops: bit-flag attributes, faction, and a type list grouped by
 * faction, bosses, traps and top-down enemies, with negative values for players.
 */
using System;
using UnityEngine;

[Serializable]
[Flags]
public enum TroopAttributes
{
	/// <summary>
	/// Flags start at 1 &lt;&lt; 1, so value 1 is unused and no member is zero; Flying | Shooting
	/// is 8 | 16 = 24.
	/// </summary>
	Ground = 1 << 1,
	Crawler = 1 << 2,
	Flying = 1 << 3,
	Shooting = 1 << 4,
	Boss = 1 << 5,
	Teleport = 1 << 6,
	Companion = 1 << 7,
	Trap = 1 << 8,
	TopDown = 1 << 9
}

[Serializable]
public enum TroopFaction
{
	Infecteds,
	MadMax,
	Robots,
	Randoms,
	Last
}

/// <summary>
/// Values are positional: each faction block holds twelve slots (0 to 11, 12 to 23, 24 to 35), and
/// inserting a member renumbers every later one, so ints Unity already serialized would map to
/// other members.
/// </summary>
[Serializable]
public enum TroopType
{
	//INFECTEDS----------------------------------
	Z_Irradiated,
	Z_Skull_Head,
	Z_Dogbie,
	Z_Slug,
	Z_Bulldogbie,
	Z_Infected,
	Z_Ripper,
	Z_Batzombie,
	Z_Stringer,
	Z_10,
	Z_11,
	Z_12,
	//MAD_MAX------------------------------------
	MM1,
	MM2,
	MM3,
	MM4,
	MM5,
	MM6,
	MM7,
	MM8,
	MM9,
	MM10,
	MM_11,
	MM_12,
	//ROBOTS-------------------------------------
	R1,
	R2,
	R3,
	R4,
	R5,
	R6,
	R7,
	R8,
	R9,
	R10,
	R11,
	R12,
	//RANDOM-------------------------------------
	R_Politician,
	R_Babogun,
	R_Babonaked,
	R_Bunnycell,
	R_Sparked,
	R_CircularSaw,
	R_Slug,
	R_SlugExplosive,
	R_FleaSlug,
	R_Laser,
	R_PsychoSurgeon,
	R_LivingCorpse,
	R_R2,
	R_R3,
	R_R4,
	R_R5,
	R_R6,
	R_R7,
	R_R8,
	R_R9,
	R_R10,
	//BOSSES--------------------------------------
	Boss_Tommy_Tamer,
	Boss_Bloody_Bob,
	Boss_Filthy_Fuhrer,
	Boss_MMBoss1,
	Boss_MMBoss2,
	Boss_MMBoss3,
	Boss_RBoss1,
	Boss_RBoss2,
	Boss_RBoss3,
	Boss_FinalBoss,
	Boss_ViciousVolt,
	//TRAPS---------------------------------------
	Trap_Smasha,
	Trap_Electric_Smasha,
	Trap_Electric_Trap,
	Trap_Laser_Trap,
	Trap_RailingsTurret,
	Trap_T1,
	Trap_T2,
	Trap_T3,
	Trap_T4,
	Trap_T5,
	Trap_T6,
	Trap_T7,
	Trap_T8,
	Trap_T9,
	Trap_T10,

	//TOP DOWN ENEMIES --------------------------
	TD_Infected,
	TD_InfectedDouble,
	TD_Ripper,
	TD_Fetus,
	TD_Z_1,

	TD_Maddie,
	TD_MaddieDouble,
	TD_MM_Big,
	TD_MM_Hive,
	TD_MM_1,

	TD_Robot,
	TD_RobotDouble,
	TD_R_Big,
	TD_R_Hive,
	TD_R_1,

	TD_Turret,
	TD_OrbitalCannon,
	TD_RadiactiveGround,
	TD_FinalBoss,

	/// <summary>
	/// Equals Trap_T10 (82), the last value before the TD_ members, which run 83 to 101.
	/// </summary>
	LastSideView = Trap_T10,
	
	Player_1 = -1,
	Player_2 = -2,
	Player_3 =-3,
	Player_4 = -4,

	//NONE AND LAST ON ENUM--------------------- 
	None = Player_3,
	/// <summary>
	/// None and Last both take Player_3's value, -3.
	/// </summary>
	Last = Player_3,
}
