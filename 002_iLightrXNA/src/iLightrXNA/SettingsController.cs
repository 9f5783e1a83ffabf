/*
 * Builds the settings screen: two rows that each open a pick-from-list table (dimming delay,
 * sparking odds), two checkbox rows, and a footer with credit text and a tappable URL. The
 * constructor adds only the menu view. InnerLoadContent then lays out every row by index, creates
 * the two hidden tables, and fills the displayed values from UserSettings.PersistentSettings.
 * Tapping a row wipes its table in from the right. Exiting or selecting in the table stores the
 * chosen key, refreshes the menu text and wipes back. Update and Back send frame sizing and back
 * presses to whichever table is visible.
 */
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml.Serialization;
using UIFramework;

namespace iLightrXNA
{
    class SettingsController : Controller
    {
        /// <summary>
        /// Resource keys for the sparking choices. The same string is stored in
        /// PersistentSettings.SparkingOdds and looked up in AppResources for display. Table row i
        /// maps to SparkList[i], so the order here is the order of the rows.
        /// </summary>
        private readonly List<string> SparkList = new List<string>(new string[]{
            "EveryTime", "PrettyGood","IFeelLucky","SoreThumb"});
        /// <summary>
        /// Resource keys for the dimming choices, stored in PersistentSettings.DelayDimming. They
        /// map to table rows by index in the same way as SparkList.
        /// </summary>
        private readonly List<string> DimmingList = new List<string>(new string[]{
            "Off", "Time2Minutes","Time5Minutes","Forever" });
        
        private View m_MenuView;

        private TextSprite m_LabelSparking;
        private TextSprite m_ValueSparking;
        private Button m_ButtonSparking;
        private TextSprite m_LabelDimming;
        private TextSprite m_ValueDimming;
        private Button m_ButtonDimming;
        private Checkbox m_ValueSoundEffects;
        private Checkbox m_ValueCaseInstructions;
        private TextSprite m_Url;
        private TextSprite m_Copyright;

        private Table<string> m_SelectSparkRate;
        private Table<string> m_SelectDimmingDelay;

        private SpriteFont m_LabelFont;
        private SpriteFont m_ValueFont;

        /// <summary>
        /// Row n has its label bottom at Border.Y + topOffset + (n + 1) * verticalSpacing, and its
        /// value sits valueOffset lower. For example, row 0 puts the label at Border.Y + 136 and
        /// the value at Border.Y + 156.
        /// </summary>
        private const int verticalSpacing = 96;
        private const int checkboxLabelOffset = 63;
        private const int valueOffset = 20;
        private const int topOffset = 40;

        

        public SettingsController(GraphicsDevice device, ContentManager content) : base(device, content)
        {
            m_MenuView = new View(m_PreferredSize, device, content);
            m_MenuView.Title = AppResources.Settings;

            AddSubview(m_MenuView);
        }

        private TextSprite AddLabel(int index, string text)
        {
            // The label is bottom-aligned, so this Y is where its text ends. For row 1 that is
            // Border.Y + 40 + 192 = Border.Y + 232.
            TextSprite label = new TextSprite(
                new Vector2(Theme.Applied.Border.X,
                    Theme.Applied.Border.Y + topOffset + (index + 1) * verticalSpacing),
                m_LabelFont, text);
            label.Color = Theme.Applied.PhoneForeground;
            label.Vertical = TextSprite.VerticalAlignment.Bottom;
            m_MenuView.AddSubview(label);
            return label;
        }

        private TextSprite AddValue(int index, string text)
        {
            TextSprite value = new TextSprite(
                new Vector2(Theme.Applied.Border.X,
                    Theme.Applied.Border.Y + topOffset + (index + 1) * verticalSpacing + valueOffset),
                m_ValueFont, text);
            value.Vertical = TextSprite.VerticalAlignment.Bottom;
            value.Color = Theme.Applied.PhoneSubtle;
            m_MenuView.AddSubview(value);
            return value;
        }

        private Checkbox AddCheckbox(int index, string label, ContentManager content)
        {
            // The checkbox frame is 60 tall and ends on the same line a value text would end on.
            // For row 2 it spans Border.Y + 344 to Border.Y + 404.
            Checkbox checkbox = new Checkbox(new Point(m_Frame.Width - (int)Theme.Applied.Border.X, 60), m_Device, content);
            checkbox.Frame = new Rectangle((int)Theme.Applied.Border.X,
                (int)Theme.Applied.Border.Y + topOffset + (index + 1) * verticalSpacing + valueOffset - 60,
                m_Frame.Width - (int)Theme.Applied.Border.X, 60);
            checkbox.Font = m_LabelFont;
            checkbox.Color = Theme.Applied.PhoneForeground;
            checkbox.Label = label;
            m_MenuView.AddSubview(checkbox);

            return checkbox;
        }

