/*
 * Records a procedure authorised for one stay extension. OnCreate loads the extension named by the
 * "InternacaoProrrogacaoId" extra and wires the search field to fill the code and description
 * boxes. SaveProcedimento validates the input, writes a new ProcedimentoProrrogacao on a worker
 * task and closes with Result.Ok. Leaving by Back needs a confirmation.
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
using System.Threading.Tasks;
using JalleTro.Droid.ViewModels;

namespace JalleTro.Droid.Activities
{
    /// <summary>
    /// Rotation and screen-size changes do not recreate the activity, so the loaded extension and
    /// the typed values stay in these fields.
    /// </summary>
    [Activity(ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden)]
    public class ProrrogacaoProcedimentosAddActivity : BaseActivity
    {
        internal override int LayoutId => Resource.Layout.ProrrogacaoProcedimentosAdd;

        private InternacaoProrrogacao _internacaoProrrogacao;
        private RelativeLayout _contentLayout;
        private ProgressBar _progressBar;
        private EditText _textCodigo;
        private EditText _textAutorizado;
        private EditText _textDescription;
        /// <summary>
        /// One unit of work serves both the lookup in OnCreate and the insert on the worker task.
        /// </summary>
        private UnitOfWork _unitOfWork = new UnitOfWork();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Falls back to 0 when the intent has no such extra.
            var internacaoProrrogacaoId = Intent.GetIntExtra("InternacaoProrrogacaoId", 0);
            _internacaoProrrogacao = _unitOfWork.InternacaoProrrogacaoRepository.GetById(x => x.InternacaoProrrogacaoId == internacaoProrrogacaoId);
            
            _contentLayout = FindViewById<RelativeLayout>(Resource.Id.content_layout);
            _progressBar = FindViewById<ProgressBar>(Resource.Id.progress_bar);
            _textCodigo = FindViewById<EditText>(Resource.Id.Procedimentoprorrogacaoadd_textCodigo);
            _textAutorizado = FindViewById<EditText>(Resource.Id.Procedimentoprorrogacaoadd_textAutorizado);
            _textDescription = FindViewById<EditText>(Resource.Id.Procedimentoprorrogacaoadd_textDescription);

            var buscaPorProcedimentoTabela = FindViewById<SearchField>(Resource.Id.Procedimentoprorrogacaoadd_textBuscasaude);
            buscaPorProcedimentoTabela.FindBy = FindBy.Id;
            buscaPorProcedimentoTabela.TableId = "ITEM";
            // A picked item puts its ValueId into the code box and its Value into the
            // description box.
            buscaPorProcedimentoTabela.SelectItem = (SelectViewModel item) => {
                _textCodigo.Text = item.ValueId;
                _textDescription.Text = item.Value;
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
                SaveProcedimento();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            // base.OnBackPressed runs only if the user confirms in the dialog; choosing No keeps
            // the screen open.
            FinishActivity(() => base.OnBackPressed());
        }

        private void SaveProcedimento()
        {
            // Every check runs before returning, so all empty required fields are marked at once;
            // the description is optional.
            bool erros = false;

            if (string.IsNullOrWhiteSpace(_textCodigo.Text))
            {
                _textCodigo.Error = "Código deve ser informado";
                erros = true;
            }

            if (string.IsNullOrWhiteSpace(_textAutorizado.Text))
            {
                _textAutorizado.Error = "Quantidade Autorizada deve ser informada";
                erros = true;
            }

            if (erros)
                return;

            // Shows progress and blocks touches until the save ends. Only the failure path
            // restores them, since success finishes the activity.
            _progressBar.Visibility = ViewStates.Visible;
            Window.SetFlags(WindowManagerFlags.NotTouchable, WindowManagerFlags.NotTouchable);

            Task.Run(() =>
            {
                // Convert throws FormatException for non-numeric text, such as "12a" in the
                // quantity box, and that message then appears in the error snackbar.
                var procedimentoProrrogacao = new ProcedimentoProrrogacao()
                {
                    InternacaoProrrogacaoId = _internacaoProrrogacao.InternacaoProrrogacaoId,
                    CodigoProcedimento = Convert.ToInt64(_textCodigo.Text),
                    QuantidadeAutorizada = Convert.ToInt32(_textAutorizado.Text),
                    Descricao = _textDescription.Text
                };

                _unitOfWork.ProcedimentoProrrogacaoRepository.Add(procedimentoProrrogacao);
                _unitOfWork.SaveChanges();
                return procedimentoProrrogacao;
            }).ContinueWith(t =>
            {
                // An exception thrown inside Task.Run arrives here wrapped in an
                // AggregateException.
                if (t.Exception == null)
                {
                    SetResult(Result.Ok);
                    Finish();
                }
                else
                {
                    // Prefers the inner exception's message, which is the one actually thrown in
                    // the task.
                    string mensagem = t.Exception.InnerException?.Message ?? t.Exception.Message;
                    RunOnUiThread(() =>
                    {
                        _progressBar.Visibility = ViewStates.Gone;
                        Window.ClearFlags(WindowManagerFlags.NotTouchable);
                        Snackbar.Make(_contentLayout, $"Ocorreu um erro tentar salvar o procedimento. {mensagem}", Snackbar.LengthIndefinite)
                        .SetAction("Ok", (a) => { })
                        .Show();
                    });
                }
            });
        }

        private void FinishActivity(Action finishMethod)
        {
            // No does nothing and keeps the screen open; Ok runs finishMethod.
            new Android.Support.V7.App.AlertDialog.Builder(this)
                .SetTitle("Novo Procedimento")
                .SetMessage("Deseja realmente sair da tela e descartar o novo procedimento?")
                .SetNegativeButton(Android.Resource.String.No, (a, e) => { })
                .SetPositiveButton(Android.Resource.String.Ok, (s, e) => { finishMethod(); })
                .Create().Show();
        }
        
    }
}
