/*
 * Adds input-driven movement and jumping on top of BasicCharacter3D. Move, MoveTo, Jump, StopJump,
 * Crouch and StopCrouch only record requests. FixedUpdate consumes them in order: it damps upward
 * drift when sticking to ground, moves horizontally with MovePosition, and resolves jumps using
 * the allowance timer and air jumps. It then updates crouch, clears the move and crouch requests,
 * and runs the base ground and ceiling probes last. Each step therefore acts on contact results
 * from the previous step.
 */
using UnityEngine;

namespace Characters.Base
{
    public class Character3D : BasicCharacter3D, ICharacter
    {
        [Header("Movement")]
        public float moveMultiplierWalk = 2.0f;
        public float moveMultiplierCrouch = 1.0f;
        public float moveAmountMin = 1.0f;
        float moveAmountMax;
        public float moveAmountLag = 0.1f;
        private float moveMultiplier;

        [Header("Jumping")]
        public float jumpForce = 1500.0f;
        public float jumpAllowanceInterval = 0.15f;

        private bool jumpInput;
        private bool fallInput;
        private bool jumpingState;

        private bool crouchInput;

        private Vector3 moveVector = Vector3.zero;
        private Vector3 upVector = Vector3.up;

        public bool stickToGround;
        public int maxAirJumps;
        /// <summary>
        /// Air jumps left; refilled whenever the character is grounded and not rising.
        /// </summary>
        int airJumps;
        public bool jumpBySurfaceNormal;
        /// <summary>
        /// Time left after leaving the ground during which a jump still counts as a ground jump.
        /// </summary>
        float jumpAllowanceTimer;

        public Vector3 Velocity
        {
            get
            {
                return Body.velocity;
            }
        }

        public float Gravity
        {
            get
            {
                return gravity;
            }
            set
            {
                gravity = value;
            }
        }

        // Use this for initialization
        protected override void Start()
        {
            base.Start();

            moveMultiplier = moveMultiplierWalk;
            airJumps = maxAirJumps;
            moveAmountMax = moveAmountMin;
        }

        protected override void FixedUpdate()
        {
            float deltaTime = Time.fixedDeltaTime;

            if (stickToGround && !jumpInput)
            {
                if (OnGround || jumpAllowanceTimer > 0.0f)
                {
                    if (Vector3.Dot(Velocity, upVector) > 0.0f)
                    {
                        // Removes 25% of upward speed per step while grounded or within the
                        // allowance and not jumping. This keeps slopes from lifting the character.
                        Body.velocity -= upVector * Vector3.Dot(Velocity, upVector) * 0.25f;
                    }
                }
            }

            MoveProcessing(deltaTime);
            JumpProcessing(deltaTime);

            // Needs a request this step and ground contact. Because the request is cleared right
            // after, Crouch must be called every step to hold the crouch, and the setter may still
            // refuse to stand.
            Crouching = crouchInput && OnGround;

            moveMultiplier = Crouching ? moveMultiplierCrouch : moveMultiplierWalk;
            crouchInput = false;

            moveVector = Vector3.zero;

            base.FixedUpdate();
        }

