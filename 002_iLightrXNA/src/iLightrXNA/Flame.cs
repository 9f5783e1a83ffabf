/*
 * Simulates a 2D flame on a 32 by 40 grid with one border cell on every side, keeping velocity and
 * temperature in flat 34 by 42 arrays. update runs one step. It first writes noisy inflow into the
 * bottom rows. updateVelocity then adds buoyancy and shaping forces, advects velocity
 * semi-Lagrangian style and projects it towards zero divergence. Finally, updateTemperature
 * injects heat at the source, advects it with the projected velocity, cools it and blurs it.
 * Arrays are swapped by reference, so fU0, fV0 and T0 hold the current state after each step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace iLightrXNA
{
    internal class Flame2D
    {
        // solver iterations
        private const int MAX_ITER = 6;

        /*
        * solver constants
        */
        private const float C_EPS = 0.00001f;
        private const float min_dt = 0.0175f;
        private const float max_dt = 0.035f;

        private const float INFLOW_VEL = 18f;

        private const float g_vortConf = 2.5f;	// stärke der vortizitaetskraefte
        private const float g_buoy = 0.3f;	// allgemeine stärke der vertikalen auftriebskraft

        public const float g_airT = 20.0f;		// temperatura dell aria
        public const float g_smokeT = 3000.0f;	// temepratura del combustibile
        public const float g_coolConst = 30000.0f;

        /// <summary>
        /// Shared scratch state: project, setInflow, updateTemperature, addExtForces and filter2D
        /// use these as loop counters, and advect and genN1DMap overwrite x and y. No method can
        /// therefore rely on their values from an earlier call.
        /// </summary>
        private int i,j;
        private float x, y;
        /// <summary>
        /// Fixed time step used by every force, advection and projection; a velocity of 40 cells
        /// per second moves 0.7 cells per step.
        /// </summary>
        float dt = 0.0175f;

        int g_frameCount = 0;

        public float g_buoyancyNormU = 0f;
        public float g_buoyancyNormV = 1f;

        /*
        * solver data
        */
        float[] fU0;
        float[] fV0;	// Velocity at t=n-1 for U=X, V=Y x=u y=v (u=dx/dt, v=dy/dt)
        float[] fU1;
        float[] fV1;	// Velocity at t=n
        float[] fDiv;
        float[] fP;	// storage for projection step
        public float[] T0;
        public float[] T1;	// storage for temperature

        /// <summary>
        /// Noise buffer with three slots per column; genN1DMap fills slots 0 and 1, and setInflow
        /// reads them for horizontal and vertical inflow jitter.
        /// </summary>
        float[] N2D_B;

        public bool g_doInflow = true;

        /*
        * simulation parameters
        */
        int NX;
        int NY;

        public float g_accelX = 0;
        public float g_accelY = 0;

        public float g_fX = 0;
        public float g_fY = 0;

        // instance of 2D perlin noise 
        Perlin perlin = new Perlin();

        /*
        * grid indexing
        */
        int B_NX;
        int B_NY;
        int B_NXY;
        int MIN;
        int MAX;
        int size;

        /// <summary>
        /// Half-width of the heat and inflow source: columns with |i - 17| below 4.4, that is i
        /// from 13 to 21, are fed.
        /// </summary>
        float eR;
        // kill time of the flame
        public bool g_flameIsAlive = true;
        public float g_flameKillTime = 0;

        /// <summary>
        /// Normalises filter2D's 3 by 3 kernel, whose weights (four corners 0.25, four edges 0.5,
        /// centre 4) sum to 7.
        /// </summary>
        float g_balance = (1.0f / 7.0f);

        public float g_TouchPointX = 0;
        public float g_TouchPointY = 0;

        public float g_TouchDirX = 0;
        public float g_TouchDirY = 0;

        private bool mRadialForceTouchEnabled = false;
        private float mRadialForceTouchPosX;
        private float mRadialForceTouchPosY;
        private float mRadialForceTouchRadius;
        private float mRadialForceTouchForceFactor;

        public float g_buoyancyModFactor = 1.0f;
        public float g_coolModFactor = 1.0f;
		private float offset = 0f, noiseOffset=0;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public Flame2D()
        {
            NX = GlobalConstants.CELLS_IN_X; // 32
            NY = GlobalConstants.CELLS_IN_Y; // 40

            // One border cell on each side gives B_NX 34 and B_NY 42, so each array has 1428
            // cells.
            B_NX = NX + 2;
            B_NY = NY + 2;
            B_NXY = B_NX * B_NY;
            MIN = (1 + (B_NX));
            MAX = ((B_NXY) - (MIN));

            eR = 4.4f;

            size = (B_NX) * (B_NY);

            fU0 = new float[size];
            fV0 = new float[size];
            fU1 = new float[size];
            fV1 = new float[size];
            fDiv = new float[size];
            fP = new float[size];
            T0 = new float[size];
            T1 = new float[size];

            N2D_B = new float[NX * 3];

            init();
        }

        /// <summary>
        /// Just a little helper, fills a float array with a specific value
        /// </summary>
        /// <param name="fArray"></param>
        /// <param name="value"></param>
        private static void memset(float[] fArray, float value)
        {
            for (int i=0; i < fArray.Length; i++)
                fArray[i] = value;
        }

        /// <summary>
        /// State vars are initialized
        /// </summary>
        /// <returns></returns>
        private void init()
        {
            memset(fU0, 0);                   // Initialisierung 
            memset(fV0, 0);
            memset(fU1, 0);										// Initialisierung 
            memset(fV1, 0);
            memset(fDiv, 0);
            memset(fP, 0);
            memset(T0, 0);
            memset(T1, 0);
            g_frameCount = 0;

            g_doInflow = true;

            // kill time of the flame
            g_flameKillTime = 0;

            mRadialForceTouchEnabled = false;
        }

        /// <summary>
        /// Adding forces su and sv to the velocity fields u0 and v0
        /// </summary>
        /// <param name="u0"></param>
        /// <param name="v0"></param>
        /// <param name="su"></param>
        /// <param name="sv"></param>
        private void addForce(float[] u0, float[] v0, float[] su, float[] sv)
        {
            for (int i=0; i < size; i++)
            {
                u0[i] += dt * su[i];
                v0[i] += dt * sv[i];
            }
        }

        /// <summary>
        /// Adds a force at a given position, distributed over the neighbouring cells
        /// </summary>
        /// <param name="u0"></param>
        /// <param name="v0"></param>
        /// <param name="px"></param>
        /// <param name="py"></param>
        /// <param name="forceX"></param>
        /// <param name="forceY"></param>
        private void addForceAtPos(float[] u0, float[] v0, float px, float py, float forceX, float forceY)
        {
            int ix = (int)px;
            int iy = (int)py;

            if (ix < 0) { ix = 0; x = ix; }
            else if (ix > (B_NX - 2)) { ix = (B_NX - 2); x = ix; }

            if (iy < 0) { iy = 0; y = iy; }
            else if (iy > (B_NY - 2)) { iy = (B_NY - 2); y = iy; }

            int id00 = I(ix, iy);
            int id10 = id00 + 1;
            int id01 = id00 + B_NX;
            int id11 = id01 + 1;

            float dx = px - ix;
            float dy = py - iy;

            float ddx = 1.0f - dx;
            float ddy = 1.0f - dy;

            u0[id00] += forceX * ddx;
            u0[id10] += forceX * dx;
            u0[id01] += forceX * ddx;
            u0[id11] += forceX * dx;

            v0[id00] += forceY * ddy;
            v0[id10] += forceY * ddy;
            v0[id01] += forceY * dy;
            v0[id11] += forceY * dy;
        }

        /// <summary>
        /// Overwrites, rather than adds to, the velocity of every cell within radius of (px, py).
        /// The new value is the offset from that point times forceFactor, so a positive factor
        /// pushes outward and grows towards the rim. For example, a cell 2 to the right with factor
        /// 3 gets u 6, v 0.
        /// </summary>
        private void addRadialForceAtPos(float[] u0, float[] v0, float px, float py, float radius, float forceFactor)
        {
            int ix = (int)px;
            int iy = (int)py;

            // Rounds the radius to whole cells for the bounding box: 2.6 gives 3, so 7 columns and
            // rows are scanned before the exact distance test.
            int r = (int)(radius + 0.5f);
            int min_x = ix - r;
            int min_y = iy - r;
            int max_x = ix + r + 1;
            int max_y = iy + r + 1;

            if (min_x < 0) min_x = 0;
            if (max_x > (B_NX - 2)) max_x = (B_NX - 2);

            // Rows below 4 are excluded, so the inflow rows 0 to 2 written by setInflow keep their
            // values.
            if (min_y < 4) min_y = 4;
            if (max_y > (B_NY - 2)) max_y = (B_NY - 2);

            float a, b;
            float rad2 = radius * radius;
            for (int j = min_y; j < max_y; j++)
            {
                b = j - py;
                for (int i = min_x; i < max_x; i++)
                {
                    a = i - px;

                    float dist = a * a + b * b;
                    if (dist > rad2) continue;

                    int id = I(i, j);
                    u0[id] = a * forceFactor;
                    v0[id] = b * forceFactor;
                }
            }
        }

        public void enableRadialForceTouch(float px, float py, float radius, float forceFactor)
        {
            mRadialForceTouchEnabled = true;
            // px and py are scaled by the padded grid size, so (0.5, 0.5) becomes (17, 21).
            // addExtForces applies the force on every step until disableRadialForceTouch is
            // called.
            mRadialForceTouchPosX = px * B_NX;
            mRadialForceTouchPosY = py * B_NY;
            mRadialForceTouchRadius = radius;
            mRadialForceTouchForceFactor = forceFactor;
        }

        public void disableRadialForceTouch()
        {
            mRadialForceTouchEnabled = false;
        }

        /// <summary>
        /// Backtrace step
        /// </summary>
        /// <param name="a0"></param>
        /// <param name="a1"></param>
        /// <param name="u"></param>
        /// <param name="v"></param>
        private void advect(float[] a0, float[] a1, float[] u, float[] v)
        {
            // For every cell, including the border, traces back dt times the velocity and
            // bilinearly samples a1 there into a0. Example: cell (10, 5) with u 20, v 40 traces to
            // (9.65, 4.3). That gives weights 0.245, 0.455, 0.105 and 0.195 on cells (9,4),
            // (10,4), (9,5) and (10,5).
            for (int j = 0; j < B_NY; j++)
            {
                for (int i = 0; i < B_NX; i++)
                {
                    int id00 = I(i, j);
                    x = i - dt * u[id00];
                    y = j - dt * v[id00];

                    int ix = (int)x;
                    int iy = (int)y;

                    // Clamping to at most B_NX - 2 and B_NY - 2 keeps the 2 by 2 sample block,
                    // which reaches one column and one row further, inside the array.
                    if (ix < 0) { ix = 0; x = ix; }
                    else if (ix > (B_NX - 2)) { ix = (B_NX - 2); x = ix; }

                    if (iy < 0) { iy = 0; y = iy; }
                    else if (iy > (B_NY - 2)) { iy = (B_NY - 2); y = iy; }

                    int id10 = I(ix, iy);
                    int id11 = id10 + 1;
                    int id01 = id10 + B_NX;
                    int id02 = id11 + B_NX;
                    float dx = x - ix;
                    float dy = y - iy;
                    float ddx = 1.0f - dx;
                    float ddy = 1.0f - dy;
                    a0[id00] = (a1[id10] * ddx + a1[id11] * dx) * ddy +
                        (a1[id01] * ddx + a1[id02] * dx) * dy;
                }
            }
        }

        /// <summary>
        /// Gauss siedel + projection
        /// </summary>
        /// <param name="u0"></param>
        /// <param name="u1"></param>
        /// <param name="v0"></param>
        /// <param name="v1"></param>
        /// <param name="div"></param>
        /// <param name="p"></param>
        private void project(float[] u0, float[] u1, float[] v0, float[] v1, float[] div, float[] p)
        {
            // One quarter, because each pressure update averages the four neighbours.
            float lambda = 0.5f * 0.5f;

            for (j = 1; j <= NY; ++j)
            {
                for (i = 1; i <= NX; ++i)
                {
                    int id1 = I(i, j);
                    // Central-difference divergence: half the change in u across the cell plus
                    // half the change in v.
                    div[id1] = (u1[I(i + 1, j)] - u1[I(i - 1, j)] +
                        (v1[I(i, j + 1)] - v1[I(i, j - 1)])) * 0.5f;
                }
            }

            // Pressure restarts from zero each step. Border cells are never written, so they stay
            // 0 during the solve.
            memset(p, 0);

            float dp;

            // Runs six in-place Gauss-Seidel sweeps of p = (sum of four neighbours - div / dt) /
            // 4. Cells updated earlier in a sweep feed later ones, and the result only
            // approximates the pressure.
            for (int k = 0; k < MAX_ITER; ++k)
            {
                for (j = 1; j <= NY; ++j)
                {
                    for (i = 1; i <= NX; ++i)
                    {
                        int id = I(i, j);
                        dp = p[id - 1] + p[id + 1] + p[id - (B_NX)] + p[id + (B_NX)];
                        p[id] = (dp - div[id] / dt) * lambda;
                    }
                }
            }

            for (j = 1; j <= NY; ++j)
            {
                for (i = 1; i <= NX; ++i)
                {
                    int id = I(i, j);
                    // Subtracts dt times the central-difference pressure gradient, which removes
                    // most of the divergence computed above.
                    u0[id] = u1[id] - dt * ((p[id + 1] - p[id - 1]) * 0.5f);
                    v0[id] = v1[id] - dt * ((p[id + (B_NX)] - p[id - (B_NX)]) * 0.5f);
                }
            }
        }

        /// <summary>
        /// Sets the boundary conditions
        /// </summary>
        /// <param name="f"></param>
        private void setBnd(float[] f)
        {
            int idx;

            for (int i = 0; i < (B_NX); i++)
            {
                idx = i;
                f[idx] = 0;
            }
            for (int i = 0; i < (B_NX); i++)
            {
                idx = i + ((B_NY - 1) * (B_NX));
                f[idx] = 0;
            }

            for (int i = 0; i < (B_NY); i++)
            {
                idx = i * (B_NX);
                f[idx] = 0;
            }

            for (int i = 0; i < (B_NY); i++)
            {
                idx = (B_NX - 1) + i * (B_NX);
                f[idx] = 0;
            }
        }

        /// <summary>
        /// Constant inflow at the bottom of the grid, with noise applied to the velocity
        /// </summary>
        /// <param name="fu0"></param>
        /// <param name="fv0"></param>
        private void setInflow(float[] fu0, float[] fv0)
        {
            // halfW is 17, the centre column of the padded width.
            int halfW = (B_NX >> 1);

            // Advances the horizontal noise offset by 0.05 on each call, so the sideways jitter
            // drifts over time.
            genN1DMap(N2D_B, NX, 0.05f);

            for (i = 1; i <= NX; ++i)
            {
                x = i - halfW;

                if (Math.Abs(x) < eR)
                {
                    int id = I(i, 1);
                    if (g_doInflow)
                    {                        
                        // Horizontal velocity is noise times 9. Vertical velocity is 18 plus 5
                        // times (noise + 1), so noise 0 gives 23.
                        fu0[id] = N2D_B[i * 3 + 0] * INFLOW_VEL * 0.5f;
                        fv0[id] = (N2D_B[i * 3 + 1] + 1.0f) * 5.0f + INFLOW_VEL;
                    }
                    else
                    {
                        fu0[id] = 0.0f;
                        fv0[id] = 0.0f;
                    }

                    // copy the inflow velocity to the neighbouring rows
                    int id0 = I(i, 0);
                    // Copying row 1 into rows 0 and 2 makes the source three rows deep.
                    fu0[id0] = fu0[id];
                    fv0[id0] = fv0[id];
                    int id2 = I(i, 2);
                    fu0[id2] = fu0[id];
                    fv0[id2] = fv0[id];
                }
            }
        }

        /// <summary>
        /// Update velocity step
        /// </summary>
        /// <param name=""></param>
        /// <returns></returns>
        private void updateVelocity()
        {
            // --- update of velocity---
            addExtForces();

            // advect u
            swp(ref fU0, ref fU1);
            swp(ref fV0, ref fV1);
            // Both components are advected by the pre-advection field fU1, fV1. Writing into fU0
            // and fV0 leaves that field intact for the second call.
            advect(fU0, fU1, fU1, fV1);
            advect(fV0, fV1, fU1, fV1);

            // project u
            swp(ref fU0, ref fU1);
            swp(ref fV0, ref fV1);
            // After the second swap, fU1 and fV1 hold the advected velocity, and project writes
            // the projected result into the interior of fU0 and fV0.
            project(fU0, fU1, fV0, fV1, fDiv, fP);
        }

        /// <summary>
        /// Update temperature step
        /// </summary>
        /// <param name=""></param>
        /// <returns></returns>
        private void updateTemperature()
        {
            int dw;

            offset += 0.0025f;

            // set source t for fire
            int halfW = (B_NX >> 1);

            // Heat source in row 1 over the same columns 13 to 21 as the velocity inflow; with
            // g_doInflow off, 0 is written there instead.
            for (i = 1; i <= NX; ++i)
            {
                x = i - halfW;

                if (Math.Abs(x) < eR)
                {
                    if (g_doInflow)
                    {
                        T0[I(i, 1)] = g_smokeT;
                    }
                    else
                    {
                        T0[I(i, 1)] = 0.0f;
                    }
                }
            }

            // advect
            swp(ref T0, ref T1);
            // Uses fU0 and fV0, which after updateVelocity hold this step's projected velocity.
            advect(T0, T1, fU0, fV0);

            float T_LIMIT = 283.1f;

            // dissipation term
            float invT_LIMIT = 1.0f / T_LIMIT;

            // Cleared here and set again if any interior cell ends above 1 after cooling, or if
            // filter2D produces any positive value.
            g_flameIsAlive = false;

            // --- dissipation of temperature ---
            for (j = 1; j <= NY; j++)
            {
                for (i = 1; i <= NX; ++i)
                {
                    dw = I(i, j);
                    if (T0[dw] > g_airT)
                    {
                        // Cooling grows with the fifth power of the excess over air temperature.
                        // At 1510 with g_coolModFactor 1, the term is 6000 times 0.5 to the fifth,
                        // 187.5, which leaves 1322.5.
                        T0[dw] -= (float)(g_coolConst * g_coolModFactor * 0.2f *
							Math.Pow((T0[dw] - g_airT) * 0.00033557048f, 5));
                    }
                    // Below 283.1 the value becomes T squared over 283.1, so 100 drops to about
                    // 35.3 and cool cells fade out over a few steps.
                    if (T0[dw] < T_LIMIT)
                    {
                        float T0_mod = T0[dw] * invT_LIMIT;
                        T0_mod *= T0_mod;
                        T0[dw] = T0_mod * T_LIMIT;
                    }

                    if (T0[dw] > 1.0f)
                    {
                        g_flameIsAlive = true;
                    }
                }
            }

            // add diffusion
            filter2D(2, T0, T1);
        }

        /// <summary>
        /// Adding buoyancy force and vortex confinement
        /// </summary>
        private void addExtForces()
        {
            // Buoyancy per unit temperature along (g_buoyancyNormU, g_buoyancyNormV). With the
            // defaults, a cell at 3000 gains 0.0175 times 0.3 times 3000, that is 15.75, of upward
            // velocity.
            float bX = dt * g_buoyancyNormU * g_buoy * g_buoyancyModFactor;
            float bY = dt * g_buoyancyNormV * g_buoy * g_buoyancyModFactor;

            for (j = 1; j <= NY; ++j)
            {
                for (i = 1; i <= NX; ++i)
                {
                    int id = I(i, j);
                    fU0[id] += bX * T0[id];
                    fV0[id] += bY * T0[id];
                }
            }

            float strokeMod = 1.0f;

            // stroking - flame 
            if (g_frameCount < 35)
            {
                // The shaping force ramps in over the first 35 frames; frame 7 uses 0.2 of it.
                strokeMod = g_frameCount / 35.0f;
            }

            float absBuoyV = Math.Abs(g_buoyancyNormV);

            float absBuoyU = Math.Abs(g_buoyancyNormU);

            int halfW = (B_NX >> 1);
            int halfH = (B_NY >> 1);

            float invGridY = 1f / (float)(B_NY);

            for (j = 1; j <= NY; j++)
            {
                for (i = 1; i <= NX; i++)
                {
                    int id = I(i, j);

                    float rVecX = 1;
                    float rVecY = 0;
                    float kVecX = 0;

                    // left is a smoothstep of height, 3y² - 2y³ with y = j / 42, and right is its
                    // complement; at j 21 both are 0.5.
                    float y1 = j * invGridY;
                    float y2 = y1 * y1;
                    float left = (3f * y2 - 2f * y2 * y1);
                    float right = 1f - left;

                    float distX = halfW - i;
                    float distNX = -distX;

                    // Pulls cells towards the centre column with 0.58 times left and pushes them
                    // away with 0.2 times right, so low rows spread and high rows narrow. At j 21,
                    // i 10 the sum is 2.03 minus 0.7, 1.33, before scaling by |g_buoyancyNormV|.
                    kVecX += (distX * left * 0.58f);
                    kVecX += (distNX * right * 0.2f);

                    kVecX *= absBuoyV;
                    rVecX *= kVecX;
                    rVecY *= kVecX;

                    // rVecY is 0, so v gets no shaping term. g_accelX adds sideways velocity, and
                    // its magnitude adds lift, each scaled by 2.5.
                    fU0[id] += rVecX * strokeMod + g_accelX * g_vortConf;
                    fV0[id] += rVecY * strokeMod + Math.Abs(g_accelX) * g_vortConf;

                    // Buoyancy from other directions
                    if (j > halfH)
                    {
                        // Upper half only: vertical velocity is reduced by up to 1.7 times
                        // |g_buoyancyNormU|, growing linearly from 0 at row 21 to about 1.54 times
                        // at row 40.
                        float ny = (j - halfH) / (float)halfH;
                        fV0[id] -= ny * absBuoyU * 1.7f;
                    }
                }
            }


            // add inflow for better shape
            int halfW2 = (B_NX >> 1);
            for (j=1; j<=NY; j++)
            {
                for (i=1; i<=NX; i++)
                {
                    float fI = (float)i - (float)halfW2;
                    float absFI = Math.Abs(fI);
                    float weight = 1.0f - (float)y/(float)B_NY;
                    int id = I(i, j);
                    // Extra upward push, largest at the centre column where 17 - |i - 17| is 17,
                    // tapering linearly towards the sides.
                    fV0[id] += INFLOW_VEL*weight*((float)halfW2 - absFI) * 0.075f;
                }
            }

            // ---- active force drawing ----
            if (mRadialForceTouchEnabled)
            {
                // Applied after all other forces, so inside the touch radius it replaces them.
                addRadialForceAtPos(fU0, fV0, mRadialForceTouchPosX, mRadialForceTouchPosY, mRadialForceTouchRadius, mRadialForceTouchForceFactor);
            }
        }

        /// <summary>
        /// Step for the simulation
        /// </summary>
        public void update()
        {
            // Inflow is written before velocity is advected, so it is carried in the same step;
            // temperature is advected only after velocity has been projected.
            g_frameCount++;

            setInflow(fU0, fV0);
            updateVelocity();
            updateTemperature();
        }

        private void genN1DMap(float[] n2D, int nW, float offset)
        {
			// Only slot 0 uses the accumulated noiseOffset; slot 1 samples the same positions on
			// every call.
			noiseOffset += offset;
			for (int i=0; i<nW; i++)
			{
				// x spans 0 to just under 2 across the nW columns.
				x = i * (1.0f/(float)nW) * 2f;
				n2D[i*3+ 0] = (float)(perlin.PerlinNoise1D(x+noiseOffset, 1.5, 1, 4)) * 0.25f;
				n2D[i*3+ 1] = (float)(perlin.PerlinNoise1D(x,  1.5, 1, 4)) * 0.25f;
			}
        }

        /**
         * Helpers:
         * 
         * swp() -- swaps two float arrays
         * I(i,j) -- gives the int index of a float array element on the specific 2D grid
         * filter2D() -- filters a specific data-type array (Essentially a convolution)
         **/

        private void filter2D(int bandWidth, float[] f, float[] fTmp)
        {
            for (int k=0; k<bandWidth; k++)
            {
                for (j = 1; j <= NY; ++j)
                {
                    for (i = 1; i <= NX; ++i)
                    {
                        int id = I(i, j);

                        // Weighted 3 by 3 sum with a heavy centre. After the division by 7 the
                        // centre keeps 4/7 of the weight, so each of the passes diffuses heat
                        // gently.
                        fTmp[id] = f[id - 1 - B_NX] * 0.25f + f[id - B_NX] * 0.5f + f[id + 1 - B_NX] * 0.25f +
                                   f[id - 1] * 0.5f + f[id] * 4f + f[id + 1] * 0.5f +
                                   f[id - 1 + B_NX] * 0.25f + f[id + B_NX] * 0.5f + f[id + 1 + B_NX] * 0.25f;

                        fTmp[id] *= g_balance;

                        if (fTmp[id] > 0)
                        {
                            g_flameIsAlive = true;
                        }
                    }
                }
                // Copies the whole buffer, borders included, so after filter2D both arrays have
                // identical contents. A reference held to either temperature array therefore sees
                // the latest values, even though swp exchanges them.
                fTmp.CopyTo(f, 0);
            }
        }

        private int I(int i, int j)
        {
            // Row-major, with the padded width as stride: I(1, 1) is 35.
            return (i) + (B_NX) * (j);
        }

        private static void swp(ref float[] a, ref float[] b)
        {
            // Exchanges only the references; no elements are copied.
            float[] tmp = a;
            a = b;
            b = tmp;
        }
    }
}
