/*
 * Extension row: the extension number with its user name, email and pass, and ids linking it to a
 * department, division, site and trunk. Fields prefixed tapi hold a status, a time and three
 * strings for the current call. Further columns hold call counts, daily hours and start time as
 * TimeSpans, and integer settings such as gain, rental and the disabled flag.
 */
namespace ComplianceApplication
{
    using System;
    
    public partial class tbl_extensions
    {
        public int extno { get; set; }
        public string username { get; set; }
        public string email { get; set; }
        public Nullable<int> on_dnd { get; set; }
        public Nullable<int> cc_id { get; set; }
        public Nullable<int> dept_id { get; set; }
        public Nullable<int> div_id { get; set; }
        public Nullable<int> site_id { get; set; }
        public Nullable<int> current_call_id { get; set; }
        public Nullable<int> activecalls { get; set; }
        public Nullable<int> tapistatus { get; set; }
        public Nullable<System.DateTime> tapitime { get; set; }
        public string tapicli { get; set; }
        public string tapiio { get; set; }
        public string tapiddi { get; set; }
        public Nullable<int> trunk_id { get; set; }
        public Nullable<System.TimeSpan> avg_daily_hr { get; set; }
        public Nullable<System.TimeSpan> starttime { get; set; }
        public Nullable<int> extn_type { get; set; }
        public Nullable<int> ext_msg { get; set; }
        public string pass { get; set; }
        public Nullable<int> gain { get; set; }
        public Nullable<int> rental { get; set; }
        /// <summary>
        /// isdisabled is an int, not a bool, so code must test it against numbers.
        /// </summary>
        public Nullable<int> isdisabled { get; set; }
    }
}
