/// <summary>
/// Common interface of the sample classes (AbstractSampleClass&lt;T&gt;).
/// </summary>
public interface ISampleClass
{
}
