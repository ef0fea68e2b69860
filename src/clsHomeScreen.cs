/*
 * Runs the technician home screen. On start it asks for location permission, checks GPS and
 * connectivity, and reads from the local SQLite database the counts of pending complaints (Flag
 * '0') and of resolved but unsynced ones (Flag '1'). When online, UpdateCall first pushes each
 * resolved complaint, with its technician call details, images and used QR spares, through the
 * PELROTRA service and deletes the local rows the server result allows. LoadData then fetches the
 * server complaint list, and InsertIntoComplaintList rebuilds the pending rows and the stored
 * current date that the offline path reads back. Location updates are started from the map button
 * and stored in the shared clsCommon fields.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Runtime;
using Android.Content;
using System.Data;
using ZalvaBex.PELROTRAServices;
using SQLite;
using System.Threading.Tasks;
using Android.Text;
using Android.Util;
using System.Net;
using System.Xml;
using System.IO;
using Android.Locations;
using System.Collections.Generic;
using Java.Util;
using Android.Content.Res;
using Android.Support.V4.Content;
using Android.Support.V4.App;
using Plugin.Permissions;
using Android.Net;
using Plugin.Permissions.Abstractions;
using System.Linq;
using Java.Interop;
using Android.Views;

namespace ZalvaBex
{
    [Activity(Theme = "@android:style/Theme.Holo.Light")]
    public class clsHomeScreen : Activity, ILocationListener
    {
        /// <summary>
        /// Number of local complaints with Flag '0', refreshed by LoadCount and shown on the
        /// pending-list button.
        /// </summary>
        int count = 0;
        /// <summary>
        /// One service client shared by every server call in this screen, including those made from
        /// worker threads in LoadData and UpdateCall.
        /// </summary>
        PELROTRAService PELROTRA = new PELROTRAService();
        /// <summary>
        /// Connectivity captured once in OnCreate; the pending-list click handler reads this stored
        /// value and does not check the network again.
        /// </summary>
        bool Online;
        /// <summary>
        /// Last GPS-provider check; OnCreate and both button handlers overwrite it before acting on
        /// it.
        /// </summary>
        bool enabled, enabledloc;
        Button btnListOnMap;
        /// <summary>
        /// Assigned in OnResume and used by the map button handler and by OnPause to stop updates.
        /// </summary>
        LocationManager locMgr;
        /// <summary>
        /// Holds the current map-button delegate so OnResume can detach it before attaching a new
        /// one.
        /// </summary>
        EventHandler listOnMapClick;
        public int Count
        {
            get { return count; }
            set { count = value; }
        }
        /// <summary>
        /// dsComplaint is written by LoadData on a worker thread and read in OnCreate only after
        /// that task has been awaited; ds holds the survey-count result.
        /// </summary>
        DataSet dsComplaint, dsComplaintimg, ds;
        /// <summary>
        /// Language choices for the spinner; the position of the selected item indexes this list in
        /// spinner_ItemSelected.
        /// </summary>
        List<CItem> lstSpinnerLanguage = new List<CItem>();
        Spinner spinner;
        TextView txtLoaderText;
        bool OnlineNWfast = false;
        /// <summary>
        /// Startup sequence; the whole body sits in one try, so any exception stops the remaining
        /// steps and shows its message in a toast.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);

                SetContentView(Resource.Layout.activity_homescreen);

                // This local spinner is the one given the adapter and the selection handler.
                Spinner spinner = FindViewById<Spinner>(Resource.Id.spinner);
                lstSpinnerLanguage.Add(new CItem() { ID = "en", Values = "English" });
                lstSpinnerLanguage.Add(new CItem() { ID = "hi", Values = "Hindi" });

                // The adapter shows each CItem through its ToString, since no other text mapping
                // is supplied.
                ArrayAdapter adapter = new ArrayAdapter(this, Resource.Layout.support_simple_spinner_dropdown_item, lstSpinnerLanguage);
                adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                spinner.Adapter = adapter;
                spinner.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs>(spinner_ItemSelected);
                // The Boolean result is not checked, so startup carries on even when the
                // permission is missing and the settings screen has been opened.
                await CheckPermissions(Permission.Location);
                LocationManager mlocManager = (LocationManager)GetSystemService(LocationService);
                enabled = mlocManager.IsProviderEnabled(LocationManager.GpsProvider);
                // Without GPS the location settings screen is opened, but OnCreate keeps running
                // underneath it.
                if (!enabled)
                {
                    Android.Widget.Toast.MakeText(this, "GPS Not Enable", ToastLength.Long).Show();
                    Intent intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
                    StartActivity(intent);
                }

                ConnectivityManager connectivity = (ConnectivityManager)GetSystemService(ConnectivityService);
                NetworkInfo network = connectivity.ActiveNetworkInfo;
                // ActiveNetworkInfo is null when no network is active, which counts as offline.
                Online = network != null && network.IsConnected;
                ActionBar actionBar = this.ActionBar;
                SpannableString appTitle = new SpannableString(ZalvaBex.Resources.values.clsCommon.TechName);
                SpannableString appSubtitle = new SpannableString(ZalvaBex.Resources.values.clsCommon.PELROTRAName);
                actionBar.TitleFormatted = appTitle;
                actionBar.SubtitleFormatted = appSubtitle;
                actionBar.SetDisplayHomeAsUpEnabled(false);
                // The title and subtitle calls above already dereference actionBar, so this check
                // only guards the icon call.
                if (actionBar != null)
                {
                    actionBar.SetIcon(new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.Transparent));
                }
                Button btnPendingList = FindViewById<Button>(Resource.Id.btnPendingList);
                Button btnSyncComplaint = FindViewById<Button>(Resource.Id.btnSyncComplaint);
                btnListOnMap = FindViewById<Button>(Resource.Id.btnListOnMap);

                btnSyncComplaint.Click += BtnSyncComplaint_Click;

                count = LoadCount();
                // Converting the parsed HTML to a plain string drops the bold and small styling
                // and keeps only the text with its line breaks, e.g. a count of 5 shows as 5, then
                // Pending and Complaints on separate lines.
                btnPendingList.Text = Html.FromHtml(string.Format("<b>{0}</b><br><br><small>Pending<br>Complaints</small>", count)).ToString();

                // Counts local rows with Flag '1'; the sync button is shown only when there is at
                // least one.
                int resolvedCount = getResolvedComplaintNos();
                if (resolvedCount > 0)
                {
                    btnSyncComplaint.Text = resolvedCount.ToString() + " Unsynced Complaints";
                }
                else
                {
                    btnSyncComplaint.Visibility = Android.Views.ViewStates.Gone;
                }

                // Opens the pending list, but first sends the technician to the survey screen when
                // the server reports a survey count of "0".
                btnPendingList.Click += async delegate
                {
                    // Marks the list as opened in pending mode; the sync button sets "1" instead.
                    ZalvaBex.Resources.values.clsCommon.strPendingListFlag = "0";
                    mlocManager = (LocationManager)GetSystemService(LocationService);
                    enabled = mlocManager.IsProviderEnabled(LocationManager.GpsProvider);
                    if (enabled)
                    {
                        try
                        {
                            if (Online)
                            {
                                // This server call runs on the UI thread inside the click handler.
                                ds = PELROTRA.GetCovidSurveycount(ZalvaBex.Resources.values.clsCommon.TechID, "PELROTRA-TEC");
                                if (ds.Tables[0].Rows.Count > 0)
                                {
                                    // Only the first cell of the first row is read; a "0" there
                                    // opens CovidSurvey, and any other value, an empty table or an
                                    // exception opens the pending list.
                                    if (ds.Tables[0].Rows[0][0].ToString() == "0")
                                    {
                                        StartActivity(typeof(CovidSurvey));
                                    }
                                    else
                                    {
                                        StartActivity(typeof(clsPendingComplaintList));
                                    }
                                }
                                else
                                {
                                    StartActivity(typeof(clsPendingComplaintList));
                                }
                            }
                            else
                            {
                                StartActivity(typeof(clsPendingComplaintList));
                            }
                        }
                        catch (Exception)
                        {
                            StartActivity(typeof(clsPendingComplaintList));
                        }
                    }
                    else
                    {
                        Android.Widget.Toast.MakeText(this, "GPS Not Enable", ToastLength.Long).Show();
                        Intent intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
                        StartActivity(intent);
                    }
                };
          
                // Offline startup skips syncing and the server refresh and falls back to the date
                // stored by the last successful refresh.
                if (Online)
                {
                    // Syncing runs before the list refresh, so resolved rows are uploaded, and
                    // deleted where allowed, before the Flag '0' rows are replaced.
                    if (getResolvedComplaintNos() > 0)
                    {
                        var progress = new ProgressDialog(this);
                        progress.Indeterminate = true;
                        progress.SetProgressStyle(ProgressDialogStyle.Spinner);
                        progress.SetMessage("Syncing details.. Please wait!");
                        progress.SetCancelable(true);
                        progress.Show();
                        // UpdateCall does its work on a worker thread, so the spinner dialog stays
                        // visible until every resolved complaint has been processed.
                        await UpdateCall();
                        progress.Hide();
                    }

                    // Recounted because UpdateCall deletes the rows the server accepted; rows it
                    // kept stay counted as unsynced.
                    resolvedCount = getResolvedComplaintNos();
                    if (resolvedCount > 0)
                    {
                        btnSyncComplaint.Text = resolvedCount.ToString() + " Unsynced Complaints";
                    }
                    else
                    {
                        btnSyncComplaint.Visibility = Android.Views.ViewStates.Gone;
                    }
                    //Check Update
                    var output = await LoadData();
                    // LoadData returns 1 on success and 2 when the fetch throws; on 2 the local
                    // list and counts are left as they were.
                    if (output == 1)
                    {
                        var updateVersion = 0;
                        // When the result has no tables or no rows, updateVersion stays 0 and the
                        // list is refreshed anyway.
                        if (dsComplaint.Tables.Count > 0)
                        {
                            if (dsComplaint.Tables[0].Rows.Count > 0)
                            {
                                // The version is read from the first row only; any value other
                                // than "V 3.8" blocks the refresh and shows the update prompt.
                                if (dsComplaint.Tables[0].Rows[0]["versionname"].ToString() != "V 3.8")
                                {
                                    updateVersion = 1;
                                }
                            }
                        }

                        if (updateVersion == 0)
                        {
                            try
                            {
                                // Only Flag '0' rows are removed, so unsynced resolved rows
                                // survive, and InsertIntoComplaintList then skips their complaint
                                // codes.
                                deleteDetails("delete from clsOfflineComplaintList where FLAG = '0'");
                                InsertIntoComplaintList(dsComplaint);
                            }
                            catch (Exception)
                            {
                                // When the delete step throws, insertion is still attempted;
                                // deleteDetails catches its own errors, so this path is reached
                                // only through an exception raised inside InsertIntoComplaintList,
                                // which is then called a second time.
                                InsertIntoComplaintList(dsComplaint);
                            }
                        }
                        else
                        {
                            AlertDialog.Builder alert = new AlertDialog.Builder(this);
                            alert.SetTitle("Version Update");
                            alert.SetMessage("Your application is not updated, Please update to latest version.");
                            // Not cancelable, so the user has to pick one of the two buttons.
                            alert.SetCancelable(false);

                            alert.SetPositiveButton("Yes", (a, e) =>
                            {
                                Android.Net.Uri uri = Android.Net.Uri.Parse("https://goo.gl/KVdj42");
                                Intent intent = new Intent(Intent.ActionView, uri);
                                StartActivity(intent);
                            });
                            alert.SetNegativeButton("No", (a, e) =>
                            {
                                // Declining ends the whole app process rather than only closing
                                // this screen.
                                Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                            });

                            alert.Create().Show();
                        }

                        // Recounted after the refresh so the button reflects the newly inserted
                        // rows.
                        count = LoadCount();
                        btnPendingList.Text = Html.FromHtml(string.Format("<b>{0}</b><br><br><small>Pending<br>Complaints</small>", count)).ToString();
                    }

                }
                else
                {
                    btnListOnMap.Visibility = Android.Views.ViewStates.Gone;
                    // Reads the date saved by the last successful refresh; it becomes "" when the
                    // table is missing or empty.
                    ZalvaBex.Resources.values.clsCommon.currDate = fetchCurrDate();
                }
            }
            catch (Exception ex)
            {
                Android.Widget.Toast.MakeText(this, ex.Message, ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Fetches the technician's complaint list off the UI thread and stores it in dsComplaint;
        /// returns 1 on success and 2 when the call throws, so the initial 0 is never returned.
        /// </summary>
        async Task<int> LoadData()
        {
            int val = 0;
            await Task.Run(() =>
            {
                try
                {
                    dsComplaint = PELROTRA.GetComplaintList(ZalvaBex.Resources.values.clsCommon.TechID);
                    val = 1;
                }
                catch (Exception)
                {
                    val = 2;
                }

            });
            return val;
        }

        /// <summary>
        /// Opens the complaint list in sync mode (flag "1") when GPS is on; otherwise it sends the
        /// user to the location settings.
        /// </summary>
        void BtnSyncComplaint_Click(object sender, EventArgs e)
        {
            ZalvaBex.Resources.values.clsCommon.strPendingListFlag = "1";
            LocationManager mlocManager = (LocationManager)GetSystemService(LocationService);
            enabled = mlocManager.IsProviderEnabled(LocationManager.GpsProvider);
            if (enabled)
            {
                StartActivity(typeof(clsPendingComplaintList));
            }
            else
            {
                Android.Widget.Toast.MakeText(this, "GPS Not Enable", ToastLength.Long).Show();
                Intent intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
                StartActivity(intent);
            }
        }

        /// <summary>
        /// Counts resolved local complaints (Flag '1'); any database error, such as a missing
        /// table, reads as 0.
        /// </summary>
        private int getResolvedComplaintNos()
        {
            int nooftimes = 0;
            try
            {
                var db = new SQLiteConnection(ZalvaBex.Resources.values.clsCommon.dbpath);

                nooftimes = db.ExecuteScalar<int>("SELECT Count(*) FROM clsOfflineComplaintList where Flag = '1'", new object[] { });
                return nooftimes;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Uploads every resolved local complaint on a worker thread. A single try wraps the loop,
        /// so an exception on one complaint stops the rest of the batch and is shown as a toast
        /// marshalled back to the UI thread.
        /// </summary>
        private async Task UpdateCall()
        {
            await Task.Run(() =>
            {
                try
                {
                    // Returns every row with FLAG '1'; the second argument has no effect on the
                    // query.
                    List<clsOfflineComplaintList> ResolvedCall = fetchResolvedComplaint(ZalvaBex.Resources.values.clsCommon.dbpath, "");
                    if (ResolvedCall.Count > 0)
                    {
                        var db = new SQLiteConnection(ZalvaBex.Resources.values.clsCommon.dbpath);
                        foreach (clsOfflineComplaintList complaint in ResolvedCall)
                        {
                            string CompID = complaint.COMPLAINTCODE;
                            // Each stored call-detail row for this complaint is sent before the
                            // complaint update itself.
                            List<clsTechDetails> TechDetails = fetchTechCompDetails(complaint.COMPLAINTCODE);
                            if (TechDetails.Count > 0)
                            {
                                foreach (clsTechDetails td in TechDetails)
                                {
                                    PELROTRA.InsertTechCallDetails(td.COMPLAINTCODE, td.TECHNICIANID, td.IMEI, td.PHONENO, td.LATITUDE, td.LONGITUDE);

                                }
                            }
                            // The result table has to contain at least one row: column 0 is the
                            // status string that decides deletion below, and column 1 is the
                            // number of image rows the server already holds for this complaint.
                            var ds1 = PELROTRA.UpdateOfflineComplaint(complaint.COMPLAINTCODE, complaint.BUSINESSUNITID, complaint.PG_CD, complaint.PRODUCTTYPEID, complaint.ITM_CD, complaint.PD_ID, complaint.SD_ID, complaint.TD_ID, complaint.WarrantyNo, complaint.BillNo, complaint.BillDate, complaint.TechRemark, complaint.Amount, complaint.CLOSUREIDSTATUS, complaint.SOFTCLOSUREDATE, complaint.PRODUCTSRNO, complaint.FAILURE_REASON, complaint.QRCODE_FLAG, complaint.ACTUAL_REPAIRED_QTY, complaint.FEEDBACK_ID);
                            string strresult = ds1.Tables[0].Rows[0][0].ToString();
                            string ImageRowCount = ds1.Tables[0].Rows[0][1].ToString();
                            int ImageUpload = 0;
                            // The signature is handled on its own and does not affect ImageUpload,
                            // so it can be sent together with any of the image combinations below.
                            if (complaint.custsign != null && complaint.custsign.Length > 0)
                            {
                                // A server image-row count of 0 means INSERT, any other value
                                // means UPDATE; a non-numeric value makes Convert.ToInt32 throw
                                // and ends the batch.
                                if (Convert.ToInt32(ImageRowCount) == 0)
                                {
                                    PELROTRA.UploadImages("INSERT INTO PELROTRA_PRODUCTIMAGES(COMPLAINTID,CUSTSIGNATURE) VALUES (:ComplaintID,:ProdImage)", CompID, complaint.custsign);

                                }
                                else
                                {
                                    PELROTRA.UploadImages("UPDATE PELROTRA_PRODUCTIMAGES SET CUSTSIGNATURE=:ProdImage WHERE COMPLAINTID = :ComplaintID", CompID, complaint.custsign);
                                }
                            }
                            // The combination checks run in a fixed order and only the first one
                            // that matches uploads: all three images, serial plus bill, serial
                            // plus warranty, warranty plus bill, bill alone, then serial alone.
                            // ImageUpload stays 0 until one matches.
                            if (complaint.SRNoImg != null && complaint.SRNoImg.Length > 0 && complaint.BillImg != null && complaint.BillImg.Length > 0 && complaint.WarrantyImg != null && complaint.WarrantyImg.Length > 0)
                            {
                                if (Convert.ToInt32(ImageRowCount) == 0)
                                {
                                    PELROTRA.UploadAllImages("INSERT INTO PELROTRA_PRODUCTIMAGES(COMPLAINTID,SERIALNOIMAGE,BILLCOPYIMAGE,WARRANTYIMAGE) VALUES (:ComplaintID,:SRNOImage,:BillCopyImage,:WarrImage)", CompID, complaint.SRNoImg, complaint.BillImg, complaint.WarrantyImg);
                                }
                                else
                                {
                                    PELROTRA.UploadAllImages("UPDATE PELROTRA_PRODUCTIMAGES SET SERIALNOIMAGE=:SRNOImage, BILLCOPYIMAGE=:BillCopyImage,  WARRANTYIMAGE=:WarrImage WHERE COMPLAINTID = :ComplaintID", CompID, complaint.SRNoImg, complaint.BillImg, complaint.WarrantyImg);
                                }
                                ImageUpload = 1;
                            }

                            // Reached only when not all three images are present.
                            if (ImageUpload == 0)
                            {
                                if (complaint.SRNoImg != null && complaint.SRNoImg.Length > 0 && complaint.BillImg != null && complaint.BillImg.Length > 0)
                                {
                                    if (Convert.ToInt32(ImageRowCount) == 0)
                                    {
                                        PELROTRA.UploadTwoImages("INSERT INTO PELROTRA_PRODUCTIMAGES(COMPLAINTID,SERIALNOIMAGE,BILLCOPYIMAGE) VALUES (:ComplaintID,:SRNOImage,:BillCopyImage)", CompID, complaint.SRNoImg, complaint.BillImg);
                                    }
                                    else
                                    {
                                        PELROTRA.UploadTwoImages("UPDATE PELROTRA_PRODUCTIMAGES SET SERIALNOIMAGE=:SRNOImage, BILLCOPYIMAGE=:BillCopyImage WHERE COMPLAINTID = :ComplaintID", CompID, complaint.SRNoImg, complaint.BillImg);
                                    }
                                    ImageUpload = 1;
                                }
                            }

                            // Tried only when serial plus bill did not match, i.e. the bill image
                            // is empty or missing.
                            if (ImageUpload == 0)
                            {
                                if (complaint.SRNoImg != null && complaint.SRNoImg.Length > 0 && complaint.WarrantyImg != null && complaint.WarrantyImg.Length > 0)
                                {
                                    if (Convert.ToInt32(ImageRowCount) == 0)
                                    {
                                        // The warranty image is passed in the second image slot,
                                        // which this statement binds to its WARRANTYIMAGE column.
                                        PELROTRA.UploadTwoImages("INSERT INTO PELROTRA_PRODUCTIMAGES(COMPLAINTID,SERIALNOIMAGE,WARRANTYIMAGE) VALUES (:ComplaintID,:SRNOImage,:BillCopyImage)", CompID, complaint.SRNoImg, complaint.WarrantyImg);
                                    }
                                    else
                                    {
                                        PELROTRA.UploadTwoImages("UPDATE PELROTRA_PRODUCTIMAGES SET SERIALNOIMAGE=:SRNOImage, WARRANTYIMAGE=:BillCopyImage WHERE COMPLAINTID = :ComplaintID", CompID, complaint.SRNoImg, complaint.WarrantyImg);
                                    }
                                    ImageUpload = 1;
                                }
                            }

                            // Here the serial image is absent, because both serial pairs have
                            // already failed to match.
                            if (ImageUpload == 0)
                            {
                                if (complaint.WarrantyImg != null && complaint.WarrantyImg.Length > 0 && complaint.BillImg != null && complaint.BillImg.Length > 0)
                                {
                                    if (Convert.ToInt32(ImageRowCount) == 0)
                                    {
                                        // Bill goes in the first image slot and warranty in the
                                        // second, matching the column order of this statement.
                                        PELROTRA.UploadTwoImages("INSERT INTO PELROTRA_PRODUCTIMAGES(COMPLAINTID,BILLCOPYIMAGE,WARRANTYIMAGE) VALUES (:ComplaintID,:SRNOImage,:BillCopyImage)", CompID, complaint.BillImg, complaint.WarrantyImg);
                                    }
                                    else
                                    {
                                        PELROTRA.UploadTwoImages("UPDATE PELROTRA_PRODUCTIMAGES SET BILLCOPYIMAGE=:SRNOImage,  WARRANTYIMAGE=:BillCopyImage WHERE COMPLAINTID = :ComplaintID", CompID, complaint.BillImg, complaint.WarrantyImg);
                                    }
                                    ImageUpload = 1;
                                }
                            }

                            // Single-image fallbacks; bill is tried before serial number.
                            if (ImageUpload == 0)
                            {
                                if (complaint.BillImg != null && complaint.BillImg.Length > 0)
                                {
                                    if (Convert.ToInt32(ImageRowCount) == 0)
                                    {
                                        PELROTRA.UploadSingleImage("INSERT INTO PELROTRA_PRODUCTIMAGES(COMPLAINTID,BILLCOPYIMAGE) VALUES (:ComplaintID,:SRNOImage)", CompID, complaint.BillImg);
                                    }
                                    else
                                    {
                                        PELROTRA.UploadSingleImage("UPDATE PELROTRA_PRODUCTIMAGES SET BILLCOPYIMAGE=:SRNOImage WHERE COMPLAINTID = :ComplaintID", CompID, complaint.BillImg);
                                    }
                                    ImageUpload = 1;
                                }
                            }

                            if (ImageUpload == 0)
                            {
                                if (complaint.SRNoImg != null && complaint.SRNoImg.Length > 0)
                                {
                                    if (Convert.ToInt32(ImageRowCount) == 0)
                                    {
                                        PELROTRA.UploadSingleImage("INSERT INTO PELROTRA_PRODUCTIMAGES(COMPLAINTID,SERIALNOIMAGE) VALUES (:ComplaintID,:SRNOImage)", CompID, complaint.SRNoImg);
                                    }
                                    else
                                    {
                                        PELROTRA.UploadSingleImage("UPDATE PELROTRA_PRODUCTIMAGES SET SERIALNOIMAGE=:SRNOImage WHERE COMPLAINTID = :ComplaintID", CompID, complaint.SRNoImg);
                                    }
                                    ImageUpload = 1;
                                }
                            }


                            // Fetches every stored QR spare for the technician, not only those for
                            // this complaint, so this block runs again for each complaint in the
                            // batch.
                            List<clsQRSpare> UsedQR = FetchQRCodeData(ZalvaBex.Resources.values.clsCommon.TechID);
                            if (UsedQR.Count > 0)
                            {
                                foreach (clsQRSpare qr in UsedQR)
                                {
                                    try
                                    {
                                        // The local QR row is deleted only after the server insert
                                        // returns; a failure in either step is swallowed, and the
                                        // row stays for the next sync.
                                        PELROTRA.insertTECH_SPAREDTLS(qr.COMPLAINTCODE, "1", qr.QRCode, qr.TECHNICIANID);

                                        // Reassigning db here also means the complaint deletions
                                        // below run on this newer connection.
                                        db = new SQLiteConnection(ZalvaBex.Resources.values.clsCommon.dbpath);
                                        string del_query = "DELETE from clsQRSpare WHERE complaintcode = ? and QRCODE=? ";
                                        var arr_inv = new string[2] { qr.COMPLAINTCODE, qr.QRCode };
                                        var cmdinvdel = db.CreateCommand(del_query, arr_inv);
                                        cmdinvdel.ExecuteNonQuery();
                                    }
                                    catch
                                    {

                                    }
                                }
                            }


                            // Only status "7", "0" or "8" removes the complaint and its call
                            // details locally; any other status keeps the row at Flag '1' so it is
                            // retried on the next sync.
                            if (strresult == "7" || strresult == "0" || strresult == "8")
                            {
                                string del_complaint = "DELETE from clsOfflineComplaintList WHERE COMPLAINTCODE = ?";
                                var arr = new string[1] { complaint.COMPLAINTCODE };
                                var cmdcompldel = db.CreateCommand(del_complaint, arr);
                                cmdcompldel.ExecuteNonQuery();

                                string del_techcompl = "DELETE from clsTechDetails WHERE COMPLAINTCODE = ?";
                                var arr_inv = new string[1] { complaint.COMPLAINTCODE };
                                var cmdinvdel = db.CreateCommand(del_techcompl, arr_inv);
                                cmdinvdel.ExecuteNonQuery();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    RunOnUiThread(() => Android.Widget.Toast.MakeText(this, ex.Message, ToastLength.Long).Show());
                }



            });


        }


        /// <summary>
        /// Uploads one image to the document service and blocks until the reply arrives. The year
        /// and month folder values come from the first two columns of the first row returned by
        /// GetDMSYeaFormat; any failure, including an empty result, is swallowed.
        /// </summary>
        private void InsertDMSImageDtl(string ComplaintID, string imagetype, string ImgData, string extension)
        {
            DataSet folder = new DataSet();
            try
            {
                folder = PELROTRA.GetDMSYeaFormat(ComplaintID);
                string url = "https://dms.example/AddDocumentWS/UploadDoc";
                string action = "https://dms.example/AddDocumentWS/UploadDoc?wsdl";
                XmlDocument soapEnvelopeXml = CreateSoapEnvelope(ComplaintID, imagetype, ImgData, extension, folder.Tables[0].Rows[0][0].ToString(), folder.Tables[0].Rows[0][1].ToString());
                HttpWebRequest webRequest = CreateWebRequest(url, action);
                InsertSoapEnvelopeIntoWebRequest(soapEnvelopeXml, webRequest);

                // BeginGetResponse is followed straight away by a blocking WaitOne, so this call
                // holds the calling thread like a synchronous request.
                IAsyncResult asyncResult = webRequest.BeginGetResponse(null, null);

                asyncResult.AsyncWaitHandle.WaitOne();


                string soapResult;
                using (WebResponse webResponse = webRequest.EndGetResponse(asyncResult))
                {
                    using (StreamReader rd = new StreamReader(webResponse.GetResponseStream()))
                    {
                        soapResult = rd.ReadToEnd();
                    }
                    XmlDocument xmlDoc = new XmlDocument();
                    // With no resolver, references to external resources in the reply are not
                    // fetched while the XML is parsed.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.LoadXml(soapResult);
                    // Drops the first character of the reply text; the result stays in this local
                    // and is not returned.
                    string sresult = xmlDoc.InnerText.Substring(1);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds a POST request that sends and accepts text/xml, with the action carried in the
        /// SOAPAction header.
        /// </summary>
        private static HttpWebRequest CreateWebRequest(string url, string action)
        {
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(new System.Uri(url));
            webRequest.Headers.Add("SOAPAction", action);
            webRequest.ContentType = "text/xml";
            webRequest.Accept = "text/xml";
            webRequest.Method = "POST";
            return webRequest;
        }

        /// <summary>
        /// Builds the upload envelope by plain string concatenation, so every argument must already
        /// be XML-safe: a '&lt;' or '&amp;' in any of them makes LoadXml throw. The folder path is
        /// "/" followed by the complaint number, and the credentials come from the DMS_PASSWORD and
        /// DMS_USER environment variables, so an unset variable leaves that element empty.
        /// </summary>
        private static XmlDocument CreateSoapEnvelope(string complaintno, string imagetype, string ImgData, string extension, string folderyr, string foldermon)
        {
            XmlDocument soapEnvelop = new XmlDocument();
            string s = "";
            s = s + "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" ";
            s = s + " xmlns:ngd=\"NGDocAttach\" ";
            s = s + "xmlns:main=\"http://main.newgen.com/\"> ";
            s = s + "<soapenv:Header/> ";
            s = s + "<soapenv:Body> ";
            s = s + "<ngd:uploaddoc> ";
            s = s + "<main:documentinfo>";
            s = s + "<dataClassName>CRM</dataClassName> ";
            s = s + "<docBase64Data>" + ImgData + "</docBase64Data> ";
            s = s + "<docDataClassData>COMPLAINTID=" + complaintno + ";YEAR=" + folderyr + ";MONTH=" + foldermon + ";DOCNAME=" + imagetype + "; </docDataClassData>";
            s = s + "<docExtension>" + extension + "</docExtension> ";
            s = s + " <docName>" + imagetype + "</docName> ";
            s = s + "<folderPath>/" + complaintno + "</folderPath> <password>" + System.Environment.GetEnvironmentVariable("DMS_PASSWORD") + "</password> ";
            s = s + "<userName>" + System.Environment.GetEnvironmentVariable("DMS_USER") + "</userName> ";
            s = s + "</main:documentinfo> ";
            s = s + " </ngd:uploaddoc> ";
            s = s + " </soapenv:Body>";
            s = s + " </soapenv:Envelope> ";
            soapEnvelop.LoadXml(s);
            return soapEnvelop;
        }

        /// <summary>
        /// The using block closes the request stream after writing, which has to happen before the
        /// response is requested.
        /// </summary>
        private static void InsertSoapEnvelopeIntoWebRequest(XmlDocument soapEnvelopeXml, HttpWebRequest webRequest)
        {
            using (Stream stream = webRequest.GetRequestStream())
            {
                soapEnvelopeXml.Save(stream);
            }
        }

        /// <summary>
        /// Runs the given statement through ExecuteScalar and returns its scalar result, or 0 when
        /// it throws.
        /// </summary>
        private int deleteDetails(string strQry)
        {
            int nooftimes = 0;
            try
            {
                var db = new SQLiteConnection(ZalvaBex.Resources.values.clsCommon.dbpath);

                nooftimes = db.ExecuteScalar<int>(strQry, new object[] { });
                return nooftimes;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Rebuilds pending complaints from the first table of dsComplaint. Rows whose complaint
        /// code already exists locally are skipped, so surviving Flag '1' rows are never
        /// overwritten. Each new row starts at Flag '0' with closure status "0", empty technician
        /// fields and empty images, and the server date is then stored in clsCurrentDate. The
        /// returned value stays 0.
        /// </summary>
        private int InsertIntoComplaintList(DataSet dsComplaint)
        {
            int progresscount = 0;

            // One empty array is shared by all three image fields of every new row.
            byte[] dummyimg = new byte[0];
            var db = new SQLiteConnection(ZalvaBex.Resources.values.clsCommon.dbpath);
            List<clsOfflineComplaintList> Complaints = new List<clsOfflineComplaintList>();
            // Creates the table on first use; sqlite-net leaves an existing table in place.
            db.CreateTable<clsOfflineComplaintList>();
            for (int i = 0; i < dsComplaint.Tables[0].Rows.Count; i++)
            {
                // The date is always taken from row 0; with no rows the shared date keeps its
                // previous value, and that value is written back below.
                ZalvaBex.Resources.values.clsCommon.currDate = dsComplaint.Tables[0].Rows[0]["sydate"].ToString();
                clsOfflineComplaintList addItem = new clsOfflineComplaintList()
                {
                    CUSTOMERID = dsComplaint.Tables[0].Rows[i]["CUSTOMERID"].ToString(),
                    CUSTOMERNAME = dsComplaint.Tables[0].Rows[i]["CUSTOMERNAME"].ToString(),
                    MOBILENUMBER = dsComplaint.Tables[0].Rows[i]["MOBILENUMBER"].ToString(),
                    COMPLAINTCODE = dsComplaint.Tables[0].Rows[i]["COMPLAINTCODE"].ToString(),
                    AREA = dsComplaint.Tables[0].Rows[i]["AREA"].ToString(),
                    COMPLAINTID = dsComplaint.Tables[0].Rows[i]["COMPLAINTID"].ToString(),
                    PRODUCTTYPENAME = dsComplaint.Tables[0].Rows[i]["PRODUCTTYPENAME"].ToString(),
                    ADDRESS = dsComplaint.Tables[0].Rows[i]["ADDRESS"].ToString(),
                    LATITUDE = dsComplaint.Tables[0].Rows[i]["LATITUDE"].ToString(),
                    LONGITUDE = dsComplaint.Tables[0].Rows[i]["LONGITUDE"].ToString(),
                    HOMEPHONE = dsComplaint.Tables[0].Rows[i]["HOMEPHONE"].ToString(),
                    ACTIVEDATE = dsComplaint.Tables[0].Rows[i]["ACTIVEDATE"].ToString(),
                    TYPEOFCALL = dsComplaint.Tables[0].Rows[i]["TYPEOFCALL"].ToString(),
                    ASSIGNEDDATE = dsComplaint.Tables[0].Rows[i]["ASSIGNEDDATE"].ToString(),
                    PROBLEM = dsComplaint.Tables[0].Rows[i]["PROBLEM"].ToString(),
                    BUSINESSUNITID = dsComplaint.Tables[0].Rows[i]["BUSINESSUNITID"].ToString(),
                    PG_CD = dsComplaint.Tables[0].Rows[i]["PG_CD"].ToString(),
                    PRODUCTTYPEID = dsComplaint.Tables[0].Rows[i]["PRODUCTTYPEID"].ToString(),
                    ITM_CD = dsComplaint.Tables[0].Rows[i]["ITM_CD"].ToString(),
                    ProdImg = dsComplaint.Tables[0].Rows[i]["productimages"] as byte[],
                    WarrantyImg = dsComplaint.Tables[0].Rows[i]["warrantyimage"] as byte[],
                    PD_ID = "",
                    SD_ID = "",
                    TD_ID = "",
                    WarrantyNo = dsComplaint.Tables[0].Rows[i]["GURANTEECARDNO"].ToString(),
                    BillNo = dsComplaint.Tables[0].Rows[i]["BILLCOPYNO"].ToString(),
                    BillDate = dsComplaint.Tables[0].Rows[i]["PURCHASEDATE"].ToString(),
                    TechRemark = "",
                    Amount = "",
                    SRNoImg = dummyimg,
                    BillImg = dummyimg,
                    CallSlipImg = dummyimg,
                    Flag = "0",
                    CLOSUREID = dsComplaint.Tables[0].Rows[i]["CLOSUREID"].ToString(),
                    CLOSUREIDSTATUS = "0",
                    SOFTCLOSUREDATE = "",
                    PRODUCTSRNO = dsComplaint.Tables[0].Rows[i]["PRODUCTSNO"].ToString(),
                    ACTIVESTATUS = dsComplaint.Tables[0].Rows[i]["ACTIVESTATUS"].ToString(),
                    DEFECTIVE_QTY = dsComplaint.Tables[0].Rows[i]["DEFECTIVE_QTY"].ToString(),
                    ACTUAL_REPAIRED_QTY = "",
                    PD_NAME = dsComplaint.Tables[0].Rows[i]["Primary_def_name"].ToString(),
                    DIQ_PG_DESC = dsComplaint.Tables[0].Rows[i]["DIQ_PG_DESC"].ToString()

                };

                // A count of 0 means the code is not stored locally; for example, when a code is
                // still present as an unsynced Flag '1' row, the count is 1 and the server copy is
                // dropped.
                int checkCallCount = CheckCallDetails(dsComplaint.Tables[0].Rows[i]["COMPLAINTCODE"].ToString());
                if (checkCallCount == 0)
                {
                    Complaints.Add(addItem);
                }
            }
            insertData(Complaints, "clsOfflineComplaintList", ZalvaBex.Resources.values.clsCommon.dbpath);

            List<clsCurrentDate> CurrentDate = new List<clsCurrentDate>();
            clsCurrentDate dateItem = new clsCurrentDate();
            dateItem.currentdate = ZalvaBex.Resources.values.clsCommon.currDate;
            CurrentDate.Add(dateItem);
            try
            {
                // The table is emptied first so it keeps a single date row.
                deleteDetails("delete from clsCurrentDate");
                insertData(CurrentDate, "clsCurrentDate", ZalvaBex.Resources.values.clsCommon.dbpath);
            }
            catch (Exception)
            {
                insertData(CurrentDate, "clsCurrentDate", ZalvaBex.Resources.values.clsCommon.dbpath);
            }
            return progresscount;

        }

        /// <summary>
        /// Inserts the list in one transaction; when InsertAll reports a non-zero count, the same
        /// objects are also passed to UpdateAll. Errors are returned as the message text instead of
        /// being thrown, and insertType is not used.
        /// </summary>
        private string insertData(IEnumerable<object> data, string insertType, string path)
        {
            try
            {

                var db = new SQLiteConnection(path);

                if (db.InsertAll(data, true) != 0)
                {
                    db.UpdateAll(data, true);
                }

                return "List of data inserted or updated"; // return a string
            }
            catch (Exception ex)
            {

                return ex.Message; // return a string
            }

        }

        /// <summary>
        /// Returns the stored QR spare rows for one technician, or an empty list on any database
        /// error.
        /// </summary>
        private List<clsQRSpare> FetchQRCodeData(string TECHNICIANID)
        {
            List<clsQRSpare> QrCode = new List<clsQRSpare>();
            try
            {
                var db = new SQLiteConnection(ZalvaBex.Resources.values.clsCommon.dbpath);
                QrCode = db.Query<clsQRSpare>("select * from clsQRSpare where TECHNICIANID = ? ", new string[1] { TECHNICIANID }).ToList();
                return QrCode;
            }
            catch (Exception)
            {
                return QrCode;
            }
        }

        /// <summary>
        /// ExecuteScalar reads the first column of the first row; when the table has no rows the
        /// result is null, ToString throws, and the method returns "".
        /// </summary>
        private string fetchCurrDate()
        {
            try
            {
                var db = new SQLiteConnection(ZalvaBex.Resources.values.clsCommon.dbpath);
                string date = (db.ExecuteScalar<string>("SELECT * FROM clsCurrentDate", new object[] { })).ToString();
                return date;

            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Returns how many local complaints carry this code in any flag state, or 0 when the query
        /// fails.
        /// </summary>
        private int CheckCallDetails(string strComplaintNo)
        {
            int nooftimes = 0;
            try
            {
                var db = new SQLiteConnection(ZalvaBex.Resources.values.clsCommon.dbpath);
                nooftimes = db.ExecuteScalar<int>("SELECT Count(*) FROM clsOfflineComplaintList where COMPLAINTCODE = ?", new string[1] { strComplaintNo });
            }
            catch (Exception)
            {
                nooftimes = 0;
            }
            return nooftimes;
        }

        /// <summary>
        /// Counts pending complaints (Flag '0') for the home-screen button; a missing table counts
        /// as 0.
        /// </summary>
        private int LoadCount()
        {
            int nooftimes = 0;
            try
            {
                var db = new SQLiteConnection(ZalvaBex.Resources.values.clsCommon.dbpath);

                nooftimes = db.ExecuteScalar<int>("SELECT Count(*) FROM clsOfflineComplaintList where Flag = '0'", new object[] { });
            }
            catch (Exception)
            {
                nooftimes = 0;
            }
            return nooftimes;
        }

        /// <summary>
        /// Returns every resolved (FLAG '1') complaint at the given path, or an empty list on
        /// error.
        /// </summary>
        private List<clsOfflineComplaintList> fetchResolvedComplaint(string path, string strComplaintNo)
        {
            List<clsOfflineComplaintList> ComplaintDetails = new List<clsOfflineComplaintList>();
            try
            {
                var db = new SQLiteConnection(path);
                ComplaintDetails = db.Query<clsOfflineComplaintList>("SELECT * FROM clsOfflineComplaintList where FLAG = '1'", new string[1] { strComplaintNo }).ToList();

                return ComplaintDetails;
            }
            catch (Exception)
            {
                return ComplaintDetails;
            }
        }

        /// <summary>
        /// Returns the stored call-detail rows for one complaint code, or an empty list on error;
        /// UpdateCall sends each of them to the server.
        /// </summary>
        private List<clsTechDetails> fetchTechCompDetails(string strComplaintNo)
        {
            List<clsTechDetails> ComplaintTechDetails = new List<clsTechDetails>();
            try
            {
                var db = new SQLiteConnection(ZalvaBex.Resources.values.clsCommon.dbpath);
                ComplaintTechDetails = db.Query<clsTechDetails>("SELECT * FROM clsTechDetails where COMPLAINTCODE = ?", new string[1] { strComplaintNo }).ToList();

                return ComplaintTechDetails;
            }
            catch (Exception)
            {
                return ComplaintTechDetails;
            }
        }


        /// <summary>
        /// Inflates the logout menu; returning true makes the menu shown.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            MenuInflater inflater = MenuInflater;
            inflater.Inflate(Resource.Menu.logout, menu);
            return true;
        }

        /// <summary>
        /// The cast requires the sender to be a TextView and throws for any other view.
        /// </summary>
        public void OnTextViewClick(object sender, EventArgs args)
        {
            ((TextView)sender).ShowContextMenu();
        }

        /// <summary>
        /// Always returns true, so every item counts as handled, including ones with no case here.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            base.OnOptionsItemSelected(item);

            switch (item.ItemId)
            {

                case Resource.Id.logout:
                    AlertDialog.Builder alert = new AlertDialog.Builder(this);
                    // Logging out removes Identity.txt from the app's documents folder;
                    // File.Delete does not throw when the file is already gone.
                    string dipath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
                    string deleteFile = System.IO.Path.Combine(dipath, "Identity.txt");
                    System.IO.File.Delete(deleteFile);
                    alert.SetTitle("Success");
                    alert.SetMessage("Logged out successfully");
                    alert.SetPositiveButton("OK", (a, e) =>
                    {
                        // Closes this activity and the ones below it in the same task once the
                        // user confirms.
                        FinishAffinity();
                    });

                    alert.Create().Show();

                    break;
            }
            return true;
        }

        protected override void OnStart()
        {
            base.OnStart();
        }
        /// <summary>
        /// Reattaches the map-button handler on every resume; removing the stored delegate first
        /// keeps repeated resumes from stacking duplicate handlers.
        /// </summary>
        protected override void OnResume()
        {
            try
            {
                base.OnResume();
                locMgr = GetSystemService(Context.LocationService) as LocationManager;
                btnListOnMap = FindViewById<Button>(Resource.Id.btnListOnMap);
                btnListOnMap.Click -= listOnMapClick;
                btnListOnMap.Click += listOnMapClick = delegate
                {
                    // The network provider is preferred and asked for updates every 2000 ms or
                    // every 1 m of movement.
                    if (locMgr.AllProviders.Contains(LocationManager.NetworkProvider) && locMgr.IsProviderEnabled(LocationManager.NetworkProvider))
                    {
                        locMgr.RequestLocationUpdates(LocationManager.NetworkProvider, 2000, 1, this);
                    }
                    else
                    {
                        Android.Widget.Toast.MakeText(this, "The Network Provider does not exist or is not enabled!", ToastLength.Long).Show();

                        Criteria criteriaForLocationService = new Criteria
                        {
                            Accuracy = Accuracy.Coarse,
                            PowerRequirement = Power.Medium
                        };
                        // Otherwise the best enabled provider for coarse accuracy and medium power
                        // is used; when none exists, no updates are requested and nothing further
                        // is shown.
                        string provider = locMgr.GetBestProvider(criteriaForLocationService, true);
                        if (provider == null) return;
                        Android.Widget.Toast.MakeText(this, "Starting location updates with " + provider, ToastLength.Long).Show();
                        locMgr.RequestLocationUpdates(provider, 2000, 1, this);
                    }
                };
            }
            catch (Exception ex)
            {
                Android.Widget.Toast.MakeText(this, ex.Message, ToastLength.Short).Show();
            }

        }
        /// <summary>
        /// Stops the updates started by the map button; locMgr was assigned in the OnResume that
        /// preceded this pause.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            locMgr.RemoveUpdates(this);
        }
        protected override void OnStop()
        {
            base.OnStop();
        }


        /// <summary>
        /// Stores each fix as strings in the shared clsCommon fields, where other screens can read
        /// the latest position.
        /// </summary>
        public void OnLocationChanged(Location location)
        {
            ZalvaBex.Resources.values.clsCommon.Lat = location.Latitude.ToString();
            ZalvaBex.Resources.values.clsCommon.Long = location.Longitude.ToString();
        }

        public void OnProviderDisabled(string provider)
        {
        }

        public void OnProviderEnabled(string provider)
        {
        }

        public void OnStatusChanged(string provider, Availability status, Bundle extras)
        {
        }

        /// <summary>
        /// The spinner position indexes lstSpinnerLanguage, so the list order has to match the
        /// adapter order.
        /// </summary>
        private void spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            string language = lstSpinnerLanguage.ElementAt(e.Position).ID;
            SetLocale(language);
        }

        /// <summary>
        /// An empty code selects the "de-DE" locale; otherwise the given code is used. The locale
        /// is set as the process default and pushed into the application resources configuration.
        /// </summary>
        public void SetLocale(string language = "")
        {
            var locale = string.IsNullOrEmpty(language) ? new Locale("de-DE") : new Locale(language);
            Locale.Default = locale;
            var config = new Configuration();
            config.Locale = locale;
            Context context = Android.App.Application.Context;
            context.Resources.UpdateConfiguration(config, context.Resources.DisplayMetrics);
        }
        /// <summary>
        /// Reports whether the location permission is granted according to the permissions plugin.
        /// When it is not, the user sees a toast and the app settings screen and false is returned;
        /// an exception from the plugin is swallowed and true is returned.
        /// </summary>
        public async Task<bool> CheckPermissions(Permission permission)
        {
            var status = ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessFineLocation);
            var status1 = ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessCoarseLocation);
            try
            {
                var result = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                if (result != PermissionStatus.Granted)
                {
                    Android.Widget.Toast.MakeText(this, "Location Permission is required", ToastLength.Long).Show();
                    CrossPermissions.Current.OpenAppSettings();
                    return false;
                }
            }
            catch (Exception)
            {
            }
            return true;

        }
    }

}
