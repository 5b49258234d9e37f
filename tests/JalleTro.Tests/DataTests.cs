/*
 * Checks the app's data layer against a real database. Each test starts with TestHome.Create and a
 * migration run through a UnitOfWork. The tests then check four things. Saving an internação keeps
 * its whole object graph. The operator list holds unique server values. GetByIdLocal differs from
 * GetById before anything is saved. Edits made inside UnitOfWork.BulkOperation are written to the
 * database.
 */
using System;
using System.Linq;
using JalleTro.Library.Entities;
using JalleTro.Library.Enum;
using JalleTro.Library.Repositories;
using Xunit;

namespace JalleTro.Tests
{
    public class DataTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every test, so this setup runs before each
        /// one and every test starts from a migrated database.
        /// </summary>
        public DataTests()
        {
            TestHome.Create();
            using (var unitOfWork = new UnitOfWork())
            {
                unitOfWork.MigrateDatabase();
            }
        }

        [Fact]
        public void InternacaoIsSavedAndReadBackWithItsNavigations()
        {
            // The save and both reads each use their own UnitOfWork, so the asserts check what the
            // repositories load rather than the objects built here.
            using (var unitOfWork = new UnitOfWork())
            {
                var internacao = new Internacao
                {
                    NumeroGuia = "123",
                    DataInternacao = new DateTime(2024, 5, 2),
                    Usuario = new Usuario { Nome = "auditor" },
                    Beneficiario = new Beneficiario { Nome = "Maria", NumeroCarteira = "0001" },
                    Prestador = new Prestador { Id = "10", RazaoSocial = "Hospital" },
                };
                internacao.Procedimentos.Add(new Procedimento { Descricao = "Consulta", Diretrizes = { new Diretriz { Titulo = "D1" } } });
                // The prorrogação reuses the same Prestador instance as the internação, and the
                // second read checks that it still leads to that prestador.
                internacao.Prorrogacoes.Add(new InternacaoProrrogacao { NumeroGuia = "124", Prestador = internacao.Prestador, Procedimentos = { new ProcedimentoProrrogacao { Descricao = "Diaria" } } });
                unitOfWork.InternacaoRepo.Add(internacao);
                unitOfWork.SaveChanges();
            }

            Internacao lida;
            using (var unitOfWork = new UnitOfWork())
            {
                // The navigations are read only after this UnitOfWork is disposed. So the test
                // expects GetById to return them already filled, down to each procedure's
                // Diretrizes and the prorrogação's own procedures.
                lida = unitOfWork.InternacaoRepo.GetById(x => x.NumeroGuia == "123");
            }
            Assert.Equal("Maria", lida.Beneficiario.Nome);
            Assert.Equal("Hospital", lida.Prestador.RazaoSocial);
            Assert.Equal("D1", lida.Procedimentos.Single().Diretrizes.Single().Titulo);
            Assert.Equal("Diaria", lida.Prorrogacoes.Single().Procedimentos.Single().Descricao);

            using (var unitOfWork = new UnitOfWork())
            {
                // Only one prorrogação was added and it got no RemoteId, so the filter on 0 must
                // match exactly that one. Single throws if it matches none or several.
                var prorrogacao = unitOfWork.InternacaoProrrogacaoRepository.Get(x => x.RemoteId == 0).Single();
                Assert.Equal("Maria", prorrogacao.Internacao.Beneficiario.Nome);
                Assert.Equal("Hospital", prorrogacao.Prestador.RazaoSocial);
            }
        }

        [Fact]
        public void ServidorOperadorasListsEachServerOnce()
        {
            var operadoras = ServidorURL.Operadoras;
            // The count equals the count of distinct values only if no two entries share a Value.
            Assert.Equal(operadoras.Count, operadoras.Select(x => x.Value).Distinct().Count());
            Assert.DoesNotContain(operadoras, x => x.Label == ServidorURL.Nenhum.Label);
        }

        [Fact]
        public void GetByIdLocalFindsWhatWasAddedBeforeSaving()
        {
            using (var unitOfWork = new UnitOfWork())
            {
                // Nothing is saved in this test, so only the locally added entry can be found;
                // GetById sees only saved rows and must give null.
                unitOfWork.PrestadorRepo.Add(new Prestador { Id = "77" });
                Assert.NotNull(unitOfWork.PrestadorRepo.GetByIdLocal(x => x.Id == "77"));
                Assert.Null(unitOfWork.PrestadorRepo.GetById(x => x.Id == "77"));
            }
        }

        [Fact]
        public void EditPersistsInsideBulkOperation()
        {
            // Neither action calls SaveChanges, so the test relies on BulkOperation saving what
            // its action did. Single on the next call then finds exactly the one row added here.
            UnitOfWork.BulkOperation(unitOfWork => unitOfWork.HistoricoBeneficiarioRepo.Add(new HistoricoBeneficiario { Situacao = "EM_ANALISE", Beneficiario = new Beneficiario() }));
            UnitOfWork.BulkOperation(unitOfWork =>
            {
                var historico = unitOfWork.HistoricoBeneficiarioRepo.Get().Single();
                historico.Situacao = "AUTORIZADA";
                unitOfWork.HistoricoBeneficiarioRepo.Edit(historico);
            });
            using (var unitOfWork = new UnitOfWork())
            {
                Assert.Equal("AUTORIZADA", unitOfWork.HistoricoBeneficiarioRepo.Get().Single().Situacao);
            }
        }
    }
}
