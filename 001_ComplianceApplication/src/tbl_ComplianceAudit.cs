/*
 * Row of a compliance audit log: which user did which action, in which optional audit group, on
 * which parameter with what value, and when.
 */
namespace ComplianceApplication
{
    using System;
    
    public partial class tbl_ComplianceAudit
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        public string Action { get; set; }
        public Nullable<int> Audit_Group { get; set; }
        public string AuditParameter { get; set; }
        public string ParameterValue { get; set; }
        public Nullable<System.DateTime> Action_Date { get; set; }
    }
}
