using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace iLightrXNA
{
	/// <summary>
	/// Keeps the last kHistorySize accelerometer samples in a ring buffer, both raw and with the
	/// slow part removed. Flame must be set before handleFlameInteraction is called.
	/// </summary>
	class Xcellerator
	{
		const int kHistorySize = 5;
		Vector3 acceleration = Vector3.Zero;
		Vector3[] history = new Vector3[kHistorySize];
		Vector3[] filteredHistory = new Vector3[kHistorySize];
		const int kAccelerometerXAxis = 0;
		const int kAccelerometerYAxis = 1;
		const float kMaxAcceleration = 3.0f;
		
		// Change kMaxAcceleration to make the effect more sensitive.
		// 3 is a good halfway spot of sensitivity, but modify to suit your tastes
		
		const float kFilteringFactor = 0.1f;
		
		int nextIndex = 0;


		// Here we update our history data using each value from the accelerometer.
		// Below we do filtering to eliminate outliers.
		public Flame2D Flame { get; set; }

		public void updateHistory(float x, float y, float z)
		{
			// Low-pass filter with factor 0.1: acceleration follows the steady part of the
			// reading, and filteredHistory keeps only the quick change. After resting at x = 0, a
			// sample of x = 2 gives acceleration.X 0.2 and a filtered value of 1.8.
			acceleration.X = x * kFilteringFactor + acceleration.X * (1.0f - kFilteringFactor);
			filteredHistory[nextIndex].X = x - acceleration.X;
			acceleration.Y = y * kFilteringFactor + acceleration.Y * (1.0f - kFilteringFactor);
			filteredHistory[nextIndex].Y = y - acceleration.Y;
			acceleration.Z = z * kFilteringFactor + acceleration.Z * (1.0f - kFilteringFactor);
			filteredHistory[nextIndex].Z = z - acceleration.Z;
			history[nextIndex].X = x;
			history[nextIndex].Y = y;
			history[nextIndex].Z = z;
			// nextIndex always points at the oldest slot, which the next sample overwrites.
			nextIndex = (nextIndex + 1) % kHistorySize;
		}
		
		public void clearFilteredHistory()
		{
			for (int p = 0; p < kHistorySize; p++)
			{
				filteredHistory[p].X = 0.0f;
				filteredHistory[p].Y = 0.0f;
				filteredHistory[p].Z = 0.0f;
			}
		}
		
		public bool didWhipSnapOccurAboveThreshold(float threshold)
		{
			// Find the max and min acceleration in a positive or negative curve over time in the motion data we've received.
			// This loop will check all the recorded events afresh and in sequence.
			
			float maxAccel = 0.0f;
			float minAccel = 0.0f;
			float currentAccel = 0.0f;
			// Starting at nextIndex walks the buffer from oldest to newest. Only the X axis is
			// checked.
			int index = nextIndex;
			
			for (int i = 0; i < kHistorySize; i++)
			{
				currentAccel = (filteredHistory[(index + i) % kHistorySize].X) / kMaxAcceleration;
				
				if (currentAccel > maxAccel)
				{
					maxAccel = currentAccel;
				}
				
				if (currentAccel < minAccel)
				{
					minAccel = currentAccel;
				}
			}
			
			// Both extremes start at 0 and are compared by size, so a jolt either way counts.
			// After five resting samples, x = 0.3 gives 0.27 / 3 = 0.09, which is under 0.4.
			// Clearing stops the same jolt from firing again on the next call, while raw history
			// and the running average are kept.
			if (Math.Abs(minAccel) > threshold || Math.Abs(maxAccel) > threshold)
			{
				// Whip Snap occured, clear out history and return TRUE
				clearFilteredHistory();
				return true;
			}
			else
			{
				// Didn't find a movement pattern above our threshold
				return false;
			}
		}


		public void handleFlameInteraction()
		{
			float accX = 0.0f;
			float accY = 0.0f;
			
			// This is the newest sample. Adding kHistorySize keeps the modulo from going negative
			// when nextIndex is 0.
			int previousIndex = (nextIndex + kHistorySize - 1) % kHistorySize;
			
			// It's all relative to the amount of filtered data we have, so just use the last index to get things going.
			accX = history[previousIndex].X / kMaxAcceleration;
			accY = history[previousIndex].Y / kMaxAcceleration;

            Flame.g_accelX = filteredHistory[previousIndex].X / kMaxAcceleration;
            Flame.g_accelY = filteredHistory[previousIndex].Y / kMaxAcceleration;
            Flame.g_buoyancyNormU = (-accX);
            // The raw reading includes the resting tilt, so buoyancy points away from it, with 0.1
            // added to V. For example, x = 0.6 and y = -0.8 give U = -0.2 and V ≈ 0.367 before
            // normalising.
            Flame.g_buoyancyNormV = (0.1f + (-accY));

            float length = (float)Math.Sqrt(Flame.g_buoyancyNormU * Flame.g_buoyancyNormU + Flame.g_buoyancyNormV * Flame.g_buoyancyNormV);
            // A near-zero vector is left as it is rather than divided by a tiny length.
            if (length > 0.001f)
            {
                float invLength = 1.0f / length;
                Flame.g_buoyancyNormU *= invLength;
                Flame.g_buoyancyNormV *= invLength;
            } 
            // The quick part is added after normalising, so a jolt can push the vector past unit
            // length.
            Flame.g_buoyancyNormU -= Flame.g_accelX * 3.25f;
            Flame.g_buoyancyNormV += Flame.g_accelY * 3.25f;
		}
	}
}
