/*
 * Row of a recording policy, with separate nullable switches for recording outbound and incoming
 * calls.
 */
namespace ComplianceApplication
{
    using System;
    
    public partial class tbl_RecordingPolicy
    {
        public int Record_PolicyId { get; set; }
        public Nullable<bool> Record_OutboundCall { get; set; }
        public Nullable<bool> Record_IncomingCall { get; set; }
    }
}
