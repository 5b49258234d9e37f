/*
 * Drives the Android app through Device against a test server, checking login, settings, sync, the
 * internação list and logout. For every test the constructor starts a server with ServerFixture,
 * creates a Device for App and launches it, and Dispose stops the server. Tests act through ids
 * (Type, Tap, Menu, Nav, Item, Button). They assert on the text of Screen, on Messages, on the Top
 * activity and on the session values kept in App.Instance. Entrar logs in with the seeded user.
 * Parametro reads or changes stored parameters directly through a UnitOfWork.
 */
using System;
using System.IO;
using AndroidStub;
using JalleTro.Droid;
using JalleTro.Droid.Activities;
using JalleTro.Library.Repositories;
using Xunit;

namespace JalleTro.Tests.Droid
{
    // Jobs 1-5, 7 and 16-20: login (online and without network), the drawer's screens and logout, on the device against the audit server's seed.
    public class AppStartTests : IDisposable
    {
        private readonly ServerFixture _server;
        private readonly Device _device;

        public AppStartTests()
        {
            // A constructor cannot await, so the server start is waited on by blocking, and each
            // test gets its own server and freshly launched app.
            _server = ServerFixture.Start().GetAwaiter().GetResult();
            _device = new Device(typeof(App));
            _device.Launch();
        }

        public void Dispose()
        {
            // DisposeAsync is turned into a task and blocked on for the same reason, since xUnit
            // calls this synchronous Dispose after each test.
            _server.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }

        [Fact]
        public void Login_FillsTheSessionAndOpensHome()
        {
            Entrar();

            Assert.IsType<MainActivity>(_device.Top);
            Assert.NotEqual(0, App.Instance.UsuarioId);
            // After an online login the token is also kept as the last token. The offline login
            // test depends on that, expecting the same token back.
            Assert.Equal(App.Instance.Token, App.Instance.UltimoToken);
            Assert.Contains("app.historico.beneficiario.view", App.Instance.Roles);
            Assert.Equal("auditor", App.Instance.UltimoLogin);
            // The stored password is compared with the GerarHash result, so only the hash is kept,
            // never the typed text.
            Assert.Equal(JalleTro.Droid._Util.SecurityHelper.GerarHash("auditor123"), App.Instance.UltimaSenha);
            var screen = _device.Screen();
            // Screen lines hold the view id, its class and its quoted text, so asserts match
            // fragments such as "id TextView \"text\"".
            Assert.Contains("DataUltimaSincronizacao TextView \"Não Sincronizado\"", screen);
            Assert.Contains("ActionListagem \"Nenhuma - Ambiente Desconhecido - 1.0\"", screen);
        }

        [Fact]
        public void Login_EmptyUserOrWrongPassword_StaysOnTheLoginScreen()
        {
            // With the user field empty the tap only marks the field with an error, and no login
            // is tried.
            _device.Tap("btn_entrar");
            Assert.Contains("error \"Usuário deve ser informado\"", _device.Screen());

            _device.Type("text_usuario", "auditor");
            _device.Type("text_senha", "errada");
            _device.Tap("btn_entrar");

            Assert.IsType<LoginActivity>(_device.Top);
            Assert.Contains("Usuário e/ou Senha incorretos", _device.Messages);
            // A UsuarioId of 0 means no session was opened.
            Assert.Equal(0, App.Instance.UsuarioId);
        }

        [Fact]
        public void Login_WithoutNetwork_TakesTheLastUserWithTheSamePassword()
        {
            Entrar();
            var token = App.Instance.Token;
            // The ActionGps menu ends the session and returns to the login screen, as the logout
            // test shows. Here the network is still on when it runs.
            _device.Menu("ActionGps");
            _device.Network(false);

            _device.Type("text_usuario", "auditor");
            // Without network a wrong password is refused with "Sem conexão" instead of the
            // server's message. The correct one logs in as the last user and keeps the last token.
            _device.Type("text_senha", "errada");
            _device.Tap("btn_entrar");
            Assert.IsType<LoginActivity>(_device.Top);
            Assert.Contains("Sem conexão", _device.Messages);

            _device.Type("text_senha", "auditor123");
            _device.Tap("btn_entrar");
            Assert.IsType<MainActivity>(_device.Top);
            Assert.Equal(token, App.Instance.Token);
            Assert.Equal(App.Instance.UltimoUsuarioId, App.Instance.UsuarioId);
        }

