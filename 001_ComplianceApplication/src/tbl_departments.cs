/*
 * Department row with its id, name and nullable flags for recording outbound and inbound calls.
 */
namespace ComplianceApplication
{
    using System;
    
    public partial class tbl_departments
    {
        public int dept_id { get; set; }
        public string department { get; set; }
        public Nullable<bool> Record_OutboundCall { get; set; }
        public Nullable<bool> Record_InboundCall { get; set; }
    }
}
