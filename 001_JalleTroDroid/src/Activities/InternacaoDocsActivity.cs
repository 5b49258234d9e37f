/*
 * The stay's hub, opened with the "InternacaoId" extra. It lists the stay's documents (add, open,
 * long press to select and delete), its procedures with a search (one with guidelines opens them),
 * its extensions with a search (add one, then a procedure to it; a tap lists its procedures), the
 * beneficiary's history for users with that role, and records the discharge (DataAlta and status
 * Finalizado) that the sync uploads.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using JalleTro.Droid._Util;
using JalleTro.Droid.Adapters;
using JalleTro.Droid.Filters;
using JalleTro.Droid.ViewHolders;
using JalleTro.Droid.Widget;
using JalleTro.Library.Entities;
using JalleTro.Library.Repositories;

namespace JalleTro.Droid.Activities
{
    /// <summary>
    /// Handling orientation and screen-size changes in the activity itself keeps it from being
    /// recreated on rotation, so the loaded lists, the document selection and the open action mode
    /// all survive a rotation.
    /// </summary>
    [Activity(ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, WindowSoftInputMode = SoftInput.StateHidden | SoftInput.AdjustResize)]
    public class InternacaoDocsActivity : BaseActivity
    {
        /// <summary>
        /// Request codes tell OnActivityResult which screen returned; adding and editing a document
        /// share one branch, since both return a DocumentoId.
        /// </summary>
        private const int AddDocCode = 1;
        private const int EditDocCode = 2;
        private const int AddProrrogacaoCode = 3;
        private const int AddProcedimentoCode = 4;

        private Internacao _internacao;
        /// <summary>
        /// The extension whose procedures are on screen, set by LoadProrrogacaoProcedimentos and
        /// reused when a procedure is added to it; 0 until an extension is chosen.
        /// </summary>
        private int _prorrogacaoId;
        /// <summary>
        /// Non-null only while the delete selection mode is on; the document click handler checks
        /// it to decide between toggling a selection and opening the form.
        /// </summary>
        private ActionMode _actionMode;
        private RelativeLayout _layout;
        private RecyclerAdapter<Documento, DocViewHolder> _docsAdapter;
        private RecyclerAdapter<InternacaoProrrogacao, InternacaoProrrogacaoViewHolder> _prorrogacoesAdapter;
        private RecyclerAdapter<ProcedimentoProrrogacao, ProrrogacaoProcedimentoViewHolder> _prorrogacaoProcedimentosAdapter;
        private TextView _textProrrogacaoProcedimentos;
        private DateEditText _textDataAlta;
        private Button _btnAlta;

        internal override int LayoutId => Resource.Layout.activity_internacao_docs;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var internacaoId = Intent.GetIntExtra("InternacaoId", 0);
            List<Documento> documentos;
            List<Procedimento> procedimentos;
            // One unit of work serves the three reads and is disposed before the views are built;
            // the adapters only receive the resulting lists.
            using (var unitOfWork = new UnitOfWork())
            {
                _internacao = unitOfWork.InternacaoRepo.GetById(x => x.InternacaoId == internacaoId);
                documentos = unitOfWork.DocumentoRepo.Get(x => x.InternacaoId == internacaoId, q => q.OrderByDescending(x => x.Data));
                procedimentos = unitOfWork.ProcedimentoRepo.Get(x => x.InternacaoId == internacaoId, q => q.OrderBy(x => x.Descricao));
            }

            _layout = FindViewById<RelativeLayout>(Resource.Id.layout);
            // A stay with no beneficiary yields an empty name through the null-conditional, e.g.
            // "12345 - ".
            FindViewById<TextView>(Resource.Id.text_internacao).Text = $"{_internacao.NumeroGuia} - {_internacao.Beneficiario?.Nome}";

            // Documentos: a tap opens the form, or toggles the selection while the action mode is on
            _docsAdapter = new RecyclerAdapter<Documento, DocViewHolder>(Resource.Layout.list_item_doc);
            _docsAdapter.ItemClick += (sender, item, position) =>
            {
                if (_actionMode != null)
                {
                    ChangeSelected(position);
                    return;
                }

                var intent = new Intent(this, typeof(InternacaoDocsEditActivity));
                intent.PutExtra("DocumentoId", item.DocumentoId);
                StartActivityForResult(intent, EditDocCode);
            };
            // The first long press starts the action mode with the delete menu; later long presses
            // only toggle. The mode must be assigned before ChangeSelected runs, because
            // ChangeSelected sets its title or finishes it.
            _docsAdapter.ItemLongClick += (sender, item, position) =>
            {
                if (_actionMode == null)
                {
                    _actionMode = StartActionMode(new CustomActionMode(
                        (mode, menu) => MenuInflater.Inflate(Resource.Menu.menu_delete, menu),
                        (mode, menuItem) =>
                        {
                            if (menuItem.ItemId != Resource.Id.action_delete)
                                return false;

                            // DeleteDocs is passed as the callback that removes the selected
                            // documents from the database.
                            _docsAdapter.RemoveSelected(DeleteDocs);
                            // Finishing the mode runs the destroy callback, which clears
                            // _actionMode and the selection.
                            mode.Finish();
                            return true;
                        },
                        mode =>
                        {
                            // The destroy callback also runs when the user closes the mode without
                            // deleting, so the selection never outlives the mode.
                            _actionMode = null;
                            _docsAdapter.ClearSelected();
                        }));
                }

                ChangeSelected(position);
            };
            // Documents arrive newest first, by Data descending.
            _docsAdapter.LoadList(documentos);
            SetupList(Resource.Id.recycler_docs, _docsAdapter);

            FindViewById<Button>(Resource.Id.btn_add_doc).Click += (sender, e) =>
            {
                var intent = new Intent(this, typeof(InternacaoDocsAddActivity));
                intent.PutExtra("InternacaoId", internacaoId);
                StartActivityForResult(intent, AddDocCode);
            };

            // Procedimentos: a procedure with guidelines opens them
            var procedimentoFilter = new ProcedimentoFilter();
            // The filter object is shared with the search box handler, which changes Pesquisa and
            // then reapplies the filter to the loaded list.
            var procedimentosAdapter = new RecyclerAdapter<Procedimento, ProcedimentoViewHolder>(Resource.Layout.list_item_procedimento) { Filter = procedimentoFilter };
            procedimentosAdapter.ItemClick += (sender, item, position) =>
            {
                // A procedure without guidelines ignores the tap.
                if (!item.Diretrizes.Any())
                    return;

                var intent = new Intent(this, typeof(InternacaoDiretrizesActivity));
                intent.PutExtra("ProcedimentoId", item.ProcedimentoId);
                StartActivity(intent);
            };
            procedimentosAdapter.LoadList(procedimentos);
            SetupList(Resource.Id.recycler_procedimentos, procedimentosAdapter);

            var textBuscaProcedimento = FindViewById<EditText>(Resource.Id.text_busca_procedimento);
            textBuscaProcedimento.TextChanged += (sender, e) =>
            {
                procedimentoFilter.Pesquisa = textBuscaProcedimento.Text;
                procedimentosAdapter.ApplyFilter();
            };

            // Historico do beneficiario
            var btnHistorico = FindViewById<Button>(Resource.Id.btn_historico);
            // Roles is compared with "== true", so the button is hidden unless the role list holds
            // "app.historico.beneficiario.view".
            btnHistorico.Visibility = App.Instance.Roles?.Contains("app.historico.beneficiario.view") == true ? ViewStates.Visible : ViewStates.Gone;
            btnHistorico.Click += (sender, e) =>
            {
                var intent = new Intent(this, typeof(InternacaoHistoricoBeneficiarioActivity));
                intent.PutExtra("BeneficiarioId", _internacao.BeneficiarioId);
                StartActivity(intent);
            };

            // Prorrogacoes: a tap lists the extension's procedures
            var prorrogacaoFilter = new InternacaoProrrogacaoFilter();
            _prorrogacoesAdapter = new RecyclerAdapter<InternacaoProrrogacao, InternacaoProrrogacaoViewHolder>(Resource.Layout.list_item_prorrogacao) { Filter = prorrogacaoFilter };
            _prorrogacoesAdapter.ItemClick += (sender, item, position) => LoadProrrogacaoProcedimentos(item.InternacaoProrrogacaoId);
            SetupList(Resource.Id.recycler_prorrogacoes, _prorrogacoesAdapter);
            // This runs after the adapter is created and attached, since LoadProrrogacoes fills
            // _prorrogacoesAdapter.
            LoadProrrogacoes();

            var textBuscaProrrogacao = FindViewById<EditText>(Resource.Id.text_busca_prorrogacao);
            textBuscaProrrogacao.TextChanged += (sender, e) =>
            {
                prorrogacaoFilter.NumeroGuia = textBuscaProrrogacao.Text;
                _prorrogacoesAdapter.ApplyFilter();
            };

            FindViewById<Button>(Resource.Id.btn_add_prorrogacao).Click += (sender, e) =>
            {
                var intent = new Intent(this, typeof(ProrrogacaoAddActivity));
                intent.PutExtra("InternacaoId", internacaoId);
                StartActivityForResult(intent, AddProrrogacaoCode);
            };

            _textProrrogacaoProcedimentos = FindViewById<TextView>(Resource.Id.text_prorrogacao_procedimentos);
            _prorrogacaoProcedimentosAdapter = new RecyclerAdapter<ProcedimentoProrrogacao, ProrrogacaoProcedimentoViewHolder>(Resource.Layout.list_item_prorrogacao_procedimento);
            SetupList(Resource.Id.recycler_prorrogacao_procedimentos, _prorrogacaoProcedimentosAdapter);

            // Alta: recorded once; the sync uploads it
            _textDataAlta = FindViewById<DateEditText>(Resource.Id.text_data_alta);
            _textDataAlta.FragmentManager = SupportFragmentManager;
            _textDataAlta.SetValue(_internacao.DataAlta);
            _btnAlta = FindViewById<Button>(Resource.Id.btn_alta);
            _btnAlta.Click += (sender, e) => RegistrarAlta();
            // Both controls are enabled only while Status is below Finalizado; a stay opened
            // already finalized shows its discharge date locked.
            _btnAlta.Enabled = _textDataAlta.Enabled = _internacao.Status < (int)Library.Enum.InternacaoStatus.Finalizado;
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Canceled results are ignored, so the branches below only read extras from a screen
            // that finished with Ok.
            if (resultCode != Result.Ok)
                return;

            if (requestCode == AddDocCode || requestCode == EditDocCode)
            {
                var documentoId = data.GetIntExtra("DocumentoId", 0);
                using (var unitOfWork = new UnitOfWork())
                {
                    var documento = unitOfWork.DocumentoRepo.GetById(x => x.DocumentoId == documentoId);
                    // The document is looked up in OriginalList by id: -1 means it was just added
                    // and is inserted, otherwise it is replaced at its position with the fresh
                    // copy read above.
                    var position = _docsAdapter.OriginalList.FindIndex(x => x.DocumentoId == documentoId);
                    if (position < 0)
                        _docsAdapter.Insert(documento);
                    else
                        _docsAdapter.Update(documento, position);
                }
            }
            else if (requestCode == AddProrrogacaoCode)
            {
                // The extensions are reloaded first so the new one is in OriginalList when
                // LoadProrrogacaoProcedimentos looks up its NumeroGuia for the header; that call
                // also sets _prorrogacaoId, which the procedure-add screen then receives.
                LoadProrrogacoes();
                LoadProrrogacaoProcedimentos(data.GetIntExtra("InternacaoProrrogacaoId", 0));

                var intent = new Intent(this, typeof(ProrrogacaoProcedimentosAddActivity));
                intent.PutExtra("InternacaoProrrogacaoId", _prorrogacaoId);
                StartActivityForResult(intent, AddProcedimentoCode);
            }
            else if (requestCode == AddProcedimentoCode)
            {
                // The procedure list is reloaded for the extension remembered when the add screen
                // was opened.
                LoadProrrogacaoProcedimentos(_prorrogacaoId);
            }
        }

        private void SetupList(int recyclerViewId, RecyclerView.Adapter adapter)
        {
            var recyclerView = FindViewById<RecyclerView>(recyclerViewId);
            recyclerView.SetAdapter(adapter);
            // Every list uses a vertical, non-reversed linear layout.
            recyclerView.SetLayoutManager(new LinearLayoutManager(this, LinearLayoutManager.Vertical, false));
        }

        /// <summary>
        /// Toggles one document; when the count drops to 0 the mode is finished (and cleared by its
        /// destroy callback), otherwise the title shows the count, e.g. "2 selecionado(s)".
        /// </summary>
        private void ChangeSelected(int position)
        {
            _docsAdapter.ChangeSelected(position);

            if (_docsAdapter.SelectedCount == 0)
                _actionMode.Finish();
            else
                _actionMode.Title = $"{_docsAdapter.SelectedCount} selecionado(s)";
        }

        /// <summary>
        /// Each document is read again by id in this unit of work and that instance is deleted; all
        /// deletions are saved in one SaveChanges. It returns true in every case.
        /// </summary>
        private bool DeleteDocs(IEnumerable<Documento> documentos)
        {
            using (var unitOfWork = new UnitOfWork())
            {
                foreach (var documento in documentos)
                    unitOfWork.DocumentoRepo.Delete(unitOfWork.DocumentoRepo.GetById(x => x.DocumentoId == documento.DocumentoId));

                unitOfWork.SaveChanges();
            }

            return true;
        }

        /// <summary>
        /// The extension list is replaced with this stay's extensions, the most recent request
        /// first.
        /// </summary>
        private void LoadProrrogacoes()
        {
            using (var unitOfWork = new UnitOfWork())
                _prorrogacoesAdapter.LoadList(unitOfWork.InternacaoProrrogacaoRepository.Get(x => x.InternacaoId == _internacao.InternacaoId, q => q.OrderByDescending(x => x.DataSolicitacao)));
        }

        private void LoadProrrogacaoProcedimentos(int prorrogacaoId)
        {
            // The id is kept even when no loaded extension matches it; the header then ends with
            // an empty number.
            _prorrogacaoId = prorrogacaoId;
            var prorrogacao = _prorrogacoesAdapter.OriginalList.FirstOrDefault(x => x.InternacaoProrrogacaoId == prorrogacaoId);
            _textProrrogacaoProcedimentos.Text = $"Procedimentos da prorrogação {prorrogacao?.NumeroGuia}";
            _textProrrogacaoProcedimentos.Visibility = ViewStates.Visible;

            using (var unitOfWork = new UnitOfWork())
                _prorrogacaoProcedimentosAdapter.LoadList(unitOfWork.ProcedimentoProrrogacaoRepository.Get(x => x.InternacaoProrrogacaoId == prorrogacaoId));
        }

        /// <summary>
        /// A missing date only sets an error on the field. Otherwise a fresh copy of the stay is
        /// loaded, given the discharge date and status Finalizado, and saved; the controls are then
        /// locked here, because _internacao is not reloaded.
        /// </summary>
        private void RegistrarAlta()
        {
            if (!_textDataAlta.SelectedDate.HasValue)
            {
                _textDataAlta.Error = "Data da alta deve ser informada";
                return;
            }

            using (var unitOfWork = new UnitOfWork())
            {
                var internacao = unitOfWork.InternacaoRepo.GetById(x => x.InternacaoId == _internacao.InternacaoId);
                internacao.DataAlta = _textDataAlta.SelectedDate.Value;
                internacao.Status = (int)Library.Enum.InternacaoStatus.Finalizado;
                unitOfWork.SaveChanges();
            }

            _btnAlta.Enabled = _textDataAlta.Enabled = false;
            Snackbar.Make(_layout, "Alta registrada", Snackbar.LengthLong).Show();
        }
    }
}
