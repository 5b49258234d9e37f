/*
 * Listens for connectivity changes and reports to a callback whether an active network is
 * connected.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;

namespace JalleTro.Droid.Receivers
{
    [BroadcastReceiver(Enabled = true)]
    [IntentFilter(new[] { "android.net.conn.CONNECTIVITY_CHANGE" })]
    public class NetworkReceiver : BroadcastReceiver
    {
        private readonly Action<bool> _receiveAction;
    
        // The empty constructor lets Android create the receiver itself; such an instance has no
        // callback and only computes the status.
        public NetworkReceiver()
        {
        }
        
        public NetworkReceiver(Action<bool> receiveAction) : this()
        {
            _receiveAction = receiveAction;
        }
        
        public override void OnReceive(Context context, Intent intent)
        {
            // False whenever the service or an active network is missing.
            var networkStatus = (context.GetSystemService(Context.ConnectivityService) as ConnectivityManager)?.ActiveNetworkInfo?.IsConnected ?? false;
            
            // Notifica os observes
            _receiveAction?.Invoke(networkStatus);
        }
    }
}
