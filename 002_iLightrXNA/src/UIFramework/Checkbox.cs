/*
 * Implements a labelled toggle view. Two image sprites show the checked and unchecked states at
 * the left edge, centred vertically, and an optional text sprite carries the label. The label
 * sprite exists only once both Font and Label are set, and setting either one rebuilds it; Color
 * is copied onto it. When a touch ends, Checked flips and OnChanged is raised. Prepare then shows
 * exactly one of the two images, but only after InnerLoadContent has created them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace UIFramework
{
    internal class Checkbox : View
    {
        private const int CheckboxWidth = 53;
        private Sprite m_On, m_Off;
        private TextSprite m_LabelSprite;
        private SpriteFont m_Font;
        private string m_Label;
        
        /// <summary>
        /// Hides the base Color. The value is kept in m_Color so that a label sprite built later
        /// picks it up, and an existing label is recoloured at once.
        /// </summary>
        public new Color Color
        {
            get { return m_Color; }
            set
            {
                m_Color = value;
                if (m_LabelSprite != null)
                {
                    m_LabelSprite.Color = m_Color;
                }
            }
        }
        private Color m_Color = Color.White;
        public SpriteFont Font
        {
            get { return m_Font; }
            set
            {
                m_Font = value;
                // The sprite is rebuilt only when both font and text are known. The old sprite is
                // removed first so that subviews do not pile up.
                if (m_Label != null)
                {
                    if (m_LabelSprite != null) RemoveSubview(m_LabelSprite);
                    m_LabelSprite = new TextSprite(new Vector2(CheckboxWidth, m_Frame.Height), m_Font, m_Label);
                    m_LabelSprite.Vertical = TextSprite.VerticalAlignment.Bottom;
                    m_LabelSprite.Color = Color;
                    AddSubview(m_LabelSprite);
                }
            }
        }
        public string Label
        {
            get { return m_Label; }
            set
            {
                m_Label = value;
                // Mirrors the Font setter: rebuild only when a font exists, and drop the previous
                // sprite before adding the new one.
                if (m_Font != null)
                {
                    if (m_LabelSprite != null) RemoveSubview(m_LabelSprite);
                    m_LabelSprite = new TextSprite(new Vector2(CheckboxWidth, m_Frame.Height), m_Font, m_Label);
                    m_LabelSprite.Vertical = TextSprite.VerticalAlignment.Bottom;
                    m_LabelSprite.Color = Color;
                    AddSubview(m_LabelSprite);
                }
            }
        }

        public bool Checked { get; set; }

        public event EventDelegate OnChanged;

        public Checkbox(Point size, GraphicsDevice device, ContentManager content) :
            base(size, device, content)
        {
        }

        protected override void InnerLoadContent(ContentManager content)
        {
            m_On = new Sprite(content.Load<Texture2D>("Images/CheckboxOn"));
            m_Off = new Sprite(content.Load<Texture2D>("Images/CheckboxOff"));
            // Position at half the frame height, with the origin at half the sprite height,
            // centres the image vertically. For example, a frame 60 high and a sprite 40 high give
            // a top edge of 30 - 20 = 10.
            m_On.Position = m_Off.Position = new Vector2(0, Frame.Height/2);
            m_Off.Origin = m_On.Origin = new Vector2(0, m_On.Frame.Height/2);
            // Both images stay as subviews; Prepare switches their visibility instead of swapping
            // them.
            AddSubview(m_On);
            AddSubview(m_Off);
            base.InnerLoadContent(content);
        }

        public override void TouchEnded(int count, Vector2 position)
        {
            // The value flips before the event fires, so handlers read the new state.
            Checked = !Checked;
            if (OnChanged != null) OnChanged();
            base.TouchEnded(count, position);
        }

        public override void Prepare()
        {
            // Prepare can run before content is loaded, when both sprites are still null.
            if (m_On != null && m_Off != null)
            {
                m_On.Visible = Checked;
                m_Off.Visible = !Checked;
            }
            base.Prepare();
        }
    }
}
