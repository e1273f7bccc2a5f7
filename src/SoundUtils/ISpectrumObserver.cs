namespace SoundUtils
{
    /// <summary>A component that reads the live spectrum of the level's SpectrumFlow.</summary>
    public interface ISpectrumObserver
    {
        SpectrumFlow SpectrumFlowMonoBeh { get; set; }
    }
}