        private Button AddButton(int index, EventDelegate callback)
        {
            // The button is a full-width hit area, one row spacing tall, laid over the row's label
            // and value. Its Y omits Border.Y, so for row 0 it spans 116 to 212.
            Button button = new Button(new Point(m_Frame.Width, verticalSpacing), m_Device, m_Manager);
            button.Frame = new Rectangle(0,
                topOffset + (index + 1) * verticalSpacing - valueOffset,
                m_Frame.Width, verticalSpacing);
            button.OnPress += callback;
            m_MenuView.AddSubview(button);
            return button;
        }

        protected override void InnerLoadContent(ContentManager content)
        {
            // Load resources
            m_LabelFont = content.Load<SpriteFont>("Fonts/Segue@30");
            // Both fonts must be loaded before the Add helpers run, because those helpers read
            // m_LabelFont and m_ValueFont.
            m_ValueFont = content.Load<SpriteFont>("Fonts/Segue@14");

            // Add dimming delay setting
            m_LabelDimming = AddLabel(0, AppResources.DelayDimming);
            m_ValueDimming = AddValue(0, AppResources.ResourceManager.GetString(
                UserSettings.PersistentSettings.DelayDimming));
            m_ButtonDimming = AddButton(0, TransitionToDimming);

            // Add sparking factor setting
            m_LabelSparking = AddLabel(1, AppResources.SparkingOdds);
            m_ValueSparking = AddValue(1, AppResources.ResourceManager.GetString(
                UserSettings.PersistentSettings.SparkingOdds));
            m_ButtonSparking = AddButton(1, TransitionToSparking);

            // Add button for sound effects
            m_ValueSoundEffects = AddCheckbox(2, AppResources.SoundEffects, content);
            // Either checkbox changing writes both flags back to the persistent settings.
            m_ValueSoundEffects.OnChanged += CheckboxChanged;

            // Add button for instructions
            m_ValueCaseInstructions = AddCheckbox(3, AppResources.CaseInstructions, content);
            m_ValueCaseInstructions.OnChanged += CheckboxChanged;

            // The cell factory builds each row as a TextCell two label-font lines tall and as wide
            // as the controller.
            m_SelectSparkRate = new Table<string>(
                s => new TextCell(s, m_LabelFont, new Point(m_Frame.Width, m_LabelFont.LineSpacing * 2), m_Device, m_Manager),
                m_Device,
                content);
            // The table view is a sibling of the menu view rather than a child of it. It stays
            // hidden until TransitionToSparking wipes it in.
            AddSubview(m_SelectSparkRate.View);
            m_SelectSparkRate.Title = AppResources.SparkingOddsTitle;            
            m_SelectSparkRate.Visible = false;            
            // Both exit and select lead to the same handler. Leaving the table either way
            // therefore saves whatever SelectedIndex holds at that moment.
            m_SelectSparkRate.OnExit += TransitionFromSparking;
            m_SelectSparkRate.onSelect += TransitionFromSparking;
            // Adds the localized text of each choice and preselects the row matching the stored
            // key. If no key matches, SelectedIndex keeps the table's own initial value.
            for (int i = 0; i < SparkList.Count; i++)
            {
                m_SelectSparkRate.AddData(AppResources.ResourceManager.GetString(SparkList[i]));
                if (UserSettings.PersistentSettings.SparkingOdds == SparkList[i])
                {
                    m_SelectSparkRate.SelectedIndex = i;
                }
            }

            m_SelectDimmingDelay = new Table<string>(
                s => new TextCell(s, m_LabelFont, new Point(m_Frame.Width, m_LabelFont.LineSpacing * 2), m_Device, m_Manager),
                m_Device,
                content);
            AddSubview(m_SelectDimmingDelay.View);
            m_SelectDimmingDelay.Title = AppResources.DelayDimmingTitle;
            m_SelectDimmingDelay.Visible = false;
            m_SelectDimmingDelay.OnExit += TransitionFromDimming;
            m_SelectDimmingDelay.onSelect += TransitionFromDimming;
            for (int i = 0; i < DimmingList.Count; i++)
            {
                m_SelectDimmingDelay.AddData(AppResources.ResourceManager.GetString(DimmingList[i]));
                if (UserSettings.PersistentSettings.DelayDimming == DimmingList[i])
                {
                    m_SelectDimmingDelay.SelectedIndex = i;
                }
            }


            SpriteFont footerFont = content.Load<SpriteFont>("Fonts/Segue@18");
            // (6 - 1) * verticalSpacing puts the credit line at Border.Y + 40 + 480, one row slot
            // below the last setting row at that spacing. The URL line sits 30 pixels under it.
            m_Copyright = new TextSprite(new Vector2(m_Frame.Width / 2, Theme.Applied.Border.Y + topOffset + (6 - 1) * verticalSpacing),
                footerFont, AppResources.Fueled);
            m_Copyright.Vertical = TextSprite.VerticalAlignment.Bottom;
            m_Copyright.Horizontal = TextSprite.HorizontalAlignment.Center;
            m_MenuView.AddSubview(m_Copyright);
            m_Url = new TextSprite(new Vector2(m_Frame.Width / 2, Theme.Applied.Border.Y + topOffset + (6 - 1) * verticalSpacing + 30),
               footerFont, AppResources.URL);
            m_Url.Vertical = TextSprite.VerticalAlignment.Bottom;
            m_Url.Horizontal = TextSprite.HorizontalAlignment.Center;
            m_MenuView.AddSubview(m_Url);
            Button urlButton = new Button(new Point(m_Frame.Width, verticalSpacing), m_Device, m_Manager);
            // The button's position is taken from m_Url.Frame.Top, so it must be built after m_Url
            // exists.
            urlButton.Frame = new Rectangle(0, m_Url.Frame.Top - valueOffset, m_Frame.Width, verticalSpacing);
            // Opens the phone's web browser task at the URL resource.
            urlButton.OnPress += delegate { new Microsoft.Phone.Tasks.WebBrowserTask() { URL = AppResources.URL }.Show(); };
            m_MenuView.AddSubview(urlButton);

            // Runs last because it writes into every value sprite and checkbox created above.
            RefreshSettings();
            
            base.InnerLoadContent(content);
        }

