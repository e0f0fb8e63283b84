/*
 * Declares DamageInfo, a serializable record of one hit, and HealthSystem, an abstract component
 * base whose subclasses supply TakeDamage and Die.
 */
using System;
using UnityEngine;

[Serializable]
public class DamageInfo {
	public string AttackerId;
	public int DamageAmount;
	public bool DropLoot;

	public WeaponId WeaponId;

	public Vector3 DamageFromPosition;
	public float DamageRadius;

	/// <summary>
	/// Each constructor fills one identifier; the other one, DamageFromPosition and DamageRadius
	/// keep their defaults until set.
	/// </summary>
	public DamageInfo(int amount, bool dropLoot, string id) {
		AttackerId = id;
		DamageAmount = amount;
		DropLoot = dropLoot;
	}
	public DamageInfo(int amount, bool dropLoot, WeaponId id) {
		WeaponId = id;
		DamageAmount = amount;
		DropLoot = dropLoot;
	}
}

public abstract class HealthSystem : MonoBehaviour {
	public int CurrentHealth = 1;
	public int MaxHealth = 1;

	public abstract void TakeDamage(DamageInfo dmgInfo);
	public abstract void Die(DamageInfo dmgInfo);
}
