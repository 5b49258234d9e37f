/*
 * Stores three HistoricoBeneficiario rows, two for one Beneficiario and one for another. It then
 * opens InternacaoHistoricoBeneficiarioActivity with the first Beneficiario's id and checks that
 * the screen dump lists only that one's two rows, with their date, Solicitante and Situacao.
 */
using System;
using AndroidStub;
using JalleTro.Droid;
using JalleTro.Droid.Activities;
using JalleTro.Library.Entities;
using JalleTro.Library.Repositories;
using Xunit;

namespace JalleTro.Tests.Droid
{
    // Job 13: the beneficiary's request history, as the screen lists it from the local database.
    public class HistoricoBeneficiarioScreenTests
    {
        [Fact]
        public void ListsTheHistoryOfTheBeneficiaryOnly()
        {
            TestHome.Create();
            var device = new Device(typeof(App));
            var ana = new Beneficiario { Nome = "Ana", NumeroCarteira = "001" };
            var bruno = new Beneficiario { Nome = "Bruno", NumeroCarteira = "002" };
            // The Beneficiario objects are saved together with the rows, and SaveChanges fills in
            // ana.BeneficiarioId, which the intent extra reads afterwards; starting the activity
            // before this block would pass an unset id.
            using (var unitOfWork = new UnitOfWork())
            {
                unitOfWork.HistoricoBeneficiarioRepo.Add(new HistoricoBeneficiario { Beneficiario = ana, NumeroGuia = "G1", NumeroGuiaPrincipal = "P1", Senha = "S1", DataSolicitacao = new DateTime(2024, 3, 5), Solicitante = "Dr. Silva", Situacao = "Autorizada" });
                unitOfWork.HistoricoBeneficiarioRepo.Add(new HistoricoBeneficiario { Beneficiario = ana, NumeroGuia = "G2", DataSolicitacao = new DateTime(2024, 4, 1), Situacao = "Negada" });
                unitOfWork.HistoricoBeneficiarioRepo.Add(new HistoricoBeneficiario { Beneficiario = bruno, NumeroGuia = "G3", DataSolicitacao = new DateTime(2024, 4, 2) });
                unitOfWork.SaveChanges();
            }

            device.Start<InternacaoHistoricoBeneficiarioActivity>(i => i.PutExtra("BeneficiarioId", ana.BeneficiarioId));
            // Wait runs before the dump so the rows the activity loads are on screen when it is
            // read.
            device.Wait();

            var screen = device.Screen();
            Assert.Contains("recycler_view RecyclerView 2 rows", screen);
            // The DataSolicitacao is rendered day first, with slashes.
            Assert.Contains("text_data TextView \"05/03/2024\"", screen);
            Assert.Contains("text_solicitante TextView \"Dr. Silva\"", screen);
            Assert.Contains("text_situacao TextView \"Negada\"", screen);
            // G3 is the only row of the other Beneficiario, so its absence shows the list is
            // filtered by the id passed in.
            Assert.DoesNotContain("G3", screen);
        }
    }
}
