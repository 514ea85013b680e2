/*
 * Physics base for a capsule character: each physics step it applies its own gravity force and
 * probes its surroundings. FixedUpdate first moves the object to a no-collide layer so the casts
 * skip its own colliders. It then casts down for ground contact and normal, casts up for a
 * ceiling, and restores the layer. Crouching swaps which of two capsule colliders is enabled and
 * refuses to stand while CeilingAbove is set. Subclasses override Start and FixedUpdate and call
 * the base versions.
 */
using UnityEngine;

namespace Characters.Base
{
    /// <summary>
    /// Базовый класс 3D персонажа.
    /// Поддерживает прыжки, движение, hit&run, shrink&run,
    /// определение коллизии с землей и потолком, гравитацию.
    /// </summary>
    [RequireComponent(typeof(Rigidbody))]
    [RequireComponent(typeof(CapsuleCollider))]
    public class BasicCharacter3D : MonoBehaviour
    {
        public LayerMask groundMask;
        public bool simplifiedOnGroundCheck;

        private Rigidbody _body;
        public Rigidbody Body
        {
            get
            {
                // Looked up once and cached.
                if (_body == null)
                {
                    _body = GetComponent<Rigidbody>();
                }
                return _body;
            }
        }

        public bool OnGround { get; private set; }
        public bool Landing { get; private set; }

        public Vector3 GroundNormal { get; private set; } = Vector3.up;
        public bool CeilingAbove { get; private set; }

        public CapsuleCollider standingHitbox;
        public CapsuleCollider crouchingHitbox;
        private bool _crouching;

        public Vector3 Size
        {
            get
            {
                return Crouching ? CrouchingSize : StandingSize;
            }
        }

        public Vector3 StandingSize
        {
            get
            {
                // Width and depth are the capsule diameter. Example: radius 0.5 and height 2 give
                // (1, 2, 1). The size is zero when the hitbox is unassigned.
                return standingHitbox != null ? new Vector3(standingHitbox.radius * 2.0f, standingHitbox.height, standingHitbox.radius * 2.0f) : Vector3.zero;
            }
        }

        public Vector3 CrouchingSize
        {
            get
            {
                return crouchingHitbox != null ? new Vector3(crouchingHitbox.radius * 2.0f, crouchingHitbox.height, crouchingHitbox.radius * 2.0f) : Vector3.zero;
            }
        }

        public bool Crouching
        {
            get
            {
                return _crouching;
            }
            set
            {
                // Предотвращает переключение из приседа в обычное состояния, если над персонажем
                // что-то есть.

                if (value || !CeilingAbove)
                {
                    _crouching = value;
                    standingHitbox.enabled = !value;
                    crouchingHitbox.enabled = value;
                }
            }
        }

        public string noCollideLayerName = "NoCollide";
        private int noCollideLayer;
        private float gravityScale;
        public bool checkForCeilingEnabled = true;

        // Use this for initialization
        protected virtual void Start()
        {
            // Создание слоя игнорируемого лучами коллизионной детекции
            noCollideLayer = LayerMask.NameToLayer(noCollideLayerName);

            standingHitbox.enabled = true;
            crouchingHitbox.enabled = false;
        }

        protected virtual void FixedUpdate()
        {
            // Force is mass times gravity, so the resulting acceleration equals gravity whatever
            // the mass.
            Body.AddForce(Vector3.down * Body.mass * gravity);
            
            // Скрываем все метода перед лучами, беря чтобы они не задели
            // коллайдеры персонажа. Возвращаем исходный вид по окончании обработки.
            HideForRaycasting(true); 

            // Probes use the standing size even while crouching.
            Vector3 size = StandingSize;

            // Инфа о поверхности

            #region OnGround
            if (simplifiedOnGroundCheck)
            {
                RaycastHit hit;
                // A single short line runs from 0.1 above the pivot to 0.025 below it. On a miss,
                // hit keeps its default zero normal, which the reset below replaces.
                OnGround = Physics.Linecast(transform.position + transform.up * 0.1f, transform.position - transform.up * 0.025f, out hit, groundMask);
                GroundNormal = hit.normal;
            }
            else
            {
                // Four points sit at plus or minus 20% of width and depth around the pivot.
                // Example: a width of 1 puts them 0.2 out.
                Vector3[] rayStarts = new Vector3[4];
                rayStarts[0] = transform.localToWorldMatrix.MultiplyPoint(new Vector3(size.x * 0.2f, 0.0f, size.z * 0.2f));
                rayStarts[1] = transform.localToWorldMatrix.MultiplyPoint(new Vector3(-size.x * 0.2f, 0.0f, size.z * 0.2f));
                rayStarts[2] = transform.localToWorldMatrix.MultiplyPoint(new Vector3(-size.x * 0.2f, 0.0f, -size.z * 0.2f));
                rayStarts[3] = transform.localToWorldMatrix.MultiplyPoint(new Vector3(size.x * 0.2f, 0.0f, -size.z * 0.2f));

                OnGround = false;
                GroundNormal = Vector3.zero;
                for (int i = 0; i < 4; i++)
                {
                    RaycastHit hit;

                    // Each line runs diagonally to the opposite point, (i + 2) % 4, from 0.1 above
                    // to 0.025 below. A hit on any of the four counts as grounded. Missed lines
                    // add zero normals, so the sum averages only the hits once it is normalized.
                    OnGround |= Physics.Linecast(rayStarts[i] + transform.up * 0.1f, rayStarts[(i + 2) % 4] - transform.up * 0.025f, out hit, groundMask);
                    GroundNormal += hit.normal;
                }

                GroundNormal = GroundNormal.normalized;
            }

            if (!OnGround)
            {
                // While airborne the normal resets to up, so movement and jumps that use it keep a
                // usable direction.
                GroundNormal = Vector3.up;
            }

            // True only on the first step grounded after being airborne. lastOnGround is updated
            // at the end of the step.
            Landing = OnGround && (OnGround != lastOnGround);
            #endregion

            // Проверка на препятствия над персонажем
            if (checkForCeilingEnabled)
            {
                // Example: width 1 and height 2 give a sphere of radius 0.4 starting 0.4 up and
                // travelling 1.2. It therefore sweeps up to the capsule top at 2.0.
                CeilingAbove = Physics.SphereCast(
                    new Ray(transform.position + transform.up * size.x * 0.4f, transform.up), 
                    size.x * 0.4f,
                    size.y - size.x * 0.8f,
                    groundMask
                );
            }

            HideForRaycasting(false);
            lastOnGround = OnGround;
        }


        private bool lastOnGround;
        /// <summary>
        /// DIY Layer visibility system для рейкастов: показывает/скрывает
        /// коллайдеры всех подлежащих скрытию геометрии.
        /// </summary>
        /// <param name="state">
        /// <c>true</c> значит "скрыть хитбокс". <c>false</c> - "показать".
        /// </param>
        public void HideForRaycasting(bool state)
        {
            // Hiding saves the current layer in defaultLayer, and showing puts it back. Each hide
            // must be followed by a show.
            if (state && gameObject.layer != noCollideLayer)
            {
                defaultLayer = gameObject.layer;
                gameObject.layer = noCollideLayer;
                return;
            }

            gameObject.layer = defaultLayer;
        }

        private int defaultLayer;
        public float gravity = 9.8f;
    }
}
