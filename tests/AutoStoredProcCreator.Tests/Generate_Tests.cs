/*
 * Drives Form1 end to end against the database at Conn_Str. Each test creates its own table, types
 * the name into txtTableName, clicks btStart, then checks the message box texts, the procedure
 * text in textBox1 and what the server then holds. Show_Form and Generate wrap each UI step in
 * Close_Message_Boxes so modal boxes cannot block the test. Catalog_Columns reruns the query the
 * form left in its Sql field. All tests share one Program_Fixture through the Program collection,
 * so each test uses a table name of its own.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Windows.Forms;
using Xunit;
using static AutoStoredProcCreator.Tests.Program_Fixture;

namespace AutoStoredProcCreator.Tests
{
    [Collection("Program")]
    public class Generate_Tests
    {
        private readonly Program_Fixture Stand_Ins;

        public Generate_Tests(Program_Fixture Fixture)
        {
            Stand_Ins = Fixture;
        }

        /// <summary>
        /// Shows a new Form1 while closing any boxes its load raises, then types the table name;
        /// the caller disposes the form.
        /// </summary>
        private static Form1 Show_Form(string Table)
        {
            var Form = new Form1();
            Close_Message_Boxes(Form.Show);
            Find<TextBox>(Form, "txtTableName").Text = Table;
            return Form;
        }

        /// <summary>
        /// Clicks btStart and returns the text of each box the click raised, in the order the timer
        /// closed them; an empty list means none appeared.
        /// </summary>
        private static List<string> Generate(Form1 Form)
        {
            return Close_Message_Boxes(Find<Button>(Form, "btStart").PerformClick);
        }

        /// <summary>
        /// The table's columns, read back through the catalog query that the form sent.
        /// </summary>
        private List<string> Catalog_Columns(Form1 Form)
        {
            var Columns = new List<string>();
            // Find<string> reads the form's private Sql field, which holds the catalog query, and
            // runs it again now, so the result includes any columns the form added during
            // generation.
            SqlDataReader Reader = new Data(Stand_Ins.Conn_Str).OpenDataReader_SQL(Find<string>(Form, "Sql"));
            while (Reader.Read())
            {
                // Rows are kept in reader order, which the tests compare as an exact sequence.
                Columns.Add(Reader["column"].ToString());
            }
            Reader.Close();
            return Columns;
        }

        [Fact]
        public void Generate_Adds_Audit_Columns_And_Creates_The_Procedure()
        {
            // OrderID is an identity column, so it appears as a parameter but not in the INSERT
            // column list checked below.
            new Data(Stand_Ins.Conn_Str).Execute_SQL("CREATE TABLE Orders (OrderID int IDENTITY(1,1) PRIMARY KEY, Item nvarchar(50) NOT NULL, Quantity int)");
            using (Form1 Form = Show_Form("Orders"))
            {
                // The stamp radio buttons are left untouched, so this run uses the form's initial
                // setting, which the next check shows adds six audit columns to the table.
                Assert.Equal(new[] { "Stored Proc : Process_Orders has been successfully created in the SQL Server Database" }, Generate(Form));

                Assert.Equal(new[] { "OrderID", "Item", "Quantity", "Created", "CreatedByUserID", "Modified", "ModifiedByUserID", "Deleted", "Active" }, Catalog_Columns(Form));
                string Proc = Find<TextBox>(Form, "textBox1").Text;
                // Parameters follow column order after @Mode and each defaults to null; the
                // nvarchar length is written with a space before (50).
                Assert.StartsWith("CREATE PROCEDURE [Process_Orders]\r\n(\r\n     @Mode int,\r\n     @OrderID int = null,\r\n     @Item nvarchar (50) = null,", Proc);
                // Each of modes 1 to 5 must open an IF block that ends its line.
                for (int Mode = 1; Mode <= 5; Mode++)
                {
                    Assert.Contains("IF @Mode = " + Mode + "\r\n", Proc);
                }
                Assert.Contains("INSERT INTO [Orders](Item,Quantity,Created,CreatedByUserID,Modified,ModifiedByUserID,Deleted,Active)", Proc);
                Assert.Contains("Modified = getdate(),", Proc);
                // With the stamp columns present, the fetch by key also skips rows flagged Deleted
                // or not Active.
                Assert.Contains("SELECT * FROM [Orders] WHERE OrderID= @OrderID and Deleted = 0  and Active = 1", Proc);

                string Text = "";
                // sp_helptext returns the stored definition as rows; joined, they must equal
                // textBox1 exactly, so the text shown is the text that was created.
                SqlDataReader Reader = new Data(Stand_Ins.Conn_Str).OpenDataReader("sp_helptext", new SqlParameter("@objname", "Process_Orders"));
                while (Reader.Read())
                {
                    Text += Reader["Text"];
                }
                Reader.Close();
                Assert.Equal(Proc, Text);
            }
        }

        [Fact]
        public void Generate_With_Auto_Stamp_Off_Adds_No_Column_And_No_Soft_Delete()
        {
            new Data(Stand_Ins.Conn_Str).Execute_SQL("CREATE TABLE Products (ProductID int IDENTITY PRIMARY KEY, Name nvarchar(100), Price decimal(10,2) DEFAULT 0)");
            using (Form1 Form = Show_Form("Products"))
            {
                // Setting rbOff before the click means no column is added and no Mode 3 block is
                // written, while Mode 4 remains.
                Find<RadioButton>(Form, "rbOff").Checked = true;
                Assert.Equal(new[] { "Stored Proc : Process_Products has been successfully created in the SQL Server Database" }, Generate(Form));

                Assert.Equal(new[] { "ProductID", "Name", "Price" }, Catalog_Columns(Form));
                string Proc = Find<TextBox>(Form, "textBox1").Text;
                Assert.DoesNotContain("IF @Mode = 3", Proc);
                Assert.Contains("IF @Mode = 4", Proc);
                // Without Deleted and Active, the fetch by key ends right after the key
                // comparison.
                Assert.Contains("SELECT * FROM [Products] WHERE ProductID= @ProductID\r\n", Proc);
            }
        }

        [Fact]
        public void Generate_Sizes_Text_Parameters_Of_Columns_That_All_Have_Defaults()
        {
            // Every text column has a default, and the types cover varchar, nchar and a max
            // length, so each size must survive into the parameter list.
            new Data(Stand_Ins.Conn_Str).Execute_SQL("CREATE TABLE Settings (SettingID int IDENTITY PRIMARY KEY, Code varchar(20) DEFAULT '', Label nchar(10) DEFAULT N'', Notes nvarchar(max) DEFAULT N'')");
            using (Form1 Form = Show_Form("Settings"))
            {
                Find<RadioButton>(Form, "rbOff").Checked = true;
                Assert.Equal(new[] { "Stored Proc : Process_Settings has been successfully created in the SQL Server Database" }, Generate(Form));

                // The last parameter has no trailing comma and is followed directly by the closing
                // parenthesis.
                Assert.Contains("     @Code varchar (20) = null,\r\n     @Label nchar (10) = null,\r\n     @Notes nvarchar (max) = null\r\n)", Find<TextBox>(Form, "textBox1").Text);
            }
        }

        [Fact]
        public void Generate_Error_Paths_Reach_The_User()
        {
            new Data(Stand_Ins.Conn_Str).Execute_SQL("CREATE TABLE Suppliers (SupplierID int IDENTITY PRIMARY KEY, Name nvarchar(100))");
            using (Form1 Form = Show_Form(""))
            {
                Assert.Equal(new[] { "No Table Name Supplied!" }, Generate(Form));

                Find<TextBox>(Form, "txtTableName").Text = "Suppliers";
                // The form answers this exact connection text with a single box asking to edit its
                // XML settings; the fixture's string is put back afterwards.
                Find<TextBox>(Form, "txt_dbconn").Text = "server=SERVER_NAME;database=DB_NAME;uid=USER_NAME;pwd=PASSWORD;max pool size=2000;Connect Timeout=30";
                Assert.StartsWith("PLEASE EDIT Auto_Stored_Proc_Creator.exe.XML", Assert.Single(Generate(Form)));
                Find<TextBox>(Form, "txt_dbconn").Text = Stand_Ins.Conn_Str;

                Find<TextBox>(Form, "txtTableName").Text = "Missing";
                // An unknown table raises two boxes: first the server's error, then the form's own
                // Table not found message.
                List<string> Boxes = Generate(Form);
                Assert.Equal(2, Boxes.Count);
                Assert.Contains("Cannot find the object \"Missing\"", Boxes[0]);
                Assert.StartsWith("Table not found", Boxes[1]);

                Find<TextBox>(Form, "txtTableName").Text = "Suppliers";
                // The first run for Suppliers succeeds with one box. Running it again fails
                // because the procedure already exists, so the second run's first box carries the
                // server's error.
                Assert.Single(Generate(Form));
                Assert.Contains("There is already an object named 'Process_Suppliers' in the database.", Generate(Form)[0]);
            }
        }
    }
}
