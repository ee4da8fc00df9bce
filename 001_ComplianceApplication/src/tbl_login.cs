/*
 * Login account row: name, pass, an allextn value, user type, a creation date with a separate
 * integer time, and the count and date and time of invalid login attempts.
 */
namespace ComplianceApplication
{
    using System;
    
    public partial class tbl_login
    {
        public int id { get; set; }
        public string name { get; set; }
        public string pass { get; set; }
        public Nullable<int> allextn { get; set; }
        public Nullable<int> usertype { get; set; }
        public Nullable<System.DateTime> date_created { get; set; }
        public Nullable<int> time_created { get; set; }
        /// <summary>
        /// Nullable, so an account with no recorded failures may read null and not zero.
        /// </summary>
        public Nullable<int> invalid_attempts { get; set; }
        public Nullable<System.DateTime> date_of_invalid_attempt { get; set; }
        public Nullable<int> time_of_invalid_attempt { get; set; }
    }
}
