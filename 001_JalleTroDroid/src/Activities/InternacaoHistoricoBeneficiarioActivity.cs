/*
 * Lists the history entries of one beneficiary, whose id comes from the intent. The list is shown
 * with row dividers. Loading starts after the progress bar is shown, runs on a thread-pool thread,
 * and hands the results back to the UI thread, which fills the adapter and hides the bar.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using JalleTro.Droid.Adapters;
using JalleTro.Droid.ViewHolders;
using JalleTro.Library.Entities;
using JalleTro.Library.Repositories;

namespace JalleTro.Droid.Activities
{
    [Activity(ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, WindowSoftInputMode = SoftInput.StateHidden | SoftInput.AdjustResize)]
    public class InternacaoHistoricoBeneficiarioActivity : BaseActivity
    {
        private int _beneficiarioId;
        private RecyclerAdapter<HistoricoBeneficiario, HistoricoBeneficiarioViewHolder> _adapter;
        private Android.Widget.ProgressBar _progressBar;
        internal override int LayoutId => Resource.Layout.activity_internacao_historico_beneficiario;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // A missing extra gives 0, which is then used as an ordinary id in the query.
            _beneficiarioId = Intent.GetIntExtra("BeneficiarioId", 0);

            _adapter = new RecyclerAdapter<HistoricoBeneficiario, HistoricoBeneficiarioViewHolder>(Resource.Layout.internacao_historico_beneficiario_item);
            var recyclerView = FindViewById<RecyclerView>(Resource.Id.recycler_view);
            recyclerView.SetAdapter(_adapter);
            var linearLayoutManager = new LinearLayoutManager(this, LinearLayoutManager.Vertical, false);
            recyclerView.SetLayoutManager(linearLayoutManager);
            recyclerView.AddItemDecoration(new DividerItemDecoration(this, linearLayoutManager.Orientation));
            _progressBar = FindViewById<Android.Widget.ProgressBar>(Resource.Id.progress_bar);
            // Runs on the UI thread once the view processes its queue. The bar is made visible
            // there, and the query is pushed to the thread pool so it does not block the UI.
            _progressBar.Post(() =>
            {
                _progressBar.Visibility = ViewStates.Visible;
                System.Threading.ThreadPool.QueueUserWorkItem(x => LoadItens());
            });

            
        }

        /// <summary>
        /// Views are changed only inside RunOnUiThread, because this method starts on a thread-pool
        /// thread and may continue off the UI thread after the await.
        /// </summary>
        private async void LoadItens()
        {
            using (var unitOfWork = new UnitOfWork())
            {
                var lista = await unitOfWork.HistoricoBeneficiarioRepo.GetAsync(x => x.BeneficiarioId == _beneficiarioId);

                RunOnUiThread(() =>
                {
                    _adapter.LoadList(lista);
                    _progressBar.Visibility = ViewStates.Gone;
                });
            }
        }
    }
}
