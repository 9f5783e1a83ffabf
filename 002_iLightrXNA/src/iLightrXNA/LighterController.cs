using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using Microsoft.Devices;
using Microsoft.Devices.Sensors;
using Microsoft.Phone.Shell;

using UIFramework;
using iLightrTypes;

namespace iLightrXNA
{
	/// <summary>
	/// Drives the lighter model: touch and accelerometer input, lid physics, sparks, flame and idle
	/// dimming.
	/// </summary>
	class LighterController : Controller
	{
		const int MAX_NUM_SPARKS = 100;
		
		// frame rate defs & globals
		const float kRenderingFPS = 45.0f;
		const float kAccelerometerFrequency = 30.0f;		// input accel polling frequency

		// physics related globals
		const float kFilteringFactor = 0.1f;			// filtering factor for accelerometer

		// listener position for don-doppler effect
		const float kListenerDistance = 1.0f;			// distance in front of device for listener position
		const float kMaxSwipeVelocity = 175.0f;			// max swipe v (could be calced from lid mass, frame rate and angular vel up to max

		// lid mechanical configuration
		const float kLidGravity = 1200.0f;			// lid gravity in device coords - use this gravity to accelerate lid closing
		const float kFastLidVelocity = 25.0f; // used in two places for hinge resistance (tunable)	
		const float kMaxLidCloseVelocity = 440.0f;		// lid closing ramp max rotation velocity

		// sparker mechanical configuration
		const float kRotationFriction = 600.0f; 		// converted from stroke velocity at original swipe termination + low level friction after initial slow-down
		const float kMinSparkingSwipe = 25.0f;			// minimum existent sparking force (for sound)
		const float kMaxRotationVelocity = 450.0f;		// global max angular velocity
		const float kMinSparkingRotVelocity = 25.0f;		// minimum sparking v (linear version, for generate color)
		const float kSparkerRotationFactor = 20.0f;		// rotation variation (against prev swipe) is exaggerated with multiplication by this constant
		const float kSparkerCircumference = 264.0f;		// used in converting executed distance value to rotation angle: distance/(diameter * pi) = angle/360

		// spring opening lid parameters
		const float kSpringLidVelocity = 700.0f;		// angular velocity for spring-powered lid change after lighter lid transitions 45 degrees past xy plane

		// lid angular tracking properties
		const float kLidTrackingSmootherMin = 0.075f;		// tracking array normalizer when drags occur from proximal hinge points
		const float kLidTrackingSmootherMax = 0.7f;		// tracking array normalizer when drags occur from distal hinge points

		// lid tracking fudge factors (hardcoded now)
		const float kLidOpeningFudgeXAxis = 40.0f;		// 45 - kLidOpeningFudgeXAxis = angle correction for spring-open lid (closes tolerance for non-cross-quadrant movement)
		const float kLidOpeningFudgeYAxis = 60.0f;		// 90 - kLidOpeningFudgeYAxis = angle correction for flip-open swipes (extends tolerance for cross-quadrant lifting)
		const float kMinLidClosingSwipe = 150.0f;		// chosen by experimentation

		// whip-snap thresholds for easy/hard (lid open/closed) whip-snap thresholds
		const float kWhipSnapEasyThreshold = 0.4f;		// lgn = 3.0 - when lid state is closed, easy is to reopen it (lid movement)
		const float kWhipSnapHardThreshold = 0.55f;		// lgn = 4.0 - when lid state is open, harder to close it (lid movement)

		// idea to pop to wide edges of velocity ranges: make reopen hard when lid state is closed
		const float kMinReopenLidTime = 0.2f;			// lock to block extra-rapid flicks after closing after whipsnap

		// feels significant to be able to spark faster and flash more
		const float kConsecutiveSparkingTime = 1.0f;      // max amount of time between sparking events to consider it consecutive

		// tunable settings for sounds
		const float kMaxEffectVolume = 1.0f;			// maximum volume for sound effect amplitude

		// sparker class objects
		private Lighter m_Lighter;
		public Lighter CurrentLighter
		{
			get { return m_Lighter; }
			// Goes through SetLighter, which swaps the subview and resets the flame.
			set { SetLighter(value); }
		}

		Texture2D m_SparkTexture;

		/// <summary>
		/// Fixed slots; GenerateSparks addresses indices 0..34 directly.
		/// </summary>
		Sprite[] m_Sparks = new Sprite[MAX_NUM_SPARKS];
		int m_NumSparks;
		
		VolumeRenderer2D m_Flame;

		// audio for modeled sounds
		SoundEffect m_LidCloseHalf;
		SoundEffect m_LidOpenHalfBegin;
		SoundEffect m_LidOpenHalfEnd;
		SoundEffect m_LidCloseFull;
		SoundEffect m_LidOpenFull;
		SoundEffect m_Sparker; 

		// accelerometer object
		Accelerometer m_Accelerometer;

		/// <summary>
		/// Created at field initialisation, so it exists before the constructor subscribes the
		/// accelerometer handler.
		/// </summary>
		Xcellerator m_Xcellerator = new Xcellerator();

		// swipe prorperties
		bool m_hasPlayedSparker;

		double _lastSparking;
		int _consecutiveSparkings;

		bool m_isSwipingLid;
		bool m_KillingFlame;

		/// <summary>
		/// Decays by half per GenerateSparks call.
		/// </summary>
		float m_SparksFlashIntensity = 0.0f;
		int m_SparksActiveFrameCount = 0;
		
		/// <summary>
		/// Seconds left before idle dimming is re-enabled in the timed dimming modes.
		/// </summary>
		public double m_IdleCounter = 0.0;

		Vector2 m_LastPosition = Vector2.Zero;
		bool m_isTapping;

