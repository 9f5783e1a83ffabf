/*
 * A lighter view built from a CaseDefinition. At load it adds flash, sparker, sparker highlight,
 * spring, body and lid sprites in that order, skipping any whose image name is empty, so the lid
 * draws last and on top. Definition positions use a y-up space measured from CaseY; they are
 * flipped and multiplied by 1.5 to give screen pixels. Setting the lid or sparker angle stores it
 * and rotates the sprite. The lid angle is in degrees and clamped to a 155-degree span whose side
 * depends on the hinge. Velocities and model state are plain stored values changed through small
 * helper methods.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using UIFramework;
using iLightrTypes;

namespace iLightrXNA {
	internal class Lighter : View {

		/// <summary>
		/// Angles in degrees. The lid may swing at most this far from closed.
		/// </summary>
		public const float kMaxLidAngle = 155;
		/// <summary>
		/// Opening threshold used by isLidRotatedBeyondSpringAngle.
		/// </summary>
		public const float kSpringLidAngle = 85;
        public const float kMaxSpringAngle = 155;

        public Vector2 sparksEmissionPos { get { return m_Definition.SparksEmissionPos; } }
        public float sparksEmissionAngle { get { return m_Definition.SparksEmissionAngle; } }
        /// <summary>
        /// Builds a new array on every read, so a caller can change it without affecting others.
        /// The points are fixed rather than taken from the definition.
        /// </summary>
        public Vector2[] sparksHoleEmissions
        {
            get
            {
                return new Vector2[] { new Vector2(156f, 120f), new Vector2(128f, 124f), new Vector2(109f, 120f), new Vector2(177f, 172f), new Vector2(149f, 173f), new Vector2(119f, 175f) };
            }
        }

        public float lidRotation
        {
            get { return _lidRotation; }
            set
            {
                // Clamps to [-155, 0] for a right hinge and [0, 155] for a left hinge. Right
                // hinge: -200 becomes -155. Left hinge: 170 becomes 155.
                _lidRotation = value;
                // a right-hinged lid opens to negative angles
                float lowestAngle = hasRightSideLidHinge ? -kMaxLidAngle : 0;
                if (_lidRotation < lowestAngle)
                {
                    _lidRotation = lowestAngle;
                }
                if (_lidRotation > lowestAngle + kMaxLidAngle)
                {
                    _lidRotation = lowestAngle + kMaxLidAngle;
                }
                // Null before Load or when the definition has no lid image. The clamped angle is
                // still kept and applied at load.
                if (m_Lid != null)
                {
                    // Degrees become negated radians, so 90 becomes -π/2.
                    m_Lid.Rotation = (float)((_lidRotation / 180) * -Math.PI);
                }
            }
        }

        public CaseDefinition Definition
        {
            get { return m_Definition; }
        }

        public LighterState modelState
        {
            get { return m_ModelState; }
            set { m_ModelState = value; }
        }
		
		Sprite m_Body, m_Sparker, m_SparkerHighlight, m_Spring, m_Lid, m_Flash;
		
		
		float _lidRotation;
		
		// Performance and such
		public float lidVelocity;
		
		private CaseDefinition m_Definition;
		
		/// <summary>
		/// Each value is a distinct power of two, so states can be combined bitwise.
		/// </summary>
		public enum LighterState {
			StandBy						= 1,
			LidClosed					= 1 << 1,
			LidOpening					= 1 << 2,
			LidSpringOpening			= 1 << 3,
			LidClosing					= 1 << 4,
			LidOpen						= 1 << 5,
			Sparking					= 1 << 6,
			Running						= 1 << 7,
			KillingFlame				= 1 << 8,
		};
		
		LighterState m_ModelState;
		
		/// <summary>
		/// The view's preferred size is 320x480, and it starts in LidClosed.
		/// </summary>
		public Lighter(GraphicsDevice device, ContentManager manager, CaseDefinition def) : base(new Point(320, 480), device, manager) {
			modelState = LighterState.LidClosed;
			m_Definition = def;
		}
		
		// Flash opacity
		public float Flash {
			// Needs m_Flash, which is created in Load.
			get { return m_Flash.Color.A / 255f; }
			// The product is truncated: 0.5 gives alpha 127.
			set { m_Flash.Color.A = (byte) (255f * value); }
		}
		
		public float CaseY {
			// 540, below the bottom of the 480-high frame. Definition y values count upward from
			// this base.
			get { return 480 + 60; }
		}
		
		protected override void InnerLoadContent (ContentManager content)
		{
			// Factor 1.5 from definition units to screen pixels.
			float scale = 480.0f / 320.0f;
				
			Vector2 scaleVector = new Vector2(scale, scale);
			
			m_Flash = new Sprite(m_Manager.Load<Texture2D>("Images/Flash"));
			// The flash starts fully transparent.
			m_Flash.Color = new Color(1f, 1f, 1f, 0f);
			m_Flash.Origin = new Vector2(m_Flash.Frame.Width - 10, m_Flash.Frame.Height - 40);
			m_Flash.Position = sparksEmissionPos * scale;
			// Flips y after scaling: the result is 810 minus 1.5 times the emission y, so y 100
			// gives 660.
			m_Flash.Position.Y = CaseY * scale - m_Flash.Position.Y;
			AddSubview(m_Flash);
				
			if (m_Definition.SparkerImage != "") {
				m_Sparker = new Sprite(m_Manager.Load<Texture2D>("Images/" + m_Definition.SparkerImage));
				// SparkerPosition (100, 200) lands at (150, 510). The centered origin makes
				// rotation turn around the sprite's middle.
				m_Sparker.Position = new Vector2(m_Definition.SparkerPosition.X, CaseY - m_Definition.SparkerPosition.Y) * scale;
				m_Sparker.Origin = new Vector2(m_Sparker.Frame.Width, m_Sparker.Frame.Height) / 2;
				m_Sparker.Scale = scaleVector;
				AddSubview(m_Sparker);
			}
			if (m_Definition.SparkerHighlight != "")
            {
                m_SparkerHighlight = new Sprite(m_Manager.Load<Texture2D>("Images/" + m_Definition.SparkerHighlight));
				m_SparkerHighlight.Position = new Vector2(m_Definition.SparkerPosition.X, CaseY - m_Definition.SparkerPosition.Y) * scale;
				m_SparkerHighlight.Origin = new Vector2(m_SparkerHighlight.Frame.Width, m_SparkerHighlight.Frame.Height) / 2;
				m_SparkerHighlight.Scale = scaleVector;
				AddSubview(m_SparkerHighlight);
			}
			
			if (m_Definition.SpringImage != "") {
				m_Spring = new Sprite(m_Manager.Load<Texture2D>("Images/" + m_Definition.SpringImage));
				// The pivot offset is added with its y negated to match the flipped axis. Shifting
				// both position and origin by it makes the spring rotate about the pivot while its
				// center stays at SpringPosition.
				m_Spring.Position = new Vector2(m_Definition.SpringPosition.X, CaseY - m_Definition.SpringPosition.Y) + new Vector2(m_Definition.SpringPivotOffset.X, -m_Definition.SpringPivotOffset.Y);
				m_Spring.Origin = new Vector2(m_Spring.Frame.Width, m_Spring.Frame.Height) / 2 + new Vector2(m_Definition.SpringPivotOffset.X, -m_Definition.SpringPivotOffset.Y);
                m_Spring.Position *= scale;
				m_Spring.Scale = scaleVector;
				AddSubview(m_Spring);
            }
			if (m_Definition.BodyImage != "") {
				m_Body = new Sprite(m_Manager.Load<Texture2D>("Images/" + m_Definition.BodyImage));
				m_Body.Position = new Vector2(m_Definition.BodyPosition.X, CaseY - m_Definition.BodyPosition.Y) * scale;
				m_Body.Origin = new Vector2(m_Body.Frame.Width, m_Body.Frame.Height) / 2;
				m_Body.Scale = scaleVector;
				AddSubview(m_Body);
			}
			
			if (m_Definition.LidImage != "") {
				m_Lid = new Sprite(m_Manager.Load<Texture2D>("Images/" + m_Definition.LidImage));
				// Uses the same pivot shift as the spring, so lid rotation swings about the hinge.
				m_Lid.Position = new Vector2(m_Definition.LidPosition.X, CaseY - m_Definition.LidPosition.Y) + new Vector2(m_Definition.LidPivotOffset.X, -m_Definition.LidPivotOffset.Y);
				m_Lid.Origin = new Vector2(m_Lid.Frame.Width, m_Lid.Frame.Height) / 2 + new Vector2(m_Definition.LidPivotOffset.X, -m_Definition.LidPivotOffset.Y);
				m_Lid.Position *= scale;
				m_Lid.Scale = scaleVector;
				AddSubview(m_Lid);
				
				// Update lid's position.
				lidRotation = _lidRotation;
			}
		}

		/// <summary>
		/// The hinge side comes from the sign of the pivot offset's x; an offset of 0 counts as a
		/// left hinge.
		/// </summary>
		public bool hasRightSideLidHinge { get { return m_Definition.LidPivotOffset.X > 0; } }
		/// <summary>
		/// Stays in definition y-up units, with no flip or scaling.
		/// </summary>
		public Vector2 lidPivotPosition { get { return new Vector2(m_Definition.LidPosition.X + m_Definition.LidPivotOffset.X, m_Definition.LidPosition.Y + m_Definition.LidPivotOffset.Y); } }

		public bool isLidRotatedAtOrBelowXAxis {
			get {
				// Under the clamp in lidRotation, this is true only when the angle is exactly 0.
				if (hasRightSideLidHinge && lidRotation >= 0)
				{
					return true;
				}
				if (!hasRightSideLidHinge && lidRotation <= 0)
				{
					return true;
				}
				return false;
			}
		}

		public bool isLidRotatedOpen {
			get {
				// True for any non-zero angle in the opening direction of the hinge side.
				if (hasRightSideLidHinge && lidRotation < 0)
				{
					return true;
				}
				if (!hasRightSideLidHinge && lidRotation > 0)
				{
					return true;
				}
				return false;
			}
		}

		public bool isLidRotatedBeyondSpringAngle {
			get {
				// A right hinge at -90 is past the 85-degree threshold, so it returns true.
				if (hasRightSideLidHinge && lidRotation < -kSpringLidAngle)
				{
					return true;
				}
				if (!hasRightSideLidHinge && lidRotation > kSpringLidAngle)
				{
					return true;
				}
				return false;
			}
		}

		public bool isLidRotatedAtOrBeyondMaxAngle {
			get {
				// True only at -155 for a right hinge or 155 for a left hinge, the clamp limits.
				if (hasRightSideLidHinge && lidRotation <= -kMaxLidAngle)
				{
					return true;
				}
				if (!hasRightSideLidHinge && lidRotation >= kMaxLidAngle)
				{
					return true;
				}
				return false;
			}
		}
		
		public void rotateLidClockwiseBy(float amount){
			// Subtracts because the setter negates the angle for the sprite. A lower degree value
			// gives a larger sprite rotation, which turns clockwise in XNA's y-down screen space.
			lidRotation -= amount;
		}
		
		public void rotateLidCounterClockwiseBy(float amount){
			lidRotation += amount;
		}

		public void changeLidVelocityBy(float amount){
			lidVelocity += amount;
		}

		public float sparkerRotationVelocity { get; set; }

		public float sparkerRotation
		{
			get { return _sparkerRotation; }
			set { 
				// Stored in radians with no clamp. Needs m_Sparker, so it works only after Load
				// and when the definition names a sparker image.
				m_Sparker.Rotation = value;
				_sparkerRotation = value;
			}
		}

		float _sparkerRotation;

		public void setSparkerRotationVelocityByAveraging(float amount){
			// Weights the new value 70% and the old one 30%: old 10 with amount 20 gives 17.
			sparkerRotationVelocity = amount * 0.7f + sparkerRotationVelocity * 0.3f;
		}

		public void rotateSparkerClockwiseBy(float amount) {
			// Converts degrees to radians, so 90 adds π/2. Clockwise adds here because the
			// sparker's rotation is not negated.
			sparkerRotation += (float) ((amount * Math.PI) / 180);
		}

		public void rotateSparkerCounterClockwiseBy(float amount) {
			sparkerRotation -= (float) ((amount * Math.PI) / 180);
		}

		public void changeSparkerVelocityBy(float amount){
			sparkerRotationVelocity += amount;
		}

		Vector2 springPivotPosition { get { return m_Definition.SpringPosition + m_Definition.SpringPivotOffset; } }

		float springRotation
		{
			get
			{
				// Progress is 1 at lid angle 0 and 0 at 155. Left hinge: lid 77.5 gives -77.5.
				// Right hinge: lid 0 gives 155.
				var progress = 1.0f - _lidRotation / kMaxLidAngle;
				if (hasRightSideLidHinge)
				{
					return progress * kMaxLidAngle;
				}
				else
				{
					return -progress * kMaxLidAngle;
				}
			}
		}
	}
}
