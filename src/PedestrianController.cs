/*
 * Drives a walking character's Animator from a traffic AI: Start hooks two TSTrafficAI callbacks,
 * one reporting forward Rigidbody velocity as the speed and one turning steering, brake and
 * throttle into walk speed and direction. Update keeps rotation frozen and passes those values to
 * Locomotion.
 */
using UnityEngine;

public class PedestrianController : MonoBehaviour {

	protected Animator animator;

	private float speed;
	public float direction;

	//the final class handling our locomotion data
	private Locomotion locomotion;

	private Rigidbody body;

	void Start () {

		body=GetComponent<Rigidbody>();
		animator=GetComponent<Animator>();
		locomotion = new Locomotion(animator);

		TSTrafficAI ai=GetComponent<TSTrafficAI>();
		ai.OnUpdateAI=OnAIUpdate;
		ai.UpdateCarSpeed=UpdateSpeed;
	}

	private void UpdateSpeed(out float carSpeed){
		carSpeed=body.velocity.z;
	}

	private void OnAIUpdate(float steering,float brake,float throttle,bool isUpSideDown){
		// Net throttle clamped to 0..1. For example, throttle 0.8 and brake 0.3 give 0.5, and any
		// brake above the throttle gives 0.
		speed=Mathf.Clamp01(throttle-brake);
		direction=steering;
	}

	void Update () {
		if(animator){
			if(body.constraints!=(RigidbodyConstraints.FreezeRotationX|RigidbodyConstraints.FreezeRotationY|RigidbodyConstraints.FreezeRotationZ)){
				body.constraints=(RigidbodyConstraints.FreezeRotationX|RigidbodyConstraints.FreezeRotationY|RigidbodyConstraints.FreezeRotationZ);
			}
			locomotion.Do(speed,45*direction);
		}				
	}
}
