/*
 * Reads from MySQL the undeleted product levels linked to a staff role through
 * staffroleproductlevel, optionally narrowed to one level. It returns them as a DataTable ordered
 * by ID, over a connection the caller opens and owns.
 */
using System.Data;
using MySql.Data.MySqlClient;

namespace BackOfficeClass.Configuration
{
    public class CCategory
    {
        // The shops (product levels) that a staff role may access; -999 means all of them.
        public DataTable GetProductLevelAccess(int productLevelId, int staffRoleId, MySqlConnection conn)
        {
            string sql = "SELECT pl.ProductLevelID, pl.ProductLevelName";
            sql += "\r\n FROM productlevel AS pl";
            sql += "\r\n JOIN staffroleproductlevel AS sp ON(pl.ProductLevelID=sp.ProductLevelID)";
            sql += "\r\n WHERE pl.deleted = 0 AND sp.StaffRoleID = @staffRoleId";
            if (productLevelId != -999)
                sql += "\r\n AND pl.ProductLevelID = @productLevelId";
            sql += "\r\n ORDER BY pl.ProductLevelID";

            MySqlCommand cmd = new MySqlCommand(sql, conn);
            cmd.Parameters.AddWithValue("@staffRoleId", staffRoleId);
            cmd.Parameters.AddWithValue("@productLevelId", productLevelId);
            DataTable rs = new DataTable();
            // Fill leaves an already open connection open, so closing conn remains the caller's
            // job.
            new MySqlDataAdapter(cmd).Fill(rs);
            return rs;
        }
    }
}