		/// <summary>
		/// Previous frame's button state, used to require a continuous press.
		/// </summary>
		ButtonState m_LastState;

	    public LighterController(GraphicsDevice device, ContentManager manager)
			: base(device, manager)
	    {
			// setup accelerometer
	        m_Accelerometer = new Accelerometer();
	        // If Start fails, the exception is swallowed and no readings arrive, so whip-snap
	        // never triggers.
	        m_Accelerometer.ReadingChanged += accelerometerChanged;
            try
	        {
	            m_Accelerometer.Start();
	        }
	        catch (AccelerometerFailedException)
	        {
	            // could not start the accelerometer
	        }

			BackgroundColor = Color.Black;
		}

		public void EmitSparksAt( bool foreground, float px, float py, int startIndex, int endIndex, float speed, float speedVariance, float minAngle, float maxAngle, float sparkWidth, float timeAdvance, float minSparkIntensity, float maxSparkIntensity )
		{
			// Flips y against the case height, then scales both axes by 480/320, so px 100 becomes
			// 150.
			py = m_Lighter.CaseY - py;
			px = px / 320 * 480;
			py = py / 320 * 480;

			Random Generator = new Random();
			for (int i = startIndex; i <= endIndex; i++)
			{
				float x1 = (float)Generator.NextDouble();
				// x1 in [0,1) interpolates from maxAngle toward minAngle, and the result is
				// mirrored with π minus the angle, to match the horizontally flipped sprite.
				float angle = Convert.ToSingle( Math.PI - ( minAngle * x1 + maxAngle * ( 1 - x1 ) ) );

				// Gives a value in [-1, 1), so speed varies by up to ±speedVariance.
				float sparkSpeedScale = (float)Generator.NextDouble() * 2 - 1;
				float sparkSpeed = speed + sparkSpeedScale * speedVariance;

				float sparkOpacity = (float)Generator.NextDouble();

				Sprite Spark = new Sprite( m_SparkTexture );

				Spark.Effects = SpriteEffects.FlipHorizontally;
				Spark.CenterOrigin();

				// At equal speed, background sparks are drawn twice as long as foreground ones.
				Spark.Scale = new Vector2( sparkSpeed / ( foreground ? 64 : 32 ), sparkWidth / 12 );

				// The spark centre is placed back from the emission point along its direction by
				// speed × (timeAdvance + 1).
				Vector2 sparkVector = new Vector2( (float)Math.Cos( angle ) * sparkSpeed * ( timeAdvance + 1 ), (float)Math.Sin( angle ) * sparkSpeed * ( timeAdvance + 1 ) );
				
				Spark.Position = new Vector2( px, py ) - sparkVector;
				
				Spark.Rotation = angle;
				Spark.Opacity = 1.0f;

				// Each slot holds at most one sprite in the view tree; a reused index drops its
				// old sprite first.
				if (m_Sparks[i] != null)
					RemoveSubview(m_Sparks[i]);

				m_Sparks[i] = Spark;

				if (foreground)
					AddSubview(Spark);
				else
					InsertSubview(Spark, m_Lighter);

				// m_NumSparks is one past the highest slot used and bounds the fade loop. Indices
				// must stay below MAX_NUM_SPARKS.
				if (m_NumSparks < (i + 1))
					m_NumSparks = i + 1;
			}
		}

		public void UpdateSparks( GameTime gameTime )
		{
			for (int i = 0; i < m_NumSparks; i++)
			{
				if (m_Sparks[i] != null)
				{
					// Opacity decays geometrically: after three updates it is 0.343.
					m_Sparks[i].Opacity *= 0.7f;
				}
			}
		}
		
		public void ClearSparks()
		{
			// Walks the whole array rather than m_NumSparks, so no stale sprite survives a reset.
			for (int i = 0; i < m_Sparks.Length; i++)
			{
				if (m_Sparks[i] != null)
				{
					RemoveSubview(m_Sparks[i]);
					m_Sparks[i] = null;
				}
			}

			m_NumSparks = 0;
		}

		/// <summary>
		/// l must be non-null. The lighter is added before the spark texture is loaded; sparks
		/// created later use the new texture.
		/// </summary>
		void SetLighter(Lighter l)
		{
			ResetIdleCounter();

			// remove old lighter
			if (m_Lighter != null)
			{
				RemoveSubview(m_Lighter);
				m_Lighter = null;
			}

			// set new lighter
			m_Lighter = l;
			Rectangle frame = new Rectangle();
			frame.X = 0;
			frame.Y = 0;
			frame.Width = 480;
			frame.Height = 800;

			m_Lighter.Frame = frame;
			AddSubview(m_Lighter);			
			resetFlame();

            m_SparkTexture = m_Manager.Load<Texture2D>("Images/" + m_Lighter.Definition.SparkImage);
		}

		void accelerometerChanged(object sender, AccelerometerReadingEventArgs e)
		{
			if( m_Xcellerator != null )
				m_Xcellerator.updateHistory( (float)e.X, (float)e.Y, (float)e.Z );
		}

