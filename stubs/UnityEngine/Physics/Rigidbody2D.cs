// Stand-in for the Unity engine (Rigidbody2D, ForceMode2D, RigidbodyType2D): a body stepped by Physics2D each fixed step; no rotation dynamics.
using System;

namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force,
        Impulse
    }

    public enum RigidbodyType2D
    {
        Dynamic,
        Kinematic,
        Static
    }

    public class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType;
        public bool simulated = true;
        public float mass = 1f;
        public float drag;
        public float gravityScale = 1f;

        [field: NonSerialized] public Vector2 velocity { get; set; }
        [field: NonSerialized] public float angularVelocity { get; set; }

        [NonSerialized] internal Vector2 stepVelocity;
        [NonSerialized] private Vector2 mForce;
        [NonSerialized] private Vector2 mMoveTarget;
        [NonSerialized] private bool mMoving;

        /// <summary>The transform's position; setting it moves the transform at once.</summary>
        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        private float Mass
        {
            get { return Mathf.Max(mass, 0.0001f); }
        }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType != RigidbodyType2D.Dynamic)
            {
                return;
            }
            if (mode == ForceMode2D.Impulse)
            {
                velocity += force / Mass;
            }
            else
            {
                mForce += force;
            }
        }

        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force)
        {
            // The position argument is ignored, so a force applied off the centre of mass adds no
            // torque, unlike Unity.
            AddForce(force, mode);
        }

        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType == RigidbodyType2D.Dynamic)
            {
                angularVelocity += mode == ForceMode2D.Impulse ? torque / Mass : torque / Mass * Time.fixedDeltaTime;
            }
        }

        /// <summary>Moves the body to the position at the next fixed step.</summary>
        public void MovePosition(Vector2 position)
        {
            mMoveTarget = position;
            mMoving = true;
        }

        internal void Integrate(float dt)
        {
            if (bodyType == RigidbodyType2D.Dynamic)
            {
                velocity = (velocity + (Physics2D.gravity * gravityScale + mForce / Mass) * dt) / (1f + drag * dt);
            }
            mForce = Vector2.zero;
            if (mMoving)
            {
                position = mMoveTarget;
                mMoving = false;
            }
            else if (bodyType != RigidbodyType2D.Static)
            {
                position += velocity * dt;
            }
            stepVelocity = bodyType == RigidbodyType2D.Static ? Vector2.zero : velocity;
        }

        /// <summary>Moves the body out of a static shape; velocity into it along the normal is removed.</summary>
        internal void Push(Vector2 normal, float depth)
        {
            // Velocity along the surface is left as it is, so a body sliding on a surface meets no
            // friction, unlike Unity, whose default physics material applies some.
            position += normal * depth;
            float into = Vector2.Dot(velocity, normal);
            if (into < 0f)
            {
                velocity -= normal * into;
            }
        }

        private void OnEnable()
        {
            Physics2D.Register(this, true);
        }

        private void OnDisable()
        {
            Physics2D.Register(this, false);
        }
    }
}
