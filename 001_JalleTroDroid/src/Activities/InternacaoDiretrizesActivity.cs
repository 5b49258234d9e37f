/*
 * Shows the list of Diretriz records belonging to the procedure id passed in the launching intent.
 * OnCreate sets up a vertical RecyclerView with dividers and then posts a step that shows the
 * progress bar and queues the load on the thread pool. The load filters the repository by
 * procedure id and hands the list to the adapter on the UI thread, hiding the progress bar
 * afterwards.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using JalleTro.Droid.Adapters;
using JalleTro.Droid.ViewHolders;
using JalleTro.Library.Entities;
using JalleTro.Library.Repositories;
using System.Threading;
using Android.Support.V7.Widget;

namespace JalleTro.Droid.Activities
{
    [Activity(WindowSoftInputMode = Android.Views.SoftInput.AdjustResize | Android.Views.SoftInput.StateHidden,
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class InternacaoDiretrizesActivity : BaseActivity
    {
        /// <summary>
        /// Read from the "ProcedimentoId" extra; when it is absent the value is 0, and the query
        /// filters on 0.
        /// </summary>
        int _procedimentoId;
        RecyclerAdapter<Diretriz, DiretrizViewHolder> _adapter;
        ProgressBar _progressBar;

        internal override int LayoutId
        {
            get
            {
                return Resource.Layout.activity_internacao_diretriz;
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _procedimentoId = Intent.GetIntExtra("ProcedimentoId", 0);

            _adapter = new RecyclerAdapter<Diretriz, DiretrizViewHolder>(Resource.Layout.list_item_diretriz);
            var recyclerView = FindViewById<RecyclerView>(Resource.Id.recyclerView);
            recyclerView.SetAdapter(_adapter);

            var layoutManager = new LinearLayoutManager(this, LinearLayoutManager.Vertical, false);
            recyclerView.SetLayoutManager(layoutManager);
            recyclerView.AddItemDecoration(new DividerItemDecoration(this, layoutManager.Orientation));

            _progressBar = FindViewById<ProgressBar>(Resource.Id.progress_bar);
            // Posted so it runs after OnCreate returns; the database work is moved off the UI
            // thread.
            _progressBar.Post(() =>
            {
                _progressBar.Visibility = Android.Views.ViewStates.Visible;
                ThreadPool.QueueUserWorkItem(x => LoadItens());
            });
        }

        /// <summary>
        /// Called from a thread-pool callback. The adapter and progress bar are touched only inside
        /// RunOnUiThread because views belong to the UI thread.
        /// </summary>
        async void LoadItens()
        {
            using (var unitOfWork = new UnitOfWork())
            {
                var list = await unitOfWork.DiretrizRepo.GetAsync(x => x.ProcedimentoId == _procedimentoId, null);
                RunOnUiThread(() =>
                {
                    _adapter.LoadList(list);
                    _progressBar.Visibility = Android.Views.ViewStates.Gone;
                });
            }
        }
    }
}
