/*
 * Checks the login form, then picks one of two paths by the connectivity flag: offline it compares
 * the input with the last-login values App keeps, online it asks the server through
 * SyncRepository.ValidateLogin. Either success fills App's session, opens MainActivity and closes
 * this screen; only an online success also renews the last-login values that the offline path
 * relies on. A NetworkReceiver registered in OnResume and unregistered in OnPause keeps _conectado
 * current.
 */
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using JalleTro.Droid.Receivers;
using JalleTro.Library.Enum;
using JalleTro.Library.Repositories;

namespace JalleTro.Droid.Activities
{
    /// <summary>
    /// The app's start: asks for user, password and insurer server, and opens the main screen
    /// once the server accepts the login. With no network, the last user to log in gets in again with
    /// the same password and the token kept then. The server settings are reachable from here,
    /// since nobody can log in before the server address is known.
    /// </summary>
    [Activity(Label = "Auditoria Concorrente", MainLauncher = true, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden,
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class LoginActivity : BaseActivity
    {
        private LinearLayout _layout;
        private EditText _textUsuario;
        private EditText _textSenha;
        private Spinner _spinnerOperadora;
        private Button _btnEntrar;
        private ProgressBar _progressBar;
        private NetworkReceiver _networkReceiver;
        /// <summary>
        /// False until the network receiver reports a connection, so a login tried before any
        /// report takes the offline path.
        /// </summary>
        private bool _conectado;

        internal override int LayoutId
        {
            get
            {
                return Resource.Layout.activity_login;
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _layout = FindViewById<LinearLayout>(Resource.Id.layout);
            _textUsuario = FindViewById<EditText>(Resource.Id.text_usuario);
            // The field starts with the user of the last login, which is the only user the offline
            // path accepts.
            _textUsuario.Text = App.Instance.UltimoLogin;
            _textSenha = FindViewById<EditText>(Resource.Id.text_senha);
            _progressBar = FindViewById<ProgressBar>(Resource.Id.progress_bar);

            // "Nenhuma", the first label, leaves the SERVERURL setting in force.
            _spinnerOperadora = FindViewById<Spinner>(Resource.Id.spinner_operadora);
            var adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, ServidorURL.ProdOperadorasLabel);
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            _spinnerOperadora.Adapter = adapter;
            // The spinner shows the stored server; a URL missing from ProdOperadoras gives -1,
            // which falls back to index 0.
            var servidorIndex = ServidorURL.ProdOperadoras.FindIndex(x => x.Value == App.Instance.ServidorURL);
            _spinnerOperadora.SetSelection(servidorIndex < 0 ? 0 : servidorIndex);

            _btnEntrar = FindViewById<Button>(Resource.Id.btn_entrar);
            _btnEntrar.Click += (sender, e) => Entrar();

            FindViewById<Button>(Resource.Id.btn_configuracoes).Click += (sender, e) => StartActivity(typeof(ConfigActivity));
        }

        protected override void OnResume()
        {
            base.OnResume();
            // A new receiver is made on every resume and paired with the unregistration in
            // OnPause.
            _networkReceiver = new NetworkReceiver(conectado => _conectado = conectado);
            RegisterReceiver(_networkReceiver, new IntentFilter(ConnectivityManager.ConnectivityAction));
        }

        protected override void OnPause()
        {
            UnregisterReceiver(_networkReceiver);
            base.OnPause();
        }

        private async void Entrar()
        {
            var usuario = _textUsuario.Text;
            var senha = _textSenha.Text;
            // A user made only of spaces is rejected, while the password is only checked for being
            // empty.
            if (string.IsNullOrWhiteSpace(usuario))
            {
                _textUsuario.Error = "Usuário deve ser informado";
                return;
            }
            if (string.IsNullOrEmpty(senha))
            {
                _textSenha.Error = "Senha deve ser informada";
                return;
            }

            if (!_conectado)
            {
                // Offline, both the user name and the hash of the typed password must match the
                // values kept from the last online login.
                if (usuario != App.Instance.UltimoLogin || JalleTro.Droid._Util.SecurityHelper.GerarHash(senha) != App.Instance.UltimaSenha)
                {
                    Snackbar.Make(_layout, "Sem conexão: entre com o usuário e a senha do último login", Snackbar.LengthLong).Show();
                    return;
                }
                // The token and user id kept from that login are reused as the current session.
                App.Instance.Token = App.Instance.UltimoToken;
                App.Instance.UsuarioId = App.Instance.UltimoUsuarioId;
                StartActivity(typeof(MainActivity));
                Finish();
                return;
            }

            // The chosen server is stored before the request; App's setter also updates
            // ServidorOperadora and ServidorAmbiente from it.
            App.Instance.ServidorURL = ServidorURL.ProdOperadoras[_spinnerOperadora.SelectedItemPosition].Value;

            _progressBar.Visibility = ViewStates.Visible;
            // The button stays disabled while the request is awaited, so it cannot be pressed
            // again until a result arrives.
            _btnEntrar.Enabled = false;
            var result = await new SyncRepository().ValidateLogin(usuario, senha, App.Instance.GetUuid(this));
            _progressBar.Visibility = ViewStates.Gone;
            _btnEntrar.Enabled = true;

            if (!result.Authorized)
            {
                Snackbar.Make(_layout, result.ErrorMessage, Snackbar.LengthLong).Show();
                return;
            }

            // The session and the last-login values are filled from the result, with the password
            // kept only as its hash.
            App.Instance.Token = result.Token;
            App.Instance.UsuarioId = result.Id;
            App.Instance.UltimaSenha = JalleTro.Droid._Util.SecurityHelper.GerarHash(senha);
            App.Instance.UltimoUsuarioId = result.Id;
            App.Instance.UltimoToken = result.Token;
            App.Instance.Roles = result.Roles;
            App.Instance.UltimoLogin = usuario;

            StartActivity(typeof(MainActivity));
            Finish();
        }
    }
}
