/*
 * Holds the parts of one built track segment and passes the segment's spectrum source to its color
 * reaction.
 */
using SoundUtils;
using UnityEngine;

namespace MusicRacer.LevelModules
{
    /// <summary>
    /// Отвечает за связь меша и времени трека для определённого отрезка.
    /// </summary>
    [RequireComponent(typeof(CoordinatesAnchor.CoordsTr))]
    public class TrackSegment : MonoBehaviour
    {
        public MeshFilter mf;
        public MeshRenderer mr;
        public Effects.SpectrumColorReaction spectrumColorReaction;

        [SerializeField] private CoordinatesAnchor.CoordsTr coordsGoComponent;

        public SpectrumFlow SpectrumFlowComponent { get; set; }
        public virtual CoordinatesAnchor.CoordsTr CoordsGoComponent => coordsGoComponent;

        private void Start()
        {
            // Done in Start, not Awake, because TrackSegmentCreator sets SpectrumFlowComponent
            // after Instantiate returns.
            if (spectrumColorReaction != null)
                spectrumColorReaction.SpectrumFlowMonoBeh = SpectrumFlowComponent;
        }
    }
}
