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

            string AddWhat = "\r\n";
            string tab = "     ";

            string Insert_Columns = "";
            ArrayList arrInsertColumns = new ArrayList();
            string Insert_Ref_Columns = "";

            string Update_Columns = "";
            ArrayList arrUpdateColumns = new ArrayList();
            string Update_Ref_Columns = "";


            string Primary_Key = "";            
            string Table_Name_Sql = "[" + (Table_Name ?? "").Replace("]", "]]") + "]";

            
            string sql = "Select b.colid,b.name as [column],c.name as type,b.length,b.cdefault from sysobjects a, syscolumns b, systypes c where a.name = '" + (Table_Name ?? "").Replace("'", "''") + "' and a.id = b.id and b.xtype = c.xtype and c.name <> 'sysname' order by b.colid";

            Data data = new Data(Connection_String);
            SqlDataReader Sqldr = data.OpenDataReader_SQL(sql);

            string x = "CREATE PROCEDURE [Process_" + (Table_Name ?? "").Replace("]", "]]") + "]" + AddWhat;
            x = x + "(" + AddWhat;
            x = x + "" + tab + "@Mode int," + AddWhat;

            while (Sqldr.Read())
            {
                int Length = Convert.ToInt32(Sqldr["length"]);
                if (Sqldr["type"].ToString().EndsWith("char") || Sqldr["type"].ToString().EndsWith("binary"))
                {
                    if (Sqldr["type"].ToString().StartsWith("n"))
                    {
                        Length = Length / 2;
                    }
                    x = x + "" + tab + "@" + Sqldr["column"].ToString() + " " + Sqldr["type"].ToString() + " (" + (Length > 0 ? Length.ToString() : "max") + ") = null," + AddWhat;
                }
                else
                {
                    x = x + "" + tab + "@" + Sqldr["column"].ToString() + " " + Sqldr["type"].ToString() + " = null," + AddWhat;
                }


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

            x = x.Substring(0, x.LastIndexOf(","));
            Insert_Columns = Insert_Columns.TrimEnd(',');
            Insert_Ref_Columns = Insert_Ref_Columns.TrimEnd(',');
            Update_Columns = Update_Columns.TrimEnd(',');
            Update_Ref_Columns = Update_Ref_Columns.TrimEnd(',');

            x = x + AddWhat + ")" + AddWhat;
            x = x + "AS" + AddWhat + AddWhat;

            x = x + "--  INSERT/UPDATE DEPENDING" + AddWhat;
            x = x + "IF @Mode = 1" + AddWhat;
            x = x + "BEGIN" + AddWhat;
            x = x + "" + tab + "DECLARE @Temp_ID int" + AddWhat;
            x = x + "" + tab + "set @Temp_ID = -1" + AddWhat;


            x = x + "" + tab + "Select @Temp_ID = " + Primary_Key_Field + " From "+ Table_Name_Sql +" where "+ Primary_Key_Field + " = @" + Primary_Key_Field + AddWhat;
            x = x + "" + tab + "if @Temp_ID >0" + AddWhat;
            x = x + "" + tab + "BEGIN" + AddWhat;

            x = x + "" + tab + "UPDATE " + Table_Name_Sql + " SET " + AddWhat;

               
            // Update Section
            for (int i = 0; i < arrInsertColumns.Count; i++)
            {
                if (arrInsertColumns[i].ToString().ToLower() != "created" && arrInsertColumns[i].ToString().ToLower() != "deleted")
                {
                    if (arrInsertColumns[i].ToString().ToLower() == "modified")
                    {
                        x = x + "" + tab + tab + arrInsertColumns[i].ToString() + " = getdate()," + AddWhat;// DO MODIFIED DATE
                    }
                    else
                    {
                        x = x + "" + tab + tab + arrInsertColumns[i].ToString() + " = @" + arrInsertColumns[i].ToString() + "," + AddWhat;
                    }
                
                }
            }

            x = Strip_Last_Comma(x);
            x = x + AddWhat + "" + tab + "WHERE " + AddWhat;
            x = x + "" + tab + tab + Primary_Key + "= @" + Primary_Key + AddWhat;

            x = x + "" + tab + tab + "SELECT @Temp_ID" + AddWhat;

            x = x + "" + tab + "END" + AddWhat;
            x = x + "" + tab + "ELSE" + AddWhat;
            x = x + "" + tab + "BEGIN" + AddWhat;
            x = x + "" + tab + tab + "INSERT INTO " + Table_Name_Sql + "(" + Update_Columns + ") values " + AddWhat;
            x = x + "" + tab + tab + "(" + Update_Ref_Columns + ")" + AddWhat;
            x = x + "" + tab + tab + "SELECT @@IDENTITY" + AddWhat + AddWhat;

            x = x + "" + tab + "END" + AddWhat;

            x = x + "END" + AddWhat + AddWhat;









            x = x + "--  UPDATE" + AddWhat;
            x = x + "IF @Mode = 2" + AddWhat;
            x = x + "BEGIN" + AddWhat;



            x = x + "" + tab + "UPDATE " + Table_Name_Sql + " SET " + AddWhat;

            for (int i = 0; i < arrInsertColumns.Count; i++)
            {
                    if (arrInsertColumns[i].ToString().ToLower() != "created" && arrInsertColumns[i].ToString().ToLower() != "deleted" && arrInsertColumns[i].ToString().ToLower() != "createdbyuserid" && arrInsertColumns[i].ToString().ToLower() != "active")
                    {

                        if (arrInsertColumns[i].ToString().ToLower() == "modified")
                        {
                            x = x + "" + tab + tab + arrInsertColumns[i].ToString() + " = getdate()," + AddWhat;// DO MODIFIED DATE
                        }
                        else
                        {
                            x = x + "" + tab + tab + arrInsertColumns[i].ToString() + " = @" + arrInsertColumns[i].ToString() + "," + AddWhat;
                        
                        }
                    }
                }

                x = Strip_Last_Comma(x);
                x = x + AddWhat + "" + tab + "WHERE " + AddWhat;
                x = x + "" + tab + tab + Primary_Key + "= @" + Primary_Key + AddWhat;

                x = x + "END" + AddWhat + AddWhat;

            // DELETE

            x = x + "--  DELETE" + AddWhat;
            x = x + "IF @Mode = 3" + AddWhat;
            x = x + "BEGIN" + AddWhat;

            x = x + "" + tab + "UPDATE " + Table_Name_Sql + " SET Deleted = 1, Modified = getdate() WHERE " + Primary_Key + "= @" + Primary_Key + AddWhat;

            x = x + "END" + AddWhat + AddWhat;


            // REMOVE
            x = x + "--  REMOVE" + AddWhat;
            x = x + "IF @Mode = 4" + AddWhat;
            x = x + "BEGIN" + AddWhat;

            x = x + "" + tab + "DELETE FROM " + Table_Name_Sql + " WHERE " + Primary_Key + "= @" + Primary_Key + AddWhat;

            x = x + "END" + AddWhat + AddWhat;

            // SELECT

            x = x + "--  SELECT" + AddWhat;
            x = x + "IF @Mode = 5" + AddWhat;
            x = x + "BEGIN" + AddWhat;

            x = x + "" + tab + "SELECT * FROM " + Table_Name_Sql + " WHERE " + Primary_Key + "= @" + Primary_Key + " and Deleted = 0 and Active = 1 " + AddWhat;

            x = x + "END" + AddWhat + AddWhat;

            // SELECT ALL

            x = x + "--  SELECT" + AddWhat;
            x = x + "IF @Mode = 51" + AddWhat;
            x = x + "BEGIN" + AddWhat;

            x = x + "" + tab + "SELECT * FROM " + Table_Name_Sql + " WHERE Deleted = 0 and Active = 1 order by " + Primary_Key + AddWhat;

            x = x + "END" + AddWhat + AddWhat;

     

            return x;
        }
    }
}
