// Stand-in for Telerik UI for WinForms' theme components (Telerik.WinControls.Themes): placing one
// on a form makes its theme known by name, so a control whose ThemeName names it takes its colours.
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Telerik.WinControls
{
    public static class ThemeResolutionService
    {
        private static readonly Dictionary<string, Color[]> themes = new Dictionary<string, Color[]>();

        internal static void Register(string themeName, Color back, Color fore)
        {
            themes[themeName] = new[] { back, fore };
        }

        // A name with no loaded theme leaves the control as it is.
        public static void ApplyTheme(Control control, string themeName)
        {
            Color[] colors;
            if (themeName != null && themes.TryGetValue(themeName, out colors))
            {
                // Only BackColor and ForeColor are set, from one colour pair per theme. A real
                // Telerik theme also styles the control's inner elements, so a look seen here says
                // nothing about the real themes.
                control.BackColor = colors[0];
                control.ForeColor = colors[1];
            }
        }
    }
}

namespace Telerik.WinControls.Themes
{
    public abstract class RadThemeComponentBase : Component
    {
        protected RadThemeComponentBase(string themeName, Color back, Color fore)
        {
            ThemeName = themeName;
            ThemeResolutionService.Register(themeName, back, fore);
        }

        public string ThemeName { get; private set; }
    }

    public class BreezeTheme : RadThemeComponentBase
    {
        public BreezeTheme() : base("Breeze", Color.FromArgb(239, 244, 251), Color.Black) { }
    }

    public class Office2010BlueTheme : RadThemeComponentBase
    {
        public Office2010BlueTheme() : base("Office2010Blue", Color.FromArgb(213, 228, 242), Color.Black) { }
    }

    public class TelerikMetroTouchTheme : RadThemeComponentBase
    {
        public TelerikMetroTouchTheme() : base("TelerikMetroTouch", Color.White, Color.FromArgb(37, 160, 218)) { }
    }

    public class VisualStudio2012LightTheme : RadThemeComponentBase
    {
        public VisualStudio2012LightTheme() : base("VisualStudio2012Light", Color.FromArgb(239, 239, 242), Color.FromArgb(30, 30, 30)) { }
    }

    public class TelerikMetroTheme : RadThemeComponentBase
    {
        public TelerikMetroTheme() : base("TelerikMetro", Color.White, Color.FromArgb(27, 161, 226)) { }
    }
}
