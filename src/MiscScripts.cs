/*
 * Three small behaviours. The first destroys its object after the current animator state's length
 * plus a delay. The second rotates at a fixed rate per second. The third destroys its object after
 * a fixed time.
 */
using UnityEngine;

public class AnimationAutoDestroy : MonoBehaviour {
	public float delay = 0f;

	void Start() {
		Destroy(gameObject, this.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).length + delay);
	}
}

public class ConstantRotation : MonoBehaviour {
	public Vector3 degPerSec;

	void Update() {
		this.transform.Rotate(degPerSec * Time.deltaTime);
	}
}

public class DestroyAfterTime : MonoBehaviour {
	public float time = 5f;

	void Start () {
		Destroy (this.gameObject, this.time);
	}
}
