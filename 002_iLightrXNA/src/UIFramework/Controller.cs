/*
 * Adds a frame-driven animation system and slide transitions to a View that fills the viewport,
 * and gates touch input behind AcceptInput. Animate wraps a start value, end value, duration,
 * optional curve and per-frame callback in an Animation kept in m_Animations, and returns a
 * closure that removes it. Update steps each stored animation once per frame, and each one removes
 * itself when its time is up. Wipe builds on Animate to slide one view out and another in, keeping
 * both cancel closures so that a new wipe first stops the previous one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace UIFramework
{
    abstract class Controller : View, IController, IUserInteraction
    {
        #region Wipe transitions

        /// <summary>
        /// Slot 0 holds the cancel closure for the outgoing view's slide and slot 1 the one for the
        /// incoming view; each is set back to null when its animation completes.
        /// </summary>
        CancelAnimation[] m_CancelWipe = new CancelAnimation[2];

        public enum WipeDirection { Left, Right, Up, Down }
        public delegate void AnimationUpdate(double v);
        public delegate void AnimationCompleted();
        public delegate double AnimationCurve(double v);
        public delegate void CancelAnimation();

        public void Wipe(IView from, IView to, WipeDirection direction, float duration, AnimationCurve curve)
        {
            Wipe(from, to, direction, duration, curve, null);
        }
        public void Wipe(IView from, IView to, WipeDirection direction, float duration, AnimationCurve curve, EventDelegate completion)
        {
            // Cancelling only removes the animations from the update list, so an interrupted wipe
            // leaves its views where they stopped and never runs its completion callbacks.
            for (int i = 0; i < m_CancelWipe.Length; i++)
                if (m_CancelWipe[i] != null)
                    m_CancelWipe[i].Invoke();
            int animations = 0;

            float target = 0;

            // target is how far the outgoing view travels: a full frame width or height, negative
            // for Left and Up. With a 480-wide frame, Left moves the outgoing view from 0 to -480
            // while the incoming one goes from 480 to 0.
            switch (direction)
            {
                case WipeDirection.Left:
                    target = -Frame.Width;
                    break;
                case WipeDirection.Right:
                    target = Frame.Width;
                    break;
                case WipeDirection.Up:
                    target = -Frame.Height;
                    break;
                case WipeDirection.Down:
                    target = Frame.Height;
                    break;
            }

            if (from != null)
            {
                animations++;
                // Only the axis matching the direction is rewritten, and the value is truncated to
                // whole pixels.
                m_CancelWipe[0] = Animate(0, target, duration, curve, v =>
                {
                    Rectangle frame = from.Frame;
                    switch (direction)
                    {
                        case WipeDirection.Left:
                        case WipeDirection.Right:
                            frame.Location = new Point((int)v, frame.Location.Y);
                            break;
                        case WipeDirection.Up:
                        case WipeDirection.Down:
                            frame.Location = new Point(frame.Location.X, (int)v);
                            break;
                    }
                    from.Frame = frame;
                },
                () =>
                {
                        from.Visible = false;
                        m_CancelWipe[0] = null;
                        if(completion != null)
                            completion();
                });
            }

            if (to != null)
            {
                to.Visible = false; //We despise flashes, don't we?
                m_CancelWipe[1] = Animate(-target, 0, duration, curve, v =>
                {
                    // Made visible inside the first step, in the same call that moves its frame to
                    // the starting edge.
                    to.Visible = true;
                    Rectangle frame = to.Frame;
                    switch (direction)
                    {
                        case WipeDirection.Left:
                        case WipeDirection.Right:
                            frame.Location = new Point((int)v, frame.Location.Y);
                            break;
                        case WipeDirection.Up:
                        case WipeDirection.Down:
                            frame.Location = new Point(frame.Location.X, (int)v);
                            break;
                    }
                    to.Frame = frame;
                },
                () =>
                {
                    if (from != null)
                        from.Visible = false;
                    m_CancelWipe[1] = null;
                    // The completion is raised from here only when there is no outgoing view, so a
                    // wipe with both views raises it just once, from the outgoing slide.
                    if (completion != null && from == null)
                        completion();
                });
            }
        }

        #endregion

        public Controller(GraphicsDevice device, ContentManager manager)
            : base(new Point(device.Viewport.Width, device.Viewport.Height), device, manager)
        {
            //Customized for the current theme
            BackgroundColor = Theme.Applied.PhoneBackground;
            AcceptInput = true;
        }

        List<Animation> m_Animations = new List<Animation>();
        public virtual void Update(GameTime gameTime)
        {
            // Walks backwards because a finished animation removes itself from m_Animations inside
            // its own Update; going from the end keeps the indices of those not yet visited valid.
            for (int i = m_Animations.Count - 1; i >= 0; i--)
            {
                m_Animations[i].Update(gameTime);
            }
        }

        public virtual void Back()
        {
            Exit();
        }

        public IView View { get { return this; } }

        protected virtual void Exit()
        {
            if (OnExit != null)
                OnExit();
        }
        public event ExitDelegate OnExit;

        protected override void InnerLoadContent(ContentManager content)
        {
            
        }
	
		/// <summary>
		/// When false, the four touch overrides below drop events instead of passing them on to
		/// View.
		/// </summary>
		public bool AcceptInput { get; set; }

        public override void TouchBegan(int count, Vector2 position)
        {
            if (AcceptInput)
                base.TouchBegan(count, position);
        }
        public override void TouchMoved(Vector2 newPosition, Vector2 oldPosition, float timeDelta)
        {
            if (AcceptInput)
                base.TouchMoved(newPosition, oldPosition, timeDelta);
        }
        public override void TouchEnded(int count, Vector2 position)
        {
            if (AcceptInput)
                base.TouchEnded(count, position);
        }
        public override void Gesture(GestureSample sample)
        {
            if (AcceptInput)
                base.Gesture(sample);
        }

        protected class Animation
        {
            double m_Start, m_End, m_Duration;
            AnimationUpdate m_Updater;
            AnimationCurve m_Curve;
            Animation.AnimationCompleted m_Completion;
            /// <summary>
            /// -1 marks not started; the start time is taken at the first Update, so the duration
            /// counts from the first frame the animation is stepped, not from construction.
            /// </summary>
            double m_StartTime = -1;

            public delegate void AnimationCompleted(Animation a);

            public Animation(double startValue, double endValue, double duration, AnimationCurve curve, AnimationUpdate updater, Animation.AnimationCompleted completion)
            {
                m_Start = startValue;
                m_End = endValue;
                m_Duration = duration;
                m_Updater = updater;
                m_Curve = curve;
                m_Completion = completion;
            }

            public void Update(GameTime gameTime)
            {
                if (m_StartTime == -1)
                    m_StartTime = gameTime.TotalGameTime.TotalSeconds;
                // Once the duration has passed, the updater gets the exact end value before
                // completion runs, so the final state does not depend on the curve landing on 1.
                if (gameTime.TotalGameTime.TotalSeconds >= m_StartTime + m_Duration)
                {
                    m_Updater(m_End);
                    if (m_Completion != null)
                        m_Completion(this);
                    return;
                }
                else
                {
                    // The elapsed fraction is shaped by the curve and then blends start and end.
                    // With start 0, end -480, a duration of 0.5 s and 0.25 s elapsed, it is 0.5;
                    // DecelerateCurve turns that into about 0.707, so the value is about -339.
                    double offset = (gameTime.TotalGameTime.TotalSeconds - m_StartTime) / m_Duration;
                    if (m_Curve != null)
                        offset = m_Curve(offset);
                    double value = m_Start * (1 - offset) + m_End * offset;
                    m_Updater(value);
                }
            }
        }

        protected void AddAnimation(Animation a)
        {
            m_Animations.Add(a);
        }
        protected void RemoveAnimation(Animation a)
        {
            m_Animations.Remove(a);
        }

        /// <summary>
        /// The wrapper removes the animation from the list before calling the caller's completion.
        /// The returned closure also just removes it, so a cancelled animation stops at its last
        /// value and its completion never runs.
        /// </summary>
        public CancelAnimation Animate(double startValue, double endValue, double duration, AnimationCurve curve, AnimationUpdate updater, AnimationCompleted completion)
        {
            Animation a = new Animation(startValue, endValue, duration, curve, updater, (_a) =>
                {
                    RemoveAnimation(_a);
                    if (completion != null)
                        completion();
                });
            AddAnimation(a);

            return () => RemoveAnimation(a);
        }

        #region Animation curves
        /*********************/
        /* ANIMATION CURVES: */
        /*********************/
        public static double AccelerateCurve(double value)
        {
            // Each curve maps 0 to 0 and 1 to 1. This one starts slowly and speeds up: 0.5 gives
            // about 0.293.
            return (Math.Sin((value - 1) * Math.PI / 2) + 1);
        }
        public static double DecelerateCurve(double value)
        {
            // Starts fast and slows down: 0.5 gives about 0.707.
            return (Math.Sin(value * Math.PI / 2));
        }
        public static double EaseCurve(double value)
        {
            // Slow at both ends and symmetric: 0.5 gives exactly 0.5.
            return (Math.Cos((value + 1) * Math.PI) + 1) / 2;
        }
        #endregion
    }

}
