/*
 * Tracks an object's integer health and reacts when it changes. Lowering Health goes through
 * OnDamage, which subtracts and spawns damage effects. If health then reaches zero or below,
 * OnDeath spawns death effects and deactivates or destroys the object. Raising Health, or setting
 * the same value, routes to OnHeal. Damage is dropped while a timed invincibility window is open.
 * Overrides of the virtual hooks must keep OnDamage subtracting, because the setter checks for
 * death right after calling it.
 */
using System.Collections;
using UnityEngine;

namespace Damage
{
    public class BasicDamageable : MonoBehaviour, IDamageable
    {
        public int maxHealth = 1;
        public bool disableOnDeath;
    
        public GameObject [] spawnThisOnDeath  = new GameObject[0];
        public GameObject [] spawnThisOnDamage = new GameObject[0];

        protected GameObject lastDamageSource;
        bool isInvincible;

        /// <summary>
        /// Stays 0 until Start copies maxHealth in, so changes made before Start are measured from
        /// 0.
        /// </summary>
        int _health;
        public int Health
        {
            get => _health;
            set
            {
                // The setter turns an absolute value into a delta. With health 3, setting 1 calls
                // OnDamage(2), setting 5 calls OnHeal(2), and setting 3 calls OnHeal(0).
                if (value < _health)
                {
                    if (!isInvincible)
                    {
                        OnDamage(_health - value);
                        if (_health <= 0)
                        {
                            OnDeath();
                        }
                    }
                }
                else
                {
                    OnHeal(value - _health);
                }
            }
        }
        public GameObject LastDamageSource { get => lastDamageSource; set => lastDamageSource = value; }

        public void SetDamageSource(GameObject damageSource)
        {
            lastDamageSource = damageSource;
        }

        protected virtual void Start()
        {
            _health = maxHealth;
        }

        protected virtual void OnDamage(int damageAmount)
        {
            _health -= damageAmount;

            if (spawnThisOnDamage != null)
            {
                for (int i = 0; i < spawnThisOnDamage.Length; i++)
                {
                    Instantiate(spawnThisOnDamage[i], transform.position, transform.rotation);
                }
            }
        }

        protected virtual void OnHeal(int healAmount)
        {
            _health += healAmount;
        }

        protected virtual void OnDeath()
        {
            if (spawnThisOnDeath != null)
            {
                for (int i = 0; i < spawnThisOnDeath.Length; i++)
                {
                    Instantiate(spawnThisOnDeath[i], transform.position, transform.rotation);
                }
            }

            if (disableOnDeath)
            {
                gameObject.SetActive(false);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        public void GiveInvincibility(float duration)
        {
            // A second call while already invincible starts another coroutine, and whichever
            // finishes first clears the flag.
            isInvincible = true;
            StartCoroutine(InvincibilityCoroutine(duration));
        }

        private IEnumerator InvincibilityCoroutine(float duration)
        {
            yield return new WaitForSeconds(duration);
            isInvincible = false;
        }
    }
}
