namespace EvtaFen.Diagnostics
{
    /// <summary>
    /// Marks a class that reports what it does (PCMMediaStreamSource).
    /// </summary>
    public interface Reportable
    {
    }
}
