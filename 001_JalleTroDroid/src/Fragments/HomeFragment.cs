/*
 * Builds the home screen: when the view is created it reads the current user's sync record and the
 * stored announcements through one unit of work, fills in the last sync date, and shows the last
 * announcement or hides the announcement widgets. Two cards move to other screens through
 * MainActivity, which both displays the screen and checks the matching navigation item. The
 * options menu shows the server and app version in one item's title, and one item calls Sair on
 * the host activity.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using JalleTro.Droid.Activities;
using System.Collections.Generic;
using JalleTro.Library.Repositories;
using System;
using Android.Widget;

namespace JalleTro.Droid.Fragments
{
    public class HomeFragment : BaseFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Without this flag the host never calls OnCreateOptionsMenu for this fragment, so the
            // version title would not appear.
            this.HasOptionsMenu = true;

            View view = inflater.Inflate(Resource.Layout.fragment_home, container, false);
            // All repository reads happen inside this block, and the unit of work is disposed
            // before the click handlers are attached.
            using (var unitOfWork = new UnitOfWork())
            {
                var syncLocal = unitOfWork.SyncHistoryRepo.GetById(x => x.UsuarioId == App.Instance.UsuarioId);
                TextView dataSync = (TextView)view.FindViewById(Resource.Id.DataUltimaSincronizacao);
                // A found record prints as day/month/year with 24-hour time; a null record falls
                // through to the fixed text.
                dataSync.Text = syncLocal?.Date.ToString("dd/MM/yyyy HH:mm:ss") ?? "Não Sincronizado";

                TextView tvComunicado = (TextView)view.FindViewById(Resource.Id.tvComunicado);
                TextView tvComunicadoLabel = (TextView)view.FindViewById(Resource.Id.tvComunicadoLabel);
                TextView tvAutorComunicado = (TextView)view.FindViewById(Resource.Id.tvAutorComunicado);
                TextView tvDataComunicado = (TextView)view.FindViewById(Resource.Id.tvDataComunicado);
                Android.Support.V7.Widget.CardView card_comunicado = (Android.Support.V7.Widget.CardView) view.FindViewById(Resource.Id.card_comunicado);
                List<Library.Entities.Comunicado> comunicados = unitOfWork.ComunicadoRepo.Get();
                // The entry at the highest index is treated as the latest. With three items, index
                // 2 is shown. With an empty list this is -1, but the count check keeps it from
                // being used.
                int lastComunicado = comunicados.Count - 1;
                if (comunicados.Count > 0)
                {
                    var comunicado = comunicados[lastComunicado];
                    // A null entry skips both branches, so the widgets keep the text and
                    // visibility the layout gives them.
                    if (comunicado != null)
                    {
                        if (comunicado.DescricaoComunicado == null || comunicado.DescricaoComunicado.Equals(""))
                        {
                            // Invisible hides the views but keeps their space in the layout,
                            // unlike Gone.
                            tvComunicado.Visibility = ViewStates.Invisible;
                            card_comunicado.Visibility = ViewStates.Invisible;
                            tvComunicadoLabel.Visibility = ViewStates.Invisible;
                            tvAutorComunicado.Visibility = ViewStates.Invisible;
                            tvDataComunicado.Visibility = ViewStates.Invisible;
                        }
                        else
                        {
                            tvComunicado.Text = comunicado.DescricaoComunicado;
                            tvAutorComunicado.Text = comunicado.AutorComunicado;
                            // Uses the short date pattern of the device's current culture.
                            tvDataComunicado.Text = comunicado.DataCriacao.ToShortDateString();
                        }
                    }
                }
                else
                {
                    tvComunicado.Visibility = ViewStates.Invisible;
                    card_comunicado.Visibility = ViewStates.Invisible;
                    tvComunicadoLabel.Visibility = ViewStates.Invisible;
                    tvAutorComunicado.Visibility = ViewStates.Invisible;
                    tvDataComunicado.Visibility = ViewStates.Invisible;
                }
            }

            var send = (Android.Support.V7.Widget.CardView)view.FindViewById(Resource.Id.card_send);
            // The handlers are attached each time the view is created, on that view's new cards.
            send.Click += OnSendClick;

            var audit = (Android.Support.V7.Widget.CardView)view.FindViewById(Resource.Id.card_audit);
            audit.Click += OnAuditClick;

            return view;
        }

        private void OnSendClick(object sender, EventArgs e)
        {
            // If the fragment is hosted by another activity type, the cast yields null and the
            // click does nothing.
            var activity = Activity as MainActivity;
            if (activity != null)
            {
                activity.DisplayView(Resource.Id.nav_sincronizacao);
                activity.NavigationView.SetCheckedItem(Resource.Id.nav_sincronizacao);
            }
        }

        private void OnAuditClick(object sender, EventArgs e)
        {
            var activity = Activity as MainActivity;
            if (activity != null)
            {
                activity.DisplayView(Resource.Id.nav_iniciar_auditoria);
                activity.NavigationView.SetCheckedItem(Resource.Id.nav_iniciar_auditoria);
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.main, menu);
            base.OnCreateOptionsMenu(menu, inflater);

            App.Instance.ServidorURL = App.Instance.ServidorURL;

            // Flags of 0 request only the basic package info, which includes the version name.
            var packageInfo = Application.Context.ApplicationContext.PackageManager.GetPackageInfo(Application.Context.ApplicationContext.PackageName, 0);
            var VersaoNumber = packageInfo.VersionName;
            // The title reads as operator, environment and version joined by " - ", for example "X
            // - Y - 1.0".
            menu.FindItem(Resource.Id.ActionListagem).SetTitle(App.Instance.ServidorOperadora + " - " + App.Instance.ServidorAmbiente + " - " + VersaoNumber);
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.ActionGps:
                    var activity = Activity as MainActivity;
                    if (activity != null)
                    {
                        activity.Sair();
                    }
                    // Returning true marks the item as handled; every other item goes to the base
                    // implementation.
                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}
