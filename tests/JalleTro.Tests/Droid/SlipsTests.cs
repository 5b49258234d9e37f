/*
 * Each test reproduces one slip on the device against a local database filled directly through
 * QRContext, with no server running. The constructor gives every test a fresh TestHome and Device,
 * since xUnit builds a new instance for each test. Save inserts entity graphs, Documento wraps a
 * model JSON in a Documento attached to a new Internacao and returns its id, and NewInternacao
 * builds the minimal stay these need. Screens are checked through the device's text dump or its
 * widgets, and stored values through UnitOfWork.
 */
using System;
using System.Linq;
using Android.Widget;
using AndroidStub;
using JalleTro.Droid;
using JalleTro.Droid.Activities;
using JalleTro.Library.Data;
using JalleTro.Library.Entities;
using JalleTro.Library.Repositories;
using Xunit;

namespace JalleTro.Tests.Droid
{
    // The app's slips of issue 7, each seen on the device.
    public class SlipsTests
    {
        private readonly Device _device;

        public SlipsTests()
        {
            TestHome.Create();
            _device = new Device(typeof(App));
        }

        [Fact]
        public void SyncedBeneficiariosCanOnlyBeChosenThroughTheSearch()
        {
            // With this parameter set to true, the carteira field must not take focus, which
            // leaves the search as the only way to pick a Beneficiario.
            Save(new Operadora { NumeroAns = "123456", Descricao = "Operadora" }, new Parameter { Key = "app.beneficiario.sync.enable", Value = "true" });

            _device.Start<InternacaoAddActivity>();

            Assert.False(_device.Find<EditText>("text_carteira_beneficiario").Focusable);
        }

        [Fact]
        public void CarregarGuiaDialogClosesAfterTheLoad()
        {
            // No SERVERURL parameter is saved, so the load by guia fails with the missing-address
            // message; the test checks that the dialog is gone even on that failure path.
            Save(new Operadora { NumeroAns = "123456", Descricao = "Operadora" });
            _device.Start<MainActivity>();
            _device.Nav("nav_iniciar_auditoria");
            _device.Menu("menu_load_by_guia");
            _device.Pick("spinnerOperadoras", 0);
            _device.Type("textNumeroGuia", "999");

            _device.Button("positive");

            var screen = _device.Screen();
            // Once the positive button has run the load, the dump must hold no "-- dialog" line.
            Assert.DoesNotContain("-- dialog", screen);
            Assert.Contains("'Endereço Servidor' não configurado", screen);
        }

        [Fact]
        public void TableFieldTapAddsOnlyThePickedRowOfTheLatestQuery()
        {
            var tabela = new Tabela { Nome = "Itens", NomeReferencia = "ITEM" };
            // Both rows match "consulta", but only the second matches "domic". Tapping row 0 after
            // the second query must store 10101020; row 0 of the first query's results would have
            // been 10101012.
            tabela.Valores = new[] { ("10101012", "Consulta em consultório"), ("10101020", "Consulta em domicílio") }
                .Select(x => new TabelaValor { Valor = x.Item1, Descricao = x.Item2 }).ToList();
            Save(tabela);
            // The single table element is tagged ITENS and points at tableId ITEM, which matches
            // the Tabela's NomeReferencia.
            var documentoId = Documento("{'sections':[{'title':'Itens','position':0,'elements':[{'id':1,'position':1,'tag':'ITENS','elementType':'table','tableId':'ITEM'}]}]}");
            _device.Start<InternacaoDocsEditActivity>(i => i.PutExtra("DocumentoId", documentoId));

            _device.Type("search_value", "consulta");
            _device.Type("search_value", "domic");
            _device.Item("search_value", 0);

            using (var unitOfWork = new UnitOfWork())
                Assert.Equal("10101020", unitOfWork.AuditoriaDadoRepo.GetById(x => x.Variavel == "ITENS").Valor);
        }

