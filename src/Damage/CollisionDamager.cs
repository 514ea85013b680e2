/*
 * Subtracts a fixed damage amount from any IDamageable on an object this one collides with,
 * recording this object as the damage source first.
 */
using UnityEngine;

namespace Damage
{
    public class CollisionDamager : MonoBehaviour
    {
        public int damageAmount = 1;

        void OnCollisionEnter(Collision collision)
        {
            var damageable = (IDamageable)collision.gameObject.GetComponent(typeof(IDamageable));
            if (damageable != null)
            {
                damageable.LastDamageSource = gameObject;
                damageable.Health -= damageAmount;
            }
        }
    }
}
