/*
 * Holds data only: image names for the parts of a case, plus the XNA Vector2 positions, pivot
 * offsets and emission angle that place them, all as settable properties.
 */
using Microsoft.Xna.Framework;

namespace iLightrTypes
{
    public class CaseDefinition
    {
        public string Name { get; set; }
        public string BodyImage { get; set; }
        public string LidImage { get; set; }
        public string SparkerImage { get; set; }
        public string SparkerHighlight { get; set; }
        public string SpringImage { get; set; }
        public string SparkImage { get; set; }

        /// <summary>
        /// Positions match image names only by their names; no code here links a position to its
        /// image or checks either for null.
        /// </summary>
        public Vector2 BodyPosition { get; set; }

        public Vector2 LidPosition { get; set; }
        public Vector2 LidPivotOffset { get; set; }

        public Vector2 SparkerPosition { get; set; }

        public Vector2 SpringPosition { get; set; }
        public Vector2 SpringPivotOffset { get; set; }

        public Vector2 SparksEmissionPos { get; set; }
        public float SparksEmissionAngle { get; set; }

        public string FullImage { get; set; }
    }
}
