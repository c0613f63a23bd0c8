// Stand-in for UnityEngine.Rigidbody: each fixed step a non-kinematic body falls with gravity, takes its
// forces and moves by its velocity; Physics then pushes it out of the solid colliders it hits. A body
// that lies still for a few steps sleeps until a force, a new velocity or a move of its transform wakes it.
namespace UnityEngine
{
	public class Rigidbody : Behaviour
	{
		public bool isKinematic;
		public bool useGravity = true;
		public Vector3 angularVelocity;
		Vector3 linear;
		Vector3 force;
		Vector3 torque;
		bool asleep;
		int stillSteps;
		Vector3 restAt;

		public Vector3 velocity { get { return linear; } set { linear = value; asleep = false; } }

		public void AddForce(Vector3 f) { force += f; asleep = false; }
		public void AddTorque(Vector3 t) { torque += t; asleep = false; }

		public void Sleep()
		{
			asleep = true;
			linear = angularVelocity = Vector3.zero;
			restAt = transform.position;
		}

		internal bool Moving { get { return !isKinematic && !asleep; } }

		void OnEnable() { Physics.Track(Physics.bodies, this, true); }
		void OnDisable() { Physics.Track(Physics.bodies, this, false); }

		// Forces act on a unit mass over one step.
		internal void Integrate(float dt)
		{
			if (asleep && transform.position != restAt)
			{
				asleep = false;
			}
			stillSteps = Moving && linear.sqrMagnitude < 0.01f && angularVelocity.sqrMagnitude < 0.01f ? stillSteps + 1 : 0;
			if (stillSteps >= 10)
			{
				stillSteps = 0;
				Sleep();
			}
			if (Moving)
			{
				linear += ((useGravity ? Physics.gravity : Vector3.zero) + force) * dt;
				angularVelocity += torque * dt;
				transform.position += linear * dt;
				float spin = angularVelocity.magnitude;
				if (spin > 1E-04f)
				{
					transform.rotation = Quaternion.AngleAxis(spin * dt * Mathf.Rad2Deg, angularVelocity / spin) * transform.rotation;
				}
			}
			force = torque = Vector3.zero;
		}

		// A contact along normal n: the velocity into the surface stops, Coulomb friction slows the slide.
		internal void Touch(Vector3 n)
		{
			float into = Vector3.Dot(linear, n);
			if (into < 0f)
			{
				Vector3 slide = linear - n * into;
				float m = slide.magnitude;
				linear = m > 0f ? slide * (Mathf.Max(0f, m + Friction * into) / m) : slide;
				angularVelocity *= 0.8f;
			}
		}

		const float Friction = 0.6f;
	}
}
