/*
 * Shows one tab of admissions. The tab is defined by a query expression given at construction, and
 * its rows are reloaded from the local repository each time the fragment resumes. On top of that
 * query, the user's criteria are applied in memory through an InternacaoFilter shared with the
 * adapter, which the FilterBy methods update before asking the adapter to refilter. Tapping a row
 * opens the admission's documents screen. Filter must be assigned before the view is created,
 * because the adapter takes it then and the FilterBy methods dereference it.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Support.V7.Widget;
using Android.Widget;
using JalleTro.Droid.Adapters;
using JalleTro.Droid.Activities;
using JalleTro.Library.Entities;
using JalleTro.Library.Repositories;
using JalleTro.Droid.ViewHolders;
using JalleTro.Droid.Filters;

namespace JalleTro.Droid.Fragments
{
    public class InternacoesListFragment : TabFragment
    {
        #region Variables

        private RecyclerAdapter<Internacao, InternacaoViewHolder> _adapter;
        private ProgressBar _progressBar;
        private readonly int _position;
        private readonly string _tabName;
        /// <summary>
        /// The expression restricts the repository query for this tab and is separate from the
        /// user's in-memory Filter.
        /// </summary>
        private readonly Expression<Func<Internacao, bool>> _filtro;

        #endregion Variables

        #region TabFragment

        public InternacoesListFragment(int position, string name, Expression<Func<Internacao, bool>> expression)
        {
            _position = position;
            _tabName = name;
            _filtro = expression;
        }

        #endregion TabFragment

        #region Properties

        public InternacaoFilter Filter { get; set; }

        public override string TabName => _tabName;

        public override int Position => _position;

        #endregion Properties

        #region Fragment Event

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.InternacoesListFragment, container, false);

            _adapter = new RecyclerAdapter<Internacao, InternacaoViewHolder>(Resource.Layout.InternacaoRow);
            // The adapter holds the same filter instance, so the setters below change the
            // adapter's filter directly.
            _adapter.Filter = Filter;
            _adapter.ItemClick += (object sender, Internacao item, int position) =>
            {
                var transactionIntent = new Intent(Activity, typeof(InternacaoDocsActivity));
                // Only the id is passed; the documents activity reads it back under the
                // "InternacaoId" key.
                transactionIntent.PutExtra("InternacaoId", item.InternacaoId);
                StartActivity(transactionIntent);
            };

            var recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
            recyclerView.SetAdapter(_adapter);

            var layoutManager = new LinearLayoutManager(Activity, LinearLayoutManager.Vertical, false);
            recyclerView.SetLayoutManager(layoutManager);
            recyclerView.AddItemDecoration(new DividerItemDecoration(Activity, layoutManager.Orientation));

            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            // Posting to the progress bar puts the spinner and the load on the UI thread's queue,
            // after the resume has finished. The list is reloaded on every resume, so changes made
            // on other screens show up when returning.
            _progressBar.Post(() =>
            {
                _progressBar.Visibility = ViewStates.Visible;
                LoadItens();
            });
        }

        #endregion Fragment Event

        #region Public Methods

        /// <summary>
        /// The null check means calls made before OnCreateView are silently dropped.
        /// </summary>
        public void AddInternacao(Internacao internacao)
        {
            _adapter?.Insert(internacao);
        }

        public void FilterByName(string name)
        {
            if (_adapter == null)
                return;

            (_adapter.Filter as InternacaoFilter).NomeBeneficiario = name;
            _adapter.ApplyFilter();
        }

        public void FilterByPrestadorName(string name)
        {
            if (_adapter == null)
                return;

            (_adapter.Filter as InternacaoFilter).NomePrestador = name;
            _adapter.ApplyFilter();
        }

        /// <summary>
        /// Passing 0 clears the id criterion, which switches the filter back to matching by
        /// provider name.
        /// </summary>
        public void FilterByPrestador(int id)
        {
            if (_adapter == null)
                return;

            (_adapter.Filter as InternacaoFilter).PrestadorId = id;
            _adapter.ApplyFilter();
        }

        public void FilterByDataInternacao(DateTime? date)
        {
            if (_adapter == null)
                return;

            (_adapter.Filter as InternacaoFilter).DataInternacao = date;
            _adapter.ApplyFilter();
        }

        public void FilterByNumeroGuia(string numeroGuia)
        {
            if (_adapter == null)
                return;

            (_adapter.Filter as InternacaoFilter).NumeroGuia = numeroGuia;
            _adapter.ApplyFilter();
        }

        public void FilterBySenha(string senha)
        {
            if (_adapter == null)
                return;

            (_adapter.Filter as InternacaoFilter).Senha = senha;
            _adapter.ApplyFilter();
        }

        public void ApplyFilter()
        {
            _adapter?.ApplyFilter();
        }

        /// <summary>
        /// The patient and provider names are not reset here. With PrestadorId back at 0, any
        /// NomePrestador still set becomes the active provider criterion.
        /// </summary>
        public void ClearFilters()
        {
            if (_adapter == null)
                return;

            if (_adapter.Filter is InternacaoFilter filter)
            {
                filter.PrestadorId = 0;
                filter.DataInternacao = null;
                filter.NumeroGuia = null;
                filter.Senha = null;

                _adapter.ApplyFilter();
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// A fresh UnitOfWork is used for each load and disposed after the results are posted to
        /// the UI thread. Rows come ordered by patient name, and the adapter's filter is applied to
        /// them by LoadList.
        /// </summary>
        internal void LoadItens()
        {
            var unitOfWork = new UnitOfWork();
            unitOfWork.InternacaoRepo.GetAsync(_filtro, x => x.OrderBy(o => o.Beneficiario.Nome)).ContinueWith(task =>
            {
                try
                {
                    // A failed query leaves the list as it was and is shown in a Toast.
                    Activity.RunOnUiThread(() =>
                    {
                        if (task.IsFaulted)
                            Toast.MakeText(Activity, task.Exception.GetBaseException().Message, ToastLength.Long).Show();
                        else
                            _adapter.LoadList(task.Result);
                        _progressBar.Visibility = ViewStates.Gone;
                    });
                }
                finally
                {
                    unitOfWork.Dispose();
                }
            });
        }

        #endregion
    }
}
