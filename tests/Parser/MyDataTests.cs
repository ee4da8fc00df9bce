using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using VRParserICall;
using Xunit;

namespace Tests.Parser
{
    /// <summary>
    /// The parser's database helpers against the SQL Server stand-in loaded with db/belreren.sql.
    /// </summary>
    public class MyDataTests
    {
        public MyDataTests()
        {
            // The connection string is static and shared by every test; the one-argument RunSQL
            // calls below are expected to use it.
            myData.connString1 = SqlServerStandIn.ConnectionString();
            foreach (string table in new[] { "tbl_system", "tbl_ddistatus", "tbl_trunk", "tbl_ExcludedCli", "tbl_ddi", "tbl_departments", "tbl_extensions", "tbl_RecordingPolicy" })
                myData.RunSQL("delete from " + table);
            // Device lives in the UCserver database, so it is cleared through that database's own
            // connection string.
            myData.RunSQL("delete from Device", SqlServerStandIn.ConnectionString("UCserver"));
        }

        [Fact]
        public void RunSQL_ReturnsTheRowsTouched()
        {
            // Both inserts run as one batch, so the count adds up across the statements: 1 + 1 =
            // 2.
            Assert.Equal(2, myData.RunSQL("INSERT INTO tbl_ddistatus(ddi, status) VALUES ('0201',1); INSERT INTO tbl_ddistatus(ddi, status) VALUES ('0202',1);"));
            Assert.Equal(1, myData.RunSQL("update tbl_ddistatus set status = 2 where ddi = '0202'"));
            // getScalarData returns text, so the status value 2 comes back as "2".
            Assert.Equal("2", myData.getScalarData("select status from tbl_ddistatus where ddi = '0202'"));
        }

        [Fact]
        public void RunSQL_OnABadStatement_ReturnsZeroAndLogsTheQuery()
        {
            // The daily log is read from the logger's private static base folder plus today's file
            // name.
            string log = (string)typeof(myAppLogs).GetField("m_baseDir", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)
                + myAppLogs.GetFilenameYYYMMDD("_LOG", ".log");
            // A fresh GUID makes the statement unique, so the Contains check can only match this
            // run's entry and not one left by an earlier run.
            string query = "update no_such_table set x = '" + Guid.NewGuid() + "'";

            // A failing statement is expected to come back as 0 rather than throw.
            Assert.Equal(0, myData.RunSQL(query));
            Assert.Contains(query, File.ReadAllText(log));
        }

        [Fact]
        public void GetScalarData_ReturnsTheFirstValueAsText_OrEmpty()
        {
            myData.RunSQL("if not exists (select 1 from tbl_system where Field = 'UnallocatedCallStoragePeriod') insert into tbl_system values('UnallocatedCallStoragePeriod', '30'); ");

            Assert.Equal("30", myData.getScalarData("select value FROM tbl_system where field = 'UnallocatedCallStoragePeriod';"));
            // With no matching row the result is an empty string, not null.
            Assert.Equal("", myData.getScalarData("select value FROM tbl_system where field = 'blNoLogs';"));
        }

        [Fact]
        public void GetSqlData_ReadsTheCtiDatabaseByItsThreePartName()
        {
            string cti = SqlServerStandIn.ConnectionString("UCserver");
            myData.RunSQL("insert into Device (ShortName, Name) values ('201', N'Ann Smith')", cti);

            // The three-part name reaches the table whichever database the connection opens in.
            DataTable table = myData.getSqlData("select [Name] as val FROM UCserver.dbo.Device where ShortName = '201'", cti);

            // Assert.Single demands exactly one row and returns it, so a leftover Device row would
            // fail the test.
            Assert.Equal("Ann Smith", Assert.Single(table.Select())["val"]);
        }

        [Fact]
        public void ExecuteSqlDatatable_BindsParametersAndTypesTheColumns()
        {
            myData.RunSQL("insert into tbl_trunk (vr_deviceid, vr_trunk) values (7, 'T1'); insert into tbl_trunk (vr_deviceid, vr_trunk) values (8, 'T2');");

            DataTable table = myData.executeSqlDatatable("select trunk_id, vr_deviceid from tbl_trunk tk where tk.vr_trunk=@Trunk",
                CommandType.Text, new SqlParameter("@Trunk", "T2"));

            DataRow row = Assert.Single(table.Select());
            // The column keeps the database type, so trunk_id is an int and not text.
            Assert.Equal(typeof(int), table.Columns["trunk_id"].DataType);
            Assert.Equal(8, row["vr_deviceid"]);
        }

        [Fact]
        public void ExecuteSqlScalar_ReturnsTheValueAsText()
        {
            myData.RunSQL("insert into tbl_trunk (vr_deviceid, vr_trunk) values (7, 'T1')");

            Assert.Equal("7", myData.executeSqlScalar("select vr_deviceid from tbl_trunk where vr_trunk = @Trunk", CommandType.Text, new SqlParameter("@Trunk", "T1")));
            Assert.Equal("", myData.executeSqlScalar("select vr_deviceid from tbl_trunk where vr_trunk = @Trunk", CommandType.Text, new SqlParameter("@Trunk", "T9")));
        }

        [Fact]
        public void IsRecordableGDPR_AppliesTheFirstMatchingRuleOfIsRecordCall()
        {
            myData.RunSQL("insert into tbl_ExcludedCli (Excluded_cli) values ('0700111')");
            myData.RunSQL("insert into tbl_ddi (ddi, IsWhitelisted) values ('0800222', 1); insert into tbl_ddi (ddi, IsWhitelisted) values ('0800333', 0);");
            myData.RunSQL("insert into tbl_departments (department, Record_OutboundCall, Record_InboundCall) values ('Sales', 1, 0)");
            myData.RunSQL("insert into tbl_extensions (extno, dept_id) select 201, dept_id from tbl_departments; insert into tbl_extensions (extno) values (202);");
            // In this setup caller 0700111 is excluded and DDI 0800222 whitelisted. Sales records
            // outbound but not inbound calls, 201 is in Sales and 202 in no department, and the
            // policy records incoming but not outgoing calls.
            myData.RunSQL("insert into tbl_RecordingPolicy (Record_OutboundCall, Record_IncomingCall) values (0, 1)");

            // With no extension the result is 11 when the last argument is 0, and 1 when it is 1.
            Assert.Equal("11", Helper.IsRecordableGDPR(null, "0800333", "0700999", "I", 0));
            Assert.Equal("1", Helper.IsRecordableGDPR(null, "0800333", "0700999", "I", 1));
            // Extension 202 on the whitelisted DDI from the excluded caller gives 4, not the
            // whitelist's 5, so the exclusion rule is checked first.
            Assert.Equal("4", Helper.IsRecordableGDPR("202", "0800222", "0700111", "I", 0));
            Assert.Equal("5", Helper.IsRecordableGDPR("202", "0800222", "0700999", "I", 0));
            // For 201 inbound, its department refuses inbound calls, giving 6.
            Assert.Equal("6", Helper.IsRecordableGDPR("201", "0800333", "0700999", "I", 0));
            // For 201 outbound, the department allows the call but the policy refuses outgoing
            // calls, giving 7.
            Assert.Equal("7", Helper.IsRecordableGDPR("201", "0800333", "0700999", "O", 0));
            // 202 has no department, so the policy's incoming setting decides and the call is
            // recorded: 1.
            Assert.Equal("1", Helper.IsRecordableGDPR("202", "0800333", "0700999", "I", 0));
        }
    }
}
