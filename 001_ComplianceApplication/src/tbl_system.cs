/*
 * Key-value settings row: a field name string paired with its value string.
 */
namespace ComplianceApplication
{
    public partial class tbl_system
    {
        public string field { get; set; }
        public string value { get; set; }
    }
}
