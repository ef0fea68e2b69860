/*
 * Shows pending complaints: it reads the local rows whose Flag matches
 * clsCommon.strPendingListFlag and lists each one as code, customer name and area in a plain list
 * view.
 */
using System.Linq;
using Android.App;
using Android.OS;
using Android.Widget;
using SQLite;
using ZalvaBex.Resources.values;

namespace ZalvaBex
{
    [Activity(Theme = "@android:style/Theme.Holo.Light")]
    public class clsPendingComplaintList : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_pendinglist);
            var db = new SQLiteConnection(clsCommon.dbpath);
            // The flag is bound as a parameter and compared as text; when no rows match, the list
            // is empty.
            var complaints = db.Query<clsOfflineComplaintList>("SELECT * FROM clsOfflineComplaintList where Flag = ?", clsCommon.strPendingListFlag)
                .Select(c => c.COMPLAINTCODE + " " + c.CUSTOMERNAME + " " + c.AREA).ToList();
            ListView lstComplaint = FindViewById<ListView>(Resource.Id.lstComplaint);
            lstComplaint.Adapter = new ArrayAdapter(this, Android.Resource.Layout.SimpleListItem1, complaints);
        }
    }
}
