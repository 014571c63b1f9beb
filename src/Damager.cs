/*
 * Deals the fixed damage amount to any Killable on a collider entering this trigger, passing
 * itself along.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class Damager : MonoBehaviour {
    public int damage;

    Killable _tempKillable;

    void OnTriggerEnter(Collider other)
    {
        _tempKillable = other.GetComponent<Killable>();

        if(_tempKillable != null)
        {
            _tempKillable.Damage(damage, this);
        }
    }
}
