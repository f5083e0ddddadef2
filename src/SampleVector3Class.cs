/*
 * Vector3 specialisation of AbstractSampleClass whose SampleMethod logs the value it receives.
 */
using UnityEngine;

public class SampleVector3Class : AbstractSampleClass<Vector3>
{
    public override void SampleMethod(Vector3 value)
    {
        Debug.Log($"Sample method log > {value}");
    }
}
