/*
 * Tracks an integer health pool, filled to maxHealth in Start. It raises OnHit, OnDeath or
 * OnHealthRestore as Damage and RestoreFullHealth change it.
 */
using UnityEngine;
using TelneRen.Extensions;
using System;

public class Killable : MonoBehaviour
{
    public int maxHealth;

    public EventHandler<DamageArgs> OnHit;
    public EventHandler<DamageArgs> OnDeath;
    public EventHandler OnHealthRestore;

    public class DamageArgs : EventArgs
    {
        public readonly int damage;
        public readonly Damager damageSource;

        public DamageArgs(int newDamage, Damager newDamageSource)
        {
            damage = newDamage;
            damageSource = newDamageSource;
        }
    }

    private int currentHealth;

    public bool Dead
    {
        get
        {
            // A maxHealth of zero or less makes the object count as dead right after a restore.
            return currentHealth <= 0;
        }
    }

    private void Start()
    {
        RestoreFullHealth();
    }

    public void Damage(int damage, Damager source)
    {
        // A dead object takes no more damage, so OnDeath fires once.
        if (Dead)
        {
            return;
        }
        // Example: health 6 and damage 7 leave -1, which is clamped to 0. OnDeath then reports the
        // 7 requested, not the 6 actually removed.
        currentHealth -= damage;

        if (currentHealth <= 0)
        {
            currentHealth = 0;
            OnDeath.SafeInvoke(this, new DamageArgs(damage, source));
        }
        else
        {
            OnHit.SafeInvoke(this, new DamageArgs(damage, source));
        }
    }

    public void RestoreFullHealth()
    {
        currentHealth = maxHealth;

        OnHealthRestore.SafeInvoke(this, EventArgs.Empty);
    }
}
