/*
 * Keeps a moving window of sectors. UpdateSectors turns the observer's position into cell
 * coordinates, creates missing cells through the factory, and moves each covered sector to the
 * tail of the age list. It then evicts expired sectors from the head of that list. The dictionary
 * finds a sector by its cell, and the age list lets eviction stop at the first sector still within
 * its lifetime.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Grids
{
    /// <summary>
    /// Grid2d writes Node itself. A sector whose CanBeDestroyed is false stays in the grid past its
    /// lifetime.
    /// </summary>
    public interface ISector2d
    {
        Vector2 Key { get; set; }
        float LastAliveTime { get; set; }
        LinkedListNode<ISector2d> Node { get; set; }
        bool CanBeDestroyed { get; set; }
        void Init();
        void DestroySector();
    }

    /// <summary>
    /// Keeps GridSizeX × GridSizeZ sectors alive from the observer's position on. A sector gets its
    /// key (its corner in world units) before Init; one that has not been covered for
    /// SectorLifetime seconds is destroyed once it can be. The list runs from the least to the most
    /// recently covered sector.
    /// </summary>
    public class Grid2d
    {
        private readonly Func<ISector2d> factory;
        private readonly Dictionary<(int, int), ISector2d> sectors = new Dictionary<(int, int), ISector2d>();
        private readonly LinkedList<ISector2d> byAge = new LinkedList<ISector2d>();

        public int GridSizeX { get; set; }
        public int GridSizeZ { get; set; }
        public Vector2 SectorSize { get; set; }
        public float SectorLifetime { get; set; }

        public Grid2d(Func<ISector2d> factory, int gridSizeX, int gridSizeZ, Vector2 sectorSize)
        {
            this.factory = factory;
            GridSizeX = gridSizeX;
            GridSizeZ = gridSizeZ;
            SectorSize = sectorSize;
        }

        public void UpdateSectors(Vector2 observerPos, float time)
        {
            // Example: observer (25, -3) with SectorSize (10, 10) gives x0 = 2 and z0 = -1. A 3 ×
            // 2 grid then covers cells 2..4 by -1..0, and cell (2, -1) gets key (20, -10).
            int x0 = Mathf.FloorToInt(observerPos.x / SectorSize.x);
            int z0 = Mathf.FloorToInt(observerPos.y / SectorSize.y);
            for (int ix = x0; ix < x0 + GridSizeX; ix++)
            {
                for (int iz = z0; iz < z0 + GridSizeZ; iz++)
                {
                    if (sectors.TryGetValue((ix, iz), out var sector))
                    {
                        byAge.Remove(sector.Node);
                    }
                    else
                    {
                        sector = factory();
                        sector.Key = new Vector2(ix * SectorSize.x, iz * SectorSize.y);
                        sectors.Add((ix, iz), sector);
                        sector.Init();
                    }
                    sector.LastAliveTime = time;
                    sector.Node = byAge.AddLast(sector);
                }
            }

            var node = byAge.First;
            // Only the head needs checking, because the list is in LastAliveTime order. Sectors
            // that cannot be destroyed yet keep their place and are tried again on the next call.
            while (node != null && node.Value.LastAliveTime + SectorLifetime < time)
            {
                var next = node.Next;
                if (node.Value.CanBeDestroyed)
                {
                    Remove(node.Value);
                }
                node = next;
            }
        }

        public void DestroySectors()
        {
            // The list is copied first because Remove changes byAge during the loop.
            foreach (var sector in new List<ISector2d>(byAge))
            {
                Remove(sector);
            }
        }

        private void Remove(ISector2d sector)
        {
            byAge.Remove(sector.Node);
            // Rounding recovers the cell from the key, which holds only while SectorSize is the
            // value the key was made with.
            sectors.Remove((Mathf.RoundToInt(sector.Key.x / SectorSize.x), Mathf.RoundToInt(sector.Key.y / SectorSize.y)));
            sector.DestroySector();
        }
    }
}
