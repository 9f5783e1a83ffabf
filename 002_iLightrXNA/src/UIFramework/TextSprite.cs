/*
 * Draws a single string in a SpriteFont as a leaf of the view tree. Changing Text or Font
 * re-measures the string, and the alignment properties turn that size into an origin, so a top,
 * middle, bottom, left, center or right anchor is kept across changes. Drawing offsets the
 * position by the superview's GlobalOrigin and scales every color channel by GlobalOpacity, which
 * multiplies up the superview chain. Draw and GlobalOrigin read the superview without a null
 * check, so one must be set before they are used.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace UIFramework
{
    class TextSprite : IView
    {
        // Types...
        public enum VerticalAlignment { Custom, Top, Middle, Bottom };
        /// <summary>
        /// Custom is reported when the origin matches none of the three anchors, and assigning
        /// Custom leaves the origin unchanged.
        /// </summary>
        public enum HorizontalAlignment { Custom, Left, Center, Right };


        // Fields...
        SpriteFont m_Font;
        string m_Text;
        float m_Depth;

        Vector2 m_Origin = Vector2.Zero;
        Vector2 m_Position = Vector2.Zero;
        Vector2 m_Scale = Vector2.One;
        Color m_Color = Color.White;
        float m_Rotation;
        bool m_Visible = true;

        /// <summary>
        /// Unscaled measured size of the text. It is updated only when both font and text are
        /// non-null; otherwise the previous measurement (initially zero) stays.
        /// </summary>
        Vector2 m_Size;

        IView m_Superview;


        // Constructors...
        public TextSprite(Vector2 position, SpriteFont font, string text)
        {
            Position = position;
            // Font is set before Text, so the Text setter is the one that measures the string. The
            // origin starts at zero, so both alignments read Top and Left and are kept through
            // these setters.
            Font = font;
            Text = text;
        }


        // Properties...
        public VerticalAlignment Vertical
        {
            get
            {
                // The checks run in order, so with a zero height an origin of 0 reads as Top.
                // Equality is exact: for a height of 20, an origin of 10 is Middle, but 9.9 is
                // Custom.
                if (m_Origin.Y == 0)
                {
                    return VerticalAlignment.Top;
                }
                else if (m_Origin.Y == m_Size.Y)
                {
                    return VerticalAlignment.Bottom;
                }
                else if (m_Origin.Y == m_Size.Y / 2.0f)
                {
                    return VerticalAlignment.Middle;
                }
                return VerticalAlignment.Custom;
            }
            set
            {
                // Custom matches no case here, so the origin is left as it was.
                switch (value)
                {
                    case VerticalAlignment.Top:
                        m_Origin.Y = 0;
                        break;
                    case VerticalAlignment.Middle:
                        m_Origin.Y = m_Size.Y / 2.0f;
                        break;
                    case VerticalAlignment.Bottom:
                        m_Origin.Y = m_Size.Y;
                        break;
                }
            }
        }
        public HorizontalAlignment Horizontal
        {
            // Uses the same ordered exact comparisons as Vertical, on the X axis; a zero width
            // reads as Left.
            get
            {
                if (m_Origin.X == 0)
                {
                    return HorizontalAlignment.Left;
                }
                else if (m_Origin.X == m_Size.X)
                {
                    return HorizontalAlignment.Right;
                }
                else if (m_Origin.X == m_Size.X / 2.0f)
                {
                    return HorizontalAlignment.Center;
                }
                return HorizontalAlignment.Custom;
            }
            set
            {
                switch (value)
                {
                    case HorizontalAlignment.Left:
                        m_Origin.X = 0;
                        break;
                    case HorizontalAlignment.Center:
                        m_Origin.X = m_Size.X / 2.0f;
                        break;
                    case HorizontalAlignment.Right:
                        m_Origin.X = m_Size.X;
                        break;
                }
            }
        }

        public string Text
        {
            get
            {
                return m_Text;
            }
            set
            {
                // The alignment is read before the size changes, because the getters compare
                // against the old size. For example, Center on a width of 100 means an origin of
                // 50; if the new text measures 60, reapplying Center moves the origin to 30. A
                // Custom origin is kept as is.
                HorizontalAlignment horizontal = Horizontal;
                VerticalAlignment vertical = Vertical;
                m_Text = value;
                if (m_Font != null && m_Text != null)
                {
                    m_Size = m_Font.MeasureString(m_Text);
                }
                Horizontal = horizontal; Vertical = vertical; // the origin follows the new size
            }
        }
        public SpriteFont Font
        {
            get
            {
                return m_Font;
            }
            set
            {
                // Captures and reapplies the alignment in the same way as the Text setter, so the
                // anchor survives a font change.
                HorizontalAlignment horizontal = Horizontal;
                VerticalAlignment vertical = Vertical;
                m_Font = value;

                if (m_Text != null && m_Font != null)
                {
                    m_Size = m_Font.MeasureString(m_Text);
                }
                Horizontal = horizontal; Vertical = vertical; // the origin follows the new size
            }
        }

        #region IView Members
        /// <summary>
        /// The origin is in unscaled text units. DrawString places this point of the string at
        /// Position and uses it as the pivot for scale and rotation. Setting it directly can make
        /// both alignments read Custom.
        /// </summary>
        public Vector2 Origin
        {
            get { return m_Origin; }
            set { m_Origin = value; }
        }
        public Vector2 Position
        {
            get { return m_Position; }
            set { m_Position = value; }
        }
        public Vector2 Scale
        {
            get { return m_Scale; }
            set { m_Scale = value; }
        }
        public Color Color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }
        public Vector2 Size
        {
            get { return m_Size; }
        }


        void IView.Prepare()
        {
        }

        void IView.Draw(SpriteBatch batch)
        {
            // Position is relative to the superview, so it is shifted by the superview's
            // accumulated screen origin.
            Vector2 actualPos = new Vector2(Position.X + m_Superview.GlobalOrigin.X, Position.Y + m_Superview.GlobalOrigin.Y);
            // GlobalOpacity already includes this color's own alpha and fades the RGB channels as
            // well as alpha. After Opacity = 0.5 the alpha byte is 127, so white draws as
            // (127,127,127,127).
            Color drawColor = new Color((byte)(Color.R * GlobalOpacity), (byte)(Color.G * GlobalOpacity), (byte)(Color.B * GlobalOpacity), (byte)(255 * GlobalOpacity));

            if (m_Font != null && m_Text != null)
            {
                batch.DrawString(m_Font, m_Text, actualPos, drawColor, m_Rotation, m_Origin, m_Scale, SpriteEffects.None, m_Depth);
            }
        }

        /// <summary>
        /// A text sprite is always a leaf, so all three subview operations throw.
        /// </summary>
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

        public bool Visible
        {
            get
            {
                return m_Visible;
            }
            set
            {
                m_Visible = value;
            }
        }
        /// <summary>
        /// Always true, because Load and Prepare do no work here.
        /// </summary>
        public bool Loaded
        {
            get
            {
                return true;
            }
        }

        public Rectangle Frame
        {
            get
            {
                // Bounds in superview coordinates: the top-left is Position minus the scaled
                // origin and the extent is the scaled size, truncated to ints. For example,
                // position (100,50), size (80,20), a Center/Middle origin of (40,10) and scale 1
                // give (60,40,80,20).
                return new Rectangle((int)(m_Position.X - m_Origin.X * m_Scale.X),
                                     (int)(m_Position.Y - m_Origin.Y * m_Scale.Y),
                                     (int)(m_Size.X * m_Scale.X),
                                     (int)(m_Size.Y * m_Scale.Y));
            }
            set
            {
                // Frame is derived from Position, Origin, Scale and the measured text, so it
                // cannot be assigned.
                throw new NotSupportedException();
            }
        }
        public IView Superview
        {
            get
            {
                return m_Superview;
            }
            set
            {
                m_Superview = value;
            }
        }

        public float Opacity
        {
            get
            {
                // Opacity is stored in the color's alpha byte, and the setter truncates, so 1.0
                // gives 255 while 0.999 gives 254.
                return m_Color.A / 255f;
            }
            set
            {
                m_Color.A = (byte)(value * 255);
            }
        }
        #endregion

        #region IUserInteraction Members
        public void Gesture(GestureSample sample)
        {
        }


        public Point GlobalOrigin
        {
            get
            {
                // Screen-space top-left of the frame: the superview's GlobalOrigin plus the same
                // offset that Frame uses.
                return new Point((int)(m_Superview.GlobalOrigin.X + m_Position.X - m_Origin.X * m_Scale.X),
                                 (int)(m_Superview.GlobalOrigin.Y + m_Position.Y - m_Origin.Y * m_Scale.Y));
            }
        }


        public float GlobalOpacity
        {
            get
            {
                // Own opacity times the superview's accumulated value, or just its own opacity
                // when there is no superview. For example, 0.5 under a superview at 0.8 gives 0.4.
                float superOpacity = Opacity;

                if (m_Superview != null)
                {
                    superOpacity *= m_Superview.GlobalOpacity;
                }
                return superOpacity;
            }
        }
        #endregion


        public virtual void TouchBegan(int count, Vector2 position)
        {
        }

        public virtual void TouchMoved(Vector2 newPosition, Vector2 oldPosition, float timeDelta)
        {
        }

        public virtual void TouchEnded(int count, Vector2 position)
        {
        }
    }
}
