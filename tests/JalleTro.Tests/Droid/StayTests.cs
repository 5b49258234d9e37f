/*
 * Drives the app through the stay screens against a running server and checks both the screen dump
 * and the stored rows. The constructor starts a ServerFixture for every test, giving a fresh home,
 * a migrated database and the SERVERURL and INTRESTURL parameters; Dispose stops the server. Tests
 * that need the server's data call Entrar first, which logs in and downloads through Sincronizar.
 * AbrirInternacao depends on that download, because the stay with RemoteId 9001 exists locally
 * only afterwards. The totalizer and grouper tests build a Documento locally instead and read
 * results with Valores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AndroidStub;
using JalleTro.Droid;
using JalleTro.Droid.Activities;
using JalleTro.Library.Data;
using JalleTro.Library.Entities;
using JalleTro.Library.Repositories;
using Xunit;

namespace JalleTro.Tests.Droid
{
    // Jobs 6 and 8-15, 21, 22: a stay, its documents and audit forms, procedures, history, extensions
    // and discharge, on the device against the audit server's seed (stay G-2024-0001 is remote id 9001).
    // The tests stay on their own thread (no await), as the device counts the busy pool threads.
    public class StayTests : IDisposable
    {
        private readonly ServerFixture _server;
        private readonly Device _device;

        public StayTests()
        {
            _server = ServerFixture.Start().GetAwaiter().GetResult();
            _device = new Device(typeof(App));
        }

        public void Dispose()
        {
            // xUnit calls this after each test; it blocks on the async dispose, so the server is
            // shut down before the method returns.
            _server.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }

        [Fact]
        public void AddStay_RefusesAnEmptyGuia_ThenSavesItIntoTheFirstTab()
        {
            Entrar();
            _device.Nav("nav_iniciar_auditoria");
            _device.Menu("menu_add");

            _device.Menu("action_save");
            Assert.Contains("error \"Número da guia deve ser informado\"", _device.Screen());

            _device.Type("text_numero_guia", "G-2024-0500");
            _device.Tap("text_data_internacao");
            _device.Date("01/06/2024");
            _device.Type("search_beneficiario", "Maria");
            _device.Item("search_beneficiario", 0);
            _device.Type("search_prestador", "Central");
            _device.Item("search_prestador", 0);
            _device.Menu("action_save");

            var screen = _device.Screen();
            // After the save, the Em Aberto tab is the one shown and lists the new guia; its
            // stored Status is 0.
            Assert.Contains("tabs *Em Aberto", screen);
            Assert.Contains("text_guia TextView \"G-2024-0500\"", screen);
            using (var unitOfWork = new UnitOfWork())
                Assert.Equal(0, unitOfWork.InternacaoRepo.GetById(x => x.NumeroGuia == "G-2024-0500").Status);
        }

        [Fact]
        public void OpenStay_ShowsItsDocumentsProceduresAndExtensions()
        {
            Entrar();
            _device.Nav("nav_iniciar_auditoria");
            // Tab index 1 is the second tab. After the download, stay 9001 has Status 1, as the
            // sync tests check, and it is the first row opened there.
            _device.Item("tabLayout", 1);

            _device.Item("recyclerView", 0);
            // Opens the stay's first extension, whose single procedure fills
            // recycler_prorrogacao_procedimentos.
            _device.Item("recycler_prorrogacoes", 0);

            var screen = _device.Screen();
            Assert.Contains("text_internacao TextView \"G-2024-0001 - Maria da Silva\"", screen);
            Assert.Contains("text_doc_legenda TextView \"Visita de auditoria concorrente\"", screen);
            Assert.Contains("recycler_procedimentos RecyclerView 2 rows", screen);
            Assert.Contains("text_guia TextView \"G-2024-0001-P1\"", screen);
            Assert.Contains("recycler_prorrogacao_procedimentos RecyclerView 1 rows", screen);
        }

        [Fact]
        public void NewDocument_EveryElementTypeAGrouperLineAndTheTotalAreStored()
        {
            Entrar();
            AbrirInternacao();
            _device.Tap("btn_add_doc");
            // Saving the new document puts it at row 0 of recycler_docs, ahead of the downloaded
            // one. Valores filters on a null RemoteId, so only the new document's values are
            // compared.
            _device.Menu("action_save");
            _device.Item("recycler_docs", 0);

            // Identificação: text (default from the stay), date, table, text
            _device.Tap("txt_value#1");
            _device.Date("10/05/2024");
            _device.Type("search_value", "Apart");
            _device.Item("search_value", 0);
            _device.Type("txt_value#2", "Paciente estável");
            // Avaliação clínica: one choice, several choices, check, number, decimal
            _device.Item("recycler_view", 1);
            _device.Pick("spinner_value", 2);
            _device.Tap("check_option#1");
            _device.Tap("check_option#2");
            _device.Type("txt_value", "3");
            // Numeric input is typed as digits with fixed decimals: 72500 is stored as "72,500"
            // for the decimal field, and in the money fields below 12050 becomes "120,50".
            _device.Type("txt_value#1", "72500");
            // Conta: money in a grouper line, a line added and removed, the total
            _device.Item("recycler_view", 2);
            _device.Type("search_value", "Dipirona");
            _device.Item("search_value", 0);
            _device.Type("txt_value", "12050");
            _device.Tap("btn_add_grouper");
            _device.Type("txt_value#1", "1000");
            // With two grouper lines, the total is 120,50 + 10,00 = 130,50.
            Assert.Contains("EditText \"130,50\" read-only", _device.Screen());
            _device.Tap("btn_remove_grouper");
            // Once the second line is removed, txt_value#1 is the next money field, VALOR_DIARIAS.
            // Typing 30000 gives 300,00, the total becomes 120,50 + 300,00 = 420,50, and no
            // ITEM::2 is left in the stored values.
            _device.Type("txt_value#1", "30000");

            Assert.Contains("EditText \"420,50\" read-only", _device.Screen());
            Assert.Equal(new Dictionary<string, string>
            {
                ["PACIENTE"] = "Maria da Silva", ["DATA_VISITA"] = "10/05/2024", ["ACOMODACAO"] = "2", ["PARECER"] = "Paciente estável",
                ["CONDICAO"] = "GRAVE", ["EXAMES"] = "TC", ["SINAIS"] = "FEBRE", ["DIAS_UTI"] = "3", ["PESO"] = "72,500",
                ["ITEM::1"] = "90010001", ["VALOR_ITEM::1"] = "120,50", ["VALOR_DIARIAS"] = "300,00", ["TOTAL_CONTA"] = "420,50"
            }, Valores(x => x.RemoteId == null));
        }

        [Fact]
        public void FinishDocument_AsksForAnEmptyRequiredField_ThenLocksItAndSyncsItUp()
        {
            Entrar();
            AbrirInternacao();
            _device.Item("recycler_docs", 0);
            // Clearing the third txt_value empties Parecer do auditor, the required field the
            // message names.
            _device.Type("txt_value#2", "");

            // action_ok asks for confirmation. The first positive confirms, the second dismisses
            // the missing-field message, and after the field is refilled the third confirms the
            // finish.
            _device.Menu("action_ok");
            _device.Button("positive");
            Assert.Contains("\"Campo obrigatório não preenchido:  Parecer do auditor\"", _device.Screen());
            _device.Button("positive");
            _device.Type("txt_value#2", "Alta prevista");
            _device.Menu("action_ok");
            _device.Button("positive");

            Assert.Contains("text_doc_status TextView \"Finalizado\"", _device.Screen());
            _device.Item("recycler_docs", 0);
            Assert.Contains("txt_value EditText \"Alta prevista\" disabled", _device.Screen());
            Sincronizar();
            using (var unitOfWork = new UnitOfWork())
                Assert.Equal(3, unitOfWork.DocumentoRepo.Get().Single().InternalStatus);
        }

        [Fact]
        public void DeleteDocuments_LongPressSelectsThem_TheActionDeletesThem()
        {
            Entrar();
            AbrirInternacao();
            _device.Tap("btn_add_doc");
            _device.Menu("action_save");

            // The long press starts the selection on the downloaded document at row 0. The plain
            // tap on row 1 then adds the new document to it, which gives two selected.
            _device.Long("recycler_docs", 0);
            _device.Item("recycler_docs", 1);
            Assert.Contains("action mode \"2 selecionado(s)\"", _device.Screen());
            _device.Menu("action_delete");

            Assert.Contains("recycler_docs RecyclerView 0 rows", _device.Screen());
            using (var unitOfWork = new UnitOfWork())
            {
                Assert.Empty(unitOfWork.DocumentoRepo.Get());
                // Deleting the documents also removes their AuditoriaDado rows.
                Assert.Empty(unitOfWork.AuditoriaDadoRepo.Get());
            }
        }

        [Fact]
        public void Procedure_SearchNarrowsTheList_OneWithGuidelinesOpensThem()
        {
            Entrar();
            AbrirInternacao();

            // The stay has two procedures, and only one matches "visita"; it carries the Diretriz
            // titled Visita hospitalar, which tapping the row opens.
            _device.Type("text_busca_procedimento", "visita");
            Assert.Contains("recycler_procedimentos RecyclerView 1 rows", _device.Screen());
            _device.Item("recycler_procedimentos", 0);

            Assert.Contains("text_diretriz_titulo TextView \"Visita hospitalar\"", _device.Screen());
        }

        [Fact]
        public void History_OpensOnlyForUsersWithItsRole()
        {
            Entrar();
            AbrirInternacao();

            _device.Tap("btn_historico");
            Assert.Contains("text_guia TextView \"G-2024-0077\"", _device.Screen());

            // The login's roles include app.historico.beneficiario.view. After they are replaced
            // by a list without it, the stay screen is opened again so the change applies, and the
            // history button is gone.
            App.Instance.Roles = new List<string> { "app.auditoria.view" };
            AbrirInternacao();
            Assert.DoesNotContain("btn_historico", _device.Screen());
        }

        [Fact]
        public void AddExtension_ThenAProcedureToIt_BothAreListedAndSyncUp()
        {
            Entrar();
            AbrirInternacao();

            _device.Tap("btn_add_prorrogacao");
            // After the first save, the procedure fields with the Procedimentoprorrogacaoadd_
            // prefix are filled in; the second save stores the procedure with 4 authorized.
            _device.Type("prorrogacaoadd_textNumeroGuia", "G-2024-0001-P2");
            _device.Tap("prorrogacaoadd_textDataSolicitacao");
            _device.Date("12/05/2024");
            _device.Type("prorrogacaoadd_textBuscaSaudePrestador", "Central");
            _device.Item("prorrogacaoadd_textBuscaSaudePrestador", 0);
            _device.Menu("action_save");
            _device.Type("Procedimentoprorrogacaoadd_textBuscasaude", "Dipirona");
            _device.Item("Procedimentoprorrogacaoadd_textBuscasaude", 0);
            _device.Type("Procedimentoprorrogacaoadd_textAutorizado", "4");
            _device.Menu("action_save");
            // The search on "p2" leaves only the new extension of the stay's two.
            _device.Type("text_busca_prorrogacao", "p2");

            var screen = _device.Screen();
            Assert.Contains("recycler_prorrogacoes RecyclerView 1 rows", screen);
            Assert.Contains("\"Procedimentos da prorrogação G-2024-0001-P2\"", screen);
            Assert.Contains("text_descricao TextView \"Dipirona 500 mg ampola\"", screen);
            Sincronizar();
            using (var unitOfWork = new UnitOfWork())
                Assert.True(unitOfWork.InternacaoProrrogacaoRepository.GetById(x => x.NumeroGuia == "G-2024-0001-P2").RemoteId > 0);
        }

        [Fact]
        public void Discharge_NeedsADate_ThenFinishesTheStayAndSyncsUp()
        {
            Entrar();
            AbrirInternacao();

            _device.Tap("btn_alta");
            Assert.Contains("error \"Data da alta deve ser informada\"", _device.Screen());
            _device.Tap("text_data_alta");
            _device.Date("20/05/2024");
            _device.Tap("btn_alta");

            Assert.Contains("btn_alta Button \"Registrar alta\" disabled", _device.Screen());
            using (var unitOfWork = new UnitOfWork())
            {
                var internacao = unitOfWork.InternacaoRepo.GetById(x => x.RemoteId == 9001);
                // Locally the discharge sets Status 2 and DataAlta; the Status becomes 4 only
                // after the upload.
                Assert.Equal((2, new DateTime(2024, 5, 20)), (internacao.Status, internacao.DataAlta));
            }
            Sincronizar();
            using (var unitOfWork = new UnitOfWork())
                Assert.Equal(4, unitOfWork.InternacaoRepo.GetById(x => x.RemoteId == 9001).Status);
        }

        [Fact]
        public void Totalizer_FollowsItsFormula_AndReadsAnotherTotalizer()
        {
            // SUBTOTAL (totalizer 7) is field 1 times field 2, so QTD × PRECO = 3 × 4 = 12,00.
            // LIQUIDO (totalizer 8) takes fieldDoTotalizador 7, the SUBTOTAL totalizer, minus
            // field 1: 12 − 3 = 9,00. The auxiliar and operator entries have no id and are tied to
            // their totalizer by totalizerId.
            var documentoId = Documento("{'sections':[{'title':'Conta','position':0," +
                "'totalizers':[{'id':7,'title':'Subtotal','position':3,'tag':'SUBTOTAL'},{'id':8,'title':'Liquido','position':4,'tag':'LIQUIDO'}],'elements':[" +
                "{'id':1,'position':1,'tag':'QTD','elementType':'number'},{'id':2,'position':2,'tag':'PRECO','elementType':'number'},{'id':3,'position':3,'tag':'QTD_EXTRA','elementType':'number'}," +
                "{'position':1,'tag':'A1','elementType':'auxiliar','totalizerId':7,'fieldDoTotalizador':1}," +
                "{'position':2,'tag':'O1','elementType':'operator','totalizerId':7,'placeholder':'*'}," +
                "{'position':3,'tag':'A2','elementType':'auxiliar','totalizerId':7,'fieldDoTotalizador':2}," +
                "{'position':1,'tag':'A3','elementType':'auxiliar','totalizerId':8,'fieldDoTotalizador':7}," +
                "{'position':2,'tag':'O2','elementType':'operator','totalizerId':8,'placeholder':'-'}," +
                "{'position':3,'tag':'A4','elementType':'auxiliar','totalizerId':8,'fieldDoTotalizador':1}]}]}");
            // No login is needed here because the document is built locally; the constructor's
            // fixture only provides the fresh migrated database.
            _device.Start<InternacaoDocsEditActivity>(i => i.PutExtra("DocumentoId", documentoId));

            // The three number fields are addressed in order: QTD, PRECO, QTD_EXTRA.
            _device.Type("txt_value", "3");
            _device.Type("txt_value#1", "4");
            _device.Type("txt_value#2", "5");

            // QTD_EXTRA starts with the operand's tag and stays out of its sum.
            Assert.Equal(new Dictionary<string, string> { ["QTD"] = "3", ["PRECO"] = "4", ["QTD_EXTRA"] = "5", ["SUBTOTAL"] = "12,00", ["LIQUIDO"] = "9,00" },
                Valores(x => x.DocumentoId == documentoId));
        }

        [Fact]
        public void GrouperLines_ComeBackAsStored_AndOnlyLaterLinesCanBeRemoved()
        {
            // With cloneFields, btn_add_grouper appends another ITEM field, so the three typed
            // values land on lines numbered 1, 2 and 3.
            var documentoId = Documento("{'sections':[{'title':'Itens','position':0,'groupers':[{'id':1,'title':'Itens','position':1,'cloneFields':true}]," +
                "'elements':[{'id':1,'position':1,'tag':'ITEM','elementType':'text','grouperId':1}]}]}");
            _device.Start<InternacaoDocsEditActivity>(i => i.PutExtra("DocumentoId", documentoId));
            _device.Type("txt_value", "a");
            _device.Tap("btn_add_grouper");
            _device.Type("txt_value#1", "b");
            _device.Tap("btn_add_grouper");
            _device.Type("txt_value#2", "c");
            _device.Tap("btn_remove_grouper");
            // Back closes the screen, so the next Start builds it again from the stored rows.
            _device.Back();

            _device.Start<InternacaoDocsEditActivity>(i => i.PutExtra("DocumentoId", documentoId));

            var screen = _device.Screen();
            Assert.Contains("txt_value EditText \"a\"", screen);
            Assert.Contains("txt_value EditText \"c\"", screen);
            Assert.Single(screen.Split('\n'), x => x.Contains("btn_remove_grouper"));
            Assert.Equal(new Dictionary<string, string> { ["ITEM::1"] = "a", ["ITEM::3"] = "c" }, Valores(x => x.DocumentoId == documentoId));

            // A finalized document keeps its lines.
            using (var unitOfWork = new UnitOfWork())
            {
                // InternalStatus 2 is the value the sync tests give a locally finalized document;
                // with it, the edit screen shows no remove button at all.
                unitOfWork.DocumentoRepo.GetById(x => x.DocumentoId == documentoId).InternalStatus = 2;
                unitOfWork.SaveChanges();
            }
            _device.Back();
            _device.Start<InternacaoDocsEditActivity>(i => i.PutExtra("DocumentoId", documentoId));
            Assert.DoesNotContain("btn_remove_grouper", _device.Screen());
        }

        [Fact]
        public void Section_PlacesAGrouperByItsPosition_AndLeavesAReferenceThroughAnUnloadedObjectEmpty()
        {
            // The grouper's position 2 puts it between OBS (1) and AUDITOR (3), so the first
            // txt_value on screen is OBS even though ITEM also has position 1. AUDITOR's value
            // refers to internacao.usuario.nome, yet Valores shows nothing stored for it or for
            // ITEM.
            var documentoId = Documento("{'sections':[{'title':'Itens','position':0,'groupers':[{'id':1,'title':'Itens','position':2}]," +
                "'elements':[{'id':1,'position':1,'tag':'OBS','elementType':'text'},{'id':2,'position':1,'tag':'ITEM','elementType':'text','grouperId':1}," +
                "{'id':3,'position':3,'tag':'AUDITOR','elementType':'text','value':'[internacao.usuario.nome]'}]}]}");
            _device.Start<InternacaoDocsEditActivity>(i => i.PutExtra("DocumentoId", documentoId));

            _device.Type("txt_value", "primeiro");

            Assert.Equal(new Dictionary<string, string> { ["OBS"] = "primeiro" }, Valores(x => x.DocumentoId == documentoId));
        }

        // Logs in on the login screen, then downloads the seed as the sync screen does.
        private void Entrar()
        {
            // Launch opens the app's starting screen, where the login fields are.
            _device.Launch();
            _device.Type("text_usuario", "auditor");
            _device.Type("text_senha", "auditor123");
            _device.Tap("btn_entrar");
            // The download right after login brings stay 9001 and its documents into the local
            // database, where AbrirInternacao and the tests look them up.
            Sincronizar();
        }

        private static void Sincronizar()
        {
            // The credentials come from App.Instance, which the login filled in, so this works
            // only after Entrar has logged in. When HasError is set, the collected messages become
            // the failure text.
            var sync = new SyncRepository { UsuarioId = App.Instance.UsuarioId, Token = App.Instance.Token, Roles = App.Instance.Roles };
            var messages = new List<string>();
            sync.Messages += (sender, message) => messages.Add(message.Message);
            sync.Sync().GetAwaiter().GetResult();
            Assert.False(sync.HasError, string.Join("\n", messages));
        }

        private void AbrirInternacao()
        {
            using (var unitOfWork = new UnitOfWork())
            {
                // The local InternacaoId differs from the RemoteId, so it is looked up before
                // being passed as the intent extra.
                var internacaoId = unitOfWork.InternacaoRepo.GetById(x => x.RemoteId == 9001).InternacaoId;
                _device.Start<InternacaoDocsActivity>(i => i.PutExtra("InternacaoId", internacaoId));
            }
        }

        // The stored values of the documents that match, as "VARIAVEL" or "VARIAVEL::agrupador".
        private static Dictionary<string, string> Valores(Func<Documento, bool> documento)
        {
            using (var unitOfWork = new UnitOfWork())
            {
                // The predicate is a Func, so it runs in memory over every loaded Documento; only
                // the matching ids go into the AuditoriaDado query.
                var ids = unitOfWork.DocumentoRepo.Get().Where(documento).Select(x => x.DocumentoId).ToList();
                return unitOfWork.AuditoriaDadoRepo.Get(x => ids.Contains(x.DocumentoId))
                    .ToDictionary(x => x.Variavel + (x.Agrupador != null ? "::" + x.Agrupador : ""), x => x.Valor);
            }
        }

        /// <summary>
        /// Builds the same graph as the SlipsTests helper, except that the Internacao has no
        /// DataInternacao and the graph is written through context.Add.
        /// </summary>
        private static int Documento(string json)
        {
            var documento = new Documento
            {
                Data = DateTime.Now,
                InternalStatus = 1,
                Modelo = new Modelo { Descricao = "Modelo", Json = json },
                Internacao = new Internacao
                {
                    NumeroGuia = "1",
                    Usuario = new Usuario { Nome = "auditor" },
                    Beneficiario = new Beneficiario { Nome = "Maria", NumeroCarteira = "0001" },
                    Prestador = new Prestador { Id = "10", RazaoSocial = "Hospital" }
                }
            };
            using (var context = new QRContext())
            {
                context.Add(documento);
                context.SaveChanges();
            }
            return documento.DocumentoId;
        }
    }
}
