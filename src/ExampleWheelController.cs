/*
 * Spins a Rigidbody wheel about its local x axis from the arrow keys, and each frame passes the
 * spin speed to a material property on an optional renderer.
 */
using UnityEngine;
// ReSharper disable InconsistentNaming

public class ExampleWheelController : MonoBehaviour
{
    public float acceleration;

    public Renderer motionVectorRenderer;

    private Rigidbody m_Rigidbody;

    static class Uniforms
    {
        internal static readonly int _MotionAmount = Shader.PropertyToID("_MotionAmount");
    }

    void Start()
    {
        m_Rigidbody = GetComponent<Rigidbody>();
        m_Rigidbody.maxAngularVelocity = 100f;
    }

    void Update()
    {
        // Up wins when both keys are held. ForceMode.Acceleration makes the torque ignore mass.
        if (Input.GetKey(KeyCode.UpArrow))
        {
            m_Rigidbody.AddRelativeTorque(new Vector3(-1f * acceleration, 0f, 0f), ForceMode.Acceleration);
        }
        else if (Input.GetKey(KeyCode.DownArrow))
        {
            m_Rigidbody.AddRelativeTorque(new Vector3(1f * acceleration, 0f, 0f), ForceMode.Acceleration);
        }

        // The value is clamped to ±0.25, so -10 rad/s gives 0.1 and anything beyond 25 rad/s
        // saturates.
        var motionSpeed = -m_Rigidbody.angularVelocity.x / 100;
        if (motionVectorRenderer)
        {
            motionVectorRenderer.material.SetFloat(Uniforms._MotionAmount, Mathf.Clamp(motionSpeed, -0.25f, 0.25f));
        }
    }
}
