// Stands in for the insurer's audit REST server (/rest/v1) and the guidelines server's diretrizes (/int), with its data in memory, loaded from seed.json.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace JalleTro.AuditServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Create(args).Run();
        }

        // Builds the server (urls from args, e.g. --urls http://127.0.0.1:5080) over the data of seedPath, by default seed.json beside the program.
        public static WebApplication Create(string[] args, string seedPath = null)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();

            var db = JsonNode.Parse(File.ReadAllText(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json")), null,
                new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }).AsObject();
            var tokens = new Dictionary<string, (long Usuario, DateTimeOffset Validade)>();
            var dispositivos = new Dictionary<string, int>();
            var gate = new SemaphoreSlim(1);
            long ultimoId = 100000;

            JsonArray Lista(string nome) => db[nome].AsArray();
            long Agora() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            string Q(HttpRequest req, string nome) => req.Query[nome];
            long Usuario(HttpContext ctx) => (long)ctx.Items["usuario"];
            JsonNode Internacao(long id) => Lista("internacoes").FirstOrDefault(x => (long)x["id"] == id);
            void Tocar(JsonNode item) => item["dataAtualizacao"] = Agora();
            IResult Error(int status, string message) => Results.Json(new JsonObject { ["error"] = message }, statusCode: status);
            IResult NaoEncontrada(long id) => Error(404, $"Internação {id} não encontrada");
            IResult Json(IEnumerable<JsonNode> itens) => Results.Json(new JsonArray(itens.Select(x => x.DeepClone()).ToArray()));
            IResult Criado(HttpContext ctx, JsonNode item)
            {
                ctx.Response.Headers["CREATED_ID"] = item["id"].ToString();
                return Results.Json(item.DeepClone());
            }

            // _offset is a 1-based page of _limit items: past the last page the list is []. filtro names the query
            // parameter (epoch ms) that keeps only what changed since then.
            IResult Pagina(IEnumerable<JsonNode> itens, HttpRequest req, string filtro = null)
            {
                if (filtro != null && long.TryParse(Q(req, filtro), out var desde))
                    itens = itens.Where(x => (long)x["dataAtualizacao"] >= desde);
                var limite = int.TryParse(Q(req, "_limit"), out var l) ? l : 1000;
                var pagina = int.TryParse(Q(req, "_offset"), out var o) ? o : 1;
                return Json(itens.Skip((int)Math.Min(int.MaxValue, (long)(pagina - 1) * limite)).Take(limite));
            }

            JsonNode Prestador(JsonNode referencia)
            {
                var prestador = Lista("prestadores").FirstOrDefault(p => p["id"].ToString() == (string)referencia?["id"]);
                return prestador == null ? referencia?.DeepClone()
                    : new JsonObject { ["id"] = prestador["id"].ToString(), ["razaoSocial"] = (string)prestador["nomeRazaoSocial"] };
            }

            // An internação names its prestador by id and its beneficiário by carteira; the server fills in the rest.
            void Completar(JsonNode internacao)
            {
                internacao["prestadorExecutante"] = Prestador(internacao["prestadorExecutante"]);
                var carteira = (string)internacao["beneficiario"]?["numeroCarteira"];
                var beneficiario = Lista("beneficiarios").FirstOrDefault(b => (string)b["numeroCarteira"] == carteira);
                if (beneficiario != null)
                    internacao["beneficiario"] = beneficiario.DeepClone();
                internacao["procedimentosAutorizados"] ??= new JsonArray();
                internacao["prorrogacoes"] ??= new JsonArray();
                Tocar(internacao);
            }

            foreach (var internacao in Lista("internacoes"))
                Completar(internacao);
            foreach (var tabela in Lista("tabelas"))
            {
                Tocar(tabela);
                foreach (var dado in tabela["dados"].AsArray())
                    Tocar(dado);
            }
            foreach (var modelo in Lista("modelos"))
                modelo["modelo"] = modelo["modelo"].ToJsonString(new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });

            // One request at a time; every /rest/v1 call but authentication needs a live token in WWW-Authenticate.
            app.Use(async (ctx, next) =>
            {
                await gate.WaitAsync();
                try
                {
                    var path = ctx.Request.Path.Value ?? "";
                    if (path.StartsWith("/rest/v1/") && path != "/rest/v1/authentication")
                    {
                        string token = ctx.Request.Headers["WWW-Authenticate"];
                        if (token == null || !tokens.TryGetValue(token, out var sessao) || sessao.Validade < DateTimeOffset.UtcNow)
                        {
                            await Error(401, "Token inválido ou expirado").ExecuteAsync(ctx);
                            return;
                        }
                        ctx.Items["usuario"] = sessao.Usuario;
                    }
                    await next();
                }
                finally
                {
                    gate.Release();
                }
            });

            var api = app.MapGroup("/rest/v1");

            api.MapPost("/authentication", async (HttpRequest req) =>
            {
                var auth = await JsonNode.ParseAsync(req.Body);
                var usuario = Lista("usuarios").FirstOrDefault(u => (string)u["usuario"] == (string)auth["usuario"] && (string)u["senha"] == (string)auth["senha"]);
                if (usuario == null)
                    return Error(401, "Usuário e/ou senha inválidos");
                var token = Guid.NewGuid().ToString("N");
                var criacao = DateTimeOffset.UtcNow;
                tokens[token] = ((long)usuario["id"], criacao.AddDays(1));
                var dispositivo = (string)auth["dispositivoId"] ?? "";
                dispositivos.TryAdd(dispositivo, dispositivos.Count + 1);
                return Results.Json(new JsonObject
                {
                    ["token"] = token,
                    ["usuarioId"] = (long)usuario["id"],
                    ["dispositivoId"] = dispositivos[dispositivo],
                    ["dataCriacao"] = criacao.ToUnixTimeMilliseconds(),
                    ["dataValidade"] = tokens[token].Validade.ToUnixTimeMilliseconds(),
                    ["roles"] = usuario["roles"].DeepClone(),
                    ["valido"] = true
                });
            });

            api.MapGet("/internacoes", (HttpContext ctx) =>
                Pagina(Lista("internacoes").Where(x => (long)x["usuarioId"] == Usuario(ctx)), ctx.Request, "dataReferencia"));

            api.MapPost("/internacoes", async (HttpContext ctx) =>
            {
                var internacao = await JsonNode.ParseAsync(ctx.Request.Body);
                internacao["id"] = ++ultimoId;
                internacao["usuarioId"] = Usuario(ctx);
                Completar(internacao);
                Lista("internacoes").Add(internacao);
                return Criado(ctx, internacao);
            });

            api.MapGet("/operadoras/{ans}/internacoes/{guia}", (string ans, string guia) =>
            {
                var internacao = Lista("internacoes").FirstOrDefault(x => (string)x["operadoraRegistroANS"] == ans && (string)x["numeroGuia"] == guia);
                return internacao == null ? Error(404, $"Guia {guia} não encontrada na operadora {ans}") : Results.Json(internacao.DeepClone());
            });

            api.MapPost("/internacoes/{id:long}/prorrogacoes", async (long id, HttpContext ctx) =>
            {
                var internacao = Internacao(id);
                if (internacao == null)
                    return NaoEncontrada(id);
                var prorrogacao = await JsonNode.ParseAsync(ctx.Request.Body);
                prorrogacao["id"] = ++ultimoId;
                prorrogacao["prestadorExecutante"] = Prestador(prorrogacao["prestadorExecutante"]);
                prorrogacao["procedimentosAutorizados"] ??= new JsonArray();
                foreach (var procedimento in prorrogacao["procedimentosAutorizados"].AsArray())
                    procedimento["id"] = ++ultimoId;
                internacao["prorrogacoes"].AsArray().Add(prorrogacao);
                Tocar(internacao);
                return Criado(ctx, prorrogacao);
            });

            api.MapGet("/internacoes/{id:long}/documentos", (long id, HttpRequest req) =>
            {
                var status = Q(req, "status");
                return Internacao(id) == null ? NaoEncontrada(id)
                    : Json(Lista("documentos").Where(d => (long)d["codigoInternacao"] == id && (status == null || (string)d["status"] == status)));
            });

            api.MapPost("/internacoes/{id:long}/documentos", async (long id, HttpRequest req) =>
            {
                if (Internacao(id) == null)
                    return NaoEncontrada(id);
                var doc = await JsonNode.ParseAsync(req.Body);
                doc["id"] = ++ultimoId;
                doc["codigoInternacao"] = id;
                // A document based on another one replaces it.
                var anterior = Lista("documentos").FirstOrDefault(d => (long)d["id"] == (long?)doc["baseadaEm"]);
                if (anterior != null)
                    Lista("documentos").Remove(anterior);
                Lista("documentos").Add(doc);
                return Results.Json(doc.DeepClone());
            });

            api.MapPost("/procedimentos", async (HttpRequest req) =>
            {
                var procedimentos = (await JsonNode.ParseAsync(req.Body)).AsArray();
                var semInternacao = procedimentos.FirstOrDefault(p => Internacao((long)p["codigoInternacao"]) == null);
                if (semInternacao != null)
                    return NaoEncontrada((long)semInternacao["codigoInternacao"]);
                foreach (var procedimento in procedimentos)
                {
                    procedimento["id"] = ++ultimoId;
                    var internacao = Internacao((long)procedimento["codigoInternacao"]);
                    internacao["procedimentosAutorizados"].AsArray().Add(procedimento.DeepClone());
                    Tocar(internacao);
                }
                return Results.Json(procedimentos);
            });

            api.MapDelete("/procedimentos", async (HttpRequest req) =>
            {
                var ids = (await JsonNode.ParseAsync(req.Body)).AsArray().Select(p => (long)p["id"]).ToList();
                foreach (var internacao in Lista("internacoes"))
                {
                    var procedimentos = internacao["procedimentosAutorizados"].AsArray();
                    foreach (var procedimento in procedimentos.Where(p => ids.Contains((long)p["id"])).ToList())
                    {
                        procedimentos.Remove(procedimento);
                        Tocar(internacao);
                    }
                }
                return Results.NoContent();
            });

            api.MapPut("/internacoes/{id:long}/alta", async (long id, HttpRequest req) =>
            {
                if (Internacao(id) == null)
                    return NaoEncontrada(id);
                var campo = (await JsonNode.ParseAsync(req.Body))["campos"]?.AsArray()
                    .FirstOrDefault(c => (string)c["variavelCodigo"] == "INTERNACAO.DATAALTA");
                if (campo == null)
                    return Error(400, "Campo INTERNACAO.DATAALTA ausente");
                Lista("altas").Add(new JsonObject { ["guiaId"] = id, ["dataFimInternacao"] = long.Parse((string)campo["variavelValor"]), ["dataAtualizacao"] = Agora() });
                return Results.NoContent();
            });

            api.MapGet("/internacoes/altas", (HttpContext ctx) =>
                Pagina(Lista("altas").Where(a => (long)Internacao((long)a["guiaId"])["usuarioId"] == Usuario(ctx)), ctx.Request, "dataReferencia"));

            api.MapGet("/modelos", () => Json(Lista("modelos")));

            api.MapGet("/operadoras", () => Json(Lista("operadoras")));

            api.MapGet("/operadoras/{ans}/parametros", (string ans, HttpRequest req) =>
            {
                if (!Lista("operadoras").Any(o => (string)o["numeroAns"] == ans))
                    return Error(404, $"Operadora {ans} não encontrada");
                var parametro = Lista("parametros").FirstOrDefault(p => (string)p["registroAns"] == ans && (string)p["chave"] == Q(req, "chave"));
                return Results.Json(parametro?["valor"]?.DeepClone());
            });

            api.MapGet("/comunicados", (HttpRequest req) =>
                Pagina(Lista("comunicados").Where(c => Q(req, "filtro") != "true" || (bool)c["ativo"]).OrderByDescending(c => (long)c["dataCriacao"]), req));

            api.MapGet("/prestadores", (HttpRequest req) =>
                Pagina(Lista("prestadores").Where(p => (string)p["registroAns"] == Q(req, "registroAns")), req));

            api.MapGet("/beneficiarios", (HttpRequest req) =>
                Pagina(Lista("beneficiarios").Where(b => (string)b["registroAns"] == Q(req, "registroAns")), req));

            api.MapGet("/tabelas", (HttpRequest req) =>
                Pagina(Lista("tabelas").Select(t =>
                {
                    var tabela = t.DeepClone();
                    tabela.AsObject().Remove("dados");
                    return tabela;
                }), req, "dt_atualizacao"));

            api.MapGet("/tabelas/{tabelaId}/dados", (string tabelaId, HttpRequest req) =>
            {
                var tabela = Lista("tabelas").FirstOrDefault(t => (string)t["tabelaId"] == tabelaId);
                return tabela == null ? Error(404, $"Tabela {tabelaId} não encontrada") : Pagina(tabela["dados"].AsArray(), req, "dt_atualizacao");
            });

            api.MapGet("/beneficiario/{carteira}/historico", (string carteira, HttpRequest req) =>
                Pagina(Lista("historico").Where(h => (string)h["numeroCarteira"] == carteira), req));

            // The guidelines server: no token.
            app.MapGet("/int/diretrizes", (HttpRequest req) =>
                Json(Lista("diretrizes").Where(d => (string)d["codigoTabela"] == Q(req, "codigoTabela")
                    && d["codigoProcedimento"].ToString() == Q(req, "codigoBeneficioTuss"))));

            return app;
        }
    }
}
