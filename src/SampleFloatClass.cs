/*
 * Float specialisation of AbstractSampleClass whose SampleMethod logs the value it receives.
 */
using UnityEngine;

public class SampleFloatClass : AbstractSampleClass<float>
{
    public override void SampleMethod(float value)
    {
        Debug.Log($"Sample method log > {value}");
    }
}
