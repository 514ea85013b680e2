using UnityEngine;

namespace Damage
{
    /// <summary>
    /// Something that takes damage: its health and the object that damaged it last.
    /// </summary>
    public interface IDamageable
    {
        int Health { get; set; }

        GameObject LastDamageSource { get; set; }
    }
}
