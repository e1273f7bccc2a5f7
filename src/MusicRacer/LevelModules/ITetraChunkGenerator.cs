namespace MusicRacer.LevelModules
{
    /// <summary>
    /// The terrain height function of a TetraGrid. GetHei is called from worker threads.
    /// </summary>
    public interface ITetraChunkGenerator
    {
        TetraGrid TetraGrid_module { get; set; }
        int Seed { get; set; }
        float GetHei(float x, float z, float xx, float zz);
    }
}
