/*
 * Row tying a DDI number and name to a group number, with a nullable whitelist flag.
 */
namespace ComplianceApplication
{
    using System;
    
    public partial class tbl_ddi
    {
        public Nullable<int> gpno { get; set; }
        public string ddi { get; set; }
        public string ddiname { get; set; }
        public Nullable<bool> IsWhitelisted { get; set; }
    }
}
