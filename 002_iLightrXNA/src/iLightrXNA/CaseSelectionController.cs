/*
 * Shows a horizontally scrolling row of case images from the content case list, each with a
 * flipped reflection, and snaps the row to whole slots after a drag. SelectedIndex and every
 * sprite position derive from m_Offset, the row's scroll position in pixels: 0 for the first case
 * and -480 more for each later slot. A background thread loads case textures in order under a lock
 * on m_Cases. Update takes that lock only when it is free, loads any visible case still missing,
 * and shows, hides, attaches and positions the sprites. Snapping runs through the base Animate,
 * and a double tap leaves through Back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using UIFramework;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using System.Threading;
using Microsoft.Xna.Framework.Input.Touch;
using iLightrTypes;
using System.IO;

namespace iLightrXNA
{
    class CaseSelectionController : Controller
    {
        View m_CaseView, m_AdView;
        Sprite m_SettingsSprite;
        Button m_SettingsButton;

        public event EventDelegate OnSettings;

        /// <summary>
        /// These layout constants are in pixels: the strip kept at the bottom for the ad view, the
        /// gap between a case and its reflection, the height reserved under each case for its
        /// reflection, and the width of one slot in the row.
        /// </summary>
        const int reserveAdvertisementY = 100;
        const int reflectionBuffer = 4;
        const int reserveReflectionY = 120;
        const int caseSpacing = 480;

        List<CaseDefinition> m_Definitions;
        Thread m_LoadThread;

        int SelectedIndex
        {
            get
            {
                // Integer division truncates toward zero, so an offset partway into a slot still
                // selects the slot it started from: -700 / -480 gives 1.
                return m_Offset / -caseSpacing;
            }
        }

        public CaseDefinition SelectedCase
        {
            get
            {
                return m_Definitions[SelectedIndex];
            }
        }

        /// <summary>
        /// Jumps straight to the named case with no animation; an unknown name leaves the offset
        /// unchanged.
        /// </summary>
        public void SelectCase(string name)
        {
            for (int i = 0; i < m_Definitions.Count; i++)
            {
                if (m_Definitions[i].Name == name)
                {
                    m_Offset = i * -caseSpacing;
                    return;
                }
            }
        }

        /// <summary>
        /// Like SelectCase, this also scrolls to the case it finds, and it throws when no name
        /// matches.
        /// </summary>
        public CaseDefinition DefinitionForName(string name)
        {
            for (int i = 0; i < m_Definitions.Count; i++)
            {
                if (m_Definitions[i].Name == name)
                {
                    m_Offset = i * -caseSpacing;
                    return m_Definitions[i];
                }
            }
            throw new ArgumentOutOfRangeException("Could not find the case requested");
        }

        List<Sprite> m_Cases = new List<Sprite>();
        List<Sprite> m_Reflections = new List<Sprite>();

        public List<CaseDefinition> Definitions
        {
            get { return m_Definitions; }
        }

        readonly int caseVerticalOffset = 50 + (int)Theme.Applied.Border.Y;

        public CaseSelectionController(GraphicsDevice device, ContentManager content)
            : base(device, content)
        {
            BackgroundColor = Color.Black;

            m_TitleColor = Color.White;
            m_Definitions = content.Load<List<CaseDefinition>>("Resources/CaseList");
            // Null placeholders give both lists one entry per definition, so the loader and Update
            // can index them and read null as not loaded yet.
            for (int i = 0; i < m_Definitions.Count; i++)
            {
                m_Cases.Add(null);
                m_Reflections.Add(null);
            }
            m_CaseView = new View(new Point(m_Frame.Width, m_Frame.Height - reserveAdvertisementY - caseVerticalOffset), m_Device, content);
            Rectangle frame = m_CaseView.Frame;
            frame.Y = caseVerticalOffset;
            m_CaseView.Frame = frame;
            this.AddSubview(m_CaseView);
            //moving this to a thread:
            m_LoadThread = new Thread(BackgroundLoad);
            m_LoadThread.Start();
        }
        void BackgroundLoad()
        {
            // The lock is taken and released once per case, so Update can get in between cases; a
            // case that Update already loaded is skipped.
            for (int i = 0; i < m_Definitions.Count; i++)
            {
                try
                {
                    Monitor.Enter(m_Cases);
                    if (m_Cases[i] == null)
                        LoadCase(i);
                }
				catch { m_Cases[i] = null; } // Update loads it again when it comes into view
                finally
                {
                    Monitor.Exit(m_Cases);
                }
            }
        }

        void LoadCase(int i)
        {
            Sprite sprite;
            float heightMul;

            sprite = new Sprite(LoadTextureStream(m_Definitions[i].FullImage));
            // The scale makes the image plus the space reserved for its reflection fit the case
            // view's height; for example, a 540-pixel case view and a 600-pixel image give 540 /
            // 720 = 0.75.
            heightMul = m_CaseView.Frame.Height / (sprite.Size.Y + reserveReflectionY);
            sprite.Scale = new Vector2(heightMul, heightMul);
            sprite.Position = new Vector2(i * m_Frame.Width + (m_Frame.Width - sprite.Size.X) / 2, 0);
            m_Cases[i] = sprite;
            sprite.Visible = false;

            // The reflection is a second sprite from the same image with the same scale, placed
            // reflectionBuffer pixels below the case and flipped vertically. Both start hidden
            // until Update brings them into view.
            sprite = new Sprite(LoadTextureStream(m_Definitions[i].FullImage));
            sprite.Scale = m_Cases[i].Scale;
            sprite.Position = new Vector2(m_Cases[i].Position.X, m_Cases[i].Position.Y + m_Cases[i].Size.Y + reflectionBuffer);
            sprite.Effects = SpriteEffects.FlipVertically;
            m_Reflections[i] = sprite;
            sprite.Visible = false;
        }

        private Texture2D LoadTextureStream(string loc)
        {
            return LoadTextureStream(loc, false);
        }
        private Texture2D LoadTextureStream(string loc, bool multiplyAlpha)
        {
            Texture2D texture = null;
            RenderTarget2D result = null;
            // loc is a content path without extension; the PNG is read straight from the title
            // container rather than through the ContentManager.
            using (Stream stream = TitleContainer.OpenStream("Content\\" + loc + ".png"))
            {
                texture = Texture2D.FromStream(m_Device, stream);
            }
            if (!multiplyAlpha)
                return texture;

            // With multiplyAlpha, the texture is redrawn into a same-sized render target in two
            // passes. The first writes only colour, multiplied by the source alpha, and the second
            // copies only the alpha channel, which gives a premultiplied copy.
            result = new RenderTarget2D(m_Device, texture.Width, texture.Height);
            m_Device.SetRenderTarget(result);
            m_Device.Clear(Color.Black);

            BlendState blendColor = new BlendState();
            blendColor.ColorWriteChannels = ColorWriteChannels.Red | ColorWriteChannels.Green | ColorWriteChannels.Blue;
            blendColor.AlphaDestinationBlend = Blend.Zero;
            blendColor.ColorDestinationBlend = Blend.Zero;
            blendColor.AlphaSourceBlend = Blend.SourceAlpha;
            blendColor.ColorSourceBlend = Blend.SourceAlpha;

            SpriteBatch spriteBatch = new SpriteBatch(m_Device);
            spriteBatch.Begin(SpriteSortMode.Immediate, blendColor);
            spriteBatch.Draw(texture, texture.Bounds, Color.White);
            spriteBatch.End();

            BlendState blendAlpha = new BlendState();
            blendAlpha.ColorWriteChannels = ColorWriteChannels.Alpha;
            blendAlpha.AlphaDestinationBlend = Blend.Zero;
            blendAlpha.ColorDestinationBlend = Blend.Zero;
            blendAlpha.AlphaSourceBlend = Blend.One;
            blendAlpha.ColorSourceBlend = Blend.One;

            spriteBatch.Begin(SpriteSortMode.Immediate, blendAlpha);
            spriteBatch.Draw(texture, texture.Bounds, Color.White);
            spriteBatch.End();

            m_Device.SetRenderTarget(null);
            return result;
        }

        protected override void InnerLoadContent(ContentManager content)
        {
            m_AdView = new View(new Point(m_Frame.Width, reserveAdvertisementY), m_Device, content);
            Rectangle frame = m_AdView.Frame;
            frame.Y = m_Frame.Height - reserveAdvertisementY;
            m_AdView.Frame = frame;
            this.AddSubview(m_AdView);

            Sprite sprite;
            sprite = new Sprite(content.Load<Texture2D>("Images/ReflectionMask"));
            sprite.Position = new Vector2(0, 488);
            m_CaseView.AddSubview(sprite);

            Title = AppResources.SelectCase;

            m_SettingsButton = new Button(new Point(60, 60), m_Device, m_Manager);
            frame = m_SettingsButton.Frame;
            frame.X = Frame.Width - 60 - (int)Theme.Applied.Border.X;
            frame.Y = (int)Theme.Applied.Border.Y - 10;
            m_SettingsButton.Frame = frame;
            // This adds whatever handlers OnSettings holds right now; handlers attached to
            // OnSettings after content is loaded never reach the button.
            m_SettingsButton.OnPress += OnSettings;
            AddSubview(m_SettingsButton);
            m_SettingsSprite = new Sprite(content.Load<Texture2D>("Images/SettingsIcon"));
            m_SettingsSprite.CenterOrigin();
            m_SettingsSprite.Position = new Vector2(frame.Center.X, frame.Center.Y);
            this.AddSubview(m_SettingsSprite);
            base.InnerLoadContent(content);
        }

        /// <summary>
        /// Clamps an offset to the row, from the first case at 0 to the last case; with 5 cases the
        /// range is -1920 to 0.
        /// </summary>
        int Cap(int offset)
        {
            if (offset > 0)
                offset = 0;
            if (offset < -(caseSpacing * (m_Definitions.Count - 1)))
                offset = -(caseSpacing * (m_Definitions.Count - 1));
            return offset;
        }

        /// <summary>
        /// directionFudge and the 230 used below push the snap target toward the drag direction
        /// before rounding to a slot. Velocities are in pixels per second, and minVelocity is the
        /// slowest speed the snap moves at.
        /// </summary>
        const int directionFudge = 80;
        const float velocityMomentum = .25f, velocityDrag = 400, maxVelocity = 1200, minVelocity = 480;
        int m_Offset;
        float m_Velocity;
        UIFramework.Controller.CancelAnimation m_CurrentAnimation;
        bool m_Scrolling, m_Returning;
        int m_InitialX, m_InitialOffset;
        float m_Direction;
        public override void Update(GameTime gameTime)
        {
            // Velocity drops by a whole number each frame: at 30 frames a second, ceil(400 / 30)
            // takes off 14 per frame, and anything under 1 becomes 0.
            if (m_Velocity > maxVelocity)
                m_Velocity = maxVelocity;
            if (m_Velocity > 0)
            {
                m_Velocity -= (int)Math.Ceiling(velocityDrag * gameTime.ElapsedGameTime.TotalSeconds);
                if (m_Velocity < 1)
                    m_Velocity = 0;
            }
            if (AcceptInput)
            {
                // Dragging is read by polling the mouse button each frame, and m_Scrolling is true
                // while the button is held.
                var mouseState = Microsoft.Xna.Framework.Input.Mouse.GetState();
    
                if (mouseState.LeftButton == ButtonState.Pressed && !m_Scrolling)
                {
                    //Start to Scroll
                    if (m_Returning)
                    {
                        // A press during a snap cancels the snap animation, so the drag starts
                        // from the offset the snap had reached.
                        m_Returning = false;
                        m_CurrentAnimation();
                        m_CurrentAnimation = null;
                    }
                    m_InitialX = mouseState.X;
                    m_InitialOffset = m_Offset;
                    m_Scrolling = true;
                }
                else if (mouseState.LeftButton == ButtonState.Pressed && m_Scrolling)
                {
                    int newOffset = m_InitialOffset + (mouseState.X - m_InitialX);
                    // The velocity is a running average: a quarter weight of this frame's speed is
                    // added to the old value and the sum is divided by 1.25. Moving 16 pixels in
                    // 1/60 s from rest gives (960 × 0.25 + 0) / 1.25 = 192.
                    m_Velocity = (float)Math.Abs((newOffset - m_Offset) / gameTime.ElapsedGameTime.TotalSeconds * velocityMomentum + m_Velocity) / (1 + velocityMomentum);
                    if (newOffset != m_Offset)
                    {
                        // Dividing the integer movement by its own magnitude gives +1 or -1, and
                        // the direction stays as it was on frames with no movement.
                        m_Direction = (newOffset - m_Offset) / Math.Abs(newOffset - m_Offset);
                        m_Offset = newOffset;
                    }
                }
                else if (mouseState.LeftButton == ButtonState.Released && m_Scrolling)
                {
                    // On release, the row coasts one more frame at the current velocity.
                    m_Offset += (int)(m_Velocity * m_Direction * gameTime.ElapsedGameTime.TotalSeconds);
                    m_Scrolling = false;
                }
            }

            // At rest, the row snaps to the nearest slot after the offset is pushed in the last
            // direction: 230 pixels while velocity remains, 80 otherwise. Offset -300 moving left
            // with velocity gives round(-530 / 480) = -1, so -480; offset -100 moving left at rest
            // gives round(-180 / 480) = 0, so 0.
            if (!m_Scrolling && !m_Returning)
            {
                int returnTo = 0;
                double returnTime = 0;
                if (m_Velocity > 0)
                {
                    returnTo = Cap((int)(Math.Round((m_Offset + m_Direction * 230) / caseSpacing)
                        * caseSpacing));
                    // The snap time is the distance over the velocity, never slower than
                    // minVelocity: 180 pixels at rest take 180 / 480 = 0.375 s.
                    returnTime = Math.Abs(returnTo - m_Offset) / Math.Max(m_Velocity, minVelocity);
                }
                else
                {
                    returnTo = Cap((int)(Math.Round((m_Offset + m_Direction * directionFudge) / caseSpacing) * caseSpacing));
                    returnTime = Math.Abs(returnTo - m_Offset) / minVelocity;
                }
                if (returnTo != m_Offset)
                {
                    // m_Returning keeps this block from starting another snap until this one
                    // completes or a press cancels it.
                    m_Returning = true;

                    m_CurrentAnimation = Animate
                    (
                        m_Offset,
                        returnTo,
                        returnTime,
                        Controller.DecelerateCurve,
                        v =>
                        {
                            m_Offset = (int)Math.Round(v);
                        },
                        () =>
                        {
                            m_Returning = false;
                            m_CurrentAnimation = null;
                        }
                    );
                }
            }

            if (Monitor.TryEnter(m_Cases)) // the loader holds it while its textures wait for this thread
            try
            {
                // Slot i spans caseSpacing pixels from m_Offset plus i times caseSpacing. A case
                // is shown when that span overlaps the screen, and it is loaded on the spot if the
                // loader has not reached it. When the lock is busy, this whole pass is skipped for
                // the frame.
                for (int i = 0; i < m_Cases.Count; i ++)
                {
                    float left = m_Offset + i * caseSpacing;
                    float right = m_Offset + i * caseSpacing + caseSpacing;
                    if (left < m_Frame.Width && right > 0)
                    {
                        //Create the image now
                        if (m_Cases[i] == null)
                            LoadCase(i);
                        m_Cases[i].Visible = true;
                        m_Reflections[i].Visible = true;
                    }
                    else
                    {
                        //Hide if already there
                        if (m_Cases[i] != null)
                        {
                            m_Cases[i].Visible = false;
                            m_Reflections[i].Visible = false;
                        }
                    }
                    if (m_Cases[i] != null)
                    {
                        // Added here, not by the loader: only this thread changes the subviews it draws
                        if (m_Cases[i].Superview == null)
                        {
                            m_CaseView.AddSubview(m_Cases[i]);
                            m_CaseView.AddSubview(m_Reflections[i]);
                        }
                        // Centres the image horizontally in its slot and keeps the vertical
                        // position LoadCase gave it; the reflection follows on X only.
                        m_Cases[i].Position = new Vector2(m_Offset + i * caseSpacing + (caseSpacing - m_Cases[i].Size.X) / 2, m_Cases[i].Position.Y);
                        m_Reflections[i].Position = new Vector2(m_Cases[i].Position.X, m_Reflections[i].Position.Y);
                    }
                }
            }
            finally { Monitor.Exit(m_Cases); }
            // This steps the animations, including any snap started above, in the same frame.
            base.Update(gameTime);
        }

        public override void Gesture(GestureSample sample)
        {
            // A double tap leaves through Back even when AcceptInput is false, because only the
            // base call below checks it.
            if (sample.GestureType == GestureType.DoubleTap)
            {
                Back();
            }
            base.Gesture(sample);
        }
    }
}