        [Fact]
        public void Settings_ServerSetWhileLoggedOut_LockedAfterLogin_RefreshesCredentials_ExportsTheDatabase()
        {
            // Passing null deletes SERVERURL and returns its old value, so the settings screen
            // starts without a server while logged out.
            var url = Parametro("SERVERURL", null);
            _device.Tap("btn_configuracoes");
            _device.Type("edtServerURL", url);
            // Wait lets the typed URL be stored before Back leaves the screen, and the assert then
            // reads it from the database.
            _device.Wait();
            _device.Back();
            Assert.Equal(url, Parametro("SERVERURL"));

            Entrar();
            _device.Nav("nav_configuracoes");
            Assert.Contains("edtServerURL EditText \"" + url + "\" disabled", _device.Screen());

            var token = App.Instance.Token;
            _device.Tap("btnAtualizarCredenciais");
            // "EditText" addresses the view without id, the password field of the credentials
            // dialog.
            _device.Type("EditText", "auditor123");
            _device.Button("positive");
            Assert.NotEqual(token, App.Instance.Token);
            Assert.Equal(App.Instance.Token, App.Instance.UltimoToken);

            _device.Tap("btnDumpBase");
            // The export must leave exactly one matching database file under HOME/sdcard/Download.
            var exportados = Directory.GetFiles(Path.Combine(Environment.GetEnvironmentVariable("HOME"), "sdcard", "Download"), "AuditoriaConcorrente_*.db");
            Assert.Single(exportados);
        }

        [Fact]
        public void Sync_ShowsItsLogAndProgress_ThenHomeShowsTheLastSyncAndNotice()
        {
            Entrar();
            _device.Tap("card_send");
            _device.Tap("btnSync");

            var screen = _device.Screen();
            Assert.Contains("text_message TextView", screen);
            Assert.Contains("Sincronização finalizada\"", screen);
            Assert.DoesNotContain("textLastSync TextView \"Não Sincronizado\"", screen);
            // Find gives the typed view, so its Progress can be read rather than screen text.
            Assert.True(_device.Find<Android.Widget.ProgressBar>("progressBar").Progress > 0);

            _device.Nav("nav_home");
            screen = _device.Screen();
            Assert.DoesNotContain("Não Sincronizado", screen);
            Assert.Contains("tvComunicado TextView \"Novos formulários de auditoria disponíveis.\"", screen);
            Assert.Contains("tvDataComunicado TextView \"30/04/2024\"", screen);

            // Leaving the screen while a sync runs: it still ends and reports.
            _device.Nav("nav_sincronizacao");
            var btnSync = _device.Find<Android.Widget.Button>("btnSync");
            // The click goes straight to the main looper instead of through Tap, so the Nav on the
            // next line leaves the screen while that sync is under way.
            Looper.Main.Invoke(() => btnSync.CallOnClick());
            _device.Nav("nav_home");
            Assert.Contains("Sincronização concluída", _device.Screen());
        }