        void MoveProcessing(float deltaTime)
        {
            if (moveVector.x > 0.0f)
            {
                // Limits the scaled step so the character stays within x of -10.5 to 10.5.
                // Example: at x = 10 with a request of 1 and multiplier 2, min(2, 0.5) / 2 = 0.25,
                // and the final step of 0.25 × 2 lands exactly on 10.5.
                moveVector.x = Mathf.Min(moveVector.x * moveMultiplier, 10.5f - transform.position.x) / (moveMultiplier);
            }
            else
            {
                moveVector.x = Mathf.Max(moveVector.x * moveMultiplier, -10.5f - transform.position.x) / (moveMultiplier);
            }

            // The cap eases toward the larger of moveAmountMin and the current request. Example: a
            // cap of 1, a request of 5 and a lag of 0.1 give a new cap of 1.4, so the move is
            // limited to 1.4.
            moveAmountMax = Mathf.Lerp(moveAmountMax, Mathf.Max(moveAmountMin, Mathf.Abs(moveVector.x)), moveAmountLag);
            moveVector.x = Mathf.Sign(moveVector.x) * Mathf.Min(moveAmountMax, Mathf.Abs(moveVector.x));

            float moveAmount = moveVector.magnitude;
            if (moveAmount > float.Epsilon)
            {
                // min(0, dot) is never positive, so the factor is at least 1. A move against the
                // ground normal is lengthened. Example: a dot of -0.5 scales the step by 1.5.
                Body.MovePosition(Body.position + moveVector * moveMultiplier * (1.0f - Mathf.Min(0.0f, Vector3.Dot(GroundNormal, moveVector))));
            }

            // Zeroes horizontal velocity so only MovePosition moves the character sideways, while
            // vertical velocity is kept.
            Vector3 nonUpComponent = Vector3.forward * Vector3.Dot(Velocity, Vector3.forward) + Vector3.right * Vector3.Dot(Velocity, Vector3.right);
            Body.velocity -= nonUpComponent;
        }

        #region Jumping
        void JumpProcessing(float deltaTime)
        {
            // Refilled while grounded and not jumping; otherwise it counts down and may end
            // slightly below zero.
            if (OnGround && !jumpingState)
                jumpAllowanceTimer = jumpAllowanceInterval;
            else if (jumpAllowanceTimer >= 0.0f)
                jumpAllowanceTimer -= deltaTime;

            float verticalVelocity = Vector3.Dot(Velocity, upVector);

            if (OnGround && verticalVelocity <= 0.1f)
                jumpingState = false;

            // Конец прыжка при отпускании клавиши прыжка, чтоб можно было делать всякие маневры.
            if (fallInput && verticalVelocity > 0.0f && jumpingState)
            {
                // Cuts 20 × dt of the upward speed once. Example: a dt of 0.02 removes 40%.
                Body.velocity -= upVector * verticalVelocity * 20.0f * deltaTime;
                jumpingState = false;
            }

            if (OnGround || verticalVelocity < 0.0f)
                fallInput = false;

            // Пополнение воздушных прыжков
            if (OnGround && verticalVelocity < 0.01f)
                airJumps = maxAirJumps;

            // A refused request stays pending through jumpInput = !goodToGo, as does one blocked
            // by a ceiling. A press made just before landing therefore fires on touchdown.
            if (jumpInput && !CeilingAbove)
            {
                bool goodToGo = false;

                if (OnGround || jumpAllowanceTimer > 0.0f)
                {
                    goodToGo = true;
                }
                else if (airJumps > 0)
                {
                    goodToGo = true;
                    airJumps--;
                }

                if (goodToGo)
                {
                    if(verticalVelocity > 0.01f && maxAirJumps == 0)
                        Debug.LogWarning("Character made a second jump. Jump allowance timer: " + jumpAllowanceTimer);

                    Crouching = false;

                    jumpAllowanceTimer = 0.0f;

                    // Изменение скорости в соответствии с поверхностью под ногами
                    Body.velocity -= upVector * Mathf.Max(0.0f, verticalVelocity);

                    if (jumpBySurfaceNormal)
                        Body.AddForce(GroundNormal * jumpForce);
                    else
                        Body.AddForce(upVector * jumpForce);

                    jumpingState = true;
                    fallInput = false;
                }

                jumpInput = !goodToGo;
            }
        }
        #endregion

        public void Move(Vector3 moveVector)
        {
            this.moveVector = moveVector;
        }

        /// <summary>
        /// Only x and z of the target are used, so the character keeps its height.
        /// </summary>
        public void MoveTo(Vector3 pos)
        {
            this.moveVector = new Vector3(pos.x, Body.position.y, pos.z) - Body.position;
        }

        public void Jump()
        {
            jumpInput = true;
        }

        public void StopJump()
        {
            jumpInput = false;
            // Marks an early release so the next step can cut the rise.
            fallInput = true;
        }

        public void Crouch()
        {
            crouchInput = true;
        }

        public void StopCrouch()
        {
            crouchInput = false;
        }
    }
}
