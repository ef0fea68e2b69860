/*
 * Entry activity that acts on whether Identity.txt exists in MyDocuments. If it does, the
 * technician ID and name are loaded into clsCommon, the four local SQLite tables are created where
 * missing, and the home screen is started. If not, a log-in toast is shown. Either way the
 * launcher then finishes itself.
 */
using System.IO;
using Android.App;
using Android.OS;
using Android.Widget;
using SQLite;
using ZalvaBex.Resources.values;

namespace ZalvaBex
{
    [Activity(MainLauncher = true, Theme = "@android:style/Theme.Holo.Light")]
    public class clsLauncher : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            string dipath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            string identityFile = Path.Combine(dipath, "Identity.txt");
            if (File.Exists(identityFile))
            {
                // The first line is taken as the ID and the second as the name; a file with fewer
                // than two lines throws.
                string[] identity = File.ReadAllLines(identityFile);
                clsCommon.TechID = identity[0];
                clsCommon.TechName = identity[1];
                var db = new SQLiteConnection(clsCommon.dbpath);
                db.CreateTable<clsOfflineComplaintList>();
                db.CreateTable<clsTechDetails>();
                db.CreateTable<clsQRSpare>();
                db.CreateTable<clsCurrentDate>();
                StartActivity(typeof(clsHomeScreen));
            }
            else
            {
                Toast.MakeText(this, "Please log in: no technician is logged in", ToastLength.Long).Show();
            }
            Finish();
        }
    }
}