        [Fact]
        public void Internacoes_TabsSplitByStatus_LoadByGuia_AndFilters()
        {
            Entrar();
            _device.Tap("card_send");
            _device.Tap("btnSync");
            _device.Nav("nav_home");
            _device.Tap("card_audit");
            // Each tab shows its own part of the synced internações. Tab 1 lists G-2024-0001 and
            // tab 0 has one row.
            _device.Item("tabLayout", 1);
            Assert.Contains("text_guia TextView \"G-2024-0001\"", _device.Screen());
            _device.Item("tabLayout", 0);
            Assert.Contains("recyclerView RecyclerView 1 rows", _device.Screen());

            // Loading a guia picks the second operator, types the guia and confirms. The dialog
            // must close and the new guia appears, bringing tab 0 to two rows.
            _device.Menu("menu_load_by_guia");
            _device.Pick("spinnerOperadoras", 1);
            _device.Type("textNumeroGuia", "G-2024-0003");
            _device.Button("positive");
            var screen = _device.Screen();
            Assert.DoesNotContain("-- dialog", screen);
            Assert.Contains("text_guia TextView \"G-2024-0003\"", screen);
            Assert.Contains("recyclerView RecyclerView 2 rows", screen);

            _device.Menu("menu_filter");
            _device.Type("textNumeroGuia", "G-2024-0002");
            _device.Button("positive");
            screen = _device.Screen();
            Assert.Contains("lblFilterGuia TextView \"Número da Guia: G-2024-0002\"", screen);
            Assert.Contains("recyclerView RecyclerView 1 rows", screen);
            // Filters are cleared after each check so the next filter starts from the full list.
            _device.Tap("btnClearFilters");

            _device.Menu("menu_filter");
            // Tapping the date field opens the picker that Date sets before the dialog is
            // confirmed.
            _device.Tap("textDataInternacao");
            _device.Date("03/05/2024");
            _device.Button("positive");
            screen = _device.Screen();
            Assert.Contains("text_guia TextView \"G-2024-0002\"", screen);
            Assert.Contains("recyclerView RecyclerView 1 rows", screen);
            _device.Tap("btnClearFilters");

            // Typing part of a prestador's name narrows the list to that prestador's one row.
            _device.Type("autoCompletePrestadores", "Vale");
            Assert.Contains("text_prestador TextView \"Hospital do Vale\"", _device.Screen());
            Assert.Contains("recyclerView RecyclerView 1 rows", _device.Screen());
            _device.Tap("btnClearPrestador");

            _device.Menu("menu_search");
            // The lower-case query finds a capitalised name, so the search ignores case.
            _device.Type("menu_search", "joão");
            Assert.Contains("text_nome TextView \"João Pereira\"", _device.Screen());
            Assert.Contains("recyclerView RecyclerView 1 rows", _device.Screen());
        }

        [Fact]
        public void Sair_EndsTheSessionAfterTheLogoutSync_OrStaysWhenItFails()
        {
            Entrar();
            // SERVERURL is set to empty and App.Instance.ServidorURL is cleared, so the sync run
            // by logout fails. The app stays on MainActivity with the session kept.
            var url = Parametro("SERVERURL", "");
            App.Instance.ServidorURL = "";
            _device.Menu("ActionGps");
            Assert.IsType<MainActivity>(_device.Top);
            Assert.Contains("A sincronização teve erros", _device.Messages);
            Assert.NotEqual(0, App.Instance.UsuarioId);

            // With the URL restored the same logout succeeds and clears the user, token and roles.
            Parametro("SERVERURL", url);
            _device.Nav("nav_home");
            _device.Menu("ActionGps");
            Assert.IsType<LoginActivity>(_device.Top);
            Assert.Equal(0, App.Instance.UsuarioId);
            Assert.Null(App.Instance.Token);
            Assert.Empty(App.Instance.Roles);
        }

        private void Entrar()
        {
            _device.Type("text_usuario", "auditor");
            _device.Type("text_senha", "auditor123");
            _device.Tap("btn_entrar");
        }

        // Reads a parameter and, unless value is "keep", replaces it (null deletes it).
        private static string Parametro(string key, string value = "keep")
        {
            using (var unitOfWork = new UnitOfWork())
            {
                var parameter = unitOfWork.ParameterRepo.GetById(x => x.Key == key);
                var old = parameter?.Value;
                if (value == null)
                    unitOfWork.ParameterRepo.Delete(parameter);
                else if (value != "keep")
                    parameter.Value = value;
                unitOfWork.SaveChanges();
                return old;
            }
        }
    }
}
