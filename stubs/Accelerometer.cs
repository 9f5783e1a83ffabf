// Stand-in for the Windows Phone host's accelerometer (Microsoft.Devices.Sensors).
// Start() reads lines "x y z" (in g) from standard input on a background thread and raises ReadingChanged for each.
using System;
using System.Globalization;
using System.Threading;

namespace Microsoft.Devices.Sensors
{
    public class AccelerometerReadingEventArgs : EventArgs
    {
        public AccelerometerReadingEventArgs(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }
    }

    public class AccelerometerFailedException : Exception
    {
    }

    public class Accelerometer
    {
        public event EventHandler<AccelerometerReadingEventArgs> ReadingChanged;

        /// <summary>
        /// Unlike the phone's Start, which can throw AccelerometerFailedException when the sensor
        /// cannot start, this one never throws; readings come from standard input, and lines
        /// without exactly three invariant-culture numbers are skipped silently.
        /// </summary>
        public void Start()
        {
            var input = Console.In;
            var reader = new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    double x, y, z;
                    if (parts.Length == 3
                        && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                        && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y)
                        && double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z))
                    {
                        var handler = ReadingChanged;
                        if (handler != null)
                            handler(this, new AccelerometerReadingEventArgs(x, y, z));
                    }
                }
            });
            reader.IsBackground = true;
            reader.Start();
        }
    }
}
