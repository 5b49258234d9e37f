/*
 * General settings tab that edits stored key/value parameters, refreshes login credentials and
 * exports a copy of the local database. Two address fields load their values from the parameter
 * table and write edits back through one debounced saver, and they are locked once a user id is
 * set. The credentials button asks for a password in a dialog, then ValidarLogin checks it through
 * the sync repository and stores the returned token, id and roles on the app instance. The export
 * button depends on _readWritePermission, which GetPermission sets when the view is created and
 * OnRequestPermissionsResult updates after a runtime request.
 */
using System;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using JalleTro.Droid;
using JalleTro.Droid.Extensions;
using JalleTro.Library.Repositories;
using V7 = Android.Support.V7.App;

namespace JalleTro.Droid.Fragments
{
    public class ConfigGeneralFragment : TabFragment
    {
        SyncRepository syncRepository = new SyncRepository();
        /// <summary>
        /// Starts as denied; only GetPermission and the permission callback change it, and the
        /// export click reads it before doing anything.
        /// </summary>
        private Permission _readWritePermission = Permission.Denied;
        private readonly string[] ReadWriteExternalStoragePermission =
        {
            Android.Manifest.Permission.ReadExternalStorage,
            Android.Manifest.Permission.WriteExternalStorage
        };
        /// <summary>
        /// Matched in OnRequestPermissionsResult to pick out the answer to the storage request.
        /// </summary>
        private const int PermissionRequestCode = 0;
        ProgressBar loadingBar;
        public Button btnAtualizarCredenciais;
        public LinearLayout layout;

        public override string TabName => "Gerais";

        public override int Position => 1;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.config_general, container, false);
            layout = view.FindViewById<LinearLayout>(Resource.Id.layout);

            // The saver takes the parameter key from the field's Tag, so every field must have its
            // Tag set before its text changes; 300 is the delay argument given to Debounce.
            Action<EditText> saveText = ActionExtensions.Debounce<EditText>((edit) =>
            {
                using (var unit = new Library.Repositories.UnitOfWork())
                {
                    var key = (string)edit.Tag;
                    var parameter = unit.ParameterRepo.GetById(x => x.Key == key);
                    // A key not yet stored gets a new row, so the first save of a field inserts
                    // and later saves update that row.
                    if (parameter == null)
                    {
                        parameter = new Library.Entities.Parameter
                        {
                            Key = key
                        };
                        unit.ParameterRepo.Add(parameter);
                    }

                    parameter.Value = edit.Text;

                    unit.SaveChanges();
                }
            }, 300);

            var edtServerURL = view.FindViewById<EditText>(Resource.Id.edtServerURL);
            edtServerURL.Tag = "SERVERURL";
            edtServerURL.TextChanged += (sender, e) => { saveText((EditText)sender); };
            // Setting Text after the handler is attached raises TextChanged, so the loaded value
            // also passes through the saver, which is why the Tag is assigned first.
            edtServerURL.Text = GetParameterValue("SERVERURL");

            var edtInterestURL = view.FindViewById<EditText>(Resource.Id.edtInterestURL);
            edtInterestURL.Tag = "INTRESTURL";
            edtInterestURL.TextChanged += (sender, e) => { saveText((EditText)sender); };
            edtInterestURL.Text = GetParameterValue("INTRESTURL");

            // UsuarioId becomes nonzero after a successful ValidarLogin; while it is nonzero, both
            // address fields are read-only.
            if (App.Instance.UsuarioId != 0)
            {
                edtServerURL.Enabled = false;
                edtInterestURL.Enabled = false;
            }

