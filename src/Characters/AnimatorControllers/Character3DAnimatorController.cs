/*
 * Feeds a character's motion into an Animator each frame. It smooths a horizontal speed value and
 * the body's vertical velocity. It writes them as normalized floats along with the grounded flag.
 * It also writes a walk speed multiplier scaled by how far the parent moved along x.
 * CharacterSwitcher fills the fields when it builds visuals.
 */
using UnityEngine;
using Characters.Base;

namespace Characters.AnimatorControllers
{
    public class Character3DAnimatorController : MonoBehaviour
    {
        public Animator animator;
        public BasicCharacter3D character;

        // ID кэширование строк, чтобы экономить в последующих вызовах SetFloat и SetBool
        private readonly int anim_HorizontalSpeed = Animator.StringToHash("HorizontalSpeed");
        private readonly int anim_VerticalSpeed = Animator.StringToHash("VerticalSpeed");
        private readonly int anim_OnGround = Animator.StringToHash("OnGround");
        private readonly int anim_AnimSpeedMultiplier_Walk = Animator.StringToHash("AnimSpeedMultiplier_Walk");

        public float animSpeedMultiplier_Walk = 1.0f;

        private float horizontalVelocitySmoothing;
        private float verticalVelocitySmoothing;

        private Vector3 lastPos;

        // Use this for initialization
        private void Start()
        {

        }

        // Update is called once per frame
        private void Update()
        {
            float deltaTime = Time.deltaTime;
            float horizontalSpeedLimit = 10.0f;
            float verticalSpeedLimit = 10.0f;

            float realHorizontalVelocity = 10.0f;
            // Uses the body's vertical velocity when a character and body exist, otherwise 0.
            float realVerticalVelocity = character != null && character.Body != null ? character.Body.velocity.y : 0.0f;

            // Moves a fraction rate times dt of the remaining gap each frame. Example: a rate of
            // 10 with dt 0.02 closes 20% of the gap.
            horizontalVelocitySmoothing += verticalSpeedLimit * (realHorizontalVelocity - horizontalVelocitySmoothing) * deltaTime;

            // The value rises instantly and only falls smoothly. Example: with the input fixed at
            // 10, it reaches 10 on the first frame, and the parameter below becomes 10 / 10 = 1.
            if (realHorizontalVelocity > horizontalVelocitySmoothing)
                horizontalVelocitySmoothing = realHorizontalVelocity;

            verticalVelocitySmoothing += verticalSpeedLimit * (realVerticalVelocity - verticalVelocitySmoothing) * deltaTime;

            // ===================================
            //              Animator
            // ===================================

            animator.SetFloat(anim_HorizontalSpeed, horizontalVelocitySmoothing / horizontalSpeedLimit);
            
            // Upward speed of 4 units per second maps to 1, and any downward speed clamps to 0.
            animator.SetFloat(anim_VerticalSpeed, Mathf.Clamp01(verticalVelocitySmoothing * 0.25f));

            // Reports grounded when no character is assigned.
            animator.SetBool(anim_OnGround, character != null ? character.OnGround : true);

            // Adds 0.05 per unit of x travel. Example: moving 2 units gives 0.1, so the walk
            // multiplier is scaled by 1.1. Abs below makes direction irrelevant.
            float movementSpeedMultiplier = 0.05f * (transform.parent.position.x - lastPos.x);
            animator.SetFloat(anim_AnimSpeedMultiplier_Walk, animSpeedMultiplier_Walk * (1.0f + Mathf.Abs(movementSpeedMultiplier)));

            lastPos = transform.position;
        }
    }
}
