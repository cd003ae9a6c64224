using System.Data;
using System.Data.SqlClient;
using Xunit;

namespace talverex.Tests
{
    /// <summary>The query helpers against the SQL Server stand-in, through Start's connection string.</summary>
    public class QueryTests
    {
        public QueryTests()
        {
            new Start().Dispose();
            using (SqlConnection conn = new SqlConnection(MYSQL.Conn01))
            using (SqlCommand comd = new SqlCommand("DROP TABLE IF EXISTS QT; CREATE TABLE QT (ID int, NAME nvarchar(20)); "
                + "INSERT INTO QT VALUES (@id1, @name1), (@id2, @name2), (@id3, NULL)", conn))
            {
                comd.Parameters.AddWithValue("@id1", 1);
                comd.Parameters.AddWithValue("@name1", "一");
                comd.Parameters.AddWithValue("@id2", 2);
                comd.Parameters.AddWithValue("@name2", "二");
                comd.Parameters.AddWithValue("@id3", 3);
                conn.Open();
                comd.ExecuteNonQuery();
            }
        }

        [Fact]
        public void NonQueryReturnsTheRowCountAndThrowsOnBadSql()
        {
            // Only the INSERT changes rows, so the count is 3; DROP and CREATE add nothing. Scalar
            // then reads that count back as the string 3.
            Assert.Equal(3, MYSQL.NonQuery("DROP TABLE IF EXISTS QT2; CREATE TABLE QT2 (ID int); INSERT INTO QT2 SELECT ID FROM QT"));
            Assert.Equal("3", MYSQL.Scalar("SELECT COUNT(*) FROM QT2"));
            Assert.Throws<SqlException>(() => MYSQL.NonQuery("INSERT INTO NO_SUCH_TABLE VALUES (1)"));
        }

        [Fact]
        public void ScalarReturnsTheValueOrMinusOne()
        {
            Assert.Equal("二", MYSQL.Scalar("SELECT NAME FROM QT WHERE ID = 2"));
            // A NULL value comes back as an empty string.
            Assert.Equal("", MYSQL.Scalar("SELECT NAME FROM QT WHERE ID = 3"));
            // A failing query gives the string -1 with a leading space instead of throwing.
            Assert.Equal(" -1", MYSQL.Scalar("SELECT NAME FROM NO_SUCH_TABLE"));
        }

        [Fact]
        public void ShuzuReturnsTheFirstColumnOrNothing()
        {
            Assert.Equal(new[] { "1", "2", "3" }, MYSQL.shuzu("SELECT ID, NAME FROM [dbo].[QT] ORDER BY ID"));
            Assert.Empty(MYSQL.shuzu("SELECT ID FROM NO_SUCH_TABLE"));
        }

        [Fact]
        public void DtReturnsTheFirstTableOrAnEmptyOne()
        {
            // Only the first of the two result sets becomes the table.
            DataTable table = MYSQL.dt("SELECT ID, NAME FROM QT ORDER BY ID; SELECT 1");
            Assert.Equal(new[] { "ID", "NAME" }, new[] { table.Columns[0].ColumnName, table.Columns[1].ColumnName });
            Assert.Equal(3, table.Rows.Count);
            Assert.Equal(2L, table.Rows[1]["ID"]);
            Assert.Equal("二", table.Rows[1]["NAME"]);
            // A failing query gives a table with no columns instead of throwing.
            Assert.Empty(MYSQL.dt("SELECT ID FROM NO_SUCH_TABLE").Columns);
        }

        [Fact]
        public void QXRefusesAMissingOrUndecodableEndtime()
        {
            MYSQL.Admin = "tester";
            using (SqlConnection conn = new SqlConnection(MYSQL.Conn01))
            using (SqlCommand comd = new SqlCommand("DELETE FROM LYY_USERQX WHERE USERID = @userid; "
                + "INSERT INTO LYY_USERQX (USERID, CSname, Endtime) VALUES (@userid, @csname, @endtime)", conn))
            {
                comd.Parameters.AddWithValue("@userid", "tester");
                comd.Parameters.AddWithValue("@csname", "报表");
                // This Endtime is plain text containing hyphens, not Base64, so MD5MY.Decode would
                // throw on it. QX must answer 0 here, just as it does for a module with no row at
                // all.
                comd.Parameters.AddWithValue("@endtime", "2099-12-31");
                conn.Open();
                comd.ExecuteNonQuery();
            }
            Assert.Equal(0, MYSQL.QX("报表"));
            Assert.Equal(0, MYSQL.QX("没有的模块"));
        }
    }
}
