/*
 * Shows one sync log entry as a single line of text, prefixed by its timestamp and, for errors,
 * marked with "Erro: " in red.
 */
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using JalleTro.Library.Entities;
using JalleTro.Library.Enum;

namespace JalleTro.Droid.ViewHolders
{
    public class LogResultViewHolder : BaseViewHolder<LogResult>
    {
        public TextView TextMessage { get; private set; }

        private ColorStateList _colors;
    
        public LogResultViewHolder(View itemView) : base(itemView)
        {
            TextMessage = itemView.FindViewById<TextView>(Resource.Id.text_message);
            // Default colors are saved so LoadItems can reset them first; otherwise a recycled row
            // that once showed an error would stay red.
            _colors = TextMessage.TextColors;
        }
        
        public override void LoadItems(LogResult item)
        {
            var header = "";
            TextMessage.SetTextColor(_colors);

            if (item.LogType == LogType.Error)
            {
                header = "Erro: ";
                TextMessage.SetTextColor(Color.Red);
            }
            TextMessage.Text = $"[{item.LogDate:dd/MM/yyyy HH:mm:ss}] {header}{item.Message}";
        }
    }
}