		void HandleSwipeDown(GestureSample gesture)
		{
			float dragDistance = 0.0f;

			// portrait mode setting ONLY
			{
				// Vertical drag is scaled by 480/800, so 50 px becomes 30. Upward drags count as
				// zero.
				dragDistance = ( gesture.Delta.Y / 800 * 480 );
				if( dragDistance < 0.0f ) dragDistance = 0.0f;
			}

			if( m_Lighter.modelState != Lighter.LighterState.LidOpen && m_Lighter.modelState != Lighter.LighterState.Sparking && m_Lighter.modelState != Lighter.LighterState.Running )
			{
				return;
			}
				
			// The rotation in degrees is distance/264 × 180, so a 30 unit drag turns the sparker
			// about 20.5°.
			m_Lighter.rotateSparkerClockwiseBy( dragDistance / kSparkerCircumference * 180 );

			// Limit notion of a "fast" swipe relative to a maximum sparker velocity
			if( dragDistance * kSparkerRotationFactor < kMaxRotationVelocity )
			{
				m_Lighter.setSparkerRotationVelocityByAveraging( dragDistance * kSparkerRotationFactor );
			}
			else
			{
				m_Lighter.setSparkerRotationVelocityByAveraging( kMaxRotationVelocity );
			}

			// Sound handling
			if( dragDistance > kMinSparkingSwipe && !m_hasPlayedSparker )
			{
				// Volume is drag/37.5. Since drag exceeds 25 here, it starts above 0.67 and
				// saturates at 1 from 37.5.
				float vol = Convert.ToSingle( Math.Abs( dragDistance / (kSparkerRotationFactor * 1.875 ) ) );
				vol = Math.Min( kMaxEffectVolume, Math.Max( 0, vol ) );

				if (UserSettings.PersistentSettings.SoundEffects)
					m_Sparker.Play(vol, 0, 0);

				// Limits the sparker sound to once per press; Update clears this flag on release.
				m_hasPlayedSparker = true;
				
				// if no longer running, cause state transition to sparking
				if( m_Lighter.modelState != Lighter.LighterState.Running &&
					shouldSparkingCauseLighting() )
				{
					m_Lighter.modelState = Lighter.LighterState.Sparking;
				}
			}
		}

		/// <summary>
		/// Decides whether a spark attempt ignites the flame. maxSparks is a threshold out of
		/// MAX_NUM_SPARKS; a roll r.Next(100) at or below it succeeds, so the chance is (maxSparks
		/// + 1)/100. Unknown settings keep 100 and always succeed.
		/// </summary>
		private bool shouldSparkingCauseLighting(){
			int maxSparks = MAX_NUM_SPARKS;
            switch (UserSettings.PersistentSettings.SparkingOdds)
            {
                case "PrettyGood":
                    maxSparks = 50;
                    break;
                case "IFeelLucky":
		            maxSparks = 12;
                    break;
                case "SoreThumb":
		            maxSparks = 2;
                    break;
            }
			double now = iLightrGame.CurrentTime.TotalGameTime.TotalSeconds;
			// Attempts under a second apart raise the threshold. With "IFeelLucky" (12), the
			// counter reaches 1 on the second quick try (12) and 2 on the third (24). "PrettyGood"
			// reaches 100 on its third quick try and then always succeeds.
			if ((now - _lastSparking) < kConsecutiveSparkingTime)
			{
				_consecutiveSparkings++;
				maxSparks *= _consecutiveSparkings; 
			} 
			else 
			{
				_consecutiveSparkings = 0;
			}
			Random r = new Random();
			if (maxSparks < MAX_NUM_SPARKS){
				// _lastSparking is 0 at start and after any success, so the first attempt of a
				// streak gets half odds: 12 becomes 6, giving a 7% chance.
				if (_lastSparking == 0){
					maxSparks /=2;
				}
				int success = r.Next(MAX_NUM_SPARKS);
				if (success > maxSparks){
					// Only a failure records the time; a success clears both fields, so the next
					// streak starts fresh.
					_lastSparking = now;
					return false;
				}
			}
			_lastSparking = 0;
			_consecutiveSparkings = 0;
			return true;
		}

		void HandleSwipeLidClosed(GestureSample gesture)
		{
			if( m_Lighter.modelState != Lighter.LighterState.LidOpen && m_Lighter.modelState != Lighter.LighterState.Running )
			{
				return;
			}
				
			float dragDistance = 0.0f;

			// portrait mode setting ONLY
			{
				dragDistance += gesture.Delta.X;
			}

			// Only a rightward X delta over 150 in a single frame closes the lid. The flame then
			// fades through m_KillingFlame instead of being removed at once.
			if (dragDistance > kMinLidClosingSwipe)
			{
				m_Lighter.modelState = Lighter.LighterState.LidClosing;
				m_KillingFlame = true;		// causes flame to be killed gradually (prevents premature flame undersuction progression and thrust behaviors)

				if (UserSettings.PersistentSettings.SoundEffects)
					m_LidCloseFull.Play(1, 0, 0);
			}
		}

		void HandleSwipeLid(GestureSample gesture)
		{
			if (m_Lighter.modelState != Lighter.LighterState.LidClosed && m_Lighter.modelState != Lighter.LighterState.LidOpening)
				return;

			float dragMagnitude = 0.0f;
			// Axes are weighted differently: Delta (30, -40) becomes (20, -24), with length about
			// 31.2.
			dragMagnitude = (gesture.Delta * new Vector2(0.666666667f, 0.6f)).Length();

			// Y is negated, so upward screen drags give positive angles.
			float dragAngle = (float)(Math.Atan2(-gesture.Delta.Y, gesture.Delta.X) * 180 / Math.PI);

			if (m_Lighter.hasRightSideLidHinge)
			{
				// Drags in these angle ranges count as closing and make the magnitude negative;
				// the ranges mirror with the hinge side.
				if (dragAngle > 150.0f || dragAngle < -40.0f)
				{
					dragMagnitude *= -1.0f;
				}
			}
			else
			{
				// flip 'right' lid opening only - ignore otherwise
				if (dragAngle > -140.0f && dragAngle < 30.0f)
				{
					dragMagnitude *= -1.0f;
				}
			}
			
			// determine relative distance of drag start point from lid hinge to reduce velocity throw for drags closer to hinge
			float widthArea = m_Frame.Width;
			// Uses the drag's start point. For a left hinge it is mirrored so that 0 always means
			// at the hinge.
			float relativeDragXPosition = (gesture.Position - gesture.Delta).X / widthArea;

            if (!m_Lighter.hasRightSideLidHinge)
            {
                relativeDragXPosition = 1.0f - relativeDragXPosition;
            }

			// Interpolates 0.075..0.7 by distance from the hinge; halfway gives 0.3875.
			float lidTrackingSmootherUnitX = relativeDragXPosition * ( kLidTrackingSmootherMax - kLidTrackingSmootherMin ) + kLidTrackingSmootherMin;
			// A closed lid ignores closing-direction drags, so it can't be pushed below closed.
			if (m_Lighter.modelState == Lighter.LighterState.LidClosed && dragMagnitude < 0.0f)
				return;
			
			m_Lighter.rotateLidCounterClockwiseBy(dragMagnitude * lidTrackingSmootherUnitX );

			// Only the positive side is capped. Velocity is 450 × mag/25, so a magnitude of 10
			// gives 180 deg/s; negative drags give negative velocity.
			if (dragMagnitude > kFastLidVelocity)
				dragMagnitude = kFastLidVelocity;
				
			m_Lighter.lidVelocity = kMaxRotationVelocity * (dragMagnitude / kFastLidVelocity );
			m_isSwipingLid = true;
		}

