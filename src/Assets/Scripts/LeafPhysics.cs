/*
 * Makes a falling leaf flutter by adding forces to its child Rigidbody each frame while the body
 * is non-kinematic and moving. Upward drag scales with the downward speed and with how flat the
 * leaf lies. It is spread over four points whose weights come from slowly drifting random values,
 * which tilts the leaf. A side force and a clamped torque push the leaf toward level, and
 * horizontal velocity is damped.
 */
using UnityEngine;

[SelectionBase]
public class LeafPhysics : MonoBehaviour
{
    private Rigidbody body;
    public Rigidbody Body
    {
        get { return body; }
    }
    public bool Debug;

    /// <summary>
    /// A value that drifts toward a random target in [min, max] at a random speed, then picks a new
    /// target once it arrives.
    /// </summary>
    class TweeningForce
    {
        private float min, max, minMoveSpeed, maxMoveSpeed;
        private float current, target, speed;
        public TweeningForce(float min, float max, float minMoveSpeed, float maxMoveSpeed)
        {
            this.min = min;
            this.max = max;
            this.minMoveSpeed = minMoveSpeed;
            this.maxMoveSpeed = maxMoveSpeed;
            current = Random.Range(min, max);
            UpdateTarget();
        }
        public float Current
        {
            get { return current; }
        }
        void UpdateTarget()
        {
            target = Random.Range(min, max);
            speed = Random.Range(minMoveSpeed, maxMoveSpeed);
        }
        public void Update(float timeElapsed)
        {
            float t = speed * timeElapsed;
            // When one step would reach the target, the value snaps to it and a new target and
            // speed are drawn.
            if (t >= System.Math.Abs(current - target))
            {
                current = target;
                UpdateTarget();
            }
            else
            {
                // Otherwise it moves by at most t: current 0.2, target 0.8, speed 1 and 0.1 s
                // elapsed give 0.3.
                current += System.Math.Max(-t, System.Math.Min(t, target - current));
            }
        }
    }

    TweeningForce PlusX;
    TweeningForce MinusX;
    TweeningForce PlusZ;
    TweeningForce MinusZ;
    TweeningForce TorqueX;
    TweeningForce TorqueZ;

    public float TorqueScale = 1;
    public float TorqueBounds = 5;
    public float TorqueSideScale = 1;
    public float SideRestitution = .5f;
    public float BaseWindForce = 10;
    public float AnglePow = 2;

    void Start()
    {
        body = GetComponentInChildren<Rigidbody>();

        PlusX = new TweeningForce(0, 1, .5f, 2);
        MinusX = new TweeningForce(0, 1, .5f, 2);
        PlusZ = new TweeningForce(0, 1, .5f, 2);
        MinusZ = new TweeningForce(0, 1, .5f, 2);
        TorqueX = new TweeningForce(-1, 1, .5f, 2);
        TorqueZ = new TweeningForce(-1, 1, .5f, 2);
    }

    void Update()
    {
        if (!body.isKinematic)
        {
            if (body.velocity.sqrMagnitude > .01f)
            {
                // AnglePow 2 with the leaf tilted so up.y is 0.5 gives a quarter of the full drag;
                // a rising body gives negative drag.
                float speed = Mathf.Max(BaseWindForce * Mathf.Pow(Mathf.Abs(transform.up.y), AnglePow) * -body.velocity.y);
                // Scaled so the per-frame force matches 60 frames per second.
                speed *= Time.deltaTime * 60;
                body.AddForceAtPosition(Vector3.up * speed * (1 + PlusX.Current), transform.position + Vector3.right * .4f);
                body.AddForceAtPosition(Vector3.up * speed * (1 + MinusX.Current), transform.position - Vector3.right * .4f);
                body.AddForceAtPosition(Vector3.up * speed * (1 + PlusZ.Current), transform.position + Vector3.forward * .4f);
                body.AddForceAtPosition(Vector3.up * speed * (1 + MinusZ.Current), transform.position - Vector3.forward * .4f);

                Vector3 up = transform.up;

                float x = -up.x;
                float z = -up.z;
                // Side force and torque act only while the body falls, growing with fall speed.
                float multiplier = System.Math.Max(0, -body.velocity.y);
                body.AddRelativeForce(new Vector3(x * TorqueSideScale, 0, z * TorqueSideScale) * multiplier);
                body.AddRelativeTorque(new Vector3(
                    Mathf.Max(-TorqueBounds, Mathf.Min(TorqueBounds, x * TorqueScale * 1.2f)) + TorqueX.Current * .5f,
                    0,
                    Mathf.Max(-TorqueBounds, Mathf.Min(TorqueBounds, z * TorqueScale)) + TorqueZ.Current * .5f) * multiplier);

                // Pushes against horizontal velocity, damping drift.
                body.AddForce(new Vector3(-body.velocity.x, 0, -body.velocity.z) * SideRestitution * Time.deltaTime * 60);
            }
        }
        if (transform.position.y < -5)
        {
            // Below y -5 this component is destroyed.
            Destroy(this);
        }
    }
}
