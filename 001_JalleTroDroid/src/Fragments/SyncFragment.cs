/*
 * Runs a data sync with the server and shows its progress. A SyncRepository built from the current
 * session reports log messages and a percentage through events, which are moved onto the UI thread
 * into a log list and a progress bar. After each sync run, the user's SyncHistory row is stamped
 * with the current time and shown. The host activity is told through OnSyncCompleted whether
 * errors occurred. A token whose expiry date is today or earlier triggers a warning but does not
 * block the sync.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Widget;
using JalleTro.Droid.Adapters;
using JalleTro.Library.Entities;
using JalleTro.Library.Repositories;
using JalleTro.Droid.ViewHolders;
using System.Threading.Tasks;

namespace JalleTro.Droid.Fragments
{
    public class SyncFragment : BaseFragment
    {
        #region Variables

        /// <summary>
        /// Every message reported during a sync is also written to this log.
        /// </summary>
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        private RelativeLayout _contentLayout;
        private SyncRepository _syncRepository;
        private ProgressBar _progress;
        private TextView _textLastSync;
        private Button _btnSync;
        private RecyclerAdapter<LogResult, LogResultViewHolder> _adapter;
        /// <summary>
        /// This stays null when the hosting context doesn't implement OnSyncCompleted, and then no
        /// completion callback is made.
        /// </summary>
        private OnSyncCompleted _syncCompleted;
        private DateTime _dataValidadeToken;
        private bool _tokenInvalido;

        #endregion Variables

        #region Fragment Event

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.SyncFragment, container, false);

            _contentLayout = view.FindViewById<RelativeLayout>(Resource.Id.contentLayout);
            _progress = view.FindViewById<ProgressBar>(Resource.Id.progressBar);
            _progress.Progress = 0;

            _adapter = new RecyclerAdapter<LogResult, LogResultViewHolder>(Resource.Layout.LogResultRow);
            // The log starts empty for each new view.
            _adapter.LoadList(new System.Collections.Generic.List<LogResult>());

            var recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
            recyclerView.OverScrollMode = OverScrollMode.Never;
            recyclerView.SetLayoutManager(new LinearLayoutManager(Activity, LinearLayoutManager.Vertical, false));
            recyclerView.SetAdapter(_adapter);

            // The session values are copied once when the view is created, so a later change to
            // the app session is not seen by this repository.
            _syncRepository = new SyncRepository
            {
                UsuarioId = App.Instance.UsuarioId,
                Token = App.Instance.Token,
                Uuid = App.Instance.GetUuid(Activity),
                Roles = App.Instance.Roles.ToList()
            };
            // Both events are raised from the sync's background task, so each handler hops to the
            // UI thread before touching views. After each message, the list scrolls back to
            // position 0. The activity is kept, since the sync goes on if the user leaves the screen.
            var activity = Activity;
            _syncRepository.Messages += (object sender, LogResult message) =>
            {
                activity.RunOnUiThread(() =>
                {
                    _adapter.Insert(message);
                    Logger.Info(message.Message);
                    recyclerView.SmoothScrollToPosition(0);
                });
            };
            _syncRepository.Percent += (object sender, int percent) =>
            {
                activity.RunOnUiThread(() =>
                {
                    _progress.Progress = percent;
                });
            };

            _textLastSync = view.FindViewById<TextView>(Resource.Id.textLastSync);
            using (UnitOfWork unitOfWork = new UnitOfWork())
            {
                // DATA ULTIMA SINCRONIZAÇÃO
                SyncHistory lastSync = unitOfWork.SyncHistoryRepo.GetById(x => x.UsuarioId == App.Instance.UsuarioId);
                // "Não Sincronizado" is shown when this user has no history row yet.
                _textLastSync.Text = lastSync?.Date.ToString("dd/MM/yyyy HH:mm:ss") ?? "Não Sincronizado";

                // DATA VALIDADE TOKEN
                var usuario = unitOfWork.UsuarioRepo.GetById(x => x.UsuarioId == App.Instance.UsuarioId);
                // A missing user row would throw here, so the logged-in user must already exist in
                // the local database.
                _dataValidadeToken = usuario.DataValidadeToken;
                // Only the dates are compared, so a token expiring at 23:00 today already counts
                // as invalid.
                _tokenInvalido = _dataValidadeToken.Date.CompareTo(DateTime.Now.Date) <= 0;
            }

            _btnSync = view.FindViewById<Button>(Resource.Id.btnSync);
            _btnSync.Click += SyncClick;

            // On a logout request, the repository is flagged and a sync starts at once, while the
            // view is still being created.
            if (Arguments != null && Arguments.GetString("SYNCACTION") == "LOGOUT")
            {
                _syncRepository.IsLogout = true;
                _btnSync.CallOnClick();
            }

            return view;
        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);

            if (context is OnSyncCompleted)
            {
                _syncCompleted = (OnSyncCompleted)context;
            }
        }

        #endregion Fragment Event

        #region Events

        /// <summary>
        /// The button stays disabled until the finally block re-enables it, so only one sync runs
        /// at a time from this screen.
        /// </summary>
        void SyncClick(object sender, EventArgs e)
        {
            _adapter.Clear();
            _progress.Visibility = ViewStates.Visible;
            _btnSync.Enabled = false;

            if (_tokenInvalido)
            {
                // With an expired token, the sync still runs. The success message is later
                // suppressed so that this indefinite warning is not replaced.
                Snackbar.Make(_contentLayout, "Suas credenciais estão desatualizadas, acesse o menu de configurações para atualizar.", Snackbar.LengthIndefinite)
                        .SetAction(Resource.String.ok, a => { })
                        .Show();
            }

            // The continuation runs whether Sync completed or threw; a sync that threw is reported as
            // an error and leaves the last-sync date as it was. HasError is what reports failure to
            // the host, which is told even if the user has left this screen meanwhile.
            var activity = Activity;
            Task.Run(() => _syncRepository.Sync()).ContinueWith(task =>
            {
                try
                {
                    if (task.IsFaulted)
                    {
                        _syncRepository.HasError = true;
                        activity.RunOnUiThread(() => _adapter.Insert(new LogResult { Message = task.Exception.GetBaseException().Message, LogType = Library.Enum.LogType.Error }));
                        return;
                    }

                    using (UnitOfWork unitOfWork = new UnitOfWork())
                    {
                        SyncHistory lastSync = unitOfWork.SyncHistoryRepo.GetById(x => x.UsuarioId == App.Instance.UsuarioId);
                        // The first sync for a user creates the history row.
                        if (lastSync == null)
                        {
                            lastSync = new SyncHistory { UsuarioId = App.Instance.UsuarioId };
                            unitOfWork.SyncHistoryRepo.Add(lastSync);
                        }
                        lastSync.Date = DateTime.Now;

                        // The stamp is saved before the label is updated, so the screen shows only
                        // a date that has been stored.
                        unitOfWork.SaveChanges();

                        activity.RunOnUiThread(() =>
                        {
                            _textLastSync.Text = lastSync.Date.ToString("dd/MM/yyyy HH:mm:ss");

                            if (!_tokenInvalido)
                            {
                                Snackbar.Make(_contentLayout, "Sincronização concluída", Snackbar.LengthLong).Show();
                            }
                        });
                    }
                }
                finally
                {
                    // Running this in finally re-enables the button and hides the progress bar
                    // even if saving the history throws.
                    activity.RunOnUiThread(() =>
                    {
                        _btnSync.Enabled = true;
                        _progress.Visibility = ViewStates.Invisible;

                        if (_syncCompleted != null)
                        {
                            _syncCompleted.SyncCompleted(_syncRepository.HasError);
                        }
                    });
                }
            });
        }

        #endregion

        #region Interfaces

        /// <summary>
        /// Host activities implement this to be told when a sync attempt has ended and whether the
        /// repository recorded errors.
        /// </summary>
        public interface OnSyncCompleted
        {
            void SyncCompleted(bool hasError);
        }

        #endregion Interfaces
    }
}
