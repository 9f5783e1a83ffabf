/*
 * Turns the flame simulation's temperature grid into a 64 by 80 colour image each frame and shows
 * it through one child Sprite. Prepare advances Flame2D by one step, converts temperatures to
 * colours in setVolumeData and uploads them in update2DTexture. It then creates the sprite once
 * and scales it to the view's width before calling the base Prepare. init builds the Flame2D,
 * assigns it to xcellerator.Flame and keeps its T0 array. The g_ properties read and write the
 * flame's public fields directly.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using UIFramework;

namespace iLightrXNA
{
    internal class VolumeRenderer2D : View
    {
        private const int VOLUME_RES_FACTOR = 2;

        public const float g_airT = 20.0f;		// temperatura dell aria
        public const float g_smokeT = 3000.0f;	// temepratura del combustibile
        public const float g_coolConst = 30000.0f;

        private int imgNX;
        private int imgNY;
        Color[] volume;
        private Texture2D texture;

        private float[] T0;

        private float flameR = 255 * 31.5f, flameG = 4697f, flameB = 1680f;     // colore della fiamma

        // instance of Flame2D
        public Flame2D flame;

        public Xcellerator xcellerator;

        private void setFlameColor(float r, float g, float b)
        {
            flameR = r;
            flameG = g;
            flameB = b;
        }

        public VolumeRenderer2D(Point size, GraphicsDevice device, ContentManager content, Xcellerator xcel)
            : base(size, device, content)
        {
            this.xcellerator = xcel;

            this.volume = null;

            init();
        }

        public float g_buoyancyNormU { get { return flame.g_buoyancyNormU; } set { flame.g_buoyancyNormU = value; } }
        public float g_buoyancyNormV { get { return flame.g_buoyancyNormV; } set { flame.g_buoyancyNormV = value; } }

        public float g_accelX { get { return flame.g_accelX; } set { flame.g_accelX = value; } }
        public float g_accelY { get { return flame.g_accelY; } set { flame.g_accelY = value; } }

        public float g_fX { get { return flame.g_fX; } set { flame.g_fX = value; } }
        public float g_fY { get { return flame.g_fY; } set { flame.g_fY = value; } }

        public bool g_doInflow { get { return flame.g_doInflow; } set { flame.g_doInflow = value; } }

        // kill time of the flame
        public bool g_flameIsAlive { get { return flame.g_flameIsAlive; } set { flame.g_flameIsAlive = value; } }
        public float g_flameKillTime { get { return flame.g_flameKillTime; } set { flame.g_flameKillTime = value; } }

        public float g_TouchPointX { get { return flame.g_TouchPointX; } set { flame.g_TouchPointX = value; } }
        public float g_TouchPointY { get { return flame.g_TouchPointY; } set { flame.g_TouchPointY = value; } }

        public float g_TouchDirX { get { return flame.g_TouchDirX; } set { flame.g_TouchDirX = value; } }
        public float g_TouchDirY { get { return flame.g_TouchDirY; } set { flame.g_TouchDirY = value; } }

        public float g_buoyancyModFactor { get { return flame.g_buoyancyModFactor; } set { flame.g_buoyancyModFactor = value; } }
        public float g_coolModFactor { get { return flame.g_coolModFactor; } set { flame.g_coolModFactor = value; } }

        private void init()
        {
            this.imgNX = 64;
            this.imgNY = 80;
            if (volume == null) volume = new Color[imgNY * imgNX];
            for (int i = 0; i < volume.Length; i++) volume[i] = Color.CornflowerBlue;

            //----- Initialisation of flame-simulator

            flame = new Flame2D();
            xcellerator.Flame = flame;
            // This reference stays current across Flame2D's array swaps because filter2D leaves
            // both temperature arrays identical.
            this.T0 = flame.T0;
        }

        // converts the simulated temperature field into flame and smoke colours
        private void setVolumeData()
        {
            float Va = 1.0f / (g_smokeT - g_airT);
            float Vb = imgNX * 3;
            // Vc is 308, above every row index up to 79, so the smoke tint below applies on every
            // row.
            float Vc = imgNY * 3.85f; // Offset
            float invVc = 1f / Vc;

            int i, w, cell, T;
            float t, r, g, b;

            for (int j = 0; j < imgNY; j++)
            {
                int jj = j >> 1;
                // Each grid cell covers 2 by 2 pixels, and a pixel also samples the neighbours on
                // its own side. Odd i uses the next column and even i the previous one; rows work
                // the same way. 34 is Flame2D's padded row width.
                int rowStep = ((j & 1) * 2 - 1) * 34;
                for (i = 0; i < imgNX; i++)
                {
                    int ii = i >> 1;
                    int columnStep = (i & 1) * 2 - 1;

                    // Grid cell (ii + 1, jj + 1) skips the border. Pixel (5, 0) reads cell (3, 1),
                    // side (4, 1), row (3, 0) and corner (4, 0).
                    cell = (jj + 1) * 34 + (ii + 1);
                    t = 0.0f;

                    int sideCell = cell + columnStep;
                    int rowCell = cell + rowStep;
                    int cornerCell = sideCell + rowStep;

                    // Weights 8, 2, 2 and 1 sum to 13. Totals under 510, an average below about
                    // 39.2, are drawn black.
                    t = T0[cell] * 8;
                    t += T0[sideCell] * 2;
                    t += T0[rowCell] * 2;
                    t += T0[cornerCell] * 1;

                    if (t < 255 * 2) volume[j * imgNX + i] = Color.Black;
                    else
                    {
                        t *= 1f / 13f;
                        // Maps air temperature to 0 and source temperature to 1; t then becomes 6
                        // t² clamped to 0..1. An average of 520 gives 0.168, then 0.169; 1510
                        // gives 0.5, then 1.5, clamped to 1.
                        t = (t - g_airT) * Va;

                        float rr = t;
                        t *= t * 6;
                        if (t < 0) t = 0; else if (t > 1) t = 1;

                        // Fire
                        r = t * flameR * 3;
                        g = t * flameG * 3;
                        b = t * flameB * 3;

                        // Smoke
                        float st = rr * 155;

                        // Selection
                        float tt = t * t;
                        // ft is a smoothstep of t. As t nears 1, the fire colour fades out and
                        // blue takes the smoke value st.
                        float ft = 3 * tt - 2 * tt * t;
                        float st2 = (1f - ft);

                        // Fire
                        r *= st2;
                        g *= st2;
                        b = b * st2 + st * ft;

                        float Vrot = 0;

                        if (j < Vc)
                        {
                            // Vrot falls from 1 at row 0 to about 0.74 at row 79, so low rows lose
                            // more red and green and lean further towards the smoke value.
                            Vrot = (Vc - j) * invVc;
                            float invVrot = 1f - Vrot;

                            r *= invVrot;
                            g *= invVrot;
                            b = st * Vrot + b * invVrot;
                        }

                        if (r > 255f) r = 255f; if (g > 255f) g = 255f; if (b > 255f) b = 255f;

                        volume[j * imgNX + i] = new Color(r / 255f, g / 255f, b / 255f);
                    }
                }
            }
        }

        // copy the colour data into the 2D texture
        private void update2DTexture()
        {
            // set borders (top and bottom) to black
            int lastRow = (imgNY - 1) * imgNX;
            // Forces the first and last image rows to black after colour mapping.
            for (int x = 0; x < imgNX; x++)
            {
                volume[lastRow + x] = Color.Black;
                volume[x] = Color.Black;
            }

            if (texture == null) texture = new Texture2D(m_Device, imgNX, imgNY, false, SurfaceFormat.Color);
            texture.SetData(volume);
        }

        Sprite m_FlameSprite;

        public override void Prepare()
        {
            // One simulation step per Prepare call, at Flame2D's fixed dt.
            flame.update();

            setVolumeData();
            update2DTexture();

            if (m_FlameSprite == null)
            {
                m_FlameSprite = new Sprite(texture);
                AddSubview(m_FlameSprite);
            }
            m_FlameSprite.Origin = Vector2.Zero;
            m_FlameSprite.Position = Vector2.Zero;
            // Image row 0 comes from the grid's bottom, where the source is; flipping draws it at
            // the screen's bottom, so the flame rises.
            m_FlameSprite.Effects = SpriteEffects.FlipVertically;

            // The sprite's Frame width already includes Scale, so Scale is multiplied by view
            // width over drawn width. A 480-wide view with the 64-wide texture gives 7.5 on the
            // first call and about 1 afterwards; the height, scaled equally, becomes 600.
            m_FlameSprite.Scale *= (float)Frame.Width / (float)m_FlameSprite.Frame.Width;

            base.Prepare();
        }
    }
}
