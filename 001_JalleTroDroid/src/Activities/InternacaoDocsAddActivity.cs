/*
 * Android screen that creates a new Documento for the internação whose id arrives in the launching
 * Intent. OnCreate defaults the date field to now and fills the model spinner from the repository
 * after a short delay. The save menu action validates the inputs, saves the document on a
 * background task through the activity's single UnitOfWork, and returns the new DocumentoId to the
 * caller with Result.Ok. The back button asks for confirmation before leaving, and the UnitOfWork
 * is disposed in OnDestroy.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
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
    /// Because rotation and screen-size changes are handled by the activity itself, it is not
    /// recreated on rotation, so the loaded spinner data and the UnitOfWork survive. The keyboard
    /// starts hidden and the layout resizes when it appears.
    /// </summary>
    [Activity(ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, WindowSoftInputMode = SoftInput.StateHidden | SoftInput.AdjustResize)]
    public class InternacaoDocsAddActivity : BaseActivity
    {
        /// <summary>
        /// The same UnitOfWork loads the models and saves the document, so the Modelo attached in
        /// SaveDoc comes from this instance.
        /// </summary>
        private UnitOfWork _unitOfWork = new UnitOfWork();

        #region Atributos de Tela

        private int _internacaoId;

        #endregion

        #region Componentes da Tela

        private RelativeLayout _layout;
        private ProgressBar _progressBar;
        private DateEditText _textDataDocumento;
        private Spinner _spinnerModelo;
        private ArrayAdapter<Modelo> _adapterModelo;

        #endregion

        #region Construtores

        internal override int LayoutId
        {
            get
            {
                return Resource.Layout.activity_internacao_docs_add;
            }
        }

        #endregion

        #region Eventos

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // If the extra is missing the id defaults to 0, and a save would store InternacaoId 0.
            _internacaoId = Intent.GetIntExtra("InternacaoId", 0);

            #region Setup de Componentes

            _layout = FindViewById<RelativeLayout>(Resource.Id.RelativeLayout);
            _progressBar = FindViewById<ProgressBar>(Resource.Id.ProgressBar);

            _textDataDocumento = FindViewById<DateEditText>(Resource.Id.TextDataDocumento);
            _textDataDocumento.FragmentManager = SupportFragmentManager;
            _textDataDocumento.SetValue(DateTime.Now);

            _spinnerModelo = FindViewById<Spinner>(Resource.Id.SpinnerModelo);

            // Until this delayed load finishes, _adapterModelo is null and the spinner is empty,
            // so SelectedItem is null and SaveDoc returns early without saving.
            _spinnerModelo.PostDelayed(async () =>
            {
                // Passing null as the filter loads every Modelo, sorted by Descricao.
                var modelos = await _unitOfWork.ModeloRepo.GetAsync(null, q => q.OrderBy(x => x.Descricao));

                _adapterModelo = new ArrayAdapter<Modelo>(this, Android.Resource.Layout.SimpleSpinnerItem, modelos);
                _adapterModelo.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                _spinnerModelo.Adapter = _adapterModelo;
            }, 100);

            #endregion
        }

        #endregion

        #region Métodos

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.menu_acao_save, menu);

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.action_save)
            {
                SaveDoc();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            FinishActivity(() => base.OnBackPressed());
        }

        protected override void OnDestroy()
        {
            _unitOfWork.Dispose();
            base.OnDestroy();
        }

        /// <summary>
        /// Validates the inputs, blocks the UI, then inserts the document off the UI thread and
        /// reports the outcome.
        /// </summary>
        private void SaveDoc()
        {
            bool temErro = false;

            if (!_textDataDocumento.SelectedDate.HasValue)
            {
                _textDataDocumento.Error = "Data do documento deve ser informada";
                temErro = true;
            }

            // No error text is shown for a missing model; the save just stops.
            if (_spinnerModelo.SelectedItem == null)
            {
                temErro = true;
            }

            if (temErro)
            {
                return;
            }

            _progressBar.Visibility = ViewStates.Visible;
            // Blocks all touches while saving. The flag is cleared only on failure, because
            // success finishes the activity.
            Window.SetFlags(WindowManagerFlags.NotTouchable, WindowManagerFlags.NotTouchable);


            Task.Run(() =>
            {
                var modelo = _adapterModelo.GetItem(_spinnerModelo.SelectedItemPosition);
                // The selected Modelo is attached to the unit of work before the new document
                // references its ModeloId.
                _unitOfWork.ModeloRepo.Attach(modelo);

                var item = new Documento()
                {
                    //Atributos
                    Data = _textDataDocumento.SelectedDate.Value,
                    InternalStatus = (int)DocumentoStatus.EmAndamento,

                    //Relacionamentos
                    ModeloId = modelo.ModeloId,
                    InternacaoId = _internacaoId
                };

                _unitOfWork.DocumentoRepo.Add(item);
                _unitOfWork.SaveChanges();

                return item;
            })
            .ContinueWith(t =>
            {
                // ContinueWith runs whether the task succeeded or threw, so the outcome is told
                // apart by t.Exception.
                if (t.Exception == null)
                {
                    var intent = new Intent();
                    intent.PutExtra("DocumentoId", t.Result.DocumentoId);

                    SetResult(Result.Ok, intent);
                    Finish();
                }
                else
                {
                    // Task.Run wraps failures in an AggregateException, so the inner exception's
                    // message is preferred because it carries the real error.
                    var mensagem = t.Exception.InnerException?.Message ?? t.Exception.Message;

                    RunOnUiThread(() =>
                    {
                        _progressBar.Visibility = ViewStates.Gone;
                        Window.ClearFlags(WindowManagerFlags.NotTouchable);

                        // An indefinite Snackbar stays visible until the user taps Ok. The empty
                        // action only dismisses it.
                        Snackbar.Make(_layout, $"Ocorreu um erro tentar salvar o documento. {mensagem}", Snackbar.LengthIndefinite)
                                .SetAction(Resource.String.Ok, a =>
                                {

                                })
                                .Show();
                    });
                }
            });
        }

        /// <summary>
        /// Shows a confirmation dialog. "Não" does nothing, and "Sim" runs finishMethod, which
        /// OnBackPressed uses to call the base back behavior.
        /// </summary>
        private void FinishActivity(Action finishMethod)
        {
            new Android.Support.V7.App.AlertDialog.Builder(this)
                .SetTitle("Novo Documento")
                .SetMessage("Deseja realmente sair da tela e descartar a novo documento?")
                .SetNegativeButton(Resource.String.Nao, (a, e) =>
                {
                })
                .SetPositiveButton(Resource.String.Sim, (s, e) =>
                {
                    finishMethod?.Invoke();
                })
                .Create()
                .Show();
        }
        #endregion

    }
}
