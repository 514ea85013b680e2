using UnityEngine;

namespace Characters.Base
{
    /// <summary>
    /// A character that a controller can drive: it moves by a vector and has its own gravity.
    /// </summary>
    public interface ICharacter
    {
        float Gravity { get; set; }

        void Move(Vector3 moveVector);
    }
}
