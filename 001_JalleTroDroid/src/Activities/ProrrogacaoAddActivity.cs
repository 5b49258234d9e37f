/*
 * Creates an extension request for the stay named by the "InternacaoId" extra. OnCreate binds the
 * fields and fills two spinners after a short delay: one from the InternacaoProrrogacaoStatus enum
 * and one from the "TIPO_ACOMODACAO" table values. It also connects a provider search that fills
 * the provider name and code boxes. SaveProrrogacao validates the input, then builds and saves the
 * InternacaoProrrogacao on a worker task with its own unit of work. It returns the new id to the
 * caller in the result intent. Back asks before discarding.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using JalleTro.Droid.Widget;
using JalleTro.Library.Entities;
using JalleTro.Library.Repositories;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using JalleTro.Library.Enum;
using JalleTro.Library.Data;
using JalleTro.Droid.ViewModels;

namespace JalleTro.Droid.Activities
{
    /// <summary>
    /// Rotation and screen-size changes keep this instance, so the spinner adapters and typed
    /// values are not rebuilt.
    /// </summary>
    [Activity(ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden)]
    public class ProrrogacaoAddActivity : BaseActivity
    {
        internal override int LayoutId => Resource.Layout.ProrrogacaoAdd;

        /// <summary>
        /// Used for reads on the UI thread; the save opens and disposes its own unit of work.
        /// </summary>
        private UnitOfWork _unitOfWork = new UnitOfWork();
        private Library.Entities.Internacao _internacao;
        private RelativeLayout _layout;
        private ProgressBar _progressBar;
        private EditText _textNumeroGuia;
        private DateEditText _textDataSolicitacao;
        private Spinner _spinnerStatusAutorizacao;
        private ArrayAdapter<InternacaoProrrogacaoStatus> _adapterStatusAutorizacao;
        private EditText _textQtdeDiariasAdicionaisSolicitadas;
        private Spinner _spinnerTipoAcomodacao;
        private ArrayAdapter<TabelaValor> _adapterTipoAcomodacao;
        private EditText _textIndicacaoClinica;
        private EditText _textNomePrestador;
        private EditText _textCodigoPrestador;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Falls back to 0 when the intent has no such extra.
            var internacaoId = Intent.GetIntExtra("InternacaoId", 0);
            _internacao = _unitOfWork.InternacaoRepo.GetById(x => x.InternacaoId == internacaoId);
            _layout = FindViewById<RelativeLayout>(Resource.Id.content_layout);
            _progressBar = FindViewById<ProgressBar>(Resource.Id.progress_bar);
            _textNumeroGuia = FindViewById<EditText>(Resource.Id.prorrogacaoadd_textNumeroGuia);
            _textDataSolicitacao = FindViewById<DateEditText>(Resource.Id.prorrogacaoadd_textDataSolicitacao);
            _textDataSolicitacao.FragmentManager = SupportFragmentManager;
            _spinnerStatusAutorizacao = FindViewById<Spinner>(Resource.Id.prorrogacaoadd_spinnerStatusAutorizacao);
            // Runs on the spinner's message queue 100 ms later. Until then the spinner has no
            // adapter and no selected item, and the status check in SaveProrrogacao treats that as
            // an error.
            _spinnerStatusAutorizacao.PostDelayed(() =>
            {
                // Every enum value, in declaration order, becomes a spinner entry, and the adapter
                // shows each by its ToString name.
                var status = new List<InternacaoProrrogacaoStatus>(Enum.GetValues(typeof(InternacaoProrrogacaoStatus)).Cast<InternacaoProrrogacaoStatus>());
                _adapterStatusAutorizacao = new ArrayAdapter<InternacaoProrrogacaoStatus>(this, Android.Resource.Layout.SimpleSpinnerItem, status);
                _adapterStatusAutorizacao.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                _spinnerStatusAutorizacao.Adapter = _adapterStatusAutorizacao;
            }, 100);

            _textQtdeDiariasAdicionaisSolicitadas = FindViewById<EditText>(Resource.Id.prorrogacaoadd_textQtdeDiariasAdicionaisSolicitadas);
            _spinnerTipoAcomodacao = FindViewById<Spinner>(Resource.Id.prorrogacaoadd_spinnerTipoAcomodacao);
            _spinnerTipoAcomodacao.PostDelayed(() =>
            {
                // The items come from the Valores of the first table whose NomeReferencia is
                // "TIPO_ACOMODACAO".
                var tabelaTipoAcomodacao = _unitOfWork.TabelaRepo.Get(x => x.NomeReferencia == "TIPO_ACOMODACAO").FirstOrDefault();
                _adapterTipoAcomodacao = new ArrayAdapter<TabelaValor>(this, Android.Resource.Layout.SimpleSpinnerItem, tabelaTipoAcomodacao.Valores);
                _adapterTipoAcomodacao.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                _spinnerTipoAcomodacao.Adapter = _adapterTipoAcomodacao;
            }, 100);

            _textIndicacaoClinica = FindViewById<EditText>(Resource.Id.prorrogacaoadd_textIndicacaoClinica);
            _textNomePrestador = FindViewById<EditText>(Resource.Id.prorrogacaoadd_textNomePrestador);
            _textCodigoPrestador = FindViewById<EditText>(Resource.Id.prorrogacaoadd_textCodigoPrestador);

            var buscaPorPrestador = FindViewById<SearchField>(Resource.Id.prorrogacaoadd_textBuscaSaudePrestador);
            // Matching ignores case by lowering both sides, so "hosp" finds a RazaoSocial
            // containing "Hospital". Results are sorted by RazaoSocial and carry the provider Id
            // as ValueId.
            buscaPorPrestador.GetData = (unitOfWork, text) => unitOfWork.PrestadorRepo.Get(x => x.RazaoSocial.ToLower().Contains(text.ToLower()), q => q.OrderBy(x => x.RazaoSocial)).Select(x => new SelectViewModel { ValueId = x.Id, Value = x.RazaoSocial }).ToArray();
            buscaPorPrestador.SelectItem = (SelectViewModel item) =>
            {
                _textNomePrestador.Text = item.Value;
                // The code box is what validation checks and what the save uses to look up the
                // provider.
                _textCodigoPrestador.Text = item.ValueId;
            };

        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
                MenuInflater.Inflate(Resource.Menu.prorrogacaoCreateMenu, menu);
                return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.action_save)
            {
                SaveProrrogacao();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            // base.OnBackPressed runs only after the user confirms in the dialog.
            FinishActivity(() => base.OnBackPressed());
        }

        protected override void OnDestroy()
        {
            _unitOfWork.Dispose();
            base.OnDestroy();
        }

        private void SaveProrrogacao()
        {
            // All checks run before returning, so each empty field is marked at once.
            bool erros = false;

            if (string.IsNullOrWhiteSpace(_textNumeroGuia.Text))
            {
                _textNumeroGuia.Error = "Número da guia deve ser informada";
                erros = true;
            }

            if (!_textDataSolicitacao.SelectedDate.HasValue)
            {
                _textDataSolicitacao.Error = $"{Resources.GetString(Resource.String.tiss_data_solicitacao)} deve ser informada";
                erros = true;
            }

            // An empty status blocks the save without showing any message.
            if (_spinnerStatusAutorizacao.SelectedItem == null)
            {
                erros = true;
            }
            // The test is on the code box, which only the search fills, but the error is shown on
            // the name box.
            if (string.IsNullOrWhiteSpace(_textCodigoPrestador.Text))
            {
                _textNomePrestador.Error = "Prestador deve ser selecionado";
                erros = true;
            }

            if (erros)
                return;

            // Progress shows and touches are blocked until the save ends. Only the failure path
            // clears them, since success closes the screen.
            _progressBar.Visibility = ViewStates.Visible;
            Window.SetFlags(WindowManagerFlags.NotTouchable, WindowManagerFlags.NotTouchable);

            Task.Run(() =>
            {
                // The using block disposes this unit of work even when building or saving throws.
                using (var unitOfWork = new UnitOfWork())
                {   
                    // Null when no provider has that Id.
                    var prestador = unitOfWork.PrestadorRepo.Get(x => x.Id == _textCodigoPrestador.Text).FirstOrDefault();
                    // Each spinner's choice is read back from its adapter by the selected
                    // position.
                    var status = _adapterStatusAutorizacao.GetItem(_spinnerStatusAutorizacao.SelectedItemPosition);
                    var tipoAcomodacao = _adapterTipoAcomodacao.GetItem(_spinnerTipoAcomodacao.SelectedItemPosition);

                    // An empty quantity gives 0; otherwise int.Parse runs, so "3" gives 3, while
                    // "3a" or a lone space throws a FormatException that ends in the error
                    // snackbar. The accommodation Valor is parsed the same way, so "2" gives 2,
                    // and Status stores the enum member's name.
                    var newProrrogacao = new InternacaoProrrogacao()
                    {
                        QuantidadeDiariasAutorizadas = string.IsNullOrEmpty(_textQtdeDiariasAdicionaisSolicitadas.Text) ? 0 : int.Parse(_textQtdeDiariasAdicionaisSolicitadas.Text),
                        TipoAcomodacaoAutorizada = string.IsNullOrEmpty(tipoAcomodacao.Valor) ? 0 : int.Parse(tipoAcomodacao.Valor),
                        NumeroGuia = _textNumeroGuia.Text,
                        DataSolicitacao = _textDataSolicitacao.SelectedDate.Value,
                        Prestador = prestador,
                        IndicacaoClinica = _textIndicacaoClinica.Text,
                        Status = status.ToString(),
                        InternacaoId = _internacao.InternacaoId
                    };

                    unitOfWork.InternacaoProrrogacaoRepository.Add(newProrrogacao);
                    unitOfWork.SaveChanges();

                    // Read after SaveChanges and passed to the continuation as t.Result.
                    return newProrrogacao.InternacaoProrrogacaoId;
                }
            }).ContinueWith(t =>
            {
                if (t.Exception == null)
                {
                    var resultIntent = new Intent();
                    // Uses the same extra key that ProrrogacaoProcedimentosAddActivity reads to
                    // find its extension.
                    resultIntent.PutExtra("InternacaoProrrogacaoId", t.Result);
                    SetResult(Result.Ok, resultIntent);
                    Finish();
                }
                else
                {
                    // Prefers the message of the exception thrown inside the task over that of the
                    // AggregateException that wraps it.
                    string mensagem = t.Exception.InnerException?.Message ?? t.Exception.Message;
                    RunOnUiThread(() =>
                    {
                        _progressBar.Visibility = ViewStates.Gone;
                        Window.ClearFlags(WindowManagerFlags.NotTouchable);
                        Snackbar.Make(_layout, $"Ocorreu um erro tentar salvar a prorrogação. {mensagem}", Snackbar.LengthIndefinite)
                        .SetAction("Ok", (a) => { })
                        .Show();
                    });
                }
            });
        }

        private void FinishActivity(Action finishMethod)
        {
            // No keeps the screen open; Ok runs finishMethod.
            new Android.Support.V7.App.AlertDialog.Builder(this)
                .SetTitle("Nova Prorrogação")
                .SetMessage("Deseja realmente sair da tela e descartar a nova prorrogacação?")
                .SetNegativeButton(Android.Resource.String.No, (a, e) => { })
                .SetPositiveButton(Android.Resource.String.Ok, (s, e) => { finishMethod(); })
                .Create().Show();
        }
    }
}
