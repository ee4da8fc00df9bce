/*
 * Call record row: extension, a required date with a separate integer time, destination number and
 * destination text, trunk, port and port type, site, ring time, duration, carrier, direction and
 * cost. String columns mark unanswered, transferred and VPN calls, alongside account, distance and
 * code fields. It also carries a call tag, result, hide, flag and evaluation codes, a dialler data
 * id, and a status with its reason and an audit group.
 */
namespace ComplianceApplication
{
    using System;
    
    public partial class tmsdata
    {
        public int record_id { get; set; }
        public Nullable<int> extno { get; set; }
        /// <summary>
        /// calldate is not nullable, so a row never reads it as null; a row whose date is never set
        /// holds DateTime.MinValue.
        /// </summary>
        public System.DateTime calldate { get; set; }
        public Nullable<int> calltime { get; set; }
        public string destcli { get; set; }
        public Nullable<int> trunk_id { get; set; }
        public string port { get; set; }
        public string porttype { get; set; }
        public Nullable<int> site_id { get; set; }
        public Nullable<int> ringtime { get; set; }
        public string account { get; set; }
        /// <summary>
        /// call_cost is a float, so fractional amounts are held only approximately.
        /// </summary>
        public Nullable<float> call_cost { get; set; }
        public Nullable<int> duration { get; set; }
        public Nullable<int> carrier { get; set; }
        public string direction { get; set; }
        public string unanswer { get; set; }
        public string transfer { get; set; }
        public string vpn { get; set; }
        public string calldist { get; set; }
        public string acc_code { get; set; }
        public string std_code { get; set; }
        public string destination { get; set; }
        public Nullable<int> pin { get; set; }
        public string m1 { get; set; }
        public Nullable<int> call_id { get; set; }
        public Nullable<int> group_no { get; set; }
        public Nullable<int> licenced { get; set; }
        public string calltag { get; set; }
        /// <summary>
        /// These codes are short here, so values copied in from the int fields on tblvrcall need an
        /// explicit cast.
        /// </summary>
        public Nullable<short> call_result_id { get; set; }
        public Nullable<short> hidecall { get; set; }
        public Nullable<short> custom_result_id { get; set; }
        public Nullable<short> flag_id { get; set; }
        public Nullable<short> is_eval { get; set; }
        public Nullable<int> diallerdataid { get; set; }
        public Nullable<int> StatusId { get; set; }
        public string Status_reason { get; set; }
        public Nullable<int> AuditGpID { get; set; }
    }
}
