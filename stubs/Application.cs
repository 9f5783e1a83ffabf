// Stand-in for the Windows Phone host's System.Windows application resources:
// Application.Current.Resources holds the phone's dark theme brushes that Theme.Load reads.
using System.Collections.Generic;
using System.Windows.Media;

namespace System.Windows
{
    public class ResourceDictionary
    {
        readonly Dictionary<object, object> m_Items = new Dictionary<object, object>();

        public bool Contains(object key)
        {
            return m_Items.ContainsKey(key);
        }

        public object this[object key]
        {
            get { return m_Items[key]; }
            set { m_Items[key] = value; }
        }
    }

    public class Application
    {
        public static Application Current { get; } = new Application();

        public ResourceDictionary Resources { get; } = new ResourceDictionary();

        /// <summary>
        /// The phone fills these resources from the user's chosen theme, light or dark and with
        /// their own accent colour; this stub always loads these fixed dark-theme brushes and none
        /// of the phone's other theme resources, such as font sizes.
        /// </summary>
        Application()
        {
            // The phone's dark theme, ARGB.
            AddBrush("PhoneAccentBrush", 0xFF1BA1E2);
            AddBrush("PhoneForegroundBrush", 0xFFFFFFFF);
            AddBrush("PhoneBackgroundBrush", 0xFF000000);
            AddBrush("PhoneContrastBackgroundBrush", 0xFFFFFFFF);
            AddBrush("PhoneContrastForegroundBrush", 0xFF000000);
            AddBrush("PhoneInactiveBrush", 0x33FFFFFF);
            AddBrush("PhoneDisabledBrush", 0x66FFFFFF);
            AddBrush("PhoneSubtleBrush", 0x99FFFFFF);
            AddBrush("PhoneTextBoxBrush", 0xBFFFFFFF);
            AddBrush("PhoneBorderBrush", 0xBFFFFFFF);
            AddBrush("PhoneSemitransparentBrush", 0xAA000000);
        }

        void AddBrush(string key, uint argb)
        {
            Resources[key] = new SolidColorBrush { Color = new Color { A = (byte)(argb >> 24), R = (byte)(argb >> 16), G = (byte)(argb >> 8), B = (byte)argb } };
        }
    }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
    }

    public class SolidColorBrush
    {
        public Color Color { get; set; }
    }
}
