namespace Containers
{
    /// <summary>
    /// The element type of FrameTransformer's descriptor, residual and prediction fields, which nothing reads yet.
    /// </summary>
    internal struct Span
    {
    }
}
