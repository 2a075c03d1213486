/*
 * Checks library pieces that Form1 relies on, apart from the form: reading the connection string
 * from the registry, password-bound encryption and the licence check.
 */
using System;
using AutoCodeCreator;
using Microsoft.Win32;
using Xunit;

namespace AutoStoredProcCreator.Tests
{
    [Collection("Program")]
    public class Library_Tests
    {
        private readonly Program_Fixture Stand_Ins;

        public Library_Tests(Program_Fixture Fixture)
        {
            Stand_Ins = Fixture;
        }

        [Fact]
        public void Connection_String_Is_Read_From_The_Registry()
        {
            // The N format gives 32 hex digits without hyphens, so each run writes under a fresh
            // key, and the finally block removes the whole tree even when the assertion fails.
            string Sub_Key = "Tests_" + Guid.NewGuid().ToString("N");
            using (RegistryKey Key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\GalnoNo\" + Sub_Key))
            {
                Key.SetValue("dbcon", Stand_Ins.Conn_Str);
            }
            try
            {
                Assert.Equal(Stand_Ins.Conn_Str, new Data("").Get_Connection_String(Sub_Key));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\GalnoNo\" + Sub_Key);
            }
        }

        [Fact]
        public void Encryption_Decrypts_With_Its_Password_Only()
        {
            string Encrypted = new Encryption("first password").Encrypt("Process_Customer");

            Assert.NotEqual("Process_Customer", Encrypted);
            Assert.Equal("Process_Customer", new Encryption("first password").Decrypt(Encrypted));
            string Other;
            try
            {
                // A wrong password may either throw or return other text; both count as refusal,
                // so a throw becomes null.
                Other = new Encryption("second password").Decrypt(Encrypted);
            }
            catch (Exception)
            {
                Other = null;
            }
            Assert.NotEqual("Process_Customer", Other);
        }

        [Fact]
        public void Licence_Check_Refuses_Without_Stored_Date_Or_Licence_Server()
        {
            Assert.False(Verify_ASPX.Run_Full_Verify());
        }
    }
}
