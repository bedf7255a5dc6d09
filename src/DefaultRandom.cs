/// <summary>
/// The SampleRandom that App draws from: Next() takes the runtime generator's non-negative value.
/// </summary>
internal sealed class DefaultRandom : SampleRandom
{
    public override int Next()
    {
        return this.NextInt();
    }
}
