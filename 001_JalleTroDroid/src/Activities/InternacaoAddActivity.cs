/*
 * Form for entering a new internação (hospital admission) and returning its id to the calling
 * screen. OnCreate wires the inputs. The operator spinner fills from the repository after a short
 * delay. Two search fields copy the chosen beneficiary and provider into text boxes. The save menu
 * item validates every field, then on a worker task reuses or creates the beneficiary, looks up
 * the provider and stores an open internação. Back press and operator selection use a confirmation
 * dialog and a stored parameter, respectively.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using JalleTro.Droid.ViewModels;
using JalleTro.Droid.Widget;
using JalleTro.Library.Entities;
using JalleTro.Library.Enum;
using JalleTro.Library.Repositories;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace JalleTro.Droid.Activities
{
    /// <summary>
    /// Rotation and screen-size changes are handled in place rather than recreating the activity,
    /// so typed values and the loaded operator adapter survive them.
    /// </summary>
    [Activity(WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden,
    ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class InternacaoAddActivity : BaseActivity
    {
        /// <summary>
        /// Shared for the lifetime of the screen by the operator load and the parameter lookup; the
        /// save creates and disposes its own unit of work.
        /// </summary>
        UnitOfWork _unitOfWork = new UnitOfWork();
        RelativeLayout _layout;
        ProgressBar _progressBar;
        EditText _textNumeroGuia;
        EditText _textSenha;
        DateEditText _textDataInternacao;
        Spinner _spinnerOperadoras;
        /// <summary>
        /// Assigned only when the delayed operator load finishes; the save later reads the chosen
        /// operator from it by spinner position.
        /// </summary>
        ArrayAdapter<Operadora> _adapterOperadora;
        EditText _textCarteiraBeneficiario;
        EditText _textNomeBeneficiario;
        EditText _textNomePrestador;
        EditText _textCodigoPrestador;

        internal override int LayoutId
        {
            get
            {
                return Resource.Layout.activity_internacao_add;
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _layout = FindViewById<RelativeLayout>(Resource.Id.layout);
            _progressBar = FindViewById<ProgressBar>(Resource.Id.progress_bar);

            _textNumeroGuia = FindViewById<EditText>(Resource.Id.text_numero_guia);
            _textSenha = FindViewById<EditText>(Resource.Id.text_senha);


            _textDataInternacao = FindViewById<DateEditText>(Resource.Id.text_data_internacao);
            _textDataInternacao.FragmentManager = SupportFragmentManager;

            _textCarteiraBeneficiario = FindViewById<EditText>(Resource.Id.text_carteira_beneficiario);
            _textNomeBeneficiario = FindViewById<EditText>(Resource.Id.text_nome_beneficiario);

            _spinnerOperadoras = FindViewById<Spinner>(Resource.Id.spinner_operadora);
            // The query runs in a callback posted 100 ms later, so OnCreate returns first; the
            // spinner stays empty until the adapter is attached at the end of the callback.
            _spinnerOperadoras.PostDelayed(async () =>
            {
                var operadoras = await _unitOfWork.OperadoraRepo.GetAsync(null, null);
                _adapterOperadora = new ArrayAdapter<Operadora>(this, Android.Resource.Layout.SimpleSpinnerItem, operadoras);
                _adapterOperadora.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

                _spinnerOperadoras.Adapter = _adapterOperadora;
            }, 100);

            // Fires on each selection and re-reads the sync parameter every time.
            _spinnerOperadoras.ItemSelected += OnOperadoraSelected;

            _textNomePrestador = FindViewById<EditText>(Resource.Id.text_nome_prestador);
            _textCodigoPrestador = FindViewById<EditText>(Resource.Id.text_codigo_prestador);

            var searchBeneficiario = FindViewById<SearchField>(Resource.Id.search_beneficiario);
            // Matches a beneficiary when the card number contains the text or the name starts with
            // it, case-insensitively. For example, "ana" matches the name "Ana Lima" and any card
            // containing "ana". Results are ordered by card number and capped at 20, with the name
            // in ValueId and the card number in Value.
            searchBeneficiario.GetData = (UnitOfWork unitOfWork, string text) =>
            {
                var itens = unitOfWork.BeneficiarioRepo.Get(x => x.NumeroCarteira.Contains(text) || x.Nome.ToLower().StartsWith(text.ToLower()), q => q.OrderBy(x => x.NumeroCarteira))
                .Select(x => new SelectViewModel { ValueId = x.Nome, Value = x.NumeroCarteira })
                .Take(20).ToArray();

                return itens;
            };
            // Mirrors the mapping above: Value goes to the card field and ValueId to the name
            // field.
            searchBeneficiario.SelectItem = (SelectViewModel item) =>
            {
                _textCarteiraBeneficiario.Text = item.Value;
                _textNomeBeneficiario.Text = item.ValueId;
            };

            var searchPrestador = FindViewById<SearchField>(Resource.Id.search_prestador);
            // Case-insensitive substring match on RazaoSocial, ordered by it, with no cap; ValueId
            // carries the provider Id that the save looks up.
            searchPrestador.GetData = (UnitOfWork unitOfWork, string text) =>
            {
                var itens = unitOfWork.PrestadorRepo.Get(x => x.RazaoSocial.ToLower().Contains(text.ToLower()), q => q.OrderBy(x => x.RazaoSocial))
                .Select(x => new SelectViewModel { ValueId = x.Id, Value = x.RazaoSocial })
                .ToArray();

                return itens;
            };
            // The name field is for display; the code field is what validation checks and what the
            // save queries by.
            searchPrestador.SelectItem = (SelectViewModel item) =>
            {
                _textNomePrestador.Text = item.Value;
                _textCodigoPrestador.Text = item.ValueId;
            };
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.menu_internacao_add, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Only the save item is consumed; anything else goes to the base handler.
            if (item.ItemId == Resource.Id.action_save)
            {
                SaveInternacao();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            // The base back behaviour is passed as the action to run if the user confirms, so
            // answering "no" keeps the screen open.
            FinishActivity(base.OnBackPressed);
        }

        /// <summary>
        /// Every check runs before returning, so all missing fields show their errors at once
        /// instead of one per tap.
        /// </summary>
        void SaveInternacao()
        {
            // True when at least one field failed; any failure stops the save.
            var invalid = false;

            if (string.IsNullOrWhiteSpace(_textNumeroGuia.Text))
            {
                _textNumeroGuia.Error = "Número da guia deve ser informado";
                invalid = true;
            }

            if (!_textDataInternacao.SelectedDate.HasValue)
            {
                _textDataInternacao.Error = $"{Resources.GetString(Resource.String.label_data_internacao)} deve ser informado";
                invalid = true;
            }

            // An empty operator selection blocks the save without setting any error text.
            if (_spinnerOperadoras.SelectedItem == null)
            {
                invalid = true;
            }

            if (string.IsNullOrWhiteSpace(_textCarteiraBeneficiario.Text))
            {
                _textCarteiraBeneficiario.Error = "Número da carteira deve ser informado";
                invalid = true;
            }

            if (string.IsNullOrWhiteSpace(_textNomeBeneficiario.Text))
            {
                _textNomeBeneficiario.Error = "Nome do beneficiário deve ser informado";
                invalid = true;
            }

            // A provider counts as chosen only when its code field is filled, and that field is
            // set by the search selection; the error is shown on the name field instead.
            if (string.IsNullOrWhiteSpace(_textCodigoPrestador.Text))
            {
                _textNomePrestador.Error = "Prestador deve ser selecionado";
                invalid = true;
            }

            if (invalid) return;

            // Touch is blocked while saving and is only restored on the failure path, because
            // success finishes the activity.
            _progressBar.Visibility = ViewStates.Visible;
            Window.SetFlags(WindowManagerFlags.NotTouchable, WindowManagerFlags.NotTouchable);
            Task.Run(() =>
            {
                using (var unitOfWork = new UnitOfWork())
                {
                    // An existing beneficiary is reused by card number; otherwise a new one is
                    // built from the typed name and card and added. It is then stored by the same
                    // SaveChanges as the internação.
                    var beneficiario = unitOfWork.BeneficiarioRepo.GetById(x => x.NumeroCarteira == _textCarteiraBeneficiario.Text);
                    if (beneficiario == null)
                    {
                        beneficiario = new Beneficiario { Nome = _textNomeBeneficiario.Text, NumeroCarteira = _textCarteiraBeneficiario.Text };
                        unitOfWork.BeneficiarioRepo.Add(beneficiario);
                    }

                    // FirstOrDefault yields the single provider whose Id equals the code field, if
                    // one exists.
                    var prestador = unitOfWork.PrestadorRepo.Get(x => x.Id == _textCodigoPrestador.Text, null).FirstOrDefault();
                    // The operator is taken by position from the adapter, and only its ANS number
                    // is stored.
                    var operadora = _adapterOperadora.GetItem(_spinnerOperadoras.SelectedItemPosition);

                    var internacao = new Internacao
                    {
                        NumeroGuia = _textNumeroGuia.Text,
                        DataInternacao = _textDataInternacao.SelectedDate.Value,
                        OperadoraRegistroANS = operadora.NumeroAns,
                        Prestador = prestador,
                        Beneficiario = beneficiario,
                        UsuarioId = App.Instance.UsuarioId,
                        Status = (int)InternacaoStatus.EmAberto
                    };

                    // The password is optional and is set only when non-blank.
                    if (!string.IsNullOrWhiteSpace(_textSenha.Text))
                    {
                        internacao.Senha = _textSenha.Text;
                    }

                    unitOfWork.InternacaoRepo.Add(internacao);
                    unitOfWork.SaveChanges();

                    // The id is read after SaveChanges and becomes the task result used by the
                    // continuation.
                    return internacao.InternacaoId;
                }
            }).ContinueWith(t =>
            {
                // On success, the new id goes back to the caller as the "InternacaoId" extra with
                // Result.Ok.
                if (t.Exception == null)
                {
                    var it = new Android.Content.Intent();
                    it.PutExtra("InternacaoId", t.Result);
                    SetResult(Result.Ok, it);
                    Finish();
                }
                else
                {
                    // Task failures arrive wrapped in an AggregateException, so the inner message
                    // is preferred when present.
                    var mensagem = t.Exception.InnerException != null
                        ? t.Exception.InnerException.Message : t.Exception.Message;

                    // View changes are made on the UI thread: hide progress, re-enable touch, and
                    // show a snackbar that stays until its close action is tapped.
                    RunOnUiThread(() =>
                    {
                        _progressBar.Visibility = ViewStates.Gone;
                        Window.ClearFlags(WindowManagerFlags.NotTouchable);
                        Snackbar.Make(_layout, $"Ocorreu um erro tentar salvar a internação. {mensagem}", Snackbar.LengthIndefinite).SetAction(Resource.String.label_fechar, a => { }).Show();
                    });
                }
            });
        }

        /// <summary>
        /// The finish action runs only from the positive button; the negative button just dismisses
        /// the dialog.
        /// </summary>
        void FinishActivity(Action finishMethod)
        {
            new Android.Support.V7.App.AlertDialog.Builder(this)
                .SetTitle("Nova Internação")
                .SetMessage("Deseja realmente sair da tela e descartar a nova internação?")
                .SetNegativeButton(Resource.String.label_nao, (a, e) => { })
                .SetPositiveButton(Resource.String.label_sim, (s, e) => finishMethod())
                .Create().Show();
        }

        private void OnOperadoraSelected(object s, AdapterView.ItemSelectedEventArgs e)
        {
            // When the "app.beneficiario.sync.enable" parameter is missing or its value is null,
            // this defaults to "false", which leaves the beneficiary fields focusable for manual
            // typing. When it is "true", the fields cannot take focus, so their values come from
            // the search selection.
            var manualBeneficiarios = !bool.Parse(_unitOfWork.ParameterRepo.GetById(p => p.Key == "app.beneficiario.sync.enable")?.Value ?? "false");
            _textCarteiraBeneficiario.Focusable = manualBeneficiarios;
            _textNomeBeneficiario.Focusable = manualBeneficiarios;
        }
    }
}