		void UpdateLighter( GameTime gameTime )
		{
			float dt = (float)(gameTime.ElapsedGameTime.TotalSeconds);
			
			if (m_Lighter.modelState != Lighter.LighterState.StandBy)
			{
                // This return covers only the non-StandBy branch; StandBy still reaches the spring
                // and closing code below.
                if (dt == 0.0f)
                {
                    return;
                }

				if( m_Lighter.modelState == Lighter.LighterState.LidOpening )
				{
					if( !m_isSwipingLid )
					{
						// Gravity acts only while no lid swipe is held. At 45 fps it takes about
						// 26.7 deg/s off per frame.
						m_Lighter.changeLidVelocityBy( -kLidGravity * dt ); // velocity in degrees per second
						m_Lighter.rotateLidCounterClockwiseBy( m_Lighter.lidVelocity * dt );
					}

					// Spring takes over once approaching 45 to -45, modelState changes to LIDSPRINGOPENING.
					if( m_Lighter.isLidRotatedBeyondSpringAngle )
					{
						if (UserSettings.PersistentSettings.SoundEffects)
							m_LidOpenHalfEnd.Play( 1, 0, 0 );
						m_Lighter.modelState = Lighter.LighterState.LidSpringOpening;
					}
				}

				// If close to lid closed, snap it and change modelState to LIDCLOSED
				if( m_Lighter.isLidRotatedAtOrBelowXAxis )
				{
					m_Lighter.lidRotation = 0.0f;
	
					if( m_Lighter.modelState != Lighter.LighterState.LidClosed )
					{
						// The close sound scales with lid speed over 440 and plays only on the
						// transition into LidClosed.
						float vol = Convert.ToSingle( Math.Abs( m_Lighter.lidVelocity / kMaxLidCloseVelocity ) );
						vol = Math.Max( vol, 0.0f );
						vol = Math.Min( vol, 1.0f );

						if (UserSettings.PersistentSettings.SoundEffects)
							m_LidCloseHalf.Play(vol, 0, 0);
					}

					if( m_Lighter.modelState != Lighter.LighterState.LidClosed )
					{
						if( m_Lighter.modelState == Lighter.LighterState.KillingFlame )
						{
							m_Lighter.modelState = Lighter.LighterState.LidClosed;
						}
						else
						{
							m_Lighter.modelState = Lighter.LighterState.LidClosed;
						}
					}
				} else if (m_Lighter.modelState == Lighter.LighterState.LidClosed && m_Lighter.isLidRotatedOpen) {
                    // The opening sound is lidVelocity/220, clamped to [0.5, 1], so even a slow
                    // lift is audible.
                    double vel = Math.Abs(m_Lighter.lidVelocity / 220.0f);
                    if (vel > 1.0)
                    {
                        vel = 1.0;
                    }
                    if (vel < 0.5)
                    {
                        vel = 0.5;
                    }

                    if (UserSettings.PersistentSettings.SoundEffects)
                        m_LidOpenHalfBegin.Play((float)vel, 0, 0);
					
					m_Lighter.modelState = Lighter.LighterState.LidOpening;
				}

				// if the lid is not closed and we are not just sitting there, apply deceleration to the unweight
				if( m_Lighter.modelState != Lighter.LighterState.LidClosed && m_Lighter.modelState != Lighter.LighterState.StandBy)
				{
                    // The flame starts only once the sparker has slowed below 400. A capped 450
                    // swipe under 600 deg/s² friction gets there in about 0.083 s. startFlame
                    // switches the state to Running, so this fires once per Sparking phase.
                    if (m_Lighter.modelState == Lighter.LighterState.Sparking && m_Lighter.sparkerRotationVelocity < 400)
                    {
                        startFlame();
                    }
					m_Lighter.changeSparkerVelocityBy( -kRotationFriction * dt );
					
					if( m_Lighter.sparkerRotationVelocity < 0.0f )
						m_Lighter.sparkerRotationVelocity = 0.0f;
					else
						m_Lighter.rotateSparkerClockwiseBy( m_Lighter.sparkerRotationVelocity * dt );
				}

				if (m_KillingFlame)
				{
					if (m_Flame != null)
					{
						m_Flame.g_doInflow = false;
						m_Flame.g_flameKillTime += dt;
						// flameKillTime × 45 counts elapsed frames at the rendering rate. After
						// 0.2 s the factors reach about 7.5 and 1478.
						m_Flame.g_buoyancyModFactor = (float)Math.Pow(1.25f, m_Flame.g_flameKillTime * kRenderingFPS);
						m_Flame.g_coolModFactor = (float)Math.Pow(2.25f, m_Flame.g_flameKillTime * kRenderingFPS);
						
						// if flame dead, permit resumption of control
						if (!m_Flame.g_flameIsAlive)
						{
							m_Flame.g_flameKillTime = 0.0f;
							m_KillingFlame = false;
							resetFlame();
						}
					}
					else
					{
						m_KillingFlame = false;
					}
				}

				if( m_Lighter.modelState == Lighter.LighterState.LidOpen || m_Lighter.modelState == Lighter.LighterState.Sparking || m_Lighter.modelState == Lighter.LighterState.Running )
				{
					if (m_Lighter.sparkerRotationVelocity > 0)
					  GenerateSparks();
				}
				
				if( m_Lighter.modelState == Lighter.LighterState.Running)
				{
					m_Xcellerator.handleFlameInteraction();
				}
				
				// make whip snap responsiveness a little more accommodating depending on whether or not we're running
				float whipsnapThreshold = kWhipSnapEasyThreshold;
				if( m_Lighter.modelState == Lighter.LighterState.Running )
					whipsnapThreshold = kWhipSnapHardThreshold;

				if( m_Xcellerator.didWhipSnapOccurAboveThreshold( whipsnapThreshold ) )
				{
					if( m_Lighter.modelState == Lighter.LighterState.LidClosed )
					{
						m_Lighter.modelState = Lighter.LighterState.LidSpringOpening;

						if (UserSettings.PersistentSettings.SoundEffects)
							m_LidOpenFull.Play(1, 0, 0);
					}
					else if( m_Lighter.modelState == Lighter.LighterState.LidOpen || m_Lighter.modelState == Lighter.LighterState.Running )
					{
						m_Lighter.modelState = Lighter.LighterState.LidClosing;
						// Unlike a closing swipe, a whip-snap close removes the flame at once.
						resetFlame();

						if (UserSettings.PersistentSettings.SoundEffects)
							m_LidCloseFull.Play(1, 0, 0);
					}
				}
				
			}
			
			// A LidOpening lid that has already reached the max angle is also finished by the
			// spring.
			if( m_Lighter.modelState == Lighter.LighterState.LidSpringOpening ||
				(
					m_Lighter.modelState == Lighter.LighterState.LidOpening &&
					m_Lighter.isLidRotatedAtOrBeyondMaxAngle
				) )
			{
				// 700 deg/s is about 15.6° per frame at 45 fps.
				m_Lighter.rotateLidCounterClockwiseBy( kSpringLidVelocity * dt ); // velocity in degrees per second

				if( m_Lighter.isLidRotatedAtOrBeyondMaxAngle )
				{
					m_Lighter.lidRotation = Lighter.kMaxLidAngle;
					m_Lighter.modelState = Lighter.LighterState.LidOpen;
					resetFlame();
				}
					
			} 
			else if( m_Lighter.modelState == Lighter.LighterState.LidClosing )
			{
				// Only clamps the angle. LidClosed, with its sound, is set on the next frame by
				// the snap block above, because LidClosing is not StandBy.
				m_Lighter.rotateLidClockwiseBy( kSpringLidVelocity * dt ); // velocity in degrees per second

				if( m_Lighter.isLidRotatedAtOrBelowXAxis )
					m_Lighter.lidRotation = 0.0f;
			}
		}