        private void CheckboxChanged()
        {
            UserSettings.PersistentSettings.SoundEffects = m_ValueSoundEffects.Checked;
            UserSettings.PersistentSettings.CaseInstructions = m_ValueCaseInstructions.Checked;
        }

        /// <summary>
        /// Copies the persistent settings into the displayed text and checkbox states. It runs
        /// after loading and after each table transition.
        /// </summary>
        private void RefreshSettings()
        {
            m_ValueSparking.Text = AppResources.ResourceManager.GetString(UserSettings.PersistentSettings.SparkingOdds);
            m_ValueDimming.Text = AppResources.ResourceManager.GetString(UserSettings.PersistentSettings.DelayDimming);
            m_ValueSoundEffects.Checked = UserSettings.PersistentSettings.SoundEffects;
            m_ValueCaseInstructions.Checked = UserSettings.PersistentSettings.CaseInstructions;
        }

        private void TransitionToSparking()
        {
            Wipe(m_MenuView, m_SelectSparkRate, WipeDirection.Left, 1f, EaseCurve);
        }

        private void TransitionToDimming()
        {
            Wipe(m_MenuView, m_SelectDimmingDelay, WipeDirection.Left, 1f, EaseCurve);
        }


        private void TransitionFromSparking()
        {
            // Stores the key for the selected row, refreshes the menu, and only then starts the
            // wipe. This order makes the menu slide back in already showing the new value.
            UserSettings.PersistentSettings.SparkingOdds = SparkList[m_SelectSparkRate.SelectedIndex];
            RefreshSettings();
            Wipe(m_SelectSparkRate, m_MenuView, WipeDirection.Right, 1f, EaseCurve);
        }

        private void TransitionFromDimming()
        {
            // Same store, refresh and wipe order as the sparking transition, using DimmingList.
            UserSettings.PersistentSettings.DelayDimming = DimmingList[m_SelectDimmingDelay.SelectedIndex];
            RefreshSettings();
            Wipe(m_SelectDimmingDelay, m_MenuView, WipeDirection.Right, 1f, EaseCurve);
        }


        public override void Update(GameTime gameTime)
        {
            // Keeps the menu sized to the controller on every frame.
            m_MenuView.Frame = this.Frame;
            m_MenuView.PreferredSize = this.PreferredSize;
            // The null checks cover frames before InnerLoadContent has created the tables. Hidden
            // tables are neither resized nor updated.
            if (m_SelectSparkRate != null && m_SelectSparkRate.Visible)
            {
                m_SelectSparkRate.Frame = this.Frame;
                m_SelectSparkRate.PreferredSize = this.PreferredSize;
                m_SelectSparkRate.Update(gameTime);
            }
            if (m_SelectDimmingDelay != null && m_SelectDimmingDelay.Visible)
            {
                m_SelectDimmingDelay.Frame = this.Frame;
                m_SelectDimmingDelay.PreferredSize = this.PreferredSize;
                m_SelectDimmingDelay.Update(gameTime);
            }
            base.Update(gameTime);
        }

        public override void Back()
        {
            // A visible dimming table takes the back press first, then a visible sparking table.
            // Only when neither is showing does the base controller handle it.
            if (m_SelectDimmingDelay != null && m_SelectDimmingDelay.Visible)
            {
                m_SelectDimmingDelay.Back();
            }
            else if (m_SelectSparkRate != null && m_SelectSparkRate.Visible)
            {
                m_SelectSparkRate.Back();
            }
            else
            {
                base.Back();
            }
        }
    }
}
