/*
 * Drives the app's home screen end to end on a simulated device. Each test starts from a fresh
 * device folder, a signed-in technician and a seeded server database, launches the app through
 * Launch with scripted actions, and asserts on the captured screen text and on both databases.
 * Server runs SQL against the server file, Local runs it against the app's own database at
 * clsCommon.dbpath, and Count counts exact output lines. Several tests launch twice: the first
 * launch downloads the technician's complaints, so the second starts from that local state.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Android;
using Java.Util;
using Microsoft.Data.Sqlite;
using SQLite;
using Xunit;
using ZalvaBex.Resources.values;

namespace ZalvaBex.Tests
{
    // Each test boots the device and runs the app from its launcher, as the start command does.
    public class HomeScreenTests
    {
        /// <summary>
        /// Every test shares this folder and the constructor wipes it. xUnit runs the tests of one
        /// class one after another, so they don't clash over it.
        /// </summary>
        static readonly string data = Path.Combine(Path.GetTempPath(), "zalvabex-tests");
        /// <summary>
        /// The first line is the technician ID and the second the name, so TechID becomes T001 at
        /// start.
        /// </summary>
        static readonly string identity = Path.Combine(data, "Documents", "Identity.txt");
        /// <summary>
        /// Receives everything the device prints. Launch clears it, so each result holds one launch
        /// only.
        /// </summary>
        readonly StringWriter screen = new();
        /// <summary>
        /// A new file per test, because xUnit builds one instance per test, so server rows never
        /// carry over between tests.
        /// </summary>
        readonly string server = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

        public HomeScreenTests()
        {
            // Deleting the folder drops the local database and identity left by the previous test.
            if (Directory.Exists(data)) Directory.Delete(data, true);
            Device.Use(data);
            File.WriteAllLines(identity, new[] { "T001", "Ravi Kumar" });
            Device.Out = screen;
            Device.Online = Device.GpsOn = Device.NetworkProvider = true;
            Device.Granted.Add(Manifest.Permission.AccessFineLocation);
            // The app finds the server database through this process-wide setting. Tests clear it
            // to reach the missing-server path.
            Environment.SetEnvironmentVariable("PELROTRA_DB", server);
            // Seeds version V 3.8 and three complaints, two of them for T001, so a download should
            // keep only C1 and C2.
            Server("INSERT INTO APPVERSION VALUES ('V 3.8');" +
                "INSERT INTO COMPLAINTS (COMPLAINTCODE, TECHNICIANID, CUSTOMERNAME, AREA) VALUES ('C1', 'T001', 'Asha', 'Pune'), ('C2', 'T001', 'Bala', 'Nashik'), ('C3', 'T002', 'Chitra', 'Thane')");
        }

        /// <summary>
        /// Starts the app from its assembly, replays actions such as "tap btnPendingList", "gps
        /// off" or "dialog Yes" in order, and returns what was printed meanwhile.
        /// </summary>
        string Launch(params string[] actions)
        {
            screen.GetStringBuilder().Clear();
            Device.Launch(typeof(clsLauncher).Assembly);
            foreach (var action in actions) Device.Do(action);
            return screen.ToString();
        }

        string Server(string sql)
        {
            using var db = new SqliteConnection("Data Source=" + server);
            db.Open();
            var cmd = db.CreateCommand();
            // The script in server.sql from the output folder runs ahead of every statement passed
            // in. Convert.ToString turns a null scalar into an empty string.
            cmd.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "server.sql")) + sql;
            return Convert.ToString(cmd.ExecuteScalar());
        }

        static int Local(string sql) => new SQLiteConnection(clsCommon.dbpath).ExecuteScalar<int>(sql);

        /// <summary>
        /// Counts lines that equal line exactly: Count("start A\nstart A", "start A") is 2, while a
        /// line "start A x" would not count.
        /// </summary>
        static int Count(string text, string line) => Regex.Matches(text, "^" + Regex.Escape(line) + "$", RegexOptions.Multiline).Count;

        [Fact]
        public void StartShowsTheTechnicianAndTheCounts()
        {
            // Offline, nothing is downloaded, so the pending count is 0 and the sync button stays
            // hidden.
            Device.Online = false;
            var shown = Launch();
            Assert.Contains("[clsHomeScreen] Ravi Kumar PELROTRA Technician", shown);
            Assert.Contains("  spinner: English", shown);
            Assert.Contains("  btnPendingList: 0 / Pending / Complaints", shown);
            Assert.Contains("  btnSyncComplaint: (hidden)", shown);
            Assert.Equal("T001", clsCommon.TechID);
        }

        [Fact]
        public void StartWithoutLoginOrLocationOrGps()
        {
            File.Delete(identity);
            var shown = Launch();
            Assert.Contains("toast: Please log in", shown);
            // Without the identity file the home screen never starts and no screen is left on top.
            Assert.DoesNotContain("start clsHomeScreen", shown);
            Assert.Null(Device.Top);

            File.WriteAllLines(identity, new[] { "T001", "Ravi Kumar" });
            Device.Granted.Clear();
            Device.GpsOn = false;
            shown = Launch();
            // The intent line here is printed by the CrossPermissions stub's OpenAppSettings.
            Assert.Contains("toast: Location Permission is required\nintent: android.settings.APPLICATION_DETAILS_SETTINGS", shown);
            Assert.Contains("toast: GPS Not Enable\nintent: android.settings.LOCATION_SOURCE_SETTINGS", shown);
        }

        [Fact]
        public void OnlineStartDownloadsTheTechniciansComplaints()
        {
            // The first launch downloads. The second shows the count read back from the local
            // table.
            Launch();
            var shown = Launch();
            Assert.Contains("  btnPendingList: 2 / Pending / Complaints", shown);
            Assert.Equal(2, Local("SELECT COUNT(*) FROM clsOfflineComplaintList WHERE Flag = '0' AND COMPLAINTCODE IN ('C1', 'C2')"));
            // Flag '0' marks downloaded rows. A total of 2 after two launches means no duplicates
            // and no row for T002's C3.
            Assert.Equal(2, Local("SELECT COUNT(*) FROM clsOfflineComplaintList"));
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), new SQLiteConnection(clsCommon.dbpath).ExecuteScalar<string>("SELECT currentdate FROM clsCurrentDate"));
        }

        [Fact]
        public void AnotherServerVersionAsksForTheUpdate()
        {
            Launch();
            // C3 now also belongs to T001, yet the local table below still holds only C1 and C2,
            // so a version mismatch stops the download.
            Server("UPDATE APPVERSION SET VERSIONNAME = 'V 3.9'; UPDATE COMPLAINTS SET TECHNICIANID = 'T001'");
            var shown = Launch("dialog Yes");
            Assert.Contains("  dialog: Version Update / Your application is not updated, Please update to latest version. [Yes] [No]", shown);
            Assert.Contains("intent: android.intent.action.VIEW https://goo.gl/KVdj42", shown);
            Assert.Equal(2, Local("SELECT COUNT(*) FROM clsOfflineComplaintList WHERE COMPLAINTCODE IN ('C1', 'C2')"));
            Assert.Equal(2, Local("SELECT COUNT(*) FROM clsOfflineComplaintList"));

            // Answering No ends the app.
            Assert.Contains("process killed", Launch("dialog No"));
        }

        [Fact]
        public void OnlineStartSendsResolvedComplaints()
        {
            Launch();
            var db = new SQLiteConnection(clsCommon.dbpath);
            // Marks C1 resolved with a remark and the one-byte images 1, 2 and 3, whose hex shows
            // up on the server below.
            db.Execute("UPDATE clsOfflineComplaintList SET Flag = '1', TechRemark = ?, custsign = ?, SRNoImg = ?, BillImg = ? WHERE COMPLAINTCODE = 'C1'", "fixed", new byte[] { 1 }, new byte[] { 2 }, new byte[] { 3 });
            db.Insert(new clsTechDetails { COMPLAINTCODE = "C1", TECHNICIANID = "T001", IMEI = "IMEI1" });
            db.Insert(new clsQRSpare { COMPLAINTCODE = "C1", QRCode = "QR-9", TECHNICIANID = "T001" });

            var shown = Launch();
            Assert.Contains("progress: Syncing details.. Please wait!", shown);
            Assert.Contains("  btnSyncComplaint: (hidden)", shown);
            Assert.Equal("1 fixed", Server("SELECT RESOLVED || ' ' || TECHREMARK FROM COMPLAINTS WHERE COMPLAINTCODE = 'C1'"));
            Assert.Equal("IMEI1", Server("SELECT IMEI FROM TECHCALLDETAILS WHERE COMPLAINTCODE = 'C1'"));
            Assert.Equal("QR-9", Server("SELECT QRCODE FROM TECH_SPAREDTLS WHERE COMPLAINTCODE = 'C1' AND TECHNICIANID = 'T001'"));
            const string images = "SELECT COUNT(*) || ' ' || hex(group_concat(CUSTSIGNATURE, '')) || hex(group_concat(SERIALNOIMAGE, '')) || hex(group_concat(BILLCOPYIMAGE, '')) FROM PELROTRA_PRODUCTIMAGES WHERE COMPLAINTID = 'C1'";
            // Two image rows for C1, whose signature, serial and bill columns together give 01, 02
            // and 03.
            Assert.Equal("2 010203", Server(images));
            // After the sync, the sent complaint and its detail and spare rows are gone from the
            // local database.
            Assert.Equal(0, Local("SELECT COUNT(*) FROM clsOfflineComplaintList WHERE COMPLAINTCODE = 'C1'") + Local("SELECT COUNT(*) FROM clsTechDetails") + Local("SELECT COUNT(*) FROM clsQRSpare"));

            db.Insert(new clsOfflineComplaintList { COMPLAINTCODE = "C1", Flag = "1", SRNoImg = new byte[] { 4 }, BillImg = new byte[] { 5 } });
            Launch();
            // Resending C1 with serial 4 and bill 5 keeps the count at 2 but gives 0404 and 0505.
            // Both existing rows get the new images, and the signature stays 01.
            Assert.Equal("2 0104040505", Server(images));

            db.Insert(new clsOfflineComplaintList { COMPLAINTCODE = "C2", Flag = "1" });
            Environment.SetEnvironmentVariable("PELROTRA_DB", null);
            // With the server setting gone, the sync reports the missing database and hides its
            // progress.
            Assert.Contains("toast: The setting PELROTRA_DB names no server database.\nprogress hidden", Launch());
        }

        [Fact]
        public void OfflineStartReadsTheKeptDate()
        {
            Launch();
            // Clearing the in-memory date shows that the offline start reloads it from
            // clsCurrentDate.
            clsCommon.currDate = "";
            Device.Online = false;
            Assert.Contains("  btnListOnMap: (hidden)", Launch());
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), clsCommon.currDate);
        }

        [Fact]
        public void PendingComplaintsOpenTheSurveyOrTheList()
        {
            // With GPS off the tap only warns. Once GPS is on, the tap goes to the survey because
            // T001 has no survey row for today.
            var shown = Launch("gps off", "tap btnPendingList", "gps on", "tap btnPendingList");
            Assert.Contains("> tap btnPendingList\ntoast: GPS Not Enable\nintent: android.settings.LOCATION_SOURCE_SETTINGS", shown);
            Assert.Equal(1, Count(shown, "start CovidSurvey"));
            Assert.Equal(0, Count(shown, "start clsPendingComplaintList"));

            // A survey row dated today in local time lets the same tap open the complaint list
            // instead.
            Server("INSERT INTO COVIDSURVEY VALUES ('T001', 'PELROTRA-TEC', date('now', 'localtime'))");
            shown = Launch("tap btnPendingList");
            Assert.Equal(1, Count(shown, "start clsPendingComplaintList"));
            Assert.Contains("  lstComplaint: C1 Asha Pune; C2 Bala Nashik", shown);

            // Without a server setting, and then offline, the tap still opens the list.
            Environment.SetEnvironmentVariable("PELROTRA_DB", null);
            Assert.Contains("start clsPendingComplaintList", Launch("tap btnPendingList"));
            Device.Online = false;
            Assert.Contains("start clsPendingComplaintList", Launch("tap btnPendingList"));
        }

        [Fact]
        public void UnsyncedComplaintsOpenTheList()
        {
            Launch();
            // X9 is flagged 1 locally and never sent, which the sync button counts.
            new SQLiteConnection(clsCommon.dbpath).Insert(new clsOfflineComplaintList { COMPLAINTCODE = "X9", CUSTOMERNAME = "Dev", AREA = "Goa", Flag = "1" });
            var shown = Launch("gps off", "tap btnSyncComplaint", "gps on", "tap btnSyncComplaint");
            Assert.Contains("  btnSyncComplaint: 1 Unsynced Complaints", shown);
            Assert.Contains("> tap btnSyncComplaint\ntoast: GPS Not Enable\nintent: android.settings.LOCATION_SOURCE_SETTINGS", shown);
            Assert.Equal(1, Count(shown, "start clsPendingComplaintList"));
            Assert.Contains("  lstComplaint: X9 Dev Goa", shown);
        }

        [Fact]
        public void ListOnMapTracksTheLocationUntilPaused()
        {
            // The second fix comes after tapping away from the map, when no listener is left, so
            // Lat and Long keep 12.5 and 77.25.
            var shown = Launch("tap btnListOnMap", "fix 12.5 77.25", "tap btnPendingList", "fix 1 2");
            Assert.Contains("location updates from network", shown);
            Assert.Contains("location fix to 0 listener(s)", shown);
            Assert.Equal(("12.5", "77.25"), (clsCommon.Lat, clsCommon.Long));

            // Without the network provider the app toasts and falls back to GPS. With GPS also
            // off, it starts no updates.
            Device.NetworkProvider = false;
            shown = Launch("tap btnListOnMap");
            Assert.Contains("toast: The Network Provider does not exist or is not enabled!\ntoast: Starting location updates with gps\nlocation updates from gps", shown);
            Assert.DoesNotContain("location updates", Launch("gps off", "tap btnListOnMap"));
        }

        [Fact]
        public void LanguageSelectionSetsTheLocale()
        {
            Device.Online = false;
            // Spinner index 1 selects hi, which also becomes Java's default locale.
            Assert.Contains("locale: hi", Launch("select spinner 1"));
            Assert.Equal("hi", Locale.Default.ToString());
        }

        [Fact]
        public void LogoutDeletesTheIdentityAndCloses()
        {
            Device.Online = false;
            // Confirming the success dialog finishes the home screen, leaving nothing on top.
            var shown = Launch("menu logout", "dialog OK");
            Assert.False(File.Exists(identity));
            Assert.Contains("  dialog: Success / Logged out successfully [OK]", shown);
            Assert.Contains("finish clsHomeScreen", shown);
            Assert.Null(Device.Top);
        }
    }
}
