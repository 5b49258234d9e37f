/*
 * Runs login and sync through SyncRepository against the server that ServerFixture starts; xUnit
 * starts it in InitializeAsync and stops it in DisposeAsync around every test. Entrar logs in
 * through ValidateLogin and returns a SyncRepository carrying the returned id, token and roles,
 * wired to append each Messages and Percent event to the test's lists. Tests then call Sync or
 * SyncInternacao, check HasError with the collected messages as the failure text, and read the
 * local database through UnitOfWork.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalleTro.Library.Entities;
using JalleTro.Library.Enum;
using JalleTro.Library.Layout;
using JalleTro.Library.Repositories;
using Xunit;

namespace JalleTro.Tests
{
    // Login and sync through the real SyncRepository against the audit server stand-in (seed: stubs/AuditServer/seed.json).
    public class SyncTests : IAsyncLifetime
    {
        private ServerFixture _server;
        /// <summary>
        /// Both lists live as long as the test instance, so when a test syncs twice they hold both
        /// runs and Last refers to the latest one.
        /// </summary>
        private readonly List<LogResult> _messages = new List<LogResult>();
        private readonly List<int> _percents = new List<int>();

        public async Task InitializeAsync()
        {
            _server = await ServerFixture.Start();
        }

        public async Task DisposeAsync()
        {
            await _server.DisposeAsync();
        }

        private async Task<SyncRepository> Entrar(bool isLogout = false)
        {
            var login = await new SyncRepository().ValidateLogin("auditor", "auditor123", "device-1");
            // IsLogout is passed through so the logout test can ask for the upload-only run.
            var sync = new SyncRepository { UsuarioId = login.Id, Token = login.Token, Roles = login.Roles, IsLogout = isLogout };
            sync.Messages += (sender, message) => _messages.Add(message);
            sync.Percent += (sender, percent) => _percents.Add(percent);
            return sync;
        }

        [Fact]
        public async Task ValidateLogin_RightPasswordStoresTheUser_WrongPasswordIsRefused()
        {
            var repository = new SyncRepository();

            var login = await repository.ValidateLogin("auditor", "auditor123", "device-1");
            Assert.True(login.Authorized);
            Assert.Contains("app.historico.beneficiario.view", login.Roles);
            using (var unitOfWork = new UnitOfWork())
            {
                var usuario = unitOfWork.UsuarioRepo.GetById(x => x.UsuarioId == login.Id);
                // The stored Usuario keeps the server's id as RemoteUsuarioId, the token from the
                // login, and a validity date in the future.
                Assert.Equal(7, usuario.RemoteUsuarioId);
                Assert.Equal(login.Token, usuario.Token);
                Assert.True(usuario.DataValidadeToken > DateTime.Now);
            }

            // A wrong password comes back as a result with Authorized false and the message, not
            // as an exception.
            var wrong = await repository.ValidateLogin("auditor", "errada", "device-1");
            Assert.False(wrong.Authorized);
            Assert.Equal("Usuário e/ou Senha incorretos", wrong.ErrorMessage);
        }

        [Fact]
        public async Task Sync_FillsAnEmptyDatabase()
        {
            var sync = await Entrar();

            await sync.Sync();

            Assert.False(sync.HasError, string.Join("\n", _messages.Select(x => x.Message)));
            Assert.Equal("Iniciando sincronização", _messages.First().Message);
            Assert.Equal("Sincronização finalizada", _messages.Last().Message);
            Assert.DoesNotContain(_messages, x => x.LogType == LogType.Error);
            // 14 steps of 8 (the user has the history role), then the history's 8 spread over its 2 beneficiários.
            Assert.Equal(Enumerable.Range(1, 14).Select(x => x * 8).Concat(new[] { 116, 120 }), _percents);

            using (var unitOfWork = new UnitOfWork())
            {
                // Only the logged-in user's stays are read, ordered by RemoteId, so index 0 is
                // 9001 with Status 1 and index 1 is 9002 with Status 0.
                var internacoes = unitOfWork.InternacaoRepo.Get(x => x.UsuarioId == sync.UsuarioId, q => q.OrderBy(x => x.RemoteId));
                Assert.Equal(new long[] { 9001, 9002 }, internacoes.Select(x => x.RemoteId));
                var internacao = internacoes[0];
                Assert.Equal("Maria da Silva", internacao.Beneficiario.Nome);
                Assert.Equal("Hospital Central", internacao.Prestador.RazaoSocial);
                Assert.Equal(2, internacao.Procedimentos.Count);
                Assert.Equal("Visita hospitalar", internacao.Procedimentos.Single(x => x.RemoteId == 9101).Diretrizes.Single().Titulo);
                var prorrogacao = internacao.Prorrogacoes.Single();
                // The extension is stored with the same Prestador as its stay.
                Assert.Equal(internacao.PrestadorId, prorrogacao.PrestadorId);
                Assert.Equal(10102019, prorrogacao.Procedimentos.Single().CodigoProcedimento);
                Assert.Equal(1, internacao.Status);
                Assert.Equal(0, internacoes[1].Status);

                // The document in progress, with the check's values joined and the auxiliar field renamed to its totalizer.
                var documento = unitOfWork.DocumentoRepo.GetById(x => x.RemoteId == 9301);
                Assert.Equal(1, documento.InternalStatus);
                // The Modelo's JSON is parsed through LayoutManager to check that the form arrived
                // with its three sections.
                Assert.Equal(3, LayoutManager.FromJson(documento.Modelo.Json).Sections.Count());
                var dados = unitOfWork.AuditoriaDadoRepo.Get(x => x.DocumentoId == documento.DocumentoId);
                Assert.Equal("FEBRE;TOSSE", dados.Single(x => x.Variavel == "SINAIS").Valor);
                Assert.Equal("120,50", dados.Single(x => x.Variavel == "TOTAL_CONTA").Valor);
                // VALOR_ITEM is stored with Agrupador 1, the grouper line it belongs to.
                Assert.Equal(1, dados.Single(x => x.Variavel == "VALOR_ITEM").Agrupador);

                Assert.Equal(2, unitOfWork.OperadoraRepo.Get().Count);
                Assert.Equal(3, unitOfWork.PrestadorRepo.Get().Count);
                Assert.Equal(3, unitOfWork.BeneficiarioRepo.Get().Count);
                Assert.Equal("Novos formulários de auditoria disponíveis.", unitOfWork.ComunicadoRepo.Get().Single().DescricaoComunicado);
                Assert.Equal("true", unitOfWork.ParameterRepo.GetById(x => x.Key == "app.beneficiario.sync.enable").Value);
                Assert.Equal("5", unitOfWork.ParameterRepo.GetById(x => x.Key == "auditoria.dias.insercao.formulario").Value);
                Assert.Equal(3, unitOfWork.HistoricoBeneficiarioRepo.Get().Count);
                // Paged lists end on []: each value arrives once, and the inactive ITEM is left out.
                Assert.Equal(3, unitOfWork.TabelaRepo.Get(x => x.NomeReferencia == "TIPO_ACOMODACAO").Single().Valores.Count);
                Assert.Equal(3, unitOfWork.TabelaRepo.Get(x => x.NomeReferencia == "ITEM").Single().Valores.Count);

                // The next sync asks for what changed since a stamp older than the server's data: each value comes again and replaces its row.
                unitOfWork.SyncHistoryRepo.Add(new SyncHistory { UsuarioId = sync.UsuarioId, Date = DateTime.Now.AddHours(-1) });
                unitOfWork.SaveChanges();
            }
            await sync.Sync();
            Assert.False(sync.HasError, string.Join("\n", _messages.Select(x => x.Message)));
            using (var unitOfWork = new UnitOfWork())
                Assert.Equal(3, unitOfWork.TabelaRepo.Get(x => x.NomeReferencia == "TIPO_ACOMODACAO").Single().Valores.Count);
        }

        [Fact]
        public async Task Sync_SendsBackWhatWasMadeLocally()
        {
            var sync = await Entrar();
            await sync.Sync();

            using (var unitOfWork = new UnitOfWork())
            {
                var internacao = unitOfWork.InternacaoRepo.GetById(x => x.RemoteId == 9001);
                var documento = unitOfWork.DocumentoRepo.GetById(x => x.RemoteId == 9301);
                // Marks the downloaded document as finalized locally, with InternalStatus 2 and
                // RemoteStatus Finalizado; after the upload it is expected at InternalStatus 3.
                documento.InternalStatus = 2;
                documento.RemoteStatus = (int)DocumentoStatus.Finalizado;
                // A new extension with no RemoteId and one procedure, for the upload to send.
                unitOfWork.InternacaoProrrogacaoRepository.Add(new InternacaoProrrogacao
                {
                    NumeroGuia = "G-2024-0001-P2",
                    InternacaoId = internacao.InternacaoId,
                    PrestadorId = internacao.PrestadorId,
                    Status = "EM_ANALISE",
                    DataSolicitacao = DateTime.Today,
                    QuantidadeDiariasAutorizadas = 2,
                    Procedimentos = { new ProcedimentoProrrogacao { CodigoTabela = "22", CodigoProcedimento = 10102019, Descricao = "Visita", QuantidadeAutorizada = 2 } }
                });
                internacao.Procedimentos.Add(new Procedimento { CodigoProcedimento = 31009018, Descricao = "Drenagem", QuantidadeAutorizada = 1 });
                // Procedure 9101 is only flagged Excluido, not removed, so the deletion has to
                // travel with the upload.
                internacao.Procedimentos.Single(x => x.RemoteId == 9101).Excluido = true;
                var alta = unitOfWork.InternacaoRepo.GetById(x => x.RemoteId == 9002);
                // Status 2 with DataAlta is the local discharge, and the upload is expected to
                // turn it into Status 4.
                alta.Status = 2;
                alta.DataAlta = new DateTime(2024, 5, 8, 10, 0, 0);
                // The app stamps the last sync after each run; the next one asks only for what changed since.
                unitOfWork.SyncHistoryRepo.Add(new SyncHistory { UsuarioId = sync.UsuarioId, Date = DateTime.Now });
                unitOfWork.SaveChanges();
            }

            await sync.Sync();

            Assert.False(sync.HasError, string.Join("\n", _messages.Select(x => x.Message)));
            using (var unitOfWork = new UnitOfWork())
            {
                var documento = unitOfWork.DocumentoRepo.Get().Single();
                Assert.Equal(3, documento.InternalStatus);
                // The finalized document comes back under a new RemoteId, and it is the only
                // Documento stored.
                Assert.NotEqual(9301, documento.RemoteId);
                var internacao = unitOfWork.InternacaoRepo.GetById(x => x.RemoteId == 9001);
                Assert.Equal(2, internacao.Prorrogacoes.Count);
                Assert.All(internacao.Prorrogacoes, x => Assert.True(x.RemoteId > 0));
                // 9101 is gone after the deletion, the new 31009018 was accepted, and 40304361
                // remains from the download; all of them now have remote ids and none is flagged
                // Excluido.
                Assert.Equal(new long[] { 31009018, 40304361 }, internacao.Procedimentos.Select(x => x.CodigoProcedimento).OrderBy(x => x));
                Assert.All(internacao.Procedimentos, x => Assert.True(x.RemoteId > 0 && !x.Excluido));
                Assert.Equal(4, unitOfWork.InternacaoRepo.GetById(x => x.RemoteId == 9002).Status);
            }
        }

        [Fact]
        public async Task Sync_OnLogoutOnlyUploads()
        {
            // A logout run: the stay added below has no RemoteId and must be uploaded, while
            // nothing is downloaded.
            var sync = await Entrar(isLogout: true);
            using (var unitOfWork = new UnitOfWork())
            {
                unitOfWork.InternacaoRepo.Add(new Internacao
                {
                    NumeroGuia = "G-2024-0100",
                    OperadoraRegistroANS = "123456",
                    DataInternacao = DateTime.Today,
                    UsuarioId = sync.UsuarioId,
                    Beneficiario = new Beneficiario { Nome = "Maria da Silva", NumeroCarteira = "0001234500016" },
                    Prestador = new Prestador { Id = "501", RazaoSocial = "Hospital Central" }
                });
                unitOfWork.SaveChanges();
            }

            await sync.Sync();

            Assert.False(sync.HasError, string.Join("\n", _messages.Select(x => x.Message)));
            // The percent stops at 40 instead of climbing to the full sync's 120.
            Assert.Equal(40, _percents.Last());
            using (var unitOfWork = new UnitOfWork())
            {
                // The new stay gets a RemoteId above 100000 from the server; Operadora and Modelo
                // stay empty because the logout run downloaded nothing.
                Assert.True(unitOfWork.InternacaoRepo.Get().Single().RemoteId > 100000);
                Assert.Empty(unitOfWork.OperadoraRepo.Get());
                Assert.Empty(unitOfWork.ModeloRepo.Get());
            }
        }

        [Fact]
        public async Task SyncInternacao_LoadsAKnownGuia_ReportsAnUnknownOne()
        {
            var sync = await Entrar();

            // SyncInternacao takes the operadora's ANS number and the guia, and it works here
            // without a full Sync first.
            await sync.SyncInternacao("654321", "G-2024-0003");
            Assert.False(sync.HasError, string.Join("\n", _messages.Select(x => x.Message)));
            using (var unitOfWork = new UnitOfWork())
            {
                var internacao = unitOfWork.InternacaoRepo.GetById(x => x.NumeroGuia == "G-2024-0003");
                Assert.Equal(9003, internacao.RemoteId);
                Assert.Equal(sync.UsuarioId, internacao.UsuarioId);
                Assert.Equal("Carla Souza", internacao.Beneficiario.Nome);
                Assert.Equal("Hospital do Vale", internacao.Prestador.RazaoSocial);
                Assert.Single(internacao.Procedimentos);
            }

            await sync.SyncInternacao("123456", "G-9999");
            // An unknown guia sets HasError, and the last message names both the guia and the
            // operadora.
            Assert.True(sync.HasError);
            Assert.Equal("Erro na sincronização da guia: Guia G-9999 não encontrada na operadora 123456", _messages.Last().Message);
        }
    }
}
