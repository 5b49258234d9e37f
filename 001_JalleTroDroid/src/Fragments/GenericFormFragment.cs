/*
 * Builds one form section's screen from its element definitions and persists each field's value as
 * AuditoriaDado records keyed by document, tag and optional row index. OnCreateView loads the
 * document and its Internacao, merges elements into position-ordered units (groupers, totalizers
 * and plain fields) and inflates a layout for each. Repeatable groupers give every row its own
 * "::INDEX::n" tag suffix, which GetTag splits back into variable and Agrupador for SaveValue,
 * GetValue and DeleteValue. Totalizer boxes are kept in _totalizers, and UpdateTotalizer rebuilds
 * each total from an arithmetic expression over summed field values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using NCalc;
using JalleTro.Droid.Activities;
using JalleTro.Droid.Extensions;
using JalleTro.Droid.ViewModels;
using JalleTro.Droid.Widget;
using JalleTro.Library.DTO;
using JalleTro.Library.Entities;
using JalleTro.Library.Enum;
using JalleTro.Library.Extensions;
using JalleTro.Library.Layout;
using JalleTro.Library.Repositories;

namespace JalleTro.Droid.Fragments
{
    public partial class GenericFormFragment : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// Id of the document whose stored values this fragment reads and writes; every repository
        /// query below filters on it.
        /// </summary>
        private readonly int _documentoId;
        /// <summary>
        /// Loaded in OnCreateView; it sets _finalizado and supplies the InternacaoId.
        /// </summary>
        private Documento _documento;
        /// <summary>
        /// Root object for the "[Internacao.x.y]" paths resolved by DecodeValue.
        /// </summary>
        private Internacao _internacao;
        /// <summary>
        /// Every section of the form. Totalizer expressions can reference fields and totalizers
        /// from any of them, not only _section.
        /// </summary>
        private readonly IEnumerable<Section> _sections;
        /// <summary>
        /// The section this fragment renders; its Elements, Groupers and Totalizers drive the
        /// layout.
        /// </summary>
        private readonly Section _section;
        /// <summary>
        /// True when the document is Finalizado or Enviado; it hides the add and remove row
        /// buttons.
        /// </summary>
        private bool _finalizado;
        /// <summary>
        /// Total boxes of this section. Each has its Id and Tag set to the totalizer id so
        /// UpdateTotalizers and UpdateTotalizer can find it. The list is recreated on every
        /// OnCreateView.
        /// </summary>
        private List<EditText> _totalizers;

        public event EventHandler<LogResult> Messages;

        public GenericFormFragment(IEnumerable<Section> sections, Section section, int documentoId)
        {
            _sections = sections;
            _section = section;
            _documentoId = documentoId;
        }

        List<ElementosTelaDTO> listaElementos = new List<ElementosTelaDTO>();

        public override View OnCreateView(
            LayoutInflater inflater,
            ViewGroup container,
            Bundle savedInstanceState)
        {
            _totalizers = new List<EditText>();

            // The layout is inflated before any data check, so a section without elements still
            // returns an empty view.
            var contentView = inflater.Inflate(Resource.Layout.generic_form_fragment, container, false);

            var groupersLayout = contentView.FindViewById<LinearLayout>(Resource.Id.layout_groupers);

            using (UnitOfWork uow = new UnitOfWork())
            {
                _documento = uow.DocumentoRepo.GetById(x => x.DocumentoId == _documentoId);
                // Only the Finalizado and Enviado statuses make the form read-only; every other
                // status leaves rows editable.
                _finalizado = _documento.InternalStatus == (int)DocumentoStatus.Finalizado || _documento.InternalStatus == (int)DocumentoStatus.Enviado;
                _internacao = uow.InternacaoRepo.GetById(x => x.InternacaoId == _documento.InternacaoId);
            }

            // garantir que exista a secao
            if (_section.Elements == null)
            {
                return contentView;
            }

            // Merges three kinds of units into one sequence sorted by Position: elements with a
            // grouper and no totalizer, grouped per grouper and placed at the grouper's position;
            // elements with a totalizer and no grouper, grouped per totalizer and placed at the
            // totalizer's position; and each remaining plain element as its own unit. Elements
            // that have both ids fall into no unit. First throws if an element names a grouper or
            // totalizer id that is missing from the section.
            var sequences = _section.Elements.Where(x => x.GrouperId.HasValue && !x.TotalizerId.HasValue).GroupBy(x => x.GrouperId).Select(x => new
            {
                Position = _section.Groupers.First(g => g.Id == x.Key).Position,
                GrouperId = x.Key.Value,
                Elements = x.ToList<Element>(),
                HasGrouper = true,
                TotalizerId = 0,
                HasTotalizer = false
            }).Union(_section.Elements.Where(x => !x.GrouperId.HasValue && x.TotalizerId.HasValue).GroupBy(x => x.TotalizerId).Select(x => new
            {
                Position = _section.Totalizers.First(t => t.Id == x.Key).Position,
                GrouperId = 0,
                Elements = x.ToList<Element>(),
                HasGrouper = false,
                TotalizerId = x.Key.Value,
                HasTotalizer = true
            }).Union(_section.Elements.Where(x => !x.GrouperId.HasValue && !x.TotalizerId.HasValue).Select(x => new
            {
                Position = x.Position,
                GrouperId = 0,
                Elements = new List<Element>() { x },
                HasGrouper = false,
                TotalizerId = 0,
                HasTotalizer = false
            }))).OrderBy(x => x.Position);

            // Running row index shared by all cloned groupers of this section. It becomes the
            // Agrupador suffix of new rows and only moves forward, so rows of different groupers
            // never reuse an index.
            long i = 1;
            foreach (var sequence in sequences)
            {
                // agrupamentos/multiple
                if (sequence.HasGrouper)
                {
                    var grouper = _section.Groupers.First(x => x.Id == sequence.GrouperId);

                    var grouperLayout = inflater.Inflate(Resource.Layout.generic_form_grouper, container, false);
                    TextView txtGrouperTitle = grouperLayout.FindViewById<TextView>(Resource.Id.txt_grouper_title);
                    if (!string.IsNullOrWhiteSpace(grouper.Title))
                    {
                        txtGrouperTitle.Text = grouper.Title;
                    }
                    else
                    {
                        // Without a title, both the title text and the whole header area are
                        // hidden.
                        txtGrouperTitle.Visibility = ViewStates.Gone;
                        grouperLayout.FindViewById<View>(Resource.Id.layout_header).Visibility = ViewStates.Gone;
                    }
                    var grouperLayoutItens = grouperLayout.FindViewById<LinearLayout>(Resource.Id.layout_grouper);
                    var elements = sequence.Elements.OrderBy(x => x.Position).AsEnumerable();

                    // A non-cloning grouper renders its elements once, with plain tags and no row
                    // index.
                    if (!grouper.CloneFields)
                    {
                        CreateElements(inflater, container, grouperLayoutItens, elements);
                    }
                    else // criar cada row totalmente diferente
                    {
                        using (UnitOfWork uow = new UnitOfWork())
                        {
                            // Upper-cased tags of this grouper's elements, used to pick out its
                            // own rows among every indexed value of the document.
                            var variaveis = elements.Select(x => x.Tag.ToUpper());
                            bool save = false;
                            // recuperar todos os itens existentes/agrupados
                            var result = uow.AuditoriaDadoRepo.Get(x => x.DocumentoId == _documentoId && x.Agrupador != null);

                            // ja tem itens
                            if (result.Any())
                            {
                                var max = result.Max(x => x.Agrupador.Value);
                                // Moves i up to the highest stored index so the rows loop reaches
                                // it and new rows start past it.
                                if (max >= i)
                                {
                                    i = max;
                                }

                                var first = result.Min(x => x.Agrupador.Value);
                                var key = first;
                                if (result.Any(x => variaveis.Contains(x.Variavel.ToUpper())))
                                {
                                    // key is the lowest index that holds a value of this grouper.
                                    // That row is treated as the first one and never gets a remove
                                    // button.
                                    key = result.Where(x => variaveis.Contains(x.Variavel.ToUpper())).GroupBy(x => x.Agrupador.Value)
                                        .Min(x => x.Key);
                                }

                                for (var current = first; current <= i; current++)
                                {
                                    // recupera a primeira variavel existente
                                    if (result.Any(x => x.Agrupador == current && variaveis.Contains(x.Variavel.ToUpper())))
                                    {
                                        var grouperLineLayout = inflater.Inflate(Resource.Layout.generic_form_grouper_line, container, false);
                                        var grouperLayoutItensLine = grouperLineLayout.FindViewById<LinearLayout>(Resource.Id.layout_grouper);
                                        var elementsWithIndex = elements.Clone();
                                        // adicionar o index, para rever se existem valores preenchidos
                                        foreach (var element in elementsWithIndex)
                                        {
                                            // Appends the row index to each cloned element's tag,
                                            // e.g. "PESO" becomes "PESO::INDEX::3", so
                                            // CreateElement and the value methods address this
                                            // row's record.
                                            element.Tag += $"::INDEX::{current}";
                                        }

                                        // funciona apenas para agrupamentos que nao sao o primeiro, num documento nao finalizado
                                        if (current > key && !_finalizado)
                                        {
                                            var removeGrouper = grouperLineLayout.FindViewById<ImageButton>(Resource.Id.btn_remove_grouper);
                                            removeGrouper.Visibility = ViewStates.Visible;
                                            // Removing a row drops its view, deletes each of its
                                            // stored values and recalculates totals, because
                                            // totals sum every row.
                                            removeGrouper.Click += (s, e1) =>
                                            {
                                                grouperLayoutItens.RemoveView(grouperLineLayout);
                                                foreach (var element in elementsWithIndex)
                                                {
                                                    DeleteValue(element.Tag);
                                                }
                                                UpdateTotalizers();
                                            };
                                        }

                                        CreateElements(inflater, container, grouperLayoutItensLine, elementsWithIndex);
                                        grouperLayoutItens.AddView(grouperLineLayout);

                                        save = true;
                                    }
                                }

                                // Moves past the last index looped over, so the next index can't
                                // collide with an existing row.
                                i++;
                            }

                            // criar a primeira linha
                            if (!save)
                            {
                                var grouperLineLayout = inflater.Inflate(Resource.Layout.generic_form_grouper_line, container, false);
                                var grouperLayoutItensLine = grouperLineLayout.FindViewById<LinearLayout>(Resource.Id.layout_grouper);
                                var elementsWithIndex = elements.Clone();
                                // adicionar o index, para rever se existem valores preenchidos
                                foreach (var element in elementsWithIndex)
                                {
                                    element.Tag += $"::INDEX::{i}";
                                }
                                CreateElements(inflater, container, grouperLayoutItensLine, elementsWithIndex);
                                grouperLayout.FindViewById<LinearLayout>(Resource.Id.layout_grouper).AddView(grouperLineLayout);
                            }

                            // Advances i again so the add button and later groupers start at an
                            // unused index.
                            i++;
                        }

                        // so cria nova variavel se nao tiver finalizado
                        if (!_finalizado)
                        {
                            // no multiplo sempre cria um novo elemento
                            var btnAddGrouper = grouperLayout.FindViewById<ImageButton>(Resource.Id.btn_add_grouper);
                            btnAddGrouper.Visibility = ViewStates.Visible;
                            // The button's Tag holds the next index to use and is read back and
                            // advanced on each click.
                            btnAddGrouper.Tag = (Java.Lang.Object)i;
                            btnAddGrouper.Click += (s, e1) =>
                            {
                                var btn = s as ImageButton;
                                // Pega o item para adicionar um a mais
                                long index = (long)btn.Tag;
                                var grouperLineLayout = inflater.Inflate(Resource.Layout.generic_form_grouper_line, container, false);
                                var grouperLayoutItensLine = grouperLineLayout.FindViewById<LinearLayout>(Resource.Id.layout_grouper);
                                var elementsWithIndex = elements.Clone();
                                // adicionar o index, para rever se existem valores preenchidos
                                foreach (var element in elementsWithIndex)
                                {
                                    // Each added row gets the index read from the button, so rows
                                    // added one after another get consecutive indexes.
                                    element.Tag += $"::INDEX::{index}";
                                }

                                var removeGrouper = grouperLineLayout.FindViewById<ImageButton>(Resource.Id.btn_remove_grouper);
                                // Rows added by the user can always be removed, unlike the first
                                // row built from stored data.
                                removeGrouper.Visibility = ViewStates.Visible;
                                removeGrouper.Click += (s1, e2) =>
                                {
                                    grouperLayoutItens.RemoveView(grouperLineLayout);

                                    foreach (var element in elementsWithIndex)
                                    {
                                        DeleteValue(element.Tag);
                                    }

                                    UpdateTotalizers();
                                };

                                CreateElements(inflater, container, grouperLayoutItensLine, elementsWithIndex);
                                grouperLayoutItens.AddView(grouperLineLayout);

                                index++;
                                // Stores the incremented index so the next click creates a row
                                // with a new index.
                                btn.Tag = (Java.Lang.Object)index;

                            };
                        }
                    }

                    groupersLayout.AddView(grouperLayout);
                }
                // totalizadores
                else if (sequence.HasTotalizer)
                {
                    var totalizer = _section.Totalizers.First(t => t.Id == sequence.TotalizerId);

                    // Totalizers reuse the grouper layout, so they show the same title and
                    // container.
                    var totalizerLayout = inflater.Inflate(Resource.Layout.generic_form_grouper, container, false);

                    TextView txtTotalizerTitle = totalizerLayout.FindViewById<TextView>(Resource.Id.txt_grouper_title);
                    txtTotalizerTitle.Text = $"Totalizador {totalizer.Title}";

                    var totalizerLayoutItens = totalizerLayout.FindViewById<LinearLayout>(Resource.Id.layout_grouper);

                    var elements = sequence.Elements.OrderBy(campo => campo.Position).AsEnumerable();

                    // criar o layout para o campo de totalizador
                    var totalLayout = inflater.Inflate(Resource.Layout.generic_form_totalizer, container, false);

                    var txtTotal = totalLayout.FindViewById<EditText>(Resource.Id.txt_total);
                    // The view Id and Tag both carry the totalizer id. UpdateTotalizer finds the
                    // box by Id, and UpdateTotalizers reads the Tag back as int.
                    txtTotal.Id = sequence.TotalizerId;
                    txtTotal.Tag = (Java.Lang.Object)sequence.TotalizerId;
                    // Shows the last saved total at once; the UpdateTotalizers call at the end of
                    // OnCreateView may replace it.
                    var value = GetValue(totalizer.Tag);
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        txtTotal.Text = value;
                    }

                    _totalizers.Add(txtTotal);

                    var updateBtn = totalLayout.FindViewById<Button>(Resource.Id.btn_update);
                    updateBtn.Tag = (Java.Lang.Object)sequence.TotalizerId;
                    // Recalculates only this button's totalizer, using the id stored in its Tag.
                    updateBtn.Click += (sender, e) => {
                        Button btn = (Button)sender;
                        UpdateTotalizer((int)btn.Tag);
                    };

                    totalizerLayoutItens.AddView(totalLayout);

                    groupersLayout.AddView(totalizerLayout);
                }
                else
                {
                    // A plain element is added straight to the section layout, without a grouper
                    // frame.
                    CreateElements(inflater, container, groupersLayout, sequence.Elements);
                }
            }

            // Runs after every totalizer box exists, so totals reflect the values already stored
            // for the document.
            UpdateTotalizers();

            return contentView;
        }

        /// <summary>
        /// Renders the elements in the order given; callers have already sorted them by Position.
        /// </summary>
        private void CreateElements(LayoutInflater inflater, ViewGroup container, LinearLayout layout, IEnumerable<Element> elements)
        {
            foreach (Element element in elements)
            {

                CreateElement(inflater, container, layout, element);
   
            }
        }

        /// <summary>
        /// Recomputes every total shown in this section. Remove buttons call it so totals drop the
        /// deleted rows' values.
        /// </summary>
        private void UpdateTotalizers()
        {
            foreach (var editText in _totalizers)
            {
                UpdateTotalizer((int)editText.Tag);
            }
        }

        /// <summary>
        /// Builds an infix expression from the elements whose TotalizerId matches, taken from all
        /// sections in Position order. Operator elements add their Placeholder. Other elements add
        /// the sum of the referenced field or totalizer across all row indexes. Example: field A
        /// with rows 10 and 0.5, then operator "+", then field B with 2 give "10.5+2", which
        /// evaluates to 12.5 and is stored and shown as "12.50". It returns early without a
        /// totalizer tag or matching elements.
        /// </summary>
        private void UpdateTotalizer(int totalizerId)
        {
            var totalizerTag = _section.Totalizers.FirstOrDefault(x => x.Id == totalizerId)?.Tag ?? "";
            if (string.IsNullOrWhiteSpace(totalizerTag))
            {
                return;
            }

            var allElements = _sections.Where(s => s.Elements != null).SelectMany(x => x.Elements);
            // procura os elementos
            var elements = allElements
                .Where(x => x.TotalizerId == totalizerId).OrderBy(x => x.Position);
            if (elements.Any())
            {
                //Atraves da ordenacao de position verificar se tem algum calculo
                StringBuilder stringBuilder = new StringBuilder();
                foreach (var element in elements)
                {
                    // compila as regras de expressao
                    if (element.ElementType == "operator")
                    {
                        stringBuilder.Append(element.Placeholder);
                    }
                    else
                    {
                        // FieldDoTotalizador is first looked up as an element id, then as a
                        // totalizer id, so one total can be built from another.
                        var campoTag = allElements
                            .FirstOrDefault(x => x.Id == element.FieldDoTotalizador)?.Tag ?? "";

                        if (string.IsNullOrWhiteSpace(campoTag))
                        {
                            campoTag = _sections.Where(x => x.Totalizers != null).SelectMany(x => x.Totalizers)
                                .FirstOrDefault(x => x.Id == element.FieldDoTotalizador)?.Tag ?? "";
                        }

                        if (string.IsNullOrWhiteSpace(campoTag))
                        {
                            // An operand with no resolvable tag is skipped. A leftover operator
                            // then makes evaluation fail in the catch below, and the total stays
                            // as it was.
                            continue;
                        }

                        var value = GetValueTotalizer(campoTag);
                        if (string.IsNullOrWhiteSpace(value))
                        {
                            // An operand without a value stops the calculation and leaves the
                            // current total unchanged.
                            return;
                        }
                        
                        // procura o valor dos elementos operando
                        stringBuilder.Append(value);
                    }
                }

                if (stringBuilder != null)
                {
                    object actualValue;
                    try
                    {
                        // Commas are turned into dots so decimal values parse as numbers. Any
                        // evaluation error, or a NaN or infinite result, leaves the total untouched.
                        actualValue = new Expression(stringBuilder.ToString().Replace(",", ".")).Evaluate();
                        if (!double.IsFinite(Convert.ToDouble(actualValue)))
                        {
                            return;
                        }
                    }
                    catch
                    {
                        return;
                    }

                    // Saved under the bare totalizer tag, with no row index. The text box is only
                    // updated when the text differs, which avoids needless text change events.
                    var result = Convert.ToDecimal(actualValue).ToString("F2");
                    SaveValue(totalizerTag, result);

                    var txtTotalizer = _totalizers.FirstOrDefault(x => x.Id == totalizerId);
                    if (txtTotalizer != null && txtTotalizer.Text != result)
                    {
                        // The change is posted to the UI thread because this method also runs from
                        // click handlers and at view creation.
                        Activity.RunOnUiThread(() =>
                        {
                            txtTotalizer.Text = result;
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Formats money as the user types. It strips dots and commas and reads the digits as
        /// cents, so "12,345" becomes 12345 and then 123.45 with two decimals. A zero value clears
        /// the box.
        /// </summary>
        private void MoneyTextChanged(object sender, global::Android.Text.TextChangedEventArgs e)
        {
            var editText = sender as EditText;

            try
            {
                // Detached while the text is rewritten; otherwise setting Text would raise this
                // handler again and recurse. The finally block reattaches it even when
                // decimal.Parse throws on non-numeric text.
                editText.TextChanged -= MoneyTextChanged;

                if (!string.IsNullOrWhiteSpace(editText.Text))
                {
                    decimal cleanText = decimal.Parse(new Regex("[.,]").Replace(editText.Text, ""));
                    if (cleanText > decimal.Zero)
                    {
                        editText.Text = (cleanText / 100).ToString("F2");

                        // Puts the cursor at the end so further typed digits keep shifting in from
                        // the right.
                        editText.SetSelection(editText.Text.Length);
                    }
                    else
                    {
                        editText.Text = "";
                    }
                }
            }
            finally
            {
                editText.TextChanged += MoneyTextChanged;
            }
        }

        /// <summary>
        /// Same as MoneyTextChanged but with three decimals: typed digits "1234" become 1.234.
        /// </summary>
        private void DecimalTextChanged(object sender, global::Android.Text.TextChangedEventArgs e)
        {
            var editText = sender as EditText;

            try
            {
                editText.TextChanged -= DecimalTextChanged;
                if (!string.IsNullOrWhiteSpace(editText.Text))
                {
                    decimal cleanText = decimal.Parse(new Regex("[.,]").Replace(editText.Text, ""));
                    if (cleanText > decimal.Zero)
                    {
                        editText.Text = (cleanText / 1000).ToString("F3");

                        editText.SetSelection(editText.Text.Length);
                    }
                    else
                    {
                        editText.Text = "";
                    }
                }
            }
            finally
            {
                editText.TextChanged += DecimalTextChanged;
            }
        }

        /// <summary>
        /// Upserts the record for the tag's variable, compared case-insensitively, and, when the
        /// tag carries a row index, for that Agrupador. A new record gets the bare variable name
        /// and the index. SaveChanges runs only when the value differs from the stored one.
        /// </summary>
        private void SaveValue(string tag, string value)
        {
            long? agrupador;
            (tag, agrupador) = this.GetTag(tag);
            using (UnitOfWork uow = new UnitOfWork())
            {
                // esta sendo utilizado o Tag como referencia da Variavel
                var auditoriaDado = uow.AuditoriaDadoRepo.GetById(x => x.DocumentoId == _documentoId && x.Variavel.ToUpper() == tag.ToUpper()
                    && (agrupador == null || x.Agrupador == agrupador.Value));
                if (auditoriaDado == null)
                {
                    auditoriaDado = new AuditoriaDado()
                    {
                        DocumentoId = _documentoId,
                        Variavel = tag
                    };
                    if (agrupador.HasValue)
                    {
                        auditoriaDado.Agrupador = agrupador.Value;
                    }
                    uow.AuditoriaDadoRepo.Add(auditoriaDado);
                }

                if (auditoriaDado.Valor != value)
                {
                    auditoriaDado.Valor = value;

                    uow.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Returns the first stored value or null. Without a row index the Agrupador is not
        /// filtered, so any row's value for that variable can match.
        /// </summary>
        private string GetValue(string tag)
        {
            long? agrupador;
            (tag, agrupador) = this.GetTag(tag);
            using (UnitOfWork uow = new UnitOfWork())
            {
                var auditoriaDado = uow.AuditoriaDadoRepo.Get(x => x.DocumentoId == _documentoId && x.Variavel.ToUpper() == tag.ToUpper()
                && (agrupador == null || x.Agrupador == agrupador.Value)).FirstOrDefault();

                return auditoriaDado?.Valor;
            }
        }

        /// <summary>
        /// Sums the variable over every row index and treats unparsable or null values as 0.
        /// Without any records it returns "0". The result uses the current culture's decimal
        /// separator, which UpdateTotalizer turns into a dot.
        /// </summary>
        private string GetValueTotalizer(string tag)
        {
            using (UnitOfWork uow = new UnitOfWork())
            {
                // esta sendo utilizado o Tag como referencia da Variavel
                // na avaliacao do calculo do totalizador recupera todos os index (as linhas de cada Agrupador)
                var auditoriaDado = uow.AuditoriaDadoRepo.Get(x => x.DocumentoId == _documentoId && x.Variavel.ToUpper() == tag.ToUpper());
                decimal sum = auditoriaDado.Sum(x =>
                {
                    decimal.TryParse(x.Valor, out var result);
                    return result;
                });

                return sum.ToString();
            }
        }

        /// <summary>
        /// Deletes at most one matching record, the one for the given row index when the tag has
        /// one.
        /// </summary>
        private void DeleteValue(string tag)
        {
            long? agrupador;
            (tag, agrupador) = this.GetTag(tag);
            using (UnitOfWork uow = new UnitOfWork())
            {
                // esta sendo utilizado o Tag como referencia da Variavel
                var auditoriaDado = uow.AuditoriaDadoRepo.GetById(x => x.DocumentoId == _documentoId && x.Variavel.ToUpper() == tag.ToUpper()
                && (agrupador == null || x.Agrupador == agrupador.Value));
                if (auditoriaDado != null)
                {
                    uow.AuditoriaDadoRepo.Delete(auditoriaDado);
                    uow.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Splits "TAG::INDEX::n" into the variable name and its row index; a tag without the
        /// marker gives a null index. Example: "PESO::INDEX::3" gives ("PESO", 3). A non-numeric
        /// index makes Convert.ToInt64 throw.
        /// </summary>
        private (string, long?) GetTag(string tag)
        {
            string[] splitTag = tag.Split(new string[] { "::INDEX::" }, StringSplitOptions.None);
            tag = splitTag[0];
            long? index = null;
            if (splitTag.Length > 1)
            {
                index = Convert.ToInt64(splitTag[1]);
            }

            return (tag, index);
        }

        /// <summary>
        /// Resolves bracketed references. "[Sistema.SysDate]" gives the current time.
        /// "[Internacao.a.b]" walks the properties of _internacao by name, ignoring case, and
        /// returns the first value-type or string property reached. Unresolved paths give null, and
        /// unbracketed values are returned as they are.
        /// </summary>
        private object DecodeValue(object value)
        { 
            if(new Regex(@"^\[.+\]$").IsMatch(value?.ToString()))
            {
                // Brackets are removed and the text lower-cased, so the comparisons below match
                // regardless of how the reference was cased.
                var v = new Regex(@"[\[\]]").Replace(value.ToString(), "").ToLower();

                if ("sistema.sysdate" == v)
                {
                    return DateTime.Now;
                }

                var split =  v.Split('.');

                if(split.Length > 0 && "Internacao".ToLower() == split[0] && split.Length > 1)
                {
                    object obj = _internacao;
                    for(int i = 1, n = split.Length; i < n; i++)
                    {
                        // A segment that matches no property is skipped and the walk continues on
                        // the same object with the next segment.
                        var property = obj?.GetType().GetPropertyIgnoreCase(split[i]);

                        if (property != null)
                        {
                            if (property.PropertyType.IsValueType || property.PropertyType.IsPrimitive || property.PropertyType == typeof(string))
                            {
                                return property.GetValue(obj);
                            }
                            else
                            {
                                obj = property.GetValue(obj);
                            }
                        }
                    }
                }

                return null;
            }
            else if(value.GetType() == typeof(DateTime))
            {
                return value;
            }

            return value;
        }
    }
}
