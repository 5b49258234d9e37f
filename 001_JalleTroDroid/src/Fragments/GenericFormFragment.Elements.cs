/*
 * The form's inputs: one per layout element, by ElementType. "date" is a DateEditText; "number"
 * a numeric field; "decimal" and "money" numeric fields with three and two implied decimals;
 * "select" one of its Options (a spinner) when SingleSelect, else any of them, like "check"
 * (stored ';'-joined); "table" values of the table named by TableId (codes stored ';'-joined, one
 * when SingleSelect); "operator" and "auxiliar" are the parts of a totalizer's formula and get no
 * input; any other type is a text field. A field shows its stored value, else its default
 * (Element.Value, decoded and stored at once), saves every change and refreshes the totalizers,
 * and is locked once the document is finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Widget;
using JalleTro.Droid.Adapters;
using JalleTro.Droid.ViewModels;
using JalleTro.Droid.Widget;
using JalleTro.Library.DTO;
using JalleTro.Library.Layout;
using JalleTro.Library.Repositories;

namespace JalleTro.Droid.Fragments
{
    public partial class GenericFormFragment
    {
        /// <summary>
        /// Operator and auxiliar elements return before anything else, so they get no view and no
        /// entry in listaElementos.
        /// </summary>
        private void CreateElement(LayoutInflater inflater, ViewGroup container, LinearLayout layout, Element element)
        {
            if (element.ElementType == "operator" || element.ElementType == "auxiliar")
                return;

            var value = GetValue(element.Tag);
            // The default is used only when nothing is stored; a date default becomes a short date
            // string in the current culture.
            if (value == null && element.Value != null)
            {
                var decoded = DecodeValue(element.Value);
                value = decoded is DateTime data ? data.ToShortDateString() : decoded?.ToString();
                // A decoded default is stored at once, unless the document is finished or the
                // value is empty, so it counts as filled. It goes through SaveValue rather than
                // Save, which leaves the totalizers untouched while the form is built.
                if (!_finalizado && !string.IsNullOrEmpty(value))
                    SaveValue(element.Tag, value);
            }

            // Preenchido is 1 for a non-empty value and 0 otherwise, fixed when the form is built.
            listaElementos.Add(new ElementosTelaDTO { TagElemento = element.Tag, Preenchido = string.IsNullOrEmpty(value) ? 0 : 1 });

            View view;
            switch (element.ElementType)
            {
                case "date":
                    view = CreateDate(inflater, container, element, value);
                    break;
                case "number":
                    view = CreateText(inflater, container, Resource.Layout.generic_form_element_number, element, value, null);
                    break;
                case "decimal":
                    view = CreateText(inflater, container, Resource.Layout.generic_form_element_number, element, value, DecimalTextChanged);
                    break;
                case "money":
                    view = CreateText(inflater, container, Resource.Layout.generic_form_element_number, element, value, MoneyTextChanged);
                    break;
                // The guarded case comes first, so only a single-select "select" gets a spinner;
                // any other "select" falls through to check boxes.
                case "select" when element.SingleSelect:
                    view = CreateSelect(inflater, container, element, value);
                    break;
                case "select":
                case "check":
                    view = CreateCheck(inflater, container, element, value);
                    break;
                case "table":
                    view = CreateTable(inflater, container, element, value);
                    break;
                default:
                    view = CreateText(inflater, container, Resource.Layout.generic_form_element_text, element, value, null);
                    break;
            }

            // Mandatory elements get " *" after their label.
            view.FindViewById<TextView>(Resource.Id.txt_label).Text = element.ehObrigatorio ? $"{element.Placeholder} *" : element.Placeholder;
            layout.AddView(view);
        }

        /// <summary>
        /// Every edit saves its value and then recomputes the totalizers, so they always reflect
        /// the latest value.
        /// </summary>
        private void Save(string tag, string value)
        {
            SaveValue(tag, value);
            UpdateTotalizers();
        }

        private View CreateText(LayoutInflater inflater, ViewGroup container, int layoutId, Element element, string value,
            EventHandler<Android.Text.TextChangedEventArgs> format)
        {
            var view = inflater.Inflate(layoutId, container, false);
            var editText = view.FindViewById<EditText>(Resource.Id.txt_value);
            editText.Text = value ?? "";
            editText.Enabled = !_finalizado;

            // The format handler rewrites the text first, so the save reads the formatted value.
            if (format != null)
                editText.TextChanged += format;
            editText.TextChanged += (sender, e) => Save(element.Tag, editText.Text);

            return view;
        }

        private View CreateDate(LayoutInflater inflater, ViewGroup container, Element element, string value)
        {
            var view = inflater.Inflate(Resource.Layout.generic_form_element_date, container, false);
            var dateEditText = view.FindViewById<DateEditText>(Resource.Id.txt_value);
            dateEditText.FragmentManager = Activity.SupportFragmentManager;
            // A value that parses as a date goes through SetValue; anything else, such as empty,
            // is shown as raw text.
            if (DateTime.TryParse(value, out var data))
                dateEditText.SetValue(data);
            else
                dateEditText.Text = value ?? "";
            dateEditText.Enabled = !_finalizado;
            // Each text change saves the text as shown.
            dateEditText.TextChanged += (sender, e) => Save(element.Tag, dateEditText.Text);

            return view;
        }

        private View CreateSelect(LayoutInflater inflater, ViewGroup container, Element element, string value)
        {
            var view = inflater.Inflate(Resource.Layout.generic_form_element_select, container, false);
            var spinner = view.FindViewById<Spinner>(Resource.Id.spinner_value);
            // With no Options the spinner holds only the blank row.
            var options = element.Options?.ToList() ?? new List<Element>();

            // The first row is blank: no option chosen.
            var values = new List<string> { "" };
            // Values and labels are built in the same order, so position i maps a label to its
            // value; options A with Value "1" and B with only Tag "b" give ["", "1", "b"].
            values.AddRange(options.Select(OptionValue));
            var labels = new List<string> { "" };
            labels.AddRange(options.Select(x => x.Placeholder ?? OptionValue(x)));

            spinner.Adapter = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SimpleSpinnerItem, labels);
            // A stored value not among the options gives IndexOf -1, which Math.Max turns into the
            // blank row.
            spinner.SetSelection(Math.Max(0, values.IndexOf(value ?? "")));
            spinner.Enabled = !_finalizado;
            spinner.ItemSelected += (sender, e) =>
            {
                // Android also reports the initial selection; only a real change is saved.
                if (values[e.Position] != (GetValue(element.Tag) ?? ""))
                    Save(element.Tag, values[e.Position]);
            };

            return view;
        }

        private View CreateCheck(LayoutInflater inflater, ViewGroup container, Element element, string value)
        {
            var view = inflater.Inflate(Resource.Layout.generic_form_element_check, container, false);
            var optionsLayout = view.FindViewById<LinearLayout>(Resource.Id.layout_options);
            // "a;b" yields ["a", "b"], and an empty value yields [""], which matches no option.
            var checkedValues = (value ?? "").Split(';');
            var checkBoxes = new List<(CheckBox CheckBox, string Value)>();

            foreach (var option in element.Options ?? Enumerable.Empty<Element>())
            {
                var optionValue = OptionValue(option);
                var checkBox = (CheckBox)inflater.Inflate(Resource.Layout.generic_form_element_option, optionsLayout, false);
                checkBox.Text = option.Placeholder ?? optionValue;
                checkBox.Checked = checkedValues.Contains(optionValue);
                checkBox.Enabled = !_finalizado;
                // Each change rebuilds the whole value from the boxes in option order; with A and
                // C checked it saves "A;C". The handler reads checkBoxes when it fires, after the
                // loop has added every box.
                checkBox.CheckedChange += (sender, e) =>
                    Save(element.Tag, string.Join(";", checkBoxes.Where(x => x.CheckBox.Checked).Select(x => x.Value)));

                checkBoxes.Add((checkBox, optionValue));
                optionsLayout.AddView(checkBox);
            }

            return view;
        }

        private View CreateTable(LayoutInflater inflater, ViewGroup container, Element element, string value)
        {
            var view = inflater.Inflate(Resource.Layout.generic_form_element_table, container, false);
            var searchField = view.FindViewById<SearchField>(Resource.Id.search_value);
            var listView = view.FindViewById<CustomListView>(Resource.Id.list_values);

            // Only the codes are stored; their descriptions come from the table.
            List<SelectViewModel> itens;
            using (var unitOfWork = new UnitOfWork())
            {
                // Empty entries are dropped, so an empty value gives no items; each code's
                // description is taken from the first matching row of the table named by TableId,
                // and an unknown code keeps a null description.
                itens = (value ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(codigo => new SelectViewModel
                    {
                        ValueId = codigo,
                        Value = unitOfWork.TabelaValorRepo.Get(x => x.Tabela.NomeReferencia == element.TableId && x.Valor == codigo).FirstOrDefault()?.Descricao
                    })
                    .ToList();
            }

            var adapter = new ListAdapter<SelectViewModel>(Activity, Resource.Layout.list_item_select, itens);
            adapter.GetItemView = (itemView, item) =>
            {
                itemView.FindViewById<TextView>(Resource.Id.text_descricao).Text = item.ToString();
                itemView.FindViewById<ImageButton>(Resource.Id.buttonDelete).Visibility = _finalizado ? ViewStates.Gone : ViewStates.Visible;
            };
            // Any change to the list saves its codes ';'-joined, e.g. "10;20".
            adapter.ListChanged += (sender, list) => Save(element.Tag, string.Join(";", list.Select(x => x.ValueId)));
            listView.Adapter = adapter;

            searchField.TableId = element.TableId;
            searchField.CustomListView = listView;
            searchField.Visibility = _finalizado ? ViewStates.Gone : ViewStates.Visible;
            if (element.SingleSelect)
            {
                // In single-select mode a new pick replaces the only item, so the stored value
                // keeps at most one code.
                searchField.SelectItem = item =>
                {
                    if (adapter.Count > 0)
                        adapter.RemoveAt(0);
                    adapter.Add(item);
                };
            }

            return view;
        }

        /// <summary>
        /// The option's Value as text, or its Tag when Value is null.
        /// </summary>
        private static string OptionValue(Element option)
        {
            return option.Value?.ToString() ?? option.Tag;
        }
    }
}
