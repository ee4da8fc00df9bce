/*
 * Holds two small data carriers. PieChartData pairs a name with a count. ApplyThemes pairs a theme
 * number with a theme name, both set through its constructor.
 */
namespace ComplianceApplication
{
    public class PieChartData
    {
        public int Count { get; set; }
        public string Name { get; set; }

    }

    public class ApplyThemes
    {
        int themeid;
        string themename;
        public int ThemeID
        {
            get { return themeid; }
            set { themeid = value; }
        }
        public string ThemeName
        {
            get { return themename; }
            set { themename = value; }
        }
        public ApplyThemes(int id, string name)
        {
            themeid = id;
            themename = name;
        }
    }
}
