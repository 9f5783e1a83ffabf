/*
 * A tree of nested views. Each View keeps an ordered subview list, a frame relative to its
 * superview and its own opacity, and it works out global origin and opacity by walking up the
 * superview chain. Load creates the background sprite and the title sprite, and Draw needs the
 * background, so Load has to run first. Prepare loads and recurses into each visible subview.
 * Touches and gestures go to every visible subview whose global rectangle holds the point. Draw
 * paints subviews in list order, so later entries end up on top.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input.Touch;

namespace UIFramework {
    internal class View : IView, IUserInteraction {
        Sprite m_Background; // Background fill
        RenderTarget2D m_RenderedView;
        BlendState m_BlendState;
        private List<IView> m_Subviews = new List<IView>();
        SpriteBatch m_Batch;
        protected GraphicsDevice m_Device;
        protected ContentManager m_Manager;
        protected TextSprite m_TitleSprite;
        /// <summary>
        /// Read from the theme when the view is built, then applied to the title sprite in Load.
        /// </summary>
        protected Color m_TitleColor = Theme.Applied.PhoneForeground;
        private string m_Title = ""; // Title outside text, e.g. header, label, section, etc.
        private bool m_IsVisible = true, m_IsLoaded = false;
        protected Rectangle m_Frame; // Relative to the superview
        protected float m_Opacity = 1;
        protected IView m_Superview; // Parent view
        protected Point m_PreferredSize;

        public Color BackgroundColor { get; set; }


        /// <summary>
        /// The frame starts at the local origin at the preferred size. No content is loaded here;
        /// that waits for Load.
        /// </summary>
        public View(Point size, GraphicsDevice device, ContentManager content)
        {
            PreferredSize = size;
            Frame = new Rectangle(0, 0, size.X, size.Y);
            m_Device = device;
            m_Manager = content;
            BackgroundColor = Color.Transparent;
        }

        protected virtual void InnerLoadContent(ContentManager content) { }
        /// <summary>
        /// Guarded by m_IsLoaded, so repeat calls do nothing. The background goes before the first
        /// existing subview, which keeps it drawn underneath even when subviews were added before
        /// Load. Subclass sprites from InnerLoadContent come next, and the title is added last so
        /// it sits on top.
        /// </summary>
        public void Load() {
            if (!m_IsLoaded) {
                m_BlendState = BlendState.AlphaBlend;
                // Draw scales this texture by Frame/16, so it depends on the image being 16 by 16
                // pixels.
                m_Background = new Sprite(m_Manager.Load<Texture2D>("Images/Empty"));
                if (m_Subviews.Count > 0) {
                    InsertSubview(m_Background, m_Subviews[0]);
                } else {
                    AddSubview(m_Background);
                }
                m_Batch = new SpriteBatch(m_Device);
              
                InnerLoadContent(m_Manager);

                m_TitleSprite = new TextSprite(Theme.Applied.Border, m_Manager.Load<SpriteFont>("Fonts/Segue@18"), m_Title);
                m_TitleSprite.Horizontal = TextSprite.HorizontalAlignment.Left; m_TitleSprite.Vertical = TextSprite.VerticalAlignment.Top;
                m_TitleSprite.Color = m_TitleColor;
                AddSubview(m_TitleSprite);
                
                m_IsLoaded = true;
            }
        }

        // Actual position of origin including superviews.
        // Useful for drawing (and mappingn touches), since {0, 0} is the base of the framebuffer
        public Point GlobalOrigin {
            // Recurses up the chain. A frame at (10, 20) inside a parent whose global origin is
            // (100, 50) gives (110, 70).
            get {
                Point origin = new Point(m_Frame.X, m_Frame.Y);
                if (m_Superview != null) {
                    origin = new Point(m_Frame.X + m_Superview.GlobalOrigin.X, m_Frame.Y + m_Superview.GlobalOrigin.Y);
                }
                return origin;
            }
        }

        /// <summary>
        /// Multiplies up the chain: 0.5 inside a 0.5 parent gives 0.25.
        /// </summary>
        public float GlobalOpacity {
            get {
                float opacity = Opacity;
                if(m_Superview != null) {
                    opacity *= m_Superview.GlobalOpacity;
                }
                return opacity;
            }
        }

        /// <summary>
        /// The same global position goes to each subview that passes the hit test, with no stop at
        /// the first hit, so overlapping subviews all receive the touch.
        /// </summary>
        public virtual void TouchBegan(int count, Vector2 position)
        {
            foreach (var iv in m_Subviews.Where(v => HitTest(v, position)))
            {
                iv.TouchBegan(count, position);
            }
        }

        /// <summary>
        /// Only the new position is hit-tested, so a move that leaves a subview's rectangle stops
        /// reaching that subview.
        /// </summary>
        public virtual void TouchMoved(Vector2 newPosition, Vector2 oldPosition, float timeDelta) {
            foreach (var iv in m_Subviews.Where(v => HitTest(v, newPosition)))
            {
                iv.TouchMoved(newPosition, oldPosition, timeDelta);
            }
        }

        public virtual void TouchEnded(int count, Vector2 position) {
            foreach (var iv in m_Subviews.Where(v => HitTest(v, position)))
            {
                iv.TouchEnded(count, position);
            }
        }

        /// <summary>
        /// Compares against global coordinates with inclusive edges. For a view at global x 100 and
        /// width 50, both x 100 and x 150 hit. An invisible view never hits.
        /// </summary>
        private bool HitTest(IView view, Vector2 pt) {
            if (!view.Visible) {
                return false;
            }
            if (pt.X < view.GlobalOrigin.X || pt.X > (view.GlobalOrigin.X + view.Frame.Width)) {
                return false;
            }
            if (pt.Y < view.GlobalOrigin.Y || pt.Y > (view.GlobalOrigin.Y + view.Frame.Height)) {
                return false;
            }
            return true;
        }

        public virtual void Gesture(GestureSample sample)
        {
            foreach (var iv in m_Subviews.Where(v => HitTest(v, sample.Position)))
            {
                iv.Gesture(sample);
            }
        }
        

        public void AddSubview(IView subview) {
            m_Subviews.Add(subview);
            subview.Superview = this;
        }
        /// <summary>
        /// When before is not found, i ends at Count and the subview is appended.
        /// </summary>
        public void InsertSubview(IView subview, IView before) {
            int i = 0;
            for(i = 0; i < m_Subviews.Count; i++) {
                if (m_Subviews[i] == before) {
                    break;
                }
            }
            m_Subviews.Insert(i, subview);
            subview.Superview = this;
        }

        /// <summary>
        /// Clears the superview link even if the subview was not in the list.
        /// </summary>
        public void RemoveSubview(IView subview) {
            m_Subviews.Remove(subview);
            subview.Superview = null;
        }

        // Used for updates
        public virtual void Prepare() {
            // Should prepare for rending
            foreach (var view in m_Subviews) {
                // Subviews added after this view was loaded get loaded here, on their first
                // prepare. Invisible ones are neither loaded nor prepared.
                if (view.Visible) {
                    if (!view.Loaded) { // If a subview was just added...
                        view.Load(); // (Doesn't do anything if loaded already)
                    }
                    view.Prepare();
                }
            }
        }

        public void Draw(SpriteBatch batch) {
            // A 320x480 frame gives a scale of (20, 30). The background shows only when
            // BackgroundColor has non-zero alpha.
            m_Background.Scale = new Vector2(Frame.Width / 16f, Frame.Height / 16f); // 16 is our image's width and height
            m_Background.Color = BackgroundColor;
            m_Background.Visible = BackgroundColor.A > 0;
            foreach (var view in m_Subviews) {
                if (view.Visible && view.Opacity > 0) {
                    view.Draw(batch);
                }
            }
        }

        public string Title {
            get { return m_Title; }
            // Before Load the value is only stored and is picked up when the title sprite is made;
            // after Load it is pushed to the sprite.
            set {
                m_Title = value;
                if (m_TitleSprite != null) {
                    m_TitleSprite.Text = m_Title;
                }
            }
        }

        public bool Loaded {
            get { return m_IsLoaded; }
        }

        public bool Visible {
            get { return m_IsVisible; }
            set { m_IsVisible = value; }
        }
        public Rectangle Frame {
            get { return m_Frame; }
            set { m_Frame = value; }
        }
        protected Vector2 Offset {
            get { return new Vector2(m_Frame.X, m_Frame.Y); }
        }
        public IView Superview {
            get { return m_Superview; } 
            set { m_Superview = value; }
        }

        public float Opacity {
            get { return m_Opacity; }
            set { m_Opacity = value; }
        }

        public Point PreferredSize {
            get { return m_PreferredSize; }
            set { m_PreferredSize = value; }
        }

        /// <summary>
        /// A frame 480 wide with a preferred width of 320 gives 1.5. A preferred width of 0 gives
        /// infinity or NaN under float division.
        /// </summary>
        private float ScaleToFitFrame {
            get {
                return (float)m_Frame.Width / (float)m_PreferredSize.X;
            }
        }

    }
}
