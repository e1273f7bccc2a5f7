namespace MusicRacer.Managers
{
    /// <summary>Told by QualityManager when the quality level changes.</summary>
    public interface IQualityObserver
    {
        void OnQualityChange();
    }
}