		void startFlame()
		{
			m_Lighter.modelState = Lighter.LighterState.Running;
			
			// Each call builds a new renderer; resetFlame is the only place that removes it.
			m_Flame = new VolumeRenderer2D(new Point(480, 510), m_Device, m_Manager, m_Xcellerator);

			Rectangle frame = m_Flame.Frame;
			frame.X -= 20;
			frame.Y -= 40;
			m_Flame.Frame = frame;
			InsertSubview( m_Flame, m_Lighter );
		}
		
		void resetFlame()
		{
			// Clears the fade flag too, so UpdateLighter stops touching a removed flame.
			m_KillingFlame = false;
			
			if (m_Flame != null)
			{
				RemoveSubview(m_Flame);
				m_Flame = null;
			}
		}

		void GenerateSparks()
		{
			// The flash halves on every call, even when the sparker is below the sparking minimum,
			// so the flash fades out after sparking stops. The active-frame count grows only while
			// the intensity stays above 0.2; that count gates the hole bursts below.
			m_SparksFlashIntensity *= 0.5f;

			if( m_SparksFlashIntensity > 0.2f )
			{
				m_SparksActiveFrameCount++;
			}
			else
			{
				ClearSparks();
				m_SparksActiveFrameCount = 0;
			}

			m_Lighter.Flash = ( m_SparksFlashIntensity * 2 );

			if( m_Lighter.sparkerRotationVelocity < kMinSparkingRotVelocity )
				return;


			// Maps 0..450 deg/s onto 1.05..1.30 and raises it to the 15th power. At 25 this gives
			// about 2.5, at 225 about 11.2, and at 450 about 51.2. The burst thresholds 16 and 23
			// correspond to sparker speeds of about 275 and 329.
			float speedScale = Convert.ToSingle( m_Lighter.sparkerRotationVelocity / kMaxRotationVelocity * 0.25 + 1.05 );
			speedScale = Convert.ToSingle( Math.Pow( speedScale, 15 ) );

			// Flash is (v/450)²: 1.0 at full speed and 0.25 at half.
			m_SparksFlashIntensity = m_Lighter.sparkerRotationVelocity / kMaxRotationVelocity;
			m_SparksFlashIntensity *= m_SparksFlashIntensity;

			float PI_o_180 = (float)Math.PI / 180;
			float sparkWidth = 1.25f;
			float sparkMinIntensity = 0.5f;
			float sparkMaxIntensity = 2.0f;

			Vector2 sparksEmissionPos = m_Lighter.sparksEmissionPos;
			float sparksEmissionAngle = m_Lighter.sparksEmissionAngle;
			float oppEmissionAngle = 180.0f - sparksEmissionAngle;
			var px = sparksEmissionPos.X;
			var py = sparksEmissionPos.Y;

			px = sparksEmissionPos.X + 1.0f; py = sparksEmissionPos.Y + -2.0f;
			float fromAngle = (sparksEmissionAngle-5.0f) * PI_o_180, toAngle = (sparksEmissionAngle+5.0f) * PI_o_180;
			float cosine = Convert.ToSingle( Math.Cos( sparksEmissionAngle * PI_o_180 ) );
			float sine = Convert.ToSingle( Math.Sin( sparksEmissionAngle * PI_o_180 ) );

			var random = new Random();

			// Twenty main-stream sparks in slots 0..19. Each step adds jitter in [-1, 1) × 2.25
			// along the emission direction to the previous position, so the points random-walk
			// along that line.
			for (int i = 0; i <= 19; i++)
			{
				var jitter = (float)random.NextDouble();
				jitter *= 2;
				jitter--;

				px += jitter * cosine * 2.25f;
				py += jitter * sine * 2.25f;

				EmitSparksAt( true, px, py, i, i,
					0.50f * speedScale,         // speed
					0.20f * speedScale,         // speedVariance
					fromAngle, toAngle,         // min, max angle
					sparkWidth * 2,      // sparkWidth 1.25
					1.5f,            // timeAdvance
					sparkMinIntensity,  // min spark intensity
					sparkMaxIntensity * 2); // max spark intensity
			}

			if( speedScale > 18 )
			{
				px = sparksEmissionPos.X - 5.0f; py = sparksEmissionPos.Y + 5.0f;
				fromAngle = (sparksEmissionAngle-30.0f) * PI_o_180; toAngle = (sparksEmissionAngle+30.0f) * PI_o_180;
				EmitSparksAt( true, px, py, 20, 22,
					2.20f * speedScale,         // speed
					1.50f * speedScale,         // speedVariance
					fromAngle, toAngle,         // min, max angle
					sparkWidth * 2,      // sparkWidth
					0.01f,           // timeAdvance
					sparkMinIntensity,  // min spark intensity
					sparkMaxIntensity ); // max spark intensity
			}

			// Holds at least six entries, since indices 0..5 are read.
			Vector2[] sparksHoleEmissions = m_Lighter.sparksHoleEmissions;

			if( m_SparksActiveFrameCount > 0 && speedScale > 16 )
			{
				px = sparksHoleEmissions[0].X;
				py = sparksHoleEmissions[0].Y;
				fromAngle = (oppEmissionAngle-70.0f) * PI_o_180;
				toAngle = (oppEmissionAngle+10.0f) * PI_o_180;
				EmitSparksAt( true, px, py, 23, 25,
					1.50f * speedScale,         // speed
					1.20f * speedScale,         // speedVariance
					fromAngle, toAngle,         // min, max angle
					sparkWidth * 0.7f,      // sparkWidth
					0.03f,           // timeAdvance
					sparkMinIntensity,  // min spark intensity
					sparkMaxIntensity );    // max spark intensity
			}

			if( m_SparksActiveFrameCount > 1 && speedScale > 18 )
			{
				px = sparksHoleEmissions[1].X;
				py = sparksHoleEmissions[1].Y;
				fromAngle = (oppEmissionAngle-60.0f) * PI_o_180;
				toAngle = (oppEmissionAngle-0.0f) * PI_o_180;
				EmitSparksAt( true, px, py, 26, 27,
					1.50f * speedScale,         // speed
					1.20f * speedScale,         // speedVariance
					fromAngle, toAngle,         // min, max angle
					sparkWidth * 0.7f,      // sparkWidth
					0.03f,           // timeAdvance
					sparkMinIntensity,  // min spark intensity
					sparkMaxIntensity );    // max spark intensity
			}

			if( m_SparksActiveFrameCount > 2 && speedScale > 20 )
			{

				px = sparksHoleEmissions[2].X;
				py = sparksHoleEmissions[2].Y;
				fromAngle = (sparksEmissionAngle-120.0f) * PI_o_180;
				toAngle = (sparksEmissionAngle-60.0f) * PI_o_180;
				EmitSparksAt( true, px, py, 28, 28,
					1.50f * speedScale,         // speed
					1.20f * speedScale,         // speedVariance
					fromAngle, toAngle,         // min, max angle
					sparkWidth * 0.7f,      // sparkWidth
					0.03f,           // timeAdvance
					sparkMinIntensity,  // min spark intensity
					sparkMaxIntensity );    // max spark intensity
			}

			if( m_SparksActiveFrameCount > 1 && speedScale > 18 )
			{
				px = sparksHoleEmissions[3].X;
				py = sparksHoleEmissions[3].Y;
				fromAngle = (oppEmissionAngle-150.0f) * PI_o_180;
				toAngle = (oppEmissionAngle-90.0f) * PI_o_180;
				EmitSparksAt( true, px, py, 29, 31,
					1.50f * speedScale,         // speed
					1.20f * speedScale,         // speedVariance
					fromAngle, toAngle,         // min, max angle
					sparkWidth * 0.7f,      // sparkWidth
					0.01f,           // timeAdvance
					sparkMinIntensity,  // min spark intensity
					sparkMaxIntensity );    // max spark intensity
			}

			if( m_SparksActiveFrameCount > 2 && speedScale > 20 )
			{
				px = sparksHoleEmissions[4].X;
				py = sparksHoleEmissions[4].Y;
				fromAngle = (oppEmissionAngle-130.0f) * PI_o_180;
				toAngle = (oppEmissionAngle-70.0f) * PI_o_180;
				EmitSparksAt( true, px, py, 32, 33,
					1.50f * speedScale,         // speed
					1.20f * speedScale,         // speedVariance
					fromAngle, toAngle,         // min, max angle
					sparkWidth * 0.7f,      // sparkWidth
					0.01f,           // timeAdvance
					sparkMinIntensity,  // min spark intensity
					sparkMaxIntensity );    // max spark intensity
			}

			if( m_SparksActiveFrameCount > 3 && speedScale > 22 )
			{
				px = sparksHoleEmissions[5].X;
				py = sparksHoleEmissions[5].Y;
				fromAngle = (oppEmissionAngle-110.0f) * PI_o_180;
				toAngle = (oppEmissionAngle-50.0f) * PI_o_180;
				EmitSparksAt( true, px, py, 34, 34,
					1.50f * speedScale,         // speed
					1.20f * speedScale,         // speedVariance
					fromAngle, toAngle,         // min, max angle
					sparkWidth,      // sparkWidth
					0.01f,           // timeAdvance
					sparkMinIntensity,  // min spark intensity
					sparkMaxIntensity );    // max spark intensity
			}


			if( speedScale > 16 )
			{
				px = sparksEmissionPos.X + cosine * 2.0f;
				py = sparksEmissionPos.Y + sine * 2.0f;
				fromAngle = (sparksEmissionAngle+35.0f) * PI_o_180;
				toAngle = (sparksEmissionAngle+55.0f) * PI_o_180;
				// Background bursts reuse slots 0..16, which the foreground stream filled earlier
				// in this call. EmitSparksAt removes the earlier sprite in those slots.
				EmitSparksAt( false, px, py, 0,  1,
					1.80f * speedScale,         // speed
					1.10f * speedScale,         // speedVariance
					fromAngle, toAngle,         // min, max angle
					sparkWidth * 0.8f,      // sparkWidth
					0.35f,           // timeAdvance
					sparkMinIntensity,  // min spark intensity
					sparkMaxIntensity * 2 );    // max spark intensity
			}

			if( speedScale > 23 )
			{
				px = sparksEmissionPos.X + cosine * 2.0f;
				py = sparksEmissionPos.Y + sine * 2.0f;
				fromAngle = (sparksEmissionAngle+10.0f) * PI_o_180;
				toAngle = (sparksEmissionAngle+35.0f) * PI_o_180;
				EmitSparksAt( false, px, py, 2,  4,
					1.50f * speedScale,         // speed
					1.10f * speedScale,         // speedVariance
					fromAngle, toAngle,         // min, max angle
					sparkWidth,      // sparkWidth
					0.50f,           // timeAdvance
					sparkMinIntensity,  // min spark intensity
					sparkMaxIntensity * 2 );    // max spark intensity
			}

			if( speedScale > 23 )
			{
				px = sparksEmissionPos.X + cosine * 2.5f;
				py = sparksEmissionPos.Y + sine * 5.0f;
				fromAngle = (sparksEmissionAngle-35.0f) * PI_o_180;
				toAngle = (sparksEmissionAngle-10.0f) * PI_o_180;
				EmitSparksAt( false, px, py, 5,  6,
					1.50f * speedScale,         // speed
					1.10f * speedScale,         // speedVariance
					fromAngle, toAngle,         // min, max angle
					sparkWidth,      // sparkWidth
					1.20f,           // timeAdvance
					sparkMinIntensity,  // min spark intensity
					sparkMaxIntensity * 2 );    // max spark intensity
			}

			if( speedScale > 18 )
			{
				px = sparksEmissionPos.X - cosine * 2.0f;
				py = sparksEmissionPos.Y - sine * 2.0f;
				fromAngle = (sparksEmissionAngle-3.0f) * PI_o_180;
				toAngle = (sparksEmissionAngle+3.0f) * PI_o_180;
				EmitSparksAt( false, px, py, 7, 13,
					2.00f * speedScale,         // speed
					1.60f * speedScale,         // speedVariance
					fromAngle, toAngle,         // min, max angle
					sparkWidth * 1,      // sparkWidth
					1.50f,           // timeAdvance
					sparkMinIntensity, // min spark intensity
					sparkMaxIntensity * 2); // max spark intensity
			}

			if( m_SparksActiveFrameCount > 2 && speedScale > 18 )
			{
				px = sparksEmissionPos.X - 5.0f;
				py = sparksEmissionPos.Y + 5.0f;
				fromAngle = (sparksEmissionAngle+10.0f) * PI_o_180;
				toAngle = (sparksEmissionAngle+60.0f) * PI_o_180;
				EmitSparksAt( false, px, py, 14, 16,
					1.80f * speedScale,         // speed
					1.50f * speedScale,         // speedVariance
					fromAngle, toAngle,         // min, max angle
					sparkWidth * 1,         // sparkWidth
					0.50f,           // timeAdvance
					sparkMinIntensity, // min spark intensity
					sparkMaxIntensity); // max spark intensity
			}
		}

