namespace MusicRacer.UI.Modules.SplineCarModules
{
    /// <summary>A steering control: the car's sideways offset that it asks for.</summary>
    public interface ISlideInput
    {
        float CurrSlideOffset { get; }
    }
}
