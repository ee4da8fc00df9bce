/*
 * Keeps each user setting in ApplicationSettingsBase under the name of its property: a getter
 * unboxes what the base indexer holds, which is the value loaded for the user or, when none is
 * stored, the string of its DefaultSettingValue attribute converted to the property's type. All
 * code shares the one instance returned by Default, so a value set anywhere is the one that Save
 * writes. Save reassigns every property before the base class persists them.
 */
namespace MC.Properties {
    
    /// <summary>
    /// The player's user settings: the waveform's scale, section size, colours and scrolling, the
    /// volume kept between runs and the folder the save dialogs open in.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Built on first use of the class; Synchronized marks the instance so that its indexer and
        /// Save take a lock, since this one object serves every caller.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        /// <summary>
        /// Mono's settings provider writes a setting still at its default as an empty value, which
        /// reads back as Color.Empty or 0; giving each setting its own value first writes them all.
        /// </summary>
        public override void Save() {
            // Properties holds every declared setting, including ones never read or changed during
            // this run.
            foreach (global::System.Configuration.SettingsProperty property in this.Properties) {
                this[property.Name] = this[property.Name];
            }
            base.Save();
        }
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// The default string goes through the property type's converter on first read: "10"
        /// becomes the int 10, and "Red" below becomes the named Color.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int PixelsPerSecond {
            // This is an unboxing cast, so a stored value of any type other than int throws
            // InvalidCastException instead of converting.
            get { return ((int)(this["PixelsPerSecond"])); }
            set { this["PixelsPerSecond"] = value; }
        }
        
        /// <summary>
        /// Defaults to 5. Nothing here limits the range, so zero or negative values pass through to
        /// callers.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int CuttingWindowSize {
            get { return ((int)(this["CuttingWindowSize"])); }
            set { this["CuttingWindowSize"] = value; }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Red")]
        public global::System.Drawing.Color SliderForeColor {
            get { return ((global::System.Drawing.Color)(this["SliderForeColor"])); }
            set { this["SliderForeColor"] = value; }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("WhiteSmoke")]
        public global::System.Drawing.Color RulerForeColor {
            get { return ((global::System.Drawing.Color)(this["RulerForeColor"])); }
            set { this["RulerForeColor"] = value; }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Orange")]
        public global::System.Drawing.Color WindowForeColor {
            get { return ((global::System.Drawing.Color)(this["WindowForeColor"])); }
            set { this["WindowForeColor"] = value; }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Green")]
        public global::System.Drawing.Color SpectrumForeColor {
            get { return ((global::System.Drawing.Color)(this["SpectrumForeColor"])); }
            set { this["SpectrumForeColor"] = value; }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AutoScroll {
            get { return ((bool)(this["AutoScroll"])); }
            set { this["AutoScroll"] = value; }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("White")]
        public global::System.Drawing.Color NoteForeColor {
            get { return ((global::System.Drawing.Color)(this["NoteForeColor"])); }
            set { this["NoteForeColor"] = value; }
        }
        
        /// <summary>
        /// Starts at 0 on a first run. Nothing here bounds the value, so callers decide its range.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Volume {
            get { return ((int)(this["Volume"])); }
            set { this["Volume"] = value; }
        }
        
        /// <summary>
        /// The empty default means no folder has been stored yet, and callers receive "" rather
        /// than null.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SaveDir {
            get { return ((string)(this["SaveDir"])); }
            set { this["SaveDir"] = value; }
        }
    }
}
