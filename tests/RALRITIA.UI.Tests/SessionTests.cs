/*
 * These tests cover sign-in, sign-out, user photo download, feedback submission and the update
 * check. The library is pointed at a folder of JSON files per test: TestBase sets
 * RALRITIA_SERVICE_DIR, WriteService places the service's answers there, and Uploads reads back
 * what was sent. Each test starts signed out with empty user folders. Background work is awaited
 * by pumping the WinForms message loop with PumpUntil, and private members are reached by
 * reflection.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RALRITIA.Async;
using RALRITIA.Common;
using RALRITIA.Connection;
using RALRITIA.Connection.SoftwareCenter;
using RALRITIA.UI.Properties;
using RALRITIA.UI.Window;
using Xunit;

namespace RALRITIA.UI.Tests
{
    public class SessionTests : TestBase
    {
        /// <summary>
        /// A token counts as known only if accounts.json has an entry for it; here only "t1" maps
        /// to user u1.
        /// </summary>
        private void SignIn(string token)
        {
            WriteService("accounts.json", "{\"t1\":{\"userId\":\"u1\",\"trueName\":\"张三\"}}");
            AppHelper.AppInfo.UserInfo = new UserInfo { CurrentToken = token, RefreshToken = "r1" };
            SessionManager.Instance.AutoLogin();
        }

        [Fact]
        public void AutoLogin_KnownTokenSignsInThenSignOut()
        {
            int changes = 0;
            // IsLoginChanged fires once on sign-in and once more on sign-out, giving the counts 1
            // and 2 below.
            SessionManager.Instance.IsLoginChanged += (s, e) => changes++;
            SignIn("t1");
            Assert.True(SessionManager.Instance.IsLogin);
            Assert.Equal(1, changes);
            Assert.Equal("u1", AppHelper.AppInfo.UserInfo.User.userId);
            // The signed-in user is written to the app data file as well as kept in memory.
            Assert.Contains("\"userId\":\"u1\"", File.ReadAllText(AppHelper.AppDataFileName));

            SessionManager.Instance.Logout();
            Assert.False(SessionManager.Instance.IsLogin);
            Assert.Equal(2, changes);
            Assert.Equal(string.Empty, NBSessionContext.CurrentToken);
            // After an explicit logout, auto-login is no longer allowed.
            Assert.False(AppHelper.AllowAutoLogin());
        }

        [Fact]
        public void AutoLogin_UnknownTokenClearsSavedTokens()
        {
            SignIn("stolen");
            Assert.False(SessionManager.Instance.IsLogin);
            // An unknown token signs nobody in and blanks the saved token, both in memory and in
            // the file.
            Assert.Equal(string.Empty, AppHelper.AppInfo.UserInfo.CurrentToken);
            Assert.Contains("\"CurrentToken\":\"\"", File.ReadAllText(AppHelper.AppDataFileName));
        }

        /// <summary>
        /// Each user's own photo lands in that user's folder, also when the folder is not made yet.
        /// </summary>
        [Fact]
        public void UserPhoto_DownloadedIntoEachSignedInUsersFolder()
        {
            string photo = Path.Combine(ServiceDir, "photo.png");
            using (var image = new System.Drawing.Bitmap(4, 4))
            {
                image.Save(photo);
            }
            // A file URI lets the photo be fetched from a local file.
            string url = new Uri(photo).ToString();
            WriteService("accounts.json", "{\"t1\":{\"userId\":\"u1\",\"userPhoto\":\"" + url + "\"},\"t2\":{\"userId\":\"u2\",\"userPhoto\":\"" + url + "\"}}");
            // The delegate wraps the private BuildUserPhotoInternal, so AsyncManager can be asked
            // whether that exact job is still running.
            var build = (Action<AsyncContext>)Delegate.CreateDelegate(typeof(Action<AsyncContext>),
                typeof(UserHelper).GetMethod("BuildUserPhotoInternal", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic));
            foreach (string n in new[] { "1", "2" })
            {
                AppHelper.AppInfo.UserInfo = new UserInfo { CurrentToken = "t" + n, RefreshToken = "r1" };
                SessionManager.Instance.AutoLogin();
                // Auto-login starts a photo build, and the test waits until it has finished.
                Assert.True(PumpUntil(() => !AsyncManager.Instance.IsRunning(build)));
                // The first photo build for a user whose folder is not made yet.
                string dir = Path.Combine(PathHelper.AllUsersDataPath, "u" + n);
                // Removing the user's folder makes the next build run when the folder does not
                // exist yet.
                Directory.Delete(dir, true);
                UserHelper.BuildUserPhoto();
                Assert.True(PumpUntil(() => !AsyncManager.Instance.IsRunning(build)));
                // The downloaded file must be byte-for-byte the served photo.
                Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(Path.Combine(dir, UserHelper.CNS_UserPhotoFileName)));
                SessionManager.Instance.Logout();
            }
        }

        [Fact]
        public void WebBrowserHost_CookieBeforeAnyPageIsEmpty()
        {
            Assert.Empty(new IEWebBrowserHost().Cookie);
        }

        [Fact]
        public void Feedback_SubmittedReachesServiceWhenSignedIn()
        {
            // Feedback is accepted only when someone is signed in.
            SignIn("t1");
            using (var form = new FeedbackForm())
            {
                form.Show();
                Field<TextBox>(form, "txbContent").Text = "打印预览太慢";
                Field<Button>(form, "btnSubmit").PerformClick();
                // The submit finishes asynchronously, so the test pumps until the form is closed
                // or hidden.
                Assert.True(PumpUntil(() => form.IsDisposed || !form.Visible));
            }
            string uploads = Uploads();
            Assert.Contains("\"kind\":\"Feedback\"", uploads);
            // The upload carries the signed-in user's id and name with the typed content.
            Assert.Contains("\"userId\":\"u1\",\"userName\":\"张三\",\"content\":\"打印预览太慢\"", uploads);
        }

        [Fact]
        public void Feedback_RefusedWhenSignedOut()
        {
            string shown = null;
            using (var form = new FeedbackForm())
            using (var timer = new Timer { Interval = 200 })
            {
                // The refusal is a modal message box: note it and close it.
                timer.Tick += (s, e) =>
                {
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == Resources.UpdateCheck);
                    if (box != null)
                    {
                        shown = box.Text;
                        box.Close();
                    }
                };
                form.Show();
                Field<TextBox>(form, "txbContent").Text = "打印预览太慢";
                timer.Start();
                // PerformClick does not return until the modal box is closed by the timer.
                Field<Button>(form, "btnSubmit").PerformClick();
            }
            Assert.Equal(Resources.UpdateCheck, shown);
            // A refused submission sends nothing.
            Assert.Equal(string.Empty, Uploads());
        }

        [Fact]
        public void UpdateCheck_NewerVersionShowsNotice()
        {
            WriteService("versions.json", "{\"" + AppHelper.AppId + "\":\"99.1.0.0\"}");
            AppCenter.Instance.AutoUpgrade(false);

            Form notice = null;
            // The notice appears asynchronously, so the test pumps until a NotifyForm is open.
            Assert.True(PumpUntil(() => (notice = Application.OpenForms.OfType<NotifyForm>().FirstOrDefault()) != null));
            Assert.Equal(Resources.main_menu_name, notice.Text);
            Assert.Contains("99.1.0.0", Field<Label>(notice, "lblMessage").Text);
            // The close is posted through the form's message queue with BeginInvoke.
            notice.BeginInvoke(new MethodInvoker(notice.Close));
        }
    }
}
