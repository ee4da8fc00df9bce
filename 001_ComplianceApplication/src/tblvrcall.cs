/*
 * Call row with a nullable date and a separate integer time, caller and destination numbers,
 * trunk, duration, direction, service, the vrfilename, callrecordid and part number. It also links
 * the call to an extension, agent and SMDR call id, and holds result, hide, flag and evaluation
 * codes. A status, a Record_reason and an audit group close the row.
 */
namespace ComplianceApplication
{
    using System;
    
    public partial class tblvrcall
    {
        public int record_id { get; set; }
        public Nullable<System.DateTime> calldate { get; set; }
        public Nullable<int> calltime { get; set; }
        public string destcli { get; set; }
        public string callercli { get; set; }
        public string trunk { get; set; }
        public Nullable<int> duration { get; set; }
        public string direction { get; set; }
        public Nullable<int> deviceid { get; set; }
        public string service { get; set; }
        public string vrfilename { get; set; }
        public string callrecordid { get; set; }
        public Nullable<int> part { get; set; }
        public Nullable<int> extno { get; set; }
        public string calltag { get; set; }
        public Nullable<int> agent_id { get; set; }
        public Nullable<int> call_result_id { get; set; }
        /// <summary>
        /// These codes are int here but short on tmsdata, so copying them into that table needs an
        /// explicit cast.
        /// </summary>
        public Nullable<int> hidecall { get; set; }
        public Nullable<int> custom_result_id { get; set; }
        public Nullable<int> flag_id { get; set; }
        public Nullable<int> is_eval { get; set; }
        public Nullable<int> smdr_call_id { get; set; }
        public string Record_reason { get; set; }
        public Nullable<int> StatusId { get; set; }
        /// <summary>
        /// tmsdata carries an AuditGpID as well, so both call tables hold the same kind of audit
        /// group link.
        /// </summary>
        public Nullable<int> AuditGpID { get; set; }
    }
}
