/*
 * Opens one document for editing: it loads the document by the id passed in the intent, parses its
 * model's JSON layout, and builds one GenericFormFragment per section, keyed by the section's
 * Position. A side list of sections swaps the fragment shown in the content area. The finish menu
 * action first checks that every required element has a stored, non-blank value. It then updates
 * the document and stay statuses, saves them in one unit of work, and returns the document id to
 * the caller. _documento, loaded in OnCreate, is read later by the menu and by Finalizar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using JalleTro.Droid.Adapters;
using JalleTro.Droid.Fragments;
using JalleTro.Droid.ViewHolders;
using JalleTro.Library.DTO;
using JalleTro.Library.Entities;
using JalleTro.Library.Enum;
using JalleTro.Library.Layout;
using JalleTro.Library.Repositories;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace JalleTro.Droid.Activities
{
    [Activity(ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, WindowSoftInputMode = SoftInput.StateHidden | SoftInput.AdjustResize)]
    public class InternacaoDocsEditActivity : BaseActivity
    {
        /// <summary>
        /// Loaded once in OnCreate; stays null if no document matches, which the menu code
        /// tolerates through the null-conditional check.
        /// </summary>
        private Documento _documento;
        private int _documentoId;
        /// <summary>
        /// Maps a section's Position, not its index in the list, to the fragment that shows it.
        /// </summary>
        private Dictionary<int, GenericFormFragment> _sections = new Dictionary<int, GenericFormFragment>();

        private List<ElementosTelaDTO> listaTodosElementos = new List<ElementosTelaDTO>();
        private List<ElementosTelaDTO> listaElementosPreenchidos = new List<ElementosTelaDTO>();

        internal override int LayoutId => Resource.Layout.internacao_docs_edit;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // A missing extra gives 0, which is then used as an ordinary id in the lookup below.
            _documentoId = Intent.GetIntExtra("DocumentoId", 0);

            using (var unitOfWork = new UnitOfWork())
                _documento = unitOfWork.DocumentoRepo
                    .GetById(x => x.DocumentoId == _documentoId);

            
            // A null _documento, a bad JSON model, a duplicate Position or a missing Position 0
            // all throw inside this block and end in the same dialog.
            try
            {
                var root = LayoutManager.FromJson(_documento.Modelo.Json);


                foreach (var section in root.Sections)
                {
                    // Dictionary.Add throws on a repeated Position, so two sections sharing one
                    // Position abort loading.
                    _sections.Add(section.Position, new GenericFormFragment(root.Sections, section, _documentoId));
                }

                var adapter = new RecyclerAdapter<Section, SectionViewHolder>(Resource.Layout.menus_toolbar);

                adapter.LoadList(root.Sections
                    .OrderBy(x => x.Position)
                    .ToList());

                // The highlight moves only when the fragment swap was actually queued. The
                // fragment is looked up by the section's Position, while the highlight uses the
                // row index from the adapter.
                adapter.ItemClick += (sender, item, position) =>
                {
                    if (DisplaySection(item.Position))
                    {
                        adapter.ClearSelected();
                        adapter.ChangeSelected(position);
                    }
                };

                var layoutManager = new LinearLayoutManager(this, LinearLayoutManager.Vertical, false);
                var recyclerView = FindViewById<RecyclerView>(Resource.Id.recycler_view);
                recyclerView.OverScrollMode = OverScrollMode.Always;
                recyclerView.SetBackgroundResource(Resource.Drawable.shape_background_green_line);
                recyclerView.SetAdapter(adapter);
                recyclerView.SetLayoutManager(layoutManager);

                // Opens the section whose Position is 0 and highlights the first row. For example,
                // sections at Positions 1, 2 and 3 have no key 0, so the lookup throws and the
                // error dialog appears.
                if (DisplaySection(0))
                    adapter.ChangeSelected(0);
            }
            catch (Exception)
            {
                // The dialog's only button finishes the activity, so a model that cannot be shown
                // is never left half built.
                new AlertDialog.Builder(this)
                    .SetMessage("Não foi possível carregar o modelo devido a uma falha no json")
                    .SetPositiveButton(Resource.String.button_yes, (a, e) => Finish())
                    .Create()
                    .Show();
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {

            // The finish action is offered only while the local status is EmAndamento; a document
            // already finished locally opens without it.
            if (_documento?.InternalStatus == (int)DocumentoStatus.EmAndamento)
                MenuInflater.Inflate(Resource.Menu.menu_ok, menu);

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            CloseSoftInput();

            if (item.ItemId == Resource.Id.action_ok)
            {
                // Neutral cancels; Negative still closes the document locally but marks the remote
                // status EmAndamento so another auditor can complete it; Positive marks it Finalizado
                // on both sides.
                new AlertDialog.Builder(this)
                    .SetMessage("O formulário foi finalizado?")
                    .SetCancelable(true)
                    .SetNeutralButton(Resource.String.button_no, (a, e) => { })
                    .SetNegativeButton("Não, outro auditor irá complementar", (sender, ev) => Finalizar(DocumentoStatus.EmAndamento))
                    .SetPositiveButton(Resource.String.button_yes_finalizar, (sender, ev) => Finalizar(DocumentoStatus.Finalizado))
                    .Create()
                    .Show();

                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Returns false only when there is no fragment manager. Commit schedules the replacement
        /// rather than running it at once, and an unknown position throws KeyNotFoundException.
        /// </summary>
        bool DisplaySection(int position)
        {
            if (SupportFragmentManager != null)
            {
                SupportFragmentManager
                        .BeginTransaction()
                            .Replace(Resource.Id.content,
                                            _sections[position])
                            .SetTransition((int)Android.Support.V4.App.FragmentTransaction.TransitFragmentFade)
                            .Commit();

                return true;
            }

            return false;
        }

        /// <summary>
        /// The required-field check reads the saved AuditoriaDado rows rather than the live
        /// fragments, so it only sees values that have already been stored.
        /// </summary>
        void Finalizar(DocumentoStatus remoteStatus)
        {

            listaTodosElementos = new List<ElementosTelaDTO>();
            listaElementosPreenchidos = new List<ElementosTelaDTO>();

            using (var unitOfWork = new UnitOfWork())
            {
                var root = LayoutManager.FromJson(_documento.Modelo.Json);

            
                foreach (var section in root.Sections)
                {
                    foreach (var element in section.Elements)
                    {
                        //Obrigatoriedade
                        if (element.ehObrigatorio)
                        {

                            // Tags are compared case-insensitively. For example, a tag "PESO"
                            // matches a stored variable "peso".
                            var item =
                                unitOfWork.AuditoriaDadoRepo
                                    .GetById(x => x.DocumentoId == _documentoId && x.Variavel.ToUpper() == element.Tag.ToUpper());

                            // Only null, "" and a single space count as empty. A value of two
                            // spaces, "  ", passes the check.
                            if (item == null || item.Valor == null || item.Valor.Equals("") || item.Valor.Equals(" "))
                            {
                                new AlertDialog.Builder(this)
                                    .SetMessage("Campo obrigatório não preenchido:  " + element.Placeholder)
                                    .SetPositiveButton(Resource.String.button_yes, (a, e) => { })
                                    .Create()
                                    .Show();

                                // Stops at the first missing field, so only that one is reported
                                // and no status is written.
                                return;
                            }
                        }
                    }
                }

                // Loaded again through this unit of work instead of reusing _documento, so the
                // changes below belong to the same unit of work that saves them.
                var documento = unitOfWork.DocumentoRepo
                    .GetById(x => x.DocumentoId == _documentoId);

                // The local status becomes Finalizado whichever button was pressed; only the
                // remote status carries the choice.
                documento.InternalStatus = (int)DocumentoStatus.Finalizado;
                documento.RemoteStatus = (int)remoteStatus;

                var internacao = unitOfWork.InternacaoRepo
                    .GetById(x => x.InternacaoId == documento.InternacaoId);

                // Only an EmAberto stay moves forward; a missing stay or any other status is left
                // unchanged.
                if(internacao?.Status == (int)InternacaoStatus.EmAberto)
                    internacao.Status = (int)InternacaoStatus.EmAndamento;

                unitOfWork.SaveChanges();

                // Hands back the id under the same "DocumentoId" key that this activity reads on
                // start.
                var result = new Android.Content.Intent();
                result.PutExtra("DocumentoId", documento.DocumentoId);
                SetResult(Result.Ok, result);

                Finish();
            }

        }
    }
}
