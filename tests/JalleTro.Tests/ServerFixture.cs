// Test helper: starts the audit server stand-in (stubs/AuditServer) in-process on a free 127.0.0.1 port and points the test's database at it.
using System;
using System.Linq;
using System.Threading.Tasks;
using JalleTro.Library.Entities;
using JalleTro.Library.Repositories;
using Microsoft.AspNetCore.Builder;

namespace JalleTro.Tests
{
    public sealed class ServerFixture : IAsyncDisposable
    {
        private WebApplication _app;

        public string Url { get; private set; }

        // A new HOME with a migrated database, a server holding a fresh copy of the seed, and the SERVERURL / INTRESTURL rows.
        public static async Task<ServerFixture> Start()
        {
            TestHome.Create();
            using (var unitOfWork = new UnitOfWork())
            {
                unitOfWork.MigrateDatabase();
            }

            var fixture = new ServerFixture { _app = AuditServer.Program.Create(new[] { "--urls", "http://127.0.0.1:0" }) };
            await fixture._app.StartAsync();
            fixture.Url = fixture._app.Urls.First();

            using (var unitOfWork = new UnitOfWork())
            {
                unitOfWork.ParameterRepo.Add(new Parameter { Key = "SERVERURL", Value = fixture.Url + "/rest/v1" });
                unitOfWork.ParameterRepo.Add(new Parameter { Key = "INTRESTURL", Value = fixture.Url + "/int" });
                unitOfWork.SaveChanges();
            }
            return fixture;
        }

        public ValueTask DisposeAsync()
        {
            return _app.DisposeAsync();
        }
    }
}
