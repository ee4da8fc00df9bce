// Stand-in for the XCoolForm library's theme loader (XCoolForm.XmlThemeLoader): reads the title
// bar colours from a theme file's <TitleBar BackColor=".." ForeColor=".." BorderColor=".."/>
// element and applies them to ThemeForm, whether the form is set before or after the file is read.
// Without the file the form keeps its default look.
using System.Drawing;
using System.IO;
using System.Xml.Linq;

namespace XCoolForm
{
    public class XmlThemeLoader
    {
        private XCoolForm themeForm;
        private XElement titleBar;

        public XCoolForm ThemeForm
        {
            get { return themeForm; }
            set
            {
                themeForm = value;
                Apply();
            }
        }

        public void ApplyTheme(string path)
        {
            if (!File.Exists(path))
                return;
            titleBar = XDocument.Load(path).Root.Element("TitleBar");
            Apply();
        }

        private void Apply()
        {
            if (themeForm == null || titleBar == null)
                return;
            themeForm.TitleBar.BackColor = ColorTranslator.FromHtml((string)titleBar.Attribute("BackColor"));
            themeForm.TitleBar.ForeColor = ColorTranslator.FromHtml((string)titleBar.Attribute("ForeColor"));
            themeForm.TitleBar.BorderColor = ColorTranslator.FromHtml((string)titleBar.Attribute("BorderColor"));
            themeForm.Invalidate();
        }
    }
}
