/*
 * Shows hospital stays (internações) in three status tabs and lets the user narrow them with a
 * search box, a prestador text field and a dialog of date, guia and senha filters. Every filter
 * change is pushed to all three InternacoesListFragment tabs, which do the actual filtering. A row
 * of labels, one per active dialog filter, plus a containing bar reflects what is applied, and
 * ChangeVisibilityFilterLayout keeps the bar in step with them. New stays arrive either from the
 * add screen through OnActivityResult or from a remote sync by guia number, after which the tabs
 * are refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using JalleTro.Droid.Activities;
using JalleTro.Droid.Adapters;
using JalleTro.Droid.Extensions;
using JalleTro.Droid.Filters;
using JalleTro.Droid.Widget;
using JalleTro.Library.Entities;
using JalleTro.Library.Enum;
using JalleTro.Library.Repositories;

namespace JalleTro.Droid.Fragments
{
    /// <summary>
    /// Owns the tab fragments for its whole lifetime, so the filters, labels and menu handlers all
    /// act on the same three instances.
    /// </summary>
    public class InternacoesFragment : BaseFragment
    {
        private RelativeLayout _contentLayout;
        /// <summary>
        /// Created once in the constructor and handed to every tab in OnCreateView.
        /// </summary>
        private readonly InternacaoFilter _filter;

        private LinearLayout _filterLayout;

        private RelativeLayout _dataInternacaoFilterLayout;
        private TextView _lblFilterDataInternacao;

        private RelativeLayout _guiaFilterLayout;
        private TextView _lblFilterGuia;

        private RelativeLayout _senhaFilterLayout;
        private TextView _lblFilterSenha;
        
        /// <summary>
        /// Order matters: index 0 is the tab shown first and the one OnActivityResult adds new
        /// stays to.
        /// </summary>
        private List<InternacoesListFragment> _fragments;

        public InternacoesFragment()
        {
            _filter = new InternacaoFilter();
            // Each tab gets an ordinal, a title and a predicate over the entity. The third tab
            // also takes stays with status Enviado once DataAlta is set, so a sent stay with a
            // discharge date lists as Finalizado, while a sent one without it matches none of the
            // tabs.
            _fragments = new List<InternacoesListFragment>
            {
                new InternacoesListFragment(1, "Em Aberto", e => e.Status == (int)InternacaoStatus.EmAberto),
                new InternacoesListFragment(2, "Em Andamento", e => e.Status == (int)InternacaoStatus.EmAndamento),
                new InternacoesListFragment(3, "Finalizado", e => e.Status == (int)InternacaoStatus.Finalizado || (e.Status == (int)InternacaoStatus.Enviado && e.DataAlta != null))
            };
        }

        /// <summary>
        /// Builds the tab pager and wires every clear button and the prestador field; the handlers
        /// only run later, on user input, after every field they read has been assigned.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            HasOptionsMenu = true;

            var view = inflater.Inflate(Resource.Layout.fragment_internacoes, container, false);
            _contentLayout = view.FindViewById<RelativeLayout>(Resource.Id.contentLayout);
            // The tabs must have the filter before the pager creates their views.
            _fragments.ForEach(x => { x.Filter = _filter; });

            var viewPager = view.FindViewById<ViewPager>(Resource.Id.viewPager);
            viewPager.Adapter = new TabsFragmentPagerAdapter<InternacoesListFragment>(ChildFragmentManager, _fragments);
            viewPager.CurrentItem = 0;

            var tabLayout = view.FindViewById<TabLayout>(Resource.Id.tabLayout);
            tabLayout.SetupWithViewPager(viewPager);

            _filterLayout = view.FindViewById<LinearLayout>(Resource.Id.filterLayout);

            var btnClearFilters = view.FindViewById<Button>(Resource.Id.btnClearFilters);
            // Reads _dataInternacaoFilterLayout and _guiaFilterLayout, which are assigned a few
            // lines below; that works because the lambda reads the fields on click, not when it is
            // attached.
            btnClearFilters.Click += (sender, e) =>
            {
                // Hides the date and guia labels and the whole bar; the senha label's own
                // visibility is not changed here.
                _fragments.ForEach(x => { x.ClearFilters(); });
                _dataInternacaoFilterLayout.Visibility = ViewStates.Gone;
                _guiaFilterLayout.Visibility = ViewStates.Gone;
                _filterLayout.Visibility = ViewStates.Gone;
            };

            _dataInternacaoFilterLayout = view.FindViewById<RelativeLayout>(Resource.Id.dataInternacaoFilterLayout);
            _lblFilterDataInternacao = view.FindViewById<TextView>(Resource.Id.lblFilterDataInternacao);
            var btnClearDataInternacao = view.FindViewById<ImageButton>(Resource.Id.btnClearDataInternacao);
            // Each single-filter clear passes null to the tabs, hides its label, then lets
            // ChangeVisibilityFilterLayout decide whether the bar still has anything to show.
            btnClearDataInternacao.Click += (sender, e) =>
            {
                _fragments.ForEach(x => { x.FilterByDataInternacao(null); });
                _dataInternacaoFilterLayout.Visibility = ViewStates.Gone;
                ChangeVisibilityFilterLayout();
            };

            _guiaFilterLayout = view.FindViewById<RelativeLayout>(Resource.Id.guiaFilterLayout);
            _lblFilterGuia = view.FindViewById<TextView>(Resource.Id.lblFilterGuia);
            var btnClearGuia = view.FindViewById<ImageButton>(Resource.Id.btnClearGuia);
            btnClearGuia.Click += (sender, e) =>
            {
                _fragments.ForEach(x => { x.FilterByNumeroGuia(null); });
                _guiaFilterLayout.Visibility = ViewStates.Gone;
                ChangeVisibilityFilterLayout();
            };

            _senhaFilterLayout = view.FindViewById<RelativeLayout>(Resource.Id.senhaFilterLayout);
            _lblFilterSenha = view.FindViewById<TextView>(Resource.Id.lblFilterSenha);
            var btnClearSenha = view.FindViewById<ImageButton>(Resource.Id.btnClearSenha);
            btnClearSenha.Click += (sender, e) =>
            {
                _fragments.ForEach(x => { x.FilterBySenha(null); });
                _senhaFilterLayout.Visibility = ViewStates.Gone;
                ChangeVisibilityFilterLayout();
            };

            var btnClearPrestador = view.FindViewById<ImageButton>(Resource.Id.btnClearPrestador);
            var autoCompletePrestadores = view.FindViewById<EditText>(Resource.Id.autoCompletePrestadores);
            // Runs on every keystroke, so each character re-filters all three tabs by prestador
            // name.
            autoCompletePrestadores.TextChanged += (sender, e) =>
            {
                // e.Text is a character sequence, so it is copied into a string before testing.
                var searchText = new string(e.Text.ToArray());
                if (string.IsNullOrWhiteSpace(searchText))
                {
                    btnClearPrestador.Visibility = ViewStates.Gone;
                    
                    foreach (var fragment in _fragments)
                    {
                        // Blank or whitespace input resets both the name and the id, then
                        // reapplies the filter so the tabs drop the prestador condition.
                        fragment.Filter.NomePrestador = "";
                        fragment.Filter.PrestadorId = 0;
                        fragment.ApplyFilter();
                    }
                }
                else
                {
                    btnClearPrestador.Visibility = ViewStates.Visible;
                    _fragments.ForEach(x => { x.FilterByPrestadorName(searchText); });
                }
            };

            btnClearPrestador.Click += (sender, e) =>
            {
                // Setting Text to empty fires TextChanged above, whose blank branch does the
                // filter reset; this handler only hides the button and the keyboard.
                autoCompletePrestadores.Text = "";
                btnClearPrestador.Visibility = ViewStates.Gone;
                CloseSoftInput();
            };

            return view;
        }

        /// <summary>
        /// Inflates the menu and connects its SearchView to the activity's searchable configuration
        /// from the system SearchManager.
        /// </summary>
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.activity_main, menu);
            base.OnCreateOptionsMenu(menu, inflater);

            var searchManager = (SearchManager) Activity.GetSystemService(Context.SearchService);
            var searchView = (Android.Support.V7.Widget.SearchView) menu.FindItem(Resource.Id.menu_search).ActionView;
            var searchableInfo = searchManager.GetSearchableInfo(Activity.ComponentName);
            searchView.SetSearchableInfo(searchableInfo);
                        
            // Each change of the query, including clearing it to an empty string, filters every
            // tab by name.
            searchView.QueryTextChange += (sender, e) =>
            {
                foreach (var fragment in _fragments)
                {
                    fragment.FilterByName(e.NewText);
                }
            };
        }

        /// <summary>
        /// Returns true for the three menu ids handled here; anything else goes to the base class.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.menu_filter)
            {
                OpenFilterDialog();
                return true;
            }

            if (item.ItemId == Resource.Id.menu_add)
            {
                StartActivityForResult(new Intent(Activity, typeof(InternacaoAddActivity)), AddCode);
                return true;
            }
                        
            if (item.ItemId == Resource.Id.menu_load_by_guia)
            {
                OpenSyncGuiaDialog();
                return true;
            }
            
            return base.OnOptionsItemSelected(item);
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // Only the add screen's result with Ok is handled.
            if (requestCode != AddCode || resultCode != (int)Result.Ok)
                return;

            // 0 is the default when the extra is absent, so a result without an id is ignored.
            var internacaoId = data.GetIntExtra("InternacaoId", 0);
            if (internacaoId <= 0)
                return;

            // A newly added stay is put into the first tab only, the one whose predicate is Status
            // EmAberto.
            var fragment = _fragments.FirstOrDefault();
            
            using (var unitOfWork = new UnitOfWork())
            {
                // The stay is read again from the local repository by id; if it is not found,
                // nothing is added.
                var internacao = unitOfWork.InternacaoRepo.GetById(x => x.InternacaoId == internacaoId);
                if (internacao == null)
                    return;

                fragment?.AddInternacao(internacao);
            }
        }
        
        /// <summary>
        /// The bar is Gone only when all three labels are Gone. For example, clearing the guia
        /// filter while the senha label is still Visible leaves the bar Visible.
        /// </summary>
        private void ChangeVisibilityFilterLayout()
        {
            var visibility = _dataInternacaoFilterLayout.Visibility == ViewStates.Gone && _guiaFilterLayout.Visibility == ViewStates.Gone &&
                             _senhaFilterLayout.Visibility == ViewStates.Gone
                ? ViewStates.Gone
                : ViewStates.Visible;
            
            _filterLayout.Visibility = visibility;
        }

        private void OpenFilterDialog()
        {
            // Inflated with no parent because the dialog supplies its own container.
            var view = LayoutInflater.Inflate(Resource.Layout.dialog_internacoes_filters, null);

            var textDataInternacao = view.FindViewById<DateEditText>(Resource.Id.textDataInternacao);
            // The date field is given the child fragment manager before the dialog is shown.
            textDataInternacao.FragmentManager = ChildFragmentManager;

            var textNumeroGuia = view.FindViewById<EditText>(Resource.Id.textNumeroGuia);
            var textSenha = view.FindViewById<EditText>(Resource.Id.textSenha);

            var dialog = new CustomDialog(this)
                .Build()
                .SetView(view)
                .SetTitle("Filtros")
                .SetNegativeButton(Resource.String.cancel, (a, e) => { })
                .SetPositiveButton(Resource.String.filter, (sender, e) =>
                {
                    // All three fields are written to every tab on each confirm, so leaving a
                    // field empty removes that condition instead of keeping the old one.
                    foreach (var fragment in _fragments)
                    {
                        fragment.Filter.DataInternacao = textDataInternacao.SelectedDate;
                        // The raw text is stored even when it is only whitespace; only the label
                        // below uses IsNullOrWhiteSpace to decide whether a guia filter is shown.
                        fragment.Filter.NumeroGuia = textNumeroGuia.Text;
                        fragment.Filter.Senha = textSenha.Text;
                        fragment.ApplyFilter();
                    }
                    
                    // Each label is shown with its value when the field is set and hidden
                    // otherwise; the bar is then recomputed from the three labels.
                    if (textDataInternacao.SelectedDate != null)
                    {
                        _dataInternacaoFilterLayout.Visibility = ViewStates.Visible;
                        _lblFilterDataInternacao.Text = "Data Internação: " + textDataInternacao.SelectedDate.Value.ToShortDateString();
                    }
                    else
                    {
                        _dataInternacaoFilterLayout.Visibility = ViewStates.Gone;
                    }

                    if (!string.IsNullOrWhiteSpace(textNumeroGuia.Text))
                    {
                        _guiaFilterLayout.Visibility = ViewStates.Visible;
                        _lblFilterGuia.Text = "Número da Guia: " + textNumeroGuia.Text;
                    }
                    else
                    {
                        _guiaFilterLayout.Visibility = ViewStates.Gone;
                    }

                    if (!string.IsNullOrWhiteSpace(textSenha.Text))
                    {
                        _senhaFilterLayout.Visibility = ViewStates.Visible;
                        _lblFilterSenha.Text = "Senha: " + textSenha.Text;
                    }
                    else
                    {
                        _senhaFilterLayout.Visibility = ViewStates.Gone;
                    }
                    
                    ChangeVisibilityFilterLayout();
                })
                .Create();

            dialog.Show();
        }

        /// <summary>
        /// Asks for an operadora and a guia number, then syncs that guia from the server and
        /// reloads the tabs.
        /// </summary>
        private void OpenSyncGuiaDialog()
        {
            var view = LayoutInflater.Inflate(Resource.Layout.dialog_carregar_guia, null);

            var progress = view.FindViewById<ProgressBar>(Resource.Id.progress);
            var textNumeroGuia = view.FindViewById<EditText>(Resource.Id.textNumeroGuia);
            var spinnerOperadoras = view.FindViewById<Spinner>(Resource.Id.spinnerOperadoras);

            // The operadora list is loaded off the UI thread once the spinner is attached; only
            // setting the adapter goes back through RunOnUiThread.
            spinnerOperadoras.Post(() =>
            {
                ThreadPool.QueueUserWorkItem(async o =>
                {
                    using (var unitOfWork = new UnitOfWork())
                    {
                        var operadoras = await unitOfWork.OperadoraRepo.GetAsync();
                        var adapterOperadora = new ArrayAdapter<Operadora>(Activity, Android.Resource.Layout.SimpleSpinnerItem, operadoras);
                        adapterOperadora.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                        Activity.RunOnUiThread(() => { spinnerOperadoras.Adapter = adapterOperadora; });
                    }
                });
            });

            // Not cancelable, so the only ways out are the cancel button or a finished sync.
            var dialog = new CustomDialog(this)
                .Build()
                .SetView(view)
                .SetTitle(Resource.String.carregar_guia)
                .SetCancelable(false)
                .SetNegativeButton(Resource.String.cancel, (a, e) => { })
                .SetPositiveButton(Resource.String.load, (EventHandler<DialogClickEventArgs>) null)
                .Create();

            dialog.Show();

            // The buttons are fetched only after Show.
            var negativeButton = dialog.GetButton((int) DialogButtonType.Negative);
            var positiveButton = dialog.GetButton((int) DialogButtonType.Positive);
                        
            positiveButton.Click += (sender, e) =>
            {
                // Returns without a message when no operadora is selected, for example while the
                // list is still loading.
                if (spinnerOperadoras.SelectedItem == null)
                    return;

                if (String.IsNullOrWhiteSpace(textNumeroGuia.Text))
                {
                    textNumeroGuia.Error = "Número da guia deve ser informado";
                    return;
                }
                                
                // Both buttons are disabled during the sync so it cannot be started twice or the
                // dialog cancelled mid-run.
                progress.Visibility = ViewStates.Visible;
                negativeButton.Enabled = false;
                positiveButton.Enabled = false;
                
                Task.Run(async () =>
                {
                    // Converts the spinner's selected Java object back to the Operadora it was
                    // built from.
                    var operadora = spinnerOperadoras.SelectedItem.ToNet<Operadora>();
                    // The sync request carries the current user's id, token and a device id taken
                    // from the app instance.
                    var repo = new SyncRepository
                    {
                        UsuarioId = App.Instance.UsuarioId,
                        Token = App.Instance.Token,
                        Uuid = App.Instance.GetUuid(Activity)
                    };
                    
                    // Messages may fire from the background task, so each is marshalled to the UI
                    // thread before showing a Snackbar.
                    repo.Messages += (s, log) =>
                    {
                        Activity.RunOnUiThread(() =>
                        {
                            Snackbar.Make(_contentLayout, log.Message, Snackbar.LengthLong).Show();
                        });
                    };
                    
                    // Sends the operadora's ANS number with the guia text, read from the field at
                    // this point.
                    await repo.SyncInternacao(operadora.NumeroAns, textNumeroGuia.Text);
                    Activity.RunOnUiThread(() =>
                    {
                        // After the sync the dialog closes and every tab on screen is reloaded, so
                        // the stay shows in the tab of its status.
                        dialog.Dismiss();
                        // Tabs whose view has not been created yet are skipped, since they have
                        // nothing to reload.
                        foreach (var fragment in _fragments.Where(x => x.View != null))
                            fragment.LoadItens();
                    });
                });
            };
        }
    }
}
