/*
 * Defines only an empty Start method, so the component does no work when it starts.
 */
using UnityEngine;

public class WebGLMobileQuality : MonoBehaviour
{

	void Start()
	{
	}
}
