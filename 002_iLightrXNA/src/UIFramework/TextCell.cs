/*
 * Builds a list cell: a view with the theme background colour that holds one text sprite whose
 * colour follows selection. Setting Selected to true paints the text in the theme accent colour,
 * and false restores the foreground colour. Text reads and writes the sprite's string directly.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input.Touch;

using UIFramework;

namespace UIFramework
{
    internal class TextCell : View, ICell
    {
        TextSprite m_Text;

        public TextCell(String text, SpriteFont font, Point size, GraphicsDevice device, ContentManager content)
            : base(size, device, content)
        {
            // Placed at the cell's left edge, half the cell height down, in coordinates relative
            // to this cell.
            m_Text = new TextSprite(new Vector2(0, m_Frame.Height/2), font, text);
            m_Text.Color = Theme.Applied.PhoneForeground;

            BackgroundColor = Theme.Applied.PhoneBackground;

            AddSubview(m_Text);
        }

        public String Text { get { return m_Text.Text; } set { m_Text.Text = value; } }

        private bool m_Selected;
        public bool Selected 
        { 
            get { return m_Selected; } 
            set 
            { 
                m_Selected = value;
                if (value)
                {
                    m_Text.Color = Theme.Applied.PhoneAccent;
                }
                else
                {
                    m_Text.Color = Theme.Applied.PhoneForeground;
                }
            } 
        }
    }
}
