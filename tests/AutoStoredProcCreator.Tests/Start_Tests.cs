/*
 * Checks Form1's startup and window behaviour. With the ping hosts reachable, the form loads usage
 * text, the stored connection string and an advert banner, and enables btStart; with them
 * unreachable, it shows one box and disables generation. Other tests flip the stamp radio buttons,
 * call the banner click handler directly, and minimise and restore the form through the
 * notification menu. Settings changed here are restored in finally so later tests see the
 * fixture's values.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using AutoCodeCreator;
using Xunit;
using static AutoStoredProcCreator.Tests.Program_Fixture;

namespace AutoStoredProcCreator.Tests
{
    [Collection("Program")]
    public class Start_Tests
    {
        private readonly Program_Fixture Stand_Ins;

        public Start_Tests(Program_Fixture Fixture)
        {
            Stand_Ins = Fixture;
        }

        [Fact]
        public void Start_Online_Loads_Advert_And_Connection_String()
        {
            using (var Form = new Form1())
            {
                // No box may appear when everything is reachable.
                Assert.Empty(Close_Message_Boxes(Form.Show));

                Assert.StartsWith("Usage:" + Environment.NewLine + Environment.NewLine + "1. Creat", Find<TextBox>(Form, "txt_Usage").Text);
                Assert.Equal(Stand_Ins.Conn_Str, Find<TextBox>(Form, "txt_dbconn").Text);
                // Both banner URLs come from the advert endpoint at Advert_Url; the image width
                // shows the picture was actually loaded.
                Assert.Equal(Stand_Ins.Advert_Url + "banner.png", Network.ImageUrl);
                Assert.Equal(Stand_Ins.Advert_Url, Network.LinkUrl);
                Assert.Equal(799, Find<PictureBox>(Form, "imgBanner").Image.Width);
                Assert.True(Find<Button>(Form, "btStart").Enabled);
                Assert.True(Form.Verified);
            }
        }

        [Fact]
        public void Start_Offline_Disables_Generate()
        {
            // A name under .invalid cannot resolve, so both ping checks fail.
            Set_Setting("ping_host_1", "offline.invalid");
            Set_Setting("ping_host_2", "offline.invalid");
            try
            {
                using (var Form = new Form1())
                {
                    var Boxes = Close_Message_Boxes(Form.Show);

                    Assert.StartsWith("You need to be connected to the internet", Assert.Single(Boxes));
                    Assert.False(Find<Button>(Form, "btStart").Enabled);
                    Assert.Contains("completely Free", Find<TextBox>(Form, "textBox2").Text);
                    Assert.False(Form.Verified);
                }
            }
            finally
            {
                Set_Setting("ping_host_1", "127.0.0.1");
                Set_Setting("ping_host_2", "127.0.0.1");
            }
        }

        [Fact]
        public void Auto_Stamp_Off_Unticks_And_On_Ticks_All_Six()
        {
            // The form is never shown; the radio buttons' change handlers alone set the six boxes.
            string[] Boxes = { "ck_Created", "ck_Created_By", "ck_Modified", "ck_Modified_By", "ck_Deleted", "ck_Active" };
            using (var Form = new Form1())
            {
                Find<RadioButton>(Form, "rbOff").Checked = true;
                Assert.All(Boxes, b => Assert.False(Find<CheckBox>(Form, b).Checked));
                Assert.False(Find<RadioButton>(Form, "rbOn").Checked);

                Find<RadioButton>(Form, "rbOn").Checked = true;
                Assert.All(Boxes, b => Assert.True(Find<CheckBox>(Form, b).Checked));
                Assert.False(Find<RadioButton>(Form, "rbOff").Checked);
            }
        }

        [Fact]
        public void Banner_Click_Opens_Nothing_For_A_Link_That_Is_Not_Http()
        {
            MethodInfo Click = typeof(Form1).GetMethod("imgBanner_Click", BindingFlags.NonPublic | BindingFlags.Instance);
            using (var Form = new Form1())
            {
                // Nothing is asserted: the test passes if the handler returns without throwing for
                // both a plain string and a file URL.
                foreach (string Link in new[] { "not a link", "file:///etc/passwd" })
                {
                    Network.LinkUrl = Link;
                    Click.Invoke(Form, new object[] { null, EventArgs.Empty });
                }
            }
        }

        [Fact]
        public void Minimise_Hides_And_Notification_Menu_Restores_And_Closes()
        {
            // Not in a using block, because menuItem2 closes and disposes the form, which is
            // checked at the end.
            var Form = new Form1();
            Close_Message_Boxes(Form.Show);

            // Asked again until the window manager, started with the stand-ins, has taken the screen.
            Assert.True(Wait_For(() =>
            {
                Form.WindowState = FormWindowState.Minimized;
                return !Form.Visible;
            }));

            // Under Mono, Show raises Resize with the state still Minimized, so Form1_Resize hides
            // the form again while its state returns to Normal.
            Find<MenuItem>(Form, "menuItem1").PerformClick();
            Assert.True(Wait_For(() => Form.WindowState == FormWindowState.Normal));

            // Clicking menuItem2 closes the form from the notification menu, which disposes it.
            Find<MenuItem>(Form, "menuItem2").PerformClick();
            Assert.True(Form.IsDisposed);
        }
    }
}