            btnAtualizarCredenciais = view.FindViewById<Button>(Resource.Id.btnAtualizarCredenciais);
            loadingBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);

            btnAtualizarCredenciais.Click += (e, a) =>
            {
                var builder = new V7.AlertDialog.Builder(Context);
                builder.SetTitle("Login!");
                builder.SetMessage("Digite a sua senha.\nLogin:" + App.Instance.UltimoLogin);
                var txt = new EditText(Context) { TransformationMethod = Android.Text.Method.PasswordTransformationMethod.Instance };
                LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent); //Controls the height and width
                txt.LayoutParameters = layoutParams;
                // OK shows the spinner and disables the button before the asynchronous check, so a
                // second check cannot start while one is running.
                builder.SetPositiveButton(Resource.String.dialog_ok, (s, f) =>
                {
                    loadingBar.Visibility = ViewStates.Visible;
                    btnAtualizarCredenciais.Enabled = false;
                    ValidarLogin(txt.Text);
                });
                builder.SetView(txt);
                builder.Show();
            };
            // While UsuarioId is zero there are no stored credentials to refresh, so the button is
            // hidden.
            if (App.Instance.UsuarioId == 0)
            {
                btnAtualizarCredenciais.Visibility = ViewStates.Gone;
            }

            var btnDumpBase = view.FindViewById<Button>(Resource.Id.btnDumpBase);
            btnDumpBase.Click += (e, a) =>
            {
                btnDumpBase.Enabled = false;
                // Without the grant, the click only requests it and returns; the user has to tap
                // again after granting, because the callback only records the answer.
                if (_readWritePermission == Permission.Denied)
                {
                    RequestPermissions(ReadWriteExternalStoragePermission, PermissionRequestCode);
                    btnDumpBase.Enabled = true;
                    return;
                }
                var exportDir = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, Android.OS.Environment.DirectoryDownloads);
                var path = Path.Combine(exportDir, "AuditoriaConcorrente_" + DateTime.Now.ToString("dd-MM-yyyy_HH-mm") + ".db");
                // The live database is read from the app's Personal folder, and the copy in
                // Downloads is what gets shared.
                var pathToDb = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

                var pathToDbOriginal = Path.Combine(pathToDb, "AuditoriaConcorrente.db");
                // The name is stamped to the minute in day-month-year_hour-minute form, so a
                // second export within the same minute skips the copy and shares the earlier file.
                if(!File.Exists(path))
                    File.Copy(pathToDbOriginal, path);
                var fileDb = new Java.IO.File(path);
                // The authority is the package name plus ".provider"; it must match a FileProvider
                // declared for the app whose paths cover the Downloads folder, or GetUriForFile
                // throws.
                var uri = FileProvider.GetUriForFile(Context, Android.App.Application.Context.PackageName + ".provider", fileDb);

                var intent = new Android.Content.Intent(Intent.ActionSend);
                intent.SetType("application/x-sqlite3");
                // The receiving app may read the content URI only with this grant.
                intent.SetFlags(ActivityFlags.GrantReadUriPermission);
                intent.PutExtra(Intent.ExtraStream, uri);
                intent.PutExtra(Intent.ExtraText, "Dump Auditoria Concorrente");
                intent.PutExtra(Intent.ExtraSubject, "Dump da Base Auditoria Concorrente");
                var chooser = Intent.CreateChooser(intent, "Dump Auditoria Concorrente");
                chooser.SetFlags(ActivityFlags.ClearTop);
                chooser.SetFlags(ActivityFlags.NewTask);
                Context.StartActivity(chooser);
                btnDumpBase.Enabled = true;
            };
            GetPermission();

            return view;
        }

        /// <summary>
        /// On failure the server's message is shown and the button is re-enabled; on success the
        /// token, ids and roles go onto App.Instance, the password is stored only as its GerarHash
        /// value, and the button stays disabled. The spinner is hidden in both cases. Because this
        /// method is async void, callers cannot await it.
        /// </summary>
        public async void ValidarLogin(string password)
        {
            var result = await syncRepository.ValidateLogin(App.Instance.UltimoLogin, password, App.Instance.GetUuid(Context));
            if (!result.Authorized)
            {
                Snackbar.Make(layout, result.ErrorMessage, Snackbar.LengthLong).Show();
                btnAtualizarCredenciais.Enabled = true;
            }
            else
            {
                App.Instance.Token = result.Token;
                App.Instance.UsuarioId = result.Id;
                App.Instance.UltimaSenha = JalleTro.Droid._Util.SecurityHelper.GerarHash(password);
                App.Instance.UltimoUsuarioId = result.Id;
                App.Instance.UltimoToken = result.Token;
                App.Instance.Roles = result.Roles;
                Snackbar.Make(layout, "Credenciais Atualizadas!", Snackbar.LengthLong).Show();
            }
            loadingBar.Visibility = ViewStates.Gone;
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // An empty result array carries no answer, so the stored state is left unchanged.
            if (!permissions.Any())
            {
                return;
            }
            switch (requestCode)
            {
                case PermissionRequestCode:
                    // Only grantResults[0] is recorded, which is the answer for
                    // ReadExternalStorage given the order of the request array.
                    _readWritePermission = grantResults[0];
                    break;
            }
        }

        private string GetParameterValue(string tag)
        {
            using (var unit = new Library.Repositories.UnitOfWork())
            {
                var parameter = unit.ParameterRepo.GetById(x => x.Key == tag);
                // A missing key gives an empty string, so fields with no stored value show blank.
                return parameter?.Value ?? "";
            }
        }

        private void GetPermission()
        {
            // Before API 23 (M), storage permissions are granted at install. Otherwise both must
            // already be granted; if not, the field keeps its value and the runtime request is
            // left to the export click.
            if (Build.VERSION.SdkInt < BuildVersionCodes.M || (Context.CheckSelfPermission(Android.Manifest.Permission.ReadExternalStorage) == Permission.Granted
            && Context.CheckSelfPermission(Android.Manifest.Permission.WriteExternalStorage) == Permission.Granted))
            {
                _readWritePermission = Permission.Granted;
                return;
            }
        }
    }
}
