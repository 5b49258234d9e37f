/*
 * Search box that looks up code tables as the user types: each non-blank query runs GetData
 * against the local repository, lists the results in a popup anchored under the field, and passes
 * a tapped result to SelectItem, after which the popup closes and the query resets. By default
 * results come from TabelaValor rows of the table named by TableId, and picks are appended without
 * duplicates to the adapter of CustomListView, so both must be set before typing.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using JalleTro.Droid.Adapters;
using JalleTro.Droid.ViewModels;
using JalleTro.Library.Entities;
using JalleTro.Library.Repositories;

namespace JalleTro.Droid.Widget
{
    [Register("JalleTro.Droid.Widget.SearchField")]
    public class SearchField : SearchView
    {
        private UnitOfWork _unitOfWork = new UnitOfWork();
        private ListPopupWindow _popup;
        private SelectViewModel[] _data;

        public FindBy FindBy { get; set; } = FindBy.Value;
        public string TableId { get; set; }
        public CustomListView CustomListView { get; set; }
        public Action<SelectViewModel> SelectItem { get; set; }
        public Func<UnitOfWork, string, SelectViewModel[]> GetData { get; set; }
        
        public SearchField(Context context) : base(context) { InitComponent(); }
        public SearchField(Context context, IAttributeSet attrs) : base(context, attrs) { InitComponent(); }

        private void InitComponent()
        {
            SetIconifiedByDefault(false);
            SetQueryHint("Pesquisar");

            QueryTextChange += (sender, e) =>
            {
                if (!string.IsNullOrWhiteSpace(e.NewText))
                {
                    var newPopup = _popup == null;
                    if (newPopup)
                    {
                        // The popup is created on the first non-blank query and reused until a
                        // pick or a blank query drops it; its height is fixed at 200 pixels.
                        _popup = new ListPopupWindow(Context)
                        {
                            AnchorView = this,
                            Height = 200
                        };
                    }

                    _data = GetData(_unitOfWork, e.NewText);

                    _popup.SetAdapter(new ArrayAdapter<SelectViewModel>(Context, Android.Resource.Layout.SimpleListItem1, _data));
                    // Each popup gets one tap handler, which reads the latest results.
                    if (newPopup) _popup.ItemClick += (sender1, e1) =>
                    {
                        // Guards the position against the latest result array.
                        if (_data.Length > e1.Position)
                        {
                            var item = _data[e1.Position];

                            try
                            {
                                SelectItem(item);
                            }
                            catch (Exception ex)
                            {
                                Toast.MakeText(Context, "SELECT ITEM -> " + ex.Message, ToastLength.Long).Show();
                            }
                            
                            _popup?.Dismiss();
                            _popup = null;
                            
                            // Passing false changes the text without submitting; the resulting
                            // empty-text event only takes the blank branch below.
                            SetQuery("", false);
                            ClearFocus();
                        }
                    };

                    // An empty result leaves the popup hidden rather than showing an empty list.
                    if (!_popup.IsShowing && _data.Any())
                        _popup.Show();
                }
                else
                {
                    _popup?.Dismiss();
                    _popup = null;
                }
            };

            SelectItem = item =>
            {
                var adapter = CustomListView.Adapter as ListAdapter<SelectViewModel>;

                // Duplicates are judged by Value, which holds the description, so two entries with
                // the same description and different codes count as one.
                var contains = adapter.ContainsInList(x => x.Value == item.Value);
                if (!contains)
                {
                    adapter.Add(item);
                }
            };
            
            GetData = (unitOfWork, text) =>
            {
                // Both sides are lowercased, so matching ignores case: "abc" finds a description
                // containing "ABC".
                var lowerText = text.ToLower();

                System.Linq.Expressions.Expression<Func<TabelaValor, bool>> predicate = x => x.Tabela.NomeReferencia == TableId && (x.Valor.ToLower().Contains(lowerText) || x.Descricao.ToLower().Contains(lowerText));

                // Results are ordered by description, then code, with the code going into ValueId
                // and the description into Value.
                var itens = unitOfWork.TabelaValorRepo
                    .Get(predicate, q => q.OrderBy(x => x.Descricao).ThenBy(x => x.Valor))
                    .Select(x => new SelectViewModel()
                    {
                        ValueId = x.Valor,
                        Value = x.Descricao
                    })
                    .ToArray();

                return itens;
            };
        }
    }
}
