// Stand-in for the Windows Phone host's Microsoft.Phone.Shell service (not available off the phone).
// It keeps the idle detection modes and prints a line when the screen's dimming permission changes.
using System;

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode { Disabled, Enabled }

    public class PhoneApplicationService
    {
        public static PhoneApplicationService Current { get; } = new PhoneApplicationService();

        IdleDetectionMode m_UserIdleDetectionMode = IdleDetectionMode.Enabled;

        public IdleDetectionMode UserIdleDetectionMode
        {
            get { return m_UserIdleDetectionMode; }
            set
            {
                if (value != m_UserIdleDetectionMode)
                    Console.WriteLine("UserIdleDetectionMode: " + value + (value == IdleDetectionMode.Enabled ? " (the screen may dim)" : " (the screen stays lit)"));
                m_UserIdleDetectionMode = value;
            }
        }

        public IdleDetectionMode ApplicationIdleDetectionMode { get; set; }
    }
}
