/*
 * Turns screen drags into sideways movement for a damageable player and links damage, death,
 * pickups and wins to the game controller. While Active, Update reads the mouse in the editor or
 * the first touch on devices. It converts the horizontal drag since the touch began into a move
 * for the ICharacter. When not touching, it steers toward the nearest transform in lines instead.
 * OnDamage runs onDamageInvoke, which CharacterSwitcher sets for extra lives. Jump changes the
 * character's gravity to fit a given height and duration.
 */
using Characters.Base;
using Damage;
using System;
using UnityEngine;

namespace Characters.Controllers
{
    [RequireComponent(typeof(ICharacter))]
    [RequireComponent(typeof(Rigidbody))]
    public class PlayerController : BasicDamageable
    {
        public string characterName;
        private ICharacter character;
        private Rigidbody body;

        [Header("Sounds")]
        public AudioClip deathSoundHit;
        public AudioClip deathSoundSplat;

        public bool Touching
        {
            get;
            private set;
        }

        /// <summary>
        /// Gates all input handling. CharacterContainer clears it on the controllers it finds.
        /// </summary>
        public bool Active { get; set; } = true;

        [Header("Lines")]
        public Transform[] lines = new Transform[0];
        public float playFieldWidth = 30.0f;

        private Vector2 touchStart = Vector2.zero;
        private Vector2 touchCurrent = Vector2.zero;

        [Range(0.0f, 1.0f)]
        public float moveLagAmount = 1.0f;
        private float moveValue;
        private float transformPositionStartX;
        public float warpY = -20.0f;
        private float warpX;
        private float lastMoveValue;

        public OnDamageInvoke onDamageInvoke;
        public delegate void OnDamageInvoke();

        protected override void Start()
        {
            base.Start();

            character = (ICharacter)GetComponent(typeof(ICharacter));
            body = GetComponent<Rigidbody>();

            // Turns multitouch off in Unity's input settings.
            Input.multiTouchEnabled = false;

            // Publishes warpY as the global shader value _WarpY.
            Shader.SetGlobalFloat("_WarpY", warpY);
        }

        private void Update()
        {
            if (Active)
            {
                if (Application.isEditor)
                {
                    if (Input.GetMouseButtonDown(0))
                    {
                        Touching = true;
                        touchStart = Input.mousePosition;
                        touchCurrent = Input.mousePosition;
                        // Records x at the start of the touch, so the drag maps to displacement
                        // from this point.
                        transformPositionStartX = transform.position.x;
                    }

                    if (Input.GetMouseButton(0))
                    {
                        touchCurrent = Input.mousePosition;
                    }

                    if (Input.GetMouseButtonUp(0))
                    {
                        Touching = false;
                        touchStart = Input.mousePosition;
                        touchCurrent = Input.mousePosition;
                        transformPositionStartX = transform.position.x;
                    }
                }
                else
                {
                    if (Input.touchCount > 0)
                    {
                        Touch theTouch = Input.GetTouch(0);

                        switch (theTouch.phase)
                        {
                            case TouchPhase.Began:
                                Touching = true;
                                touchStart = theTouch.position;
                                touchCurrent = theTouch.position;
                                transformPositionStartX = transform.position.x;
                                break;
                            case TouchPhase.Moved:
                                touchCurrent = theTouch.position;
                                break;
                            case TouchPhase.Stationary:
                                touchCurrent = theTouch.position;
                                break;
                            case TouchPhase.Ended:
                                Touching = false;
                                touchStart = theTouch.position;
                                touchCurrent = theTouch.position;
                                transformPositionStartX = transform.position.x;
                                break;
                            case TouchPhase.Canceled:
                                Touching = false;
                                touchStart = theTouch.position;
                                touchCurrent = theTouch.position;
                                transformPositionStartX = transform.position.x;
                                break;
                        }
                    }
                }

                // The drag as a fraction of screen width, times 2 × playFieldWidth, minus the
                // distance already covered. Example: a 250 px drag on a 1000 px screen with a
                // field of 30 gives 15. If the player has already moved 5, the remaining move is
                // 10.
                moveValue = (touchCurrent.x - touchStart.x) / Screen.width * 2.0f * playFieldWidth - (transform.position.x - transformPositionStartX);

                lastMoveValue = moveValue;
                // lastMoveValue keeps the unscaled value. A lag of 1 cancels the drag move
                // entirely, and 0 passes it through fully.
                moveValue *= 1.0f - moveLagAmount;

                // Move overwrites the pending request, so when not touching, the lane move below
                // replaces this one.
                character.Move(new Vector3(moveValue, 0.0f, 0.0f));

                if (!Touching)
                {
                    MoveToNearestLine();
                }

                if (transform.position.y < 0.0f)
                {
                    // Keeps the player from going below y = 0.
                    transform.position = new Vector3(transform.position.x, 0.0f, transform.position.z);
                }
            }
        }
        
        public void MoveToNearestLine()
        {
            int closestLine = FindClosestSpawnLineId(transform.position.x);
            // Each call steps toward the lane by at most 0.5.
            character.Move(Vector3.right * Mathf.Clamp(lines[closestLine].position.x - transform.position.x, -0.5f, 0.5f));
        }

        private int FindClosestSpawnLineId(float x)
        {
            // An empty lines array makes this index throw. Ties go to the lower index because the
            // comparison is strict.
            float difference = Mathf.Abs(x - lines[0].position.x);
            int index = 0;

            for (int i = 1; i < lines.Length; i++)
            {
                float newDiff = Mathf.Abs(x - lines[i].transform.position.x);

                if (newDiff < difference)
                {
                    difference = newDiff;
                    index = i;
                }
            }

            return index;
        }


        #region Health
        protected override void OnDeath()
        {
            base.OnDeath();

            GameControllerSingletone.Instance.EndGame(true);

            if (deathSoundHit != null)
            {
                SoundsQueue.Instance.Play(deathSoundHit, true);
            }
        }

        protected override void OnDamage(int damageAmount)
        {
            base.OnDamage(damageAmount);

            // Runs after the base damage handling.
            if (onDamageInvoke != null)
                onDamageInvoke();
        }
        #endregion

        public void OnPickup()
        {
            GameControllerSingletone.Instance.CoinPickedUp();
            Debug.Log("Pickups amount: " + GameControllerSingletone.Instance.CoinsGained);
        }

        public void WinTheGame()
        {
            GameControllerSingletone.Instance.EndGame(false);
        }

        #region Character3D
        public void Jump(float height, float duration)
        {
            // With time to peak d/2, gravity is g = 8h/d² and launch speed is v = 4h/d. Example: h
            // = 10 and d = 1 give g = 80 and v = 40, and the peak is v²/(2g) = 1600/160 = 10.
            float gravity = 8.0f * height / (duration * duration);
            float velocityUp = 0.5f * gravity * duration;

            character.Gravity = gravity;
            // Replaces the whole velocity, including its horizontal part.
            body.velocity = Vector3.up * velocityUp;
        }
        #endregion
    }
}