	    protected override void InnerLoadContent(ContentManager content)
		{
			//Load sounds
			m_LidCloseHalf = content.Load<SoundEffect>("Sounds/LidCloseHalf");
			m_LidOpenHalfBegin = content.Load<SoundEffect>("Sounds/LidOpenHalfBegin");
			m_LidOpenHalfEnd = content.Load<SoundEffect>("Sounds/LidOpenHalfEnd");
			m_LidCloseFull = content.Load<SoundEffect>("Sounds/LidCloseFull");
			m_LidOpenFull = content.Load<SoundEffect>("Sounds/LidOpenFull");
			m_Sparker = content.Load<SoundEffect>("Sounds/Sparker");

			if (UserSettings.PersistentSettings.CaseInstructions)
			{
				TextSprite Hint = new TextSprite(new Vector2(m_Frame.Width / 2, m_Frame.Height / 3), content.Load<SpriteFont>("Fonts/Segue@24"), AppResources.TapToChoose);
				Hint.Origin = Hint.Size / 2;
				AddSubview(Hint);

				// Opacity is clamped to 1 in case v passes 1.
				Animate(7, 0, 7, null, delegate(double v)
				{
					if (v >= 1)
						Hint.Opacity = 1;
					else
						Hint.Opacity = (float)v;
				}, null);
			}

	        base.InnerLoadContent(content);
	    }

