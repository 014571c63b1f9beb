/*
 * A ground enemy that walks back and forth along the floor beneath it. It reverses at side
 * collisions and near the x bounds found by a downward raycast at Start. Each Update runs
 * HandleAction's reversal checks, then MoveEnemy's gravity and knockback move through the
 * CharacterController, then decays knockback.
 */
using UnityEngine;

namespace Gallanix.PlatformSystem
{
    public class EnemyNoFall : MonoBehaviour
    {
        /// <summary>
        /// X bounds half a unit inside the floor's edges, treating the floor's localScale.x as its
        /// width. A floor at x 10 with scale 6 gives 7.5 and 12.5. If the raycast misses, both stay
        /// 0.
        /// </summary>
        private float _pointA;
        private float _pointB;
        public float enemySpeed = 1f;
        public float gravity = 21f;
        public float maxGravityAccel = 20f;
        private CharacterController enemyController;

        /// <summary>
        /// Knockback velocity added for a single move and then removed. Only positive components
        /// decay, at 50/s in x and 80/s in y.
        /// </summary>
        private Vector3 externalVelocity;
        public Vector3 MoveVector { get; set; }
        public float VerticalVelocity { get; set; }

        private void Start()
        {
            enemyController = GetComponent<CharacterController>();
            GetFloorBounds();
        }

        private void Update()
        {
            HandleAction();
            MoveEnemy();
            
            // A component at or below 0.01, including any negative knockback, becomes 0 here.
            // Otherwise, at 60 fps an x of 10 drops by about 0.83 per frame.
            float velocX = 0;
            if (externalVelocity.x > 0.01f)
            {
                velocX = externalVelocity.x - 50 * Time.deltaTime;
            }
            
            float velocY = 0;
            if (externalVelocity.y > 0.01f)
            {
                velocY = externalVelocity.y - 80 * Time.deltaTime;
            }
            externalVelocity = new Vector3(velocX,velocY,0);
        }

        public void ApplyKnockback(Vector3 externalVel)
        {
            // Knockback accumulates, so repeated hits stack.
            externalVelocity += externalVel;
        }
            
        private void GetFloorBounds()
        {
            Debug.DrawRay(transform.position, new Vector3(0, -10, 0), Color.blue, 10);
            // Casts 10 units straight down; only a hit collider sets the bounds.
            if (Physics.Raycast(transform.position, new Vector3(0, -10, 0), out var hit, 10))
            {
                _pointA = hit.collider.transform.position.x - hit.collider.transform.localScale.x / 2f + 0.5f;
                _pointB = hit.collider.transform.position.x + hit.collider.transform.localScale.x / 2f - 0.5f;
            }
        }

        private void MoveEnemy()
        {
            // Vertical speed is carried over from the last frame so gravity builds up across
            // frames; knockback is taken back out after the move, so it is not carried over.
            VerticalVelocity = MoveVector.y;
            MoveVector = Vector3.zero;
            MoveVector = new Vector3(enemySpeed, VerticalVelocity, 0);

            MoveVector = MoveVector + externalVelocity;
            transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z);
            
            ApplyGravity();
            enemyController.Move(MoveVector * Time.deltaTime);
            MoveVector -= externalVelocity;
            
        }

        /// <summary>
        /// Each true check flips the sign on its own, so two in one frame cancel. While past a
        /// bound, the sign flips every frame.
        /// </summary>
        private void HandleAction()
        {
            if ((enemyController.collisionFlags & CollisionFlags.CollidedSides) != 0)
            {
                enemySpeed *= -1;
            }

            if (transform.position.x > _pointB)
            {
                enemySpeed *= -1;
            }

            if (transform.position.x < _pointA)
            {
                enemySpeed *= -1;
            }
            
        }

        /// <summary>
        /// Fall speed grows by gravity per second only while it is above -maxGravityAccel, so it
        /// can overshoot slightly. When grounded it is clamped to -1, leaving a small downward
        /// push.
        /// </summary>
        private void ApplyGravity()
        {
            if (MoveVector.y > -maxGravityAccel)
            {
                MoveVector = new Vector3(MoveVector.x, MoveVector.y - gravity * Time.deltaTime, MoveVector.z);    
            }
            if (enemyController.isGrounded)
            {
                if (MoveVector.y < -1)
                {
                    MoveVector = new Vector3(MoveVector.x, -1, MoveVector.z);
                }
            }

            

        }
        
       
    }
}
