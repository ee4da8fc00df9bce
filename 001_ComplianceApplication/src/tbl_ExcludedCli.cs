/*
 * Row holding one excluded CLI string, keyed by Id.
 */
namespace ComplianceApplication
{
    public partial class tbl_ExcludedCli
    {
        public int Id { get; set; }
        public string Excluded_cli { get; set; }
    }
}
