/*
 * Exposes Animator.SetBool as true/false methods taking only a parameter name, so a
 * single-argument event can drive the bool.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class AnimatorSetBool : MonoBehaviour {

	Animator animatorComponent;
	
	void Awake()
	{
		// Cached once; the RequireComponent attribute ensures an Animator sits on the same object.
		animatorComponent = GetComponent<Animator>();
	}

	public void SetTrue(string parameterName)
	{
		animatorComponent.SetBool(parameterName, true);
	}

	public void SetFalse(string parameterName)
	{
		animatorComponent.SetBool(parameterName, false);
	}
}
