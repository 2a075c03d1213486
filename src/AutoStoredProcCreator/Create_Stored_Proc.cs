/*
 * Generates the text of a SQL Server stored procedure that inserts, updates, deletes or selects
 * rows of one table according to a @Mode parameter. Get_Stored_Proc reads the table's columns from
 * the system catalog in column order and declares one optional parameter per column. It sorts the
 * columns into lists that the mode branches use. The first column (colid 1) becomes the key in
 * WHERE clauses, while the caller's key field drives only the existence test in mode 1.
 * Strip_Last_Comma removes the trailing comma after each generated SET list.
 */
using System;
using System.Linq;
using System.Collections;
using System.Data.SqlClient;

namespace AutoStoredProcCreator
{
    class Create_Stored_Proc
    {
        public static string Strip_Last_Comma(string TempStr)
        {
            try
            {
                return TempStr.Substring(0, TempStr.LastIndexOf(","));
            }
            catch
            {
                return "no last comma";
            }

        }

        public static string Get_Stored_Proc(string Connection_String, string Table_Name, string Primary_Key_Field)
        {

            string newline = "\r\n";
            string tab = "     ";

            string Insert_Columns = "";
            ArrayList arrInsertColumns = new ArrayList();
            string Insert_Ref_Columns = "";

            string Update_Columns = "";
            ArrayList arrUpdateColumns = new ArrayList();
            string Update_Ref_Columns = "";


            string Primary_Key = "";            
            // Bracket-quotes the name and doubles any ], so a]b becomes [a]]b] and stays one
            // identifier.
            string Table_Name_Sql = "[" + (Table_Name ?? "").Replace("]", "]]") + "]";

            
            // Lists the columns in colid order; sysname is excluded because it shares nvarchar's
            // type id and would duplicate rows. The table name goes in as a literal with its
            // quotes doubled.
            string sql = "Select b.colid,b.name as [column],c.name as type,b.length,b.cdefault from sysobjects a, syscolumns b, systypes c where a.name = '" + (Table_Name ?? "").Replace("'", "''") + "' and a.id = b.id and b.xtype = c.xtype and c.name <> 'sysname' order by b.colid";

            Data data = new Data(Connection_String);
            SqlDataReader Sqldr = data.OpenDataReader_SQL(sql);

            string Proc_Str = "CREATE PROCEDURE [Process_" + (Table_Name ?? "").Replace("]", "]]") + "]" + newline;
            Proc_Str = Proc_Str + "(" + newline;
            Proc_Str = Proc_Str + "" + tab + "@Mode int," + newline;

            while (Sqldr.Read())
            {
                // syscolumns length is in bytes, so n-prefixed types are halved to characters,
                // e.g. 100 gives nvarchar (50). A length of -1 (max) halves to 0 and is written as
                // max.
                int Length = Convert.ToInt32(Sqldr["length"]);
                if (Sqldr["type"].ToString().EndsWith("char") || Sqldr["type"].ToString().EndsWith("binary"))
                {
                    if (Sqldr["type"].ToString().StartsWith("n"))
                    {
                        Length = Length / 2;
                    }
                    Proc_Str = Proc_Str + "" + tab + "@" + Sqldr["column"].ToString() + " " + Sqldr["type"].ToString() + " (" + (Length > 0 ? Length.ToString() : "max") + ") = null," + newline;
                }
                else
                {
                    Proc_Str = Proc_Str + "" + tab + "@" + Sqldr["column"].ToString() + " " + Sqldr["type"].ToString() + " = null," + newline;
                }


                // Every column after the first goes into the insert lists; Created, Modified,
                // Deleted and Active (exact case) are kept out of the update lists, which the mode
                // 1 INSERT uses.
                if (Convert.ToInt32(Sqldr["colid"]) > 1)
                {
                    Insert_Columns = Insert_Columns + Sqldr["column"].ToString() + ",";
                    arrInsertColumns.Add(Sqldr["column"].ToString());
                    Insert_Ref_Columns = Insert_Ref_Columns + "@" + Sqldr["column"].ToString() + ",";

                    if (Sqldr["column"].ToString() != "Created" && Sqldr["column"].ToString() != "Modified" && Sqldr["column"].ToString() != "Deleted" && Sqldr["column"].ToString() != "Active") 
                    {

                        Update_Columns = Update_Columns + Sqldr["column"].ToString() + ",";
                        arrUpdateColumns.Add(Sqldr["column"].ToString());
                        Update_Ref_Columns = Update_Ref_Columns + "@" + Sqldr["column"].ToString() + ",";
                    }
                }
                else
                {
                    Primary_Key = Sqldr["column"].ToString() ;
                }

            }


            Sqldr.Close();

            // Removes the comma after the last parameter; TrimEnd on the lists also copes with
            // empty lists.
            Proc_Str = Proc_Str.Substring(0, Proc_Str.LastIndexOf(","));
            Insert_Columns = Insert_Columns.TrimEnd(',');
            Insert_Ref_Columns = Insert_Ref_Columns.TrimEnd(',');
            Update_Columns = Update_Columns.TrimEnd(',');
            Update_Ref_Columns = Update_Ref_Columns.TrimEnd(',');

            Proc_Str = Proc_Str + newline + ")" + newline;
            Proc_Str = Proc_Str + "AS" + newline + newline;

            Proc_Str = Proc_Str + "--  INSERT/UPDATE DEPENDING" + newline;
            Proc_Str = Proc_Str + "IF @Mode = 1" + newline;
            Proc_Str = Proc_Str + "BEGIN" + newline;
            Proc_Str = Proc_Str + "" + tab + "DECLARE @Temp_ID int" + newline;
            Proc_Str = Proc_Str + "" + tab + "set @Temp_ID = -1" + newline;


            // @Temp_ID stays -1 when no row matches, so the IF below chooses INSERT; a matching
            // key must be positive to choose UPDATE.
            Proc_Str = Proc_Str + "" + tab + "Select @Temp_ID = " + Primary_Key_Field + " From "+ Table_Name_Sql +" where "+ Primary_Key_Field + " = @" + Primary_Key_Field + newline;
            Proc_Str = Proc_Str + "" + tab + "if @Temp_ID >0" + newline;
            Proc_Str = Proc_Str + "" + tab + "BEGIN" + newline;

            Proc_Str = Proc_Str + "" + tab + "UPDATE " + Table_Name_Sql + " SET " + newline;

               
            // Update Section
            for (int i = 0; i < arrInsertColumns.Count; i++)
            {
                // The mode 1 update sets every column after the first except Created and Deleted;
                // Modified is stamped with getdate() instead of taking its parameter.
                if (arrInsertColumns[i].ToString().ToLower() != "created" && arrInsertColumns[i].ToString().ToLower() != "deleted")
                {
                    if (arrInsertColumns[i].ToString().ToLower() == "modified")
                    {
                        Proc_Str = Proc_Str + "" + tab + tab + arrInsertColumns[i].ToString() + " = getdate()," + newline;// DO MODIFIED DATE
                    }
                    else
                    {
                        Proc_Str = Proc_Str + "" + tab + tab + arrInsertColumns[i].ToString() + " = @" + arrInsertColumns[i].ToString() + "," + newline;
                    }
                
                }
            }

            Proc_Str = Strip_Last_Comma(Proc_Str);
            Proc_Str = Proc_Str + newline + "" + tab + "WHERE " + newline;
            Proc_Str = Proc_Str + "" + tab + tab + Primary_Key + "= @" + Primary_Key + newline;

            Proc_Str = Proc_Str + "" + tab + tab + "SELECT @Temp_ID" + newline;

            Proc_Str = Proc_Str + "" + tab + "END" + newline;
            Proc_Str = Proc_Str + "" + tab + "ELSE" + newline;
            Proc_Str = Proc_Str + "" + tab + "BEGIN" + newline;
            // The column list comes from the update lists, so Created, Modified, Deleted and
            // Active get the table's defaults on insert; SELECT @@IDENTITY returns the new
            // identity value.
            Proc_Str = Proc_Str + "" + tab + tab + "INSERT INTO " + Table_Name_Sql + "(" + Update_Columns + ") values " + newline;
            Proc_Str = Proc_Str + "" + tab + tab + "(" + Update_Ref_Columns + ")" + newline;
            Proc_Str = Proc_Str + "" + tab + tab + "SELECT @@IDENTITY" + newline + newline;

            Proc_Str = Proc_Str + "" + tab + "END" + newline;

            Proc_Str = Proc_Str + "END" + newline + newline;









            Proc_Str = Proc_Str + "--  UPDATE" + newline;
            Proc_Str = Proc_Str + "IF @Mode = 2" + newline;
            Proc_Str = Proc_Str + "BEGIN" + newline;



            Proc_Str = Proc_Str + "" + tab + "UPDATE " + Table_Name_Sql + " SET " + newline;

            for (int i = 0; i < arrInsertColumns.Count; i++)
            {
                    // Mode 2 also leaves CreatedByUserID and Active untouched; these names are
                    // compared in lower case, unlike the exact-case check that built the update
                    // lists.
                    if (arrInsertColumns[i].ToString().ToLower() != "created" && arrInsertColumns[i].ToString().ToLower() != "deleted" && arrInsertColumns[i].ToString().ToLower() != "createdbyuserid" && arrInsertColumns[i].ToString().ToLower() != "active")
                    {

                        if (arrInsertColumns[i].ToString().ToLower() == "modified")
                        {
                            Proc_Str = Proc_Str + "" + tab + tab + arrInsertColumns[i].ToString() + " = getdate()," + newline;// DO MODIFIED DATE
                        }
                        else
                        {
                            Proc_Str = Proc_Str + "" + tab + tab + arrInsertColumns[i].ToString() + " = @" + arrInsertColumns[i].ToString() + "," + newline;
                        
                        }
                    }
                }

                Proc_Str = Strip_Last_Comma(Proc_Str);
                Proc_Str = Proc_Str + newline + "" + tab + "WHERE " + newline;
                Proc_Str = Proc_Str + "" + tab + tab + Primary_Key + "= @" + Primary_Key + newline;

                Proc_Str = Proc_Str + "END" + newline + newline;

            // DELETE

            Proc_Str = Proc_Str + "--  DELETE" + newline;
            Proc_Str = Proc_Str + "IF @Mode = 3" + newline;
            Proc_Str = Proc_Str + "BEGIN" + newline;

            // Mode 3 is a soft delete that flags the row and stamps Modified; mode 4 removes the
            // row.
            Proc_Str = Proc_Str + "" + tab + "UPDATE " + Table_Name_Sql + " SET Deleted = 1, Modified = getdate() WHERE " + Primary_Key + "= @" + Primary_Key + newline;

            Proc_Str = Proc_Str + "END" + newline + newline;


            // REMOVE
            Proc_Str = Proc_Str + "--  REMOVE" + newline;
            Proc_Str = Proc_Str + "IF @Mode = 4" + newline;
            Proc_Str = Proc_Str + "BEGIN" + newline;

            Proc_Str = Proc_Str + "" + tab + "DELETE FROM " + Table_Name_Sql + " WHERE " + Primary_Key + "= @" + Primary_Key + newline;

            Proc_Str = Proc_Str + "END" + newline + newline;

            // SELECT

            Proc_Str = Proc_Str + "--  SELECT" + newline;
            Proc_Str = Proc_Str + "IF @Mode = 5" + newline;
            Proc_Str = Proc_Str + "BEGIN" + newline;

            // Modes 5 and 51 return only rows that are not soft-deleted and are active, so both
            // reference the Deleted and Active columns.
            Proc_Str = Proc_Str + "" + tab + "SELECT * FROM " + Table_Name_Sql + " WHERE " + Primary_Key + "= @" + Primary_Key + " and Deleted = 0 and Active = 1 " + newline;

            Proc_Str = Proc_Str + "END" + newline + newline;

            // SELECT ALL

            Proc_Str = Proc_Str + "--  SELECT" + newline;
            Proc_Str = Proc_Str + "IF @Mode = 51" + newline;
            Proc_Str = Proc_Str + "BEGIN" + newline;

            Proc_Str = Proc_Str + "" + tab + "SELECT * FROM " + Table_Name_Sql + " WHERE Deleted = 0 and Active = 1 order by " + Primary_Key + newline;

            Proc_Str = Proc_Str + "END" + newline + newline;

     

            return Proc_Str;
        }
    }
}
