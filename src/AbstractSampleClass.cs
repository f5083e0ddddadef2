/// <summary>
/// Generic base that leaves SampleMethod, taking one value of T, to subclasses.
/// </summary>
public abstract class AbstractSampleClass<T> : ISampleClass
{
    public abstract void SampleMethod(T value);
}