        [Fact]
        public void ExportButtonComesBackAfterAnExport()
        {
            _device.Start<ConfigActivity>();

            _device.Tap("btnDumpBase");

            // After the tap returns and the export has run, the button must be enabled again.
            Assert.True(_device.Find<Button>("btnDumpBase").Enabled);
        }

        [Fact]
        public void ChevronLeavesARowReusedForAProcedureWithoutGuidelines()
        {
            var internacao = NewInternacao();
            internacao.Procedimentos.Add(new Procedimento { Descricao = "Angioplastia", Diretrizes = { new Diretriz { Titulo = "D1" } } });
            internacao.Procedimentos.Add(new Procedimento { Descricao = "Consulta" });
            Save(internacao);
            _device.Start<InternacaoDocsActivity>(i => i.PutExtra("InternacaoId", internacao.InternacaoId));
            // Only Angioplastia has a Diretriz, so a chevron shows before filtering. After the
            // search the list holds just Consulta, whose row must not keep the chevron of the row
            // it reuses.
            Assert.Contains("image_chevron", _device.Screen());

            _device.Type("text_busca_procedimento", "consulta");

            Assert.DoesNotContain("image_chevron", _device.Screen());
        }

        [Fact]
        public void TotalizerDividingByZeroLeavesTheTotalUntouched()
        {
            // MEDIA is T1 / T3, where T1 and T3 read fields 1 and 2 of the Campos section, VALOR
            // and QTD. With QTD stored as 0 the division has no result, so the totalizer is still
            // drawn but no MEDIA value is stored.
            var documentoId = Documento("{'sections':[" +
                "{'title':'Total','position':0,'totalizers':[{'id':1,'title':'Media','position':1,'tag':'MEDIA'}],'elements':[" +
                "{'id':10,'position':1,'tag':'T1','elementType':'auxiliar','totalizerId':1,'fieldDoTotalizador':1}," +
                "{'id':11,'position':2,'tag':'T2','elementType':'operator','placeholder':'/','totalizerId':1}," +
                "{'id':12,'position':3,'tag':'T3','elementType':'auxiliar','totalizerId':1,'fieldDoTotalizador':2}]}," +
                "{'title':'Campos','position':1,'elements':[{'id':1,'position':1,'tag':'VALOR','elementType':'number'},{'id':2,'position':2,'tag':'QTD','elementType':'number'}]}]}");
            Save(new AuditoriaDado { DocumentoId = documentoId, Variavel = "VALOR", Valor = "100" }, new AuditoriaDado { DocumentoId = documentoId, Variavel = "QTD", Valor = "0" });

            _device.Start<InternacaoDocsEditActivity>(i => i.PutExtra("DocumentoId", documentoId));

            Assert.Contains("\"Totalizador Media\"", _device.Screen());
            using (var unitOfWork = new UnitOfWork())
                Assert.Null(unitOfWork.AuditoriaDadoRepo.GetById(x => x.Variavel == "MEDIA"));
        }

        /// <summary>
        /// Each call opens its own QRContext. SaveChanges writes the whole graph reachable from the
        /// entities and sets their generated keys, which Documento reads back.
        /// </summary>
        private static void Save(params object[] entities)
        {
            using (var context = new QRContext())
            {
                context.AddRange(entities);
                context.SaveChanges();
            }
        }

        private static int Documento(string json)
        {
            var documento = new Documento
            {
                Data = DateTime.Now,
                InternalStatus = 1,
                Modelo = new Modelo { Descricao = "Modelo", Json = json },
                Internacao = NewInternacao()
            };
            Save(documento);
            return documento.DocumentoId;
        }

        /// <summary>
        /// Builds a new object graph on each call, so every document gets its own Usuario,
        /// Beneficiario and Prestador rows.
        /// </summary>
        private static Internacao NewInternacao() => new Internacao
        {
            NumeroGuia = "1",
            DataInternacao = DateTime.Today,
            Usuario = new Usuario { Nome = "auditor" },
            Beneficiario = new Beneficiario { Nome = "Maria", NumeroCarteira = "0001" },
            Prestador = new Prestador { Id = "10", RazaoSocial = "Hospital" }
        };
    }
}
