/*
 * Row recording a connection by PC name, with its last update time and an integer product type.
 */
namespace ComplianceApplication
{
    using System;
    
    public partial class tbl_connections
    {
        public int connections_id { get; set; }
        public string pc_name { get; set; }
        public Nullable<System.DateTime> lastupdate { get; set; }
        public Nullable<int> product_type { get; set; }
    }
}
