/*
 * Draws one texture, or one source rectangle of it, as a leaf view that refuses subviews and frame
 * assignment; its load, prepare, gesture and touch hooks do nothing. Position is relative to the
 * superview, whose GlobalOrigin Draw adds at draw time. Opacity lives in the alpha byte of Color
 * and is multiplied by the superview's GlobalOpacity, and Draw applies that product to all four
 * channels. Draw and GlobalOrigin read the superview without a null check, so the sprite has to be
 * attached to a parent before either is used.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input.Touch;

namespace UIFramework
{
    internal class Sprite : IView
    {
        readonly Texture2D Texture;
        /// <summary>
        /// Null means the whole texture is drawn and measured; otherwise only this rectangle is
        /// drawn, and Size uses its dimensions.
        /// </summary>
        readonly Rectangle? Source;

        /// <summary>
        /// Pivot in unscaled texture pixels for rotation and scaling. Frame and GlobalOrigin also
        /// subtract it from Position, so the frame's top-left is Position minus Origin.
        /// </summary>
        public Vector2 Origin = Vector2.Zero;
        public Vector2 Position = Vector2.Zero;
        public Vector2 Scale = Vector2.One;
        public Color Color = Color.White;
        public float Depth = 0f;
        public float Rotation = 0f;
        public SpriteEffects Effects;

        public Sprite(Texture2D texture)
        {
            this.Texture = texture;
            Source = null;
        }

        public Sprite(Texture2D texture, Rectangle? source)
        {
            Texture = texture;
            Source = source;
        }

        IView m_Superview;

        public void AddSubview(IView subview)
        {
            throw new NotSupportedException("Sprites cannot have subviews");
        }

        public void InsertSubview(IView subview, IView before)
        {
            throw new NotSupportedException("Sprites cannot have subviews");
        }

        public void RemoveSubview(IView subview)
        {
            throw new NotSupportedException("Sprites cannot have subviews");
        }

        public void Load()
        {
        }

        public void CenterOrigin()
        {
            // Uses integer division on the full texture size, even when Source is set: a 5 by 7
            // texture gets origin (2, 3).
            Origin.X = Texture.Width / 2;
            Origin.Y = Texture.Height / 2;
        }

        /// <summary>
        /// Unrotated drawn size: a 10 by 20 source with Scale (2, 0.5) gives (20, 10).
        /// </summary>
        public Vector2 Size
        {
            get
            {
                Vector2 size = new Vector2(0, 0);
                if (Source != null)
                {
                    size = new Vector2(Source.Value.Width * Scale.X, Source.Value.Height * Scale.Y);
                }
                else
                {
                    size = new Vector2(Texture.Width * Scale.X, Texture.Height * Scale.Y);
                }

                return size;
            }
        }

        public void Prepare()
        {
        }

        public void Draw(SpriteBatch batch)
        {
            // Origin is not subtracted here because SpriteBatch.Draw itself places the Origin
            // point at this position.
            Vector2 position = new Vector2(Position.X + m_Superview.GlobalOrigin.X, Position.Y + m_Superview.GlobalOrigin.Y);
            // RGB and alpha are all scaled by GlobalOpacity, which gives a premultiplied colour:
            // Color (200, 100, 0) at global opacity 0.5 becomes (100, 50, 0, 127).
            Color color = new Color( (int)(Color.R * GlobalOpacity), (int)(Color.G * GlobalOpacity), (int)(Color.B * GlobalOpacity), (int)(255f * GlobalOpacity) );
            batch.Draw(Texture, position, Source, color, Rotation, Origin, Scale, Effects, Depth);
        }

        bool m_Visible = true;
        public bool Visible { get { return m_Visible; } set { m_Visible = value; } }

        public bool Loaded
        {
            get { return true; }
        }

        public Rectangle Frame
        {
            // Truncated to whole pixels; Size already includes Scale but not Rotation.
            get { return new Rectangle((int)(Position.X - Origin.X), (int)(Position.Y - Origin.Y), (int)Size.X, (int)Size.Y); }
            set { throw new NotSupportedException("Sprite frames cannot be set"); }
        }

        public IView Superview { get { return m_Superview; } set { m_Superview = value; } }

        public float Opacity { 
            // Because the value is stored in a byte, precision is 1/255: setting 0.5 stores 127
            // and reads back about 0.498.
            get { return Color.A / 255f; } 
            set { Color.A = (byte)(value * 255f); } 
        }

        public float GlobalOpacity
        {
            get 
            {
                float opacity = Opacity;
                // Without a superview, the result is the sprite's own opacity.
                if (m_Superview != null) opacity *= m_Superview.GlobalOpacity;
                return opacity;
            }
        }

        public void Gesture(GestureSample sample)
        { }

        public Point GlobalOrigin
        {
            get
            {
                // Parent's global origin plus Position minus Origin, truncated to integers, which
                // is Frame's top-left in screen space.
                return new Point((int)(m_Superview.GlobalOrigin.X + Position.X - Origin.X), (int)(m_Superview.GlobalOrigin.Y + Position.Y - Origin.Y));
            }
        }

        public virtual void TouchBegan(int count, Vector2 position)
        { }
        
        public virtual void TouchMoved(Vector2 newPosition, Vector2 oldPosition, float timeDelta)
        { }
        
        public virtual void TouchEnded(int count, Vector2 position)
        { }
    }
}