        private void ResetIdleCounter()
        {
		    // Other settings leave the counter untouched.
		    switch (UserSettings.PersistentSettings.DelayDimming)
		    {
			    case "Time2Minutes":
				    m_IdleCounter = 2 * 60.0;
				    break;

			    case "Time5Minutes":
				    m_IdleCounter = 5 * 60.0;
				    break;
		    }
        }

		public override void Update(GameTime gameTime)
		{
            if (!AcceptInput)
                return;

			MouseState mouseState = Mouse.GetState();

            // Per-press flags reset on release; any press restarts the idle countdown.
            if (mouseState.LeftButton == ButtonState.Released)
            {
                m_hasPlayedSparker = false;
                m_isSwipingLid = false;
            }
            else
            {
                ResetIdleCounter();
            }

			MouseState curState = Mouse.GetState();

			GestureSample gesture = new GestureSample(GestureType.FreeDrag,
					TimeSpan.FromSeconds(gameTime.ElapsedGameTime.TotalSeconds),
					new Vector2(curState.X, curState.Y),
					Vector2.Zero,
					new Vector2(curState.X, curState.Y) - m_LastPosition,
					Vector2.Zero);

            // Handlers need the button held on this frame and the last, so the first touch frame
            // doesn't produce a jump from a stale m_LastPosition.
            if (curState.LeftButton == ButtonState.Pressed && m_LastState == ButtonState.Pressed)
            {
				if (m_Lighter.modelState == Lighter.LighterState.LidClosed ||
					m_Lighter.modelState == Lighter.LighterState.LidOpening)
				{
					HandleSwipeLid(gesture);
				}
				
				// In Sparking, HandleSwipeLidClosed returns early, so a closing swipe does nothing
				// until Running.
				if( m_Lighter.modelState == Lighter.LighterState.LidOpen ||
					m_Lighter.modelState == Lighter.LighterState.Sparking ||
					m_Lighter.modelState == Lighter.LighterState.Running )
				{
					HandleSwipeDown(gesture);
				}

				if (m_Lighter.modelState == Lighter.LighterState.LidOpen ||
					m_Lighter.modelState == Lighter.LighterState.Sparking ||
					m_Lighter.modelState == Lighter.LighterState.Running )
				{
					HandleSwipeLidClosed(gesture);
				}
            }

            m_LastPosition = new Vector2( curState.X, curState.Y );
			m_LastState = curState.LeftButton;

            // While Running, m_Flame is set, because startFlame sets the state and the renderer
            // together.
            if (m_Lighter.modelState == Lighter.LighterState.Running)
            {
                MouseState nextState = Mouse.GetState();

                if (nextState.LeftButton == ButtonState.Pressed)
                {
                    m_isTapping = true;

                    m_Flame.g_TouchPointX = nextState.X;
			        m_Flame.g_TouchPointY = nextState.Y;

			        float xNorm = (float)nextState.X / (float)m_Frame.Width;
			        // y is normalised against the flame's height, not the controller's.
			        float yNorm = 1.0f - (float)nextState.Y / (float)m_Flame.Frame.Height;

			        float fingerWidth = 3.0f;
			        m_Flame.flame.enableRadialForceTouch(xNorm, yNorm, fingerWidth, 1.0f);
                }
                else if (m_isTapping && nextState.LeftButton == ButtonState.Released)
                {
                    m_isTapping = false;
                    m_Flame.flame.disableRadialForceTouch();
                }
            }

            UpdateLighter(gameTime);


            UpdateSparks(gameTime);
				
			// UpdateLighter may already have called GenerateSparks this frame; every call halves
			// the flash before re-deriving it.
			if( m_Lighter.modelState == Lighter.LighterState.LidOpen || m_Lighter.modelState == Lighter.LighterState.Sparking || m_Lighter.modelState == Lighter.LighterState.Running )
			{
				if( m_Lighter.sparkerRotationVelocity > 0 )
					GenerateSparks();
				else
					ClearSparks();
			}

			switch (UserSettings.PersistentSettings.DelayDimming)
			{
				case "Off":
					if (PhoneApplicationService.Current.UserIdleDetectionMode != IdleDetectionMode.Enabled)
						PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Enabled;
					break;

				case "Forever":
					if (PhoneApplicationService.Current.UserIdleDetectionMode != IdleDetectionMode.Disabled)
						PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
					break;

				case "Time2Minutes":
				case "Time5Minutes":
					// Idle detection comes back once the remaining time drops under one frame; 2
					// minutes is 120 s.
					if (m_IdleCounter < gameTime.ElapsedGameTime.TotalSeconds)
					{
						PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Enabled;
					}
					else
					{
						PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
					}

					// Counts down to zero or just below and stops there.
					if (m_IdleCounter > 0)
						m_IdleCounter -= gameTime.ElapsedGameTime.TotalSeconds;
					break;
			}

			base.Update(gameTime);

        }
	}
}
