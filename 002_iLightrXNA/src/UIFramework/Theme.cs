/*
 * Copies the platform's named theme colors from the running application's resources into a
 * dictionary of XNA colors; the static Applied field runs Load once, and the typed properties read
 * entries back by the same names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Windows;

namespace UIFramework {
    internal class Theme : Dictionary<string, Color> {
        protected Theme() { }

        /// <summary>
        /// Each getter indexes the dictionary directly, so a color that Load skipped throws
        /// KeyNotFoundException instead of yielding a default.
        /// </summary>
        public Color PhoneAccent { get { return this["PhoneAccent"]; } }
        public Color PhoneForeground { get { return this["PhoneForeground"]; } }
        public Color PhoneBackground { get { return this["PhoneBackground"]; } }
        public Color PhoneContrastBackground { get { return this["PhoneContrastBackground"]; } }
        public Color PhoneContrastForeground { get { return this["PhoneContrastForeground"]; } }
        public Color PhoneInactive { get { return this["PhoneInactive"]; } }
        public Color PhoneDisabled { get { return this["PhoneDisabled"]; } }
        public Color PhoneSubtle { get { return this["PhoneSubtle"]; } }
        public Color PhoneTextBox { get { return this["PhoneTextBox"]; } }
        public Color PhoneBorder { get { return this["PhoneBorder"]; } }
        public Color PhoneSemitransparent { get { return this["PhoneSemitransparent"]; } }
        
        // Default per-widget frame border
        public readonly Vector2 Border = new Vector2(25, 65);

        protected static Theme Load() {
            string[] keys = new string[] {
                "PhoneAccent",
                "PhoneForeground",
                "PhoneBackground",
                "PhoneContrastBackground",
                "PhoneContrastForeground",
                "PhoneInactive",
                "PhoneDisabled",
                "PhoneSubtle",
                "PhoneTextBox",
                "PhoneBorder",
                "PhoneSemitransparent"
            };
            Theme theme = new Theme();
            foreach(string key in keys) {
                // Each color is looked up under its name plus "Brush", e.g. "PhoneAccent" reads
                // "PhoneAccentBrush"; absent resources are left out.
                if(Application.Current.Resources.Contains(key + "Brush")) {
                    // A found resource must be a SolidColorBrush, since the as-cast result is
                    // dereferenced unchecked.
                    theme.Add(key, (Application.Current.Resources[key + "Brush"] as System.Windows.Media.SolidColorBrush).Color.ToXnaColor());
                }
            }
            return theme;
        }

        /// <summary>
        /// Built at type initialization, so Application.Current must already exist by then.
        /// </summary>
        public static Theme Applied = Load();
    }
}
