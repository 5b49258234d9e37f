/*
 * Synchronizes a local store of internações, their documents, procedimentos, prorrogações and
 * reference data with a remote REST server, and validates logins against that server. Sync first
 * pushes records created or finished locally, then, unless IsLogout is set, pulls internações,
 * modelos, operadoras, parâmetros, comunicados, prestadores, beneficiários, tabelas and, with the
 * right role, beneficiary history. Every step receives the same WebRequestConfig, which carries
 * the server URL and the token header, and sets its own EndPoint and placeholder parameters before
 * calling WebRequestHelper. Each step opens its own UnitOfWork, catches its own exceptions and
 * sets HasError, so one failing step does not stop the next. Progress reaches the caller through
 * the Messages and Percent events, and _lastSync, read at the start of Sync, narrows several
 * downloads to changes since the user's previous sync.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using JalleTro.Library.DTO;
using JalleTro.Library.Entities;
using JalleTro.Library.Enum;
using JalleTro.Library.Extensions;
using JalleTro.Library.Layout;
using JalleTro.Library.Web;
using NLog;

namespace JalleTro.Library.Repositories
{
    /// <summary>
    /// Per-session state is set by the caller before a run: UsuarioId picks the local internações
    /// and sync history that belong to this run, Token is attached to every request, and Roles
    /// decides whether beneficiary history is pulled. Sync and SyncInternacao both overwrite
    /// _server on the instance, and Sync also resets _percent.
    /// </summary>
    public class SyncRepository
    {
        /// <summary>
        /// Local user key, the value ValidateLogin returns as LoginResult.Id. Downloaded
        /// internações are stamped with it, and document and discharge uploads only touch
        /// internações that carry it.
        /// </summary>
        public int UsuarioId { get; set; }
        public string Token { get; set; }
        public string Uuid { get; set; }
        /// <summary>
        /// When true, Sync runs only its first five steps (the uploads and the discharge exchange)
        /// and skips every later download.
        /// </summary>
        public bool IsLogout { get; set; }
        /// <summary>
        /// Role names as received at login; the only role tested here is
        /// "app.historico.beneficiario.view", which changes both the progress step size and whether
        /// history is downloaded.
        /// </summary>
        public List<string> Roles { get; set; } = new List<string>();
        /// <summary>
        /// Raised with plain progress text, where LogType keeps its default, and with LogType.Error
        /// on failures. Because the steps catch their own exceptions, this event and HasError are
        /// how their failures reach the caller.
        /// </summary>
        public event EventHandler<LogResult> Messages;
        /// <summary>
        /// Carries the current value of _percent after each step of Sync and while beneficiary
        /// history is being downloaded.
        /// </summary>
        public event EventHandler<int> Percent;

        /// <summary>
        /// Set to true by every caught failure and never set back to false in this class, so a
        /// caller that reuses one instance also sees failures from earlier runs.
        /// </summary>
        public bool HasError { get; set; }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Server URL resolved by GetServerUrl at the start of Sync or SyncInternacao and copied
        /// into each run's WebRequestConfig.
        /// </summary>
        private string _server;
        /// <summary>
        /// Second server used only by SalvarInternacoes to fetch diretrizes; an empty value turns
        /// those lookups off.
        /// </summary>
        private string _serverIntRest;
        /// <summary>
        /// Date of the user's previous sync. When it is null, internações and tabelas are requested
        /// without a reference date and the download of server-side discharges is skipped.
        /// </summary>
        private DateTime? _lastSync;

        /// <summary>
        /// Running progress value shared between Sync, which adds a fixed step per finished stage,
        /// and SyncHistoricoBeneficiario, which adds fractions of its own share.
        /// </summary>
        private int _percent = 0;

        /// <summary>
        /// Caps beneficiary paging: pages start at 1 and the loop ends once pagina reaches 100, so
        /// at most 99 pages of 600, that is 59,400 beneficiários, are read per operadora.
        /// </summary>
        private const int MAX_PAGES = 100;
        /// <summary>
        /// Parameter key fetched per operadora by SyncParametros and stored locally;
        /// SyncBeneficiarios only runs when the stored value parses as true.
        /// </summary>
        private const string PARAMSYNCBNF = "app.beneficiario.sync.enable";
        /// <summary>
        /// Fetched and stored by SyncParametros in the same way as PARAMSYNCBNF; no other method in
        /// this class reads it.
        /// </summary>
        private const string PARAMDIASINSERCAO = "auditoria.dias.insercao.formulario";

        /// <summary>
        /// Reads INTRESTURL once per instance. A missing parameter or a null value becomes an empty
        /// string, so the IsNullOrWhiteSpace test in SalvarInternacoes is what switches diretriz
        /// lookups on or off.
        /// </summary>
        public SyncRepository()
        {
            using (var unitOfWork = new UnitOfWork())
            {
                var intRestUrl = unitOfWork.ParameterRepo.GetById(x => x.Key == "INTRESTURL");
                _serverIntRest = intRestUrl?.Value ?? "";
            }
        }

        /// <summary>
        /// Runs the full sequence. The uploads come first and in this order because later ones need
        /// RemoteIds assigned by earlier ones: prorrogações are posted under their internação's
        /// RemoteId and procedimentos send Internacao.RemoteId, both set by SyncNovasInternacoes
        /// for internações created locally. A missing server URL ends the run before any step, with
        /// HasError set.
        /// </summary>
        public async Task Sync()
        {
            try
            {
                // GetServerUrl throws when neither ServidorURL nor SERVERURL holds a value; the
                // catch reports that message and returns, so no step runs.
                _server = GetServerUrl();
            }
            catch (Exception e)
            {
                HasError = true;
                Logger.Error(e.StackTrace);
                Messages?.Invoke(this, new LogResult
                {
                    Message = e.Message,
                    LogType = LogType.Error
                });
                return;
            }

            Messages?.Invoke(this, new LogResult
            {
                Message = "Iniciando sincronização"
            });

            var config = new WebRequestConfig
            {
                Server = _server
            };

            // The token is sent as a WWW-Authenticate request header on every request made with
            // this config, which every step below reuses.
            config.AddHeaderParam("WWW-Authenticate", Token);
            using (var unitOfWork = new UnitOfWork())
            {
                // _lastSync must be loaded before the steps run, since SyncInternacoesAlta,
                // SyncInternacoes and SyncTabelas test it. A user with no history row leaves it
                // null.
                _lastSync = unitOfWork.SyncHistoryRepo.GetById(x => x.UsuarioId == UsuarioId)?.Date;
                // The user row is read only for the log line below; its Nome is dereferenced
                // without a null check.
                var user = unitOfWork.UsuarioRepo.Get(x => x.UsuarioId == UsuarioId).FirstOrDefault();
                Logger.Info($"Sincronizar: {user.Nome} - last sync: {_lastSync} - é logout: {IsLogout}");
                Logger.Info("Server: " + _server);
            }

            _percent = 0;
            // Each finished step adds this amount and raises Percent. With the history role the
            // step is 8 instead of 9, because SyncHistoricoBeneficiario then adds a further 8
            // points bit by bit. Example without the role: after the five upload steps the value
            // is 5 × 9 = 45.
            var percentAdd = Roles.Contains("app.historico.beneficiario.view") ? 8 : 9;
            await SyncNovasInternacoes(config);
            _percent += percentAdd;
            Percent?.Invoke(this, _percent);
            await SyncNovasProrrogacoesInternacao(config);
            _percent += percentAdd;
            Percent?.Invoke(this, _percent);
            await SyncDocs(config);
            _percent += percentAdd;
            Percent?.Invoke(this, _percent);
            await SyncProcedimentos(config);
            _percent += percentAdd;
            Percent?.Invoke(this, _percent);
            await SyncInternacoesAlta(config);
            _percent += percentAdd;
            Percent?.Invoke(this, _percent);

            // Downloads. SyncOperadoras runs before SyncParametros, SyncPrestadores and
            // SyncBeneficiarios because those loop over the local operadoras, and SyncParametros
            // runs before SyncBeneficiarios because the latter reads the PARAMSYNCBNF value the
            // former stores.
            if (!IsLogout)
            {
                await SyncInternacoes(config);
                _percent += percentAdd;
                Percent?.Invoke(this, _percent);
                await SyncModelos(config);
                _percent += percentAdd;
                Percent?.Invoke(this, _percent);
                await SyncDocsEmAndamento(config);
                _percent += percentAdd;
                Percent?.Invoke(this, _percent);
                await SyncOperadoras(config);
                _percent += percentAdd;
                Percent?.Invoke(this, _percent);
                await SyncParametros(config);
                _percent += percentAdd;
                Percent?.Invoke(this, _percent);
                await SyncComunicados(config);
                _percent += percentAdd;
                Percent?.Invoke(this, _percent);
                await SyncPrestadores(config);
                _percent += percentAdd;
                Percent?.Invoke(this, _percent);
                await SyncBeneficiarios(config);
                _percent += percentAdd;
                Percent?.Invoke(this, _percent);
                await SyncTabelas(config);
                _percent += percentAdd;
                Percent?.Invoke(this, _percent);

                // No Percent step follows this call: SyncHistoricoBeneficiario raises Percent
                // itself as it goes through each beneficiary.
                if (Roles.Contains("app.historico.beneficiario.view"))
                {
                    await SyncHistoricoBeneficiario(config);
                }
            }

            Messages?.Invoke(this, new LogResult
            {
                Message = "Sincronização finalizada"
            });
        }

        /// <summary>
        /// Fetches a single internação by operadora registration number and guia number, stores it
        /// through SalvarInternacoes and then pulls documents in progress. Unlike the steps of
        /// Sync, request errors here go through HandleException, so the error text sent by the
        /// server can reach the message.
        /// </summary>
        public async Task SyncInternacao(string operadora, string numeroGuia)
        {
            try
            {
                _server = GetServerUrl();
            }
            catch (Exception e)
            {
                HasError = true;
                Logger.Error(e.StackTrace);
                Messages?.Invoke(this, new LogResult
                {
                    Message = e.Message,
                    LogType = LogType.Error
                });
                return;
            }

            Messages?.Invoke(this, new LogResult
            {
                Message = "Iniciando sincronização"
            });

            var config = new WebRequestConfig
            {
                Server = _server
            };

            config.AddHeaderParam("WWW-Authenticate", Token);
            // The braced parts of EndPoint are placeholders that the AddParam calls below are
            // keyed to, one per name.
            config.EndPoint = "operadoras/{numeroANS}/internacoes/{numeroGuia}";
            config.AddParam("{numeroANS}", operadora);
            config.AddParam("{numeroGuia}", numeroGuia);
            try
            {
                var internacaoDto = await new WebRequestHelper(config).Get<InternacaoDTO>();
                // Wrapped in a one-item list because SalvarInternacoes takes a sequence; the
                // internação is matched by RemoteId and UsuarioId and created as EmAberto if it is
                // new.
                await SalvarInternacoes(new List<InternacaoDTO>{internacaoDto});
                // SyncDocsEmAndamento replaces config.EndPoint and walks every internação of
                // UsuarioId that is not Enviado, not only the one fetched above.
                await SyncDocsEmAndamento(config);

                Messages?.Invoke(this, new LogResult
                {
                    Message = "Sincronização finalizada"
                });
            }
            catch (Exception e)
            {
                HasError = true;
                Logger.Error(e.StackTrace);
                var message = HandleException(e);
                Messages?.Invoke(this, new LogResult
                {
                    Message = "Erro na sincronização da guia: " + message,
                    LogType = LogType.Error
                });
            }
        }

        /// <summary>
        /// Posts each local internação whose RemoteId is 0, which marks one created on this device,
        /// and stores the id the server assigns. It takes every such internação, whatever its
        /// UsuarioId.
        /// </summary>
        private async Task SyncNovasInternacoes(WebRequestConfig config)
        {
            try
            {
                //Sincronizar novas internações
                using (var unitOfWork = new UnitOfWork())
                {
                    // The query runs once; internações created while this step is running are
                    // picked up by a later sync.
                    var novasInternacoes = await unitOfWork.InternacaoRepo.GetAsync(x => x.RemoteId == 0);

                    if (novasInternacoes.Any())
                    {
                        Messages?.Invoke(this, new LogResult
                        {
                            Message = "Sincronizando novas internações"
                        });
                        // Set once before the loop, since every new internação is posted to the
                        // same collection endpoint.
                        config.EndPoint = "internacoes";
                        foreach (var internacao in novasInternacoes)
                        {
                            // Only the fields needed to open a guia are sent, with TipoSolicitacao
                            // fixed to INTERNACAO. Beneficiario and Prestador must be present on
                            // the entity, otherwise these reads throw and the outer catch ends the
                            // whole step.
                            var internacaoDto = new InternacaoDTO()
                            {
                                NumeroGuia = internacao.NumeroGuia,
                                OperadoraRegistroANS = internacao.OperadoraRegistroANS,
                                DataInternacao = internacao.DataInternacao,
                                TipoSolicitacao = "INTERNACAO",
                                Beneficiario = new BeneficiarioDTO()
                                {
                                    Nome = internacao.Beneficiario.Nome,
                                    NumeroCarteira = internacao.Beneficiario.NumeroCarteira,
                                },
                                PrestadorExecutante = new PrestadorDTO()
                                {
                                    Id = internacao.Prestador.Id
                                },
                                Senha = internacao.Senha
                            };

                            // The server reports the new id in the CREATED_ID response header
                            // rather than in the body; the selector returns it as text and
                            // Convert.ToInt64 turns it into RemoteId, so a non-numeric header
                            // throws.
                            var id = await new WebRequestHelper(config).Post<string>(internacaoDto, (json, header) => header["CREATED_ID"]);
                            internacao.RemoteId = Convert.ToInt64(id);
                            // Attached so that the RemoteId change is written by the single
                            // SaveChanges after the loop.
                            unitOfWork.InternacaoRepo.Attach(internacao);
                            Logger.Info("Nova Internação Id Remoto - " + id);
                        }

                        // Saved once for the whole batch. If any post throws, control moves to the
                        // catch before this line and none of the RemoteIds assigned earlier in the
                        // loop are written.
                        unitOfWork.SaveChanges();

                        Messages?.Invoke(this,
                            new LogResult { Message = "Novas internações sincronizadas" });
                    }
                }
            }
            catch (Exception e)
            {
                HasError = true;
                Logger.Error(e.StackTrace);
                Messages?.Invoke(this, new LogResult
                {
                    Message = "Erro na sincronização das novas internações: " + e.Message,
                    LogType = LogType.Error
                });
            }
        }

        /// <summary>
        /// Uploads prorrogações whose RemoteId is 0, each under its parent internação's RemoteId.
        /// It depends on SyncNovasInternacoes having run first, because a parent created locally
        /// only receives a RemoteId there.
        /// </summary>
        private async Task SyncNovasProrrogacoesInternacao(WebRequestConfig config)
        {
            try
            {
                //Sincronizar novas prorrogações
                using (var unitOfWork = new UnitOfWork())
                {
                    // Unlike the other steps this query is synchronous; the result is enumerated
                    // twice, once by Any and once by the loop.
                    var novasProrrogacoes = unitOfWork.InternacaoProrrogacaoRepository.Get(x => x.RemoteId == 0);

                    if (novasProrrogacoes.Any())
                    {
                        Messages?.Invoke(this, new LogResult
                        {
                            Message = "Sincronizando novas prorrogações"
                        });

                        foreach (var prorrogacao in novasProrrogacoes)
                        {
                            // Each authorized procedimento of the prorrogação is copied into a DTO
                            // with its table code, procedimento code, description and quantity.
                            var procedimentos = new List<ProcedimentoDTO>();
                            foreach (var procedimento in prorrogacao.Procedimentos)
                            {
                                procedimentos.Add(new ProcedimentoDTO
                                {
                                    CodigoProcedimento = procedimento.CodigoProcedimento,
                                    CodigoTabela = procedimento.CodigoTabela,
                                    DescricaoProcedimento = procedimento.Descricao,
                                    QuantidadeAutorizada = procedimento.QuantidadeAutorizada
                                });
                            }

                            var prorrogacaoDto = new InternacaoProrrogacaoDTO
                            {
                                NumeroGuia = prorrogacao.NumeroGuia,
                                PrestadorExecutante = new PrestadorDTO
                                {
                                    Id = prorrogacao.Prestador.Id
                                },
                                Status = prorrogacao.Status,
                                TipoAcomodacaoAutorizada = prorrogacao.TipoAcomodacaoAutorizada,
                                QuantidadeDiariasAutorizadas = prorrogacao.QuantidadeDiariasAutorizadas,
                                DataSolicitacao = prorrogacao.DataSolicitacao,
                                IndicacaoClinica = prorrogacao.IndicacaoClinica,
                                ProcedimentosAutorizados = procedimentos
                            };

                            // The endpoint is rebuilt for every prorrogação because the path
                            // carries the parent internação's RemoteId.
                            config.EndPoint = $"internacoes/{prorrogacao.Internacao.RemoteId}/prorrogacoes";
                            // As with new internações, the created id comes from the CREATED_ID
                            // response header and is converted to long before being stored.
                            var id = await new WebRequestHelper(config).Post<string>(prorrogacaoDto, (json, header) => header["CREATED_ID"]);
                            prorrogacao.RemoteId = Convert.ToInt64(id);
                            unitOfWork.InternacaoProrrogacaoRepository.Attach(prorrogacao);
                            Logger.Info("Nova Prorrogação Id Remoto - " + id);
                        }

                        // One SaveChanges for all prorrogações; a failing post sends control to
                        // the catch and the RemoteIds already assigned in this loop are not
                        // written.
                        unitOfWork.SaveChanges();

                        Messages?.Invoke(this, new LogResult {Message = "Novas prorrogações sincronizadas"});
                    }
                }
            }

            catch (Exception e)
            {
                HasError = true;
                Logger.Error(e.StackTrace);
                Messages?.Invoke(this, new LogResult
                {
                    Message = "Erro na sincronização das novas prorrogações: " + e.Message,
                    LogType = LogType.Error
                });
            }
        }

        /// <summary>
        /// Uploads finished documents of this user's internações that are not yet Enviado. Each
        /// document becomes a DocDTO whose fields come from its AuditoriaDado rows; when the server
        /// replies with a document, the local one is marked Enviado and takes the returned id.
        /// </summary>
        private async Task SyncDocs(WebRequestConfig config)
        {
            try
            {
                using (var unitOfWork = new UnitOfWork())
                {
                    // Internações already Enviado are skipped; every other status of this user is
                    // scanned, even when none of its documents is Finalizado.
                    var internacoes =
                        await unitOfWork.InternacaoRepo.GetAsync(x => x.UsuarioId == UsuarioId && x.Status != (int)InternacaoStatus.Enviado);
                    if (internacoes.Any())
                    {
                        Messages?.Invoke(this, new LogResult
                        {
                            Message = "Sincronizando documentos"
                        });

                        foreach (var internacao in internacoes)
                        {
                            // EndPoint and the idInternacao parameter are set per internação
                            // because the path carries that internação's RemoteId.
                            config.EndPoint = "internacoes/{idInternacao}/documentos";
                            config.AddParam("{idInternacao}", internacao.RemoteId);
                            var docs = await unitOfWork.DocumentoRepo.GetAsync(x =>
                                x.InternacaoId == internacao.InternacaoId && x.InternalStatus == (int)DocumentoStatus.Finalizado);
                            if (docs.Any())
                            {
                                foreach (var doc in docs)
                                {
                                    // RemoteStatus goes through ToString and Enum.Parse, which
                                    // accepts either a member name or a numeric string; the
                                    // description of the parsed member is what the server receives
                                    // as Status.
                                    var status =
                                        (DocumentoStatus) System.Enum.Parse(typeof(DocumentoStatus), doc.RemoteStatus.ToString());
                                    var docDto = new DocDTO
                                    {
                                        Status = status.GetEnumDescription(),
                                        DataSincronizacao = DateTime.Now,
                                        CodigoModelo = doc.Modelo.RemoteId
                                    };

                                    // A document that already has a RemoteId is sent as based on
                                    // that id, and after a successful post its RemoteId is
                                    // replaced by the id the server returns.
                                    if (doc.RemoteId != null)
                                        docDto.BaseadaEm = doc.RemoteId;

                                    var auditoriaDados =
                                        await unitOfWork.AuditoriaDadoRepo.GetAsync(x => x.DocumentoId == doc.DocumentoId);
                                    if (auditoriaDados.Any())
                                    {
                                        // The model's layout is parsed only when there are fields
                                        // to send; it is needed to tell check elements apart from
                                        // the rest.
                                        var layout = LayoutManager.FromJson(doc.Modelo.Json);
                                        // Rows with a blank value are left out of the upload
                                        // entirely, so an empty answer is not sent as a field.
                                        foreach (var auditoriaDado in auditoriaDados.Where(x => !string.IsNullOrWhiteSpace(x.Valor)))
                                        {
                                            var docCampoDto = new DocCampoDTO
                                            {
                                                VariavelCodigo = auditoriaDado.Variavel,
                                                DataRegistro = doc.Data
                                            };

                                            // For check elements the stored value holds all ticked
                                            // options joined by ';' and is sent as an array: "A;B"
                                            // becomes ["A","B"]. SyncDocsEmAndamento joins
                                            // repeated fields back with ';' when it downloads.
                                            if (layout.ElementTypeByTag(auditoriaDado.Variavel) == "check")
                                                docCampoDto.VariavelValor = auditoriaDado.Valor.Split(';');
                                            else
                                                docCampoDto.VariavelValor = auditoriaDado.Valor;

                                            // The grouping code is sent only when the row has one;
                                            // rows without it go out with CodigoAgrupador unset.
                                            if (auditoriaDado.Agrupador != null)
                                                docCampoDto.CodigoAgrupador = auditoriaDado.Agrupador.Value;

                                            docDto.Campos.Add(docCampoDto);
                                        }
                                    }

                                    // Each document has its own try, so one rejected document does
                                    // not stop the others, and the documents that were accepted
                                    // are still saved below.
                                    try
                                    {
                                        var resultDoc =
                                            await new WebRequestHelper(config).Post<DocDTO>(docDto);
                                        // A null reply leaves the document Finalizado, so it is
                                        // offered again on the next sync.
                                        if (resultDoc != null)
                                        {
                                            doc.InternalStatus = (int)DocumentoStatus.Enviado;
                                            doc.RemoteId = resultDoc.Id;
                                            Logger.Info($"Guia {internacao.RemoteId} - Documento {doc.RemoteId} {doc.InternalStatus}");
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        HasError = true;
                                        Logger.Error(e.StackTrace);
                                        var message = e.Message;
                                        // When the server answered with a body, the message names
                                        // the internação and model and carries the response text
                                        // instead of the exception message.
                                        if (e is WebException we && we.Response != null)
                                            message =
                                                $"Internação: {internacao.RemoteId} - Modelo: {doc.Modelo.RemoteId} - {new StreamReader(we.Response.GetResponseStream()).ReadToEnd()}";

                                        Messages?.Invoke(this, new LogResult
                                        {
                                            Message = message,
                                            LogType = LogType.Error
                                        });
                                    }
                                }

                                // Saved once per internação, after all its finished documents were
                                // tried.
                                unitOfWork.SaveChanges();
                            }
                        }

                        Messages?.Invoke(this, new LogResult
                        {
                            Message = "Documentos sincronizados"
                        });
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.StackTrace);
                HasError = true;
                Messages?.Invoke(this, new LogResult
                {
                    Message = "Erro na sincronização dos documentos: " + e.Message,
                    LogType = LogType.Error
                });
            }
        }

        /// <summary>
        /// Downloads the documents the server lists as EM_ANDAMENTO for each non-Enviado internação
        /// of this user and creates local copies of the ones not yet known by RemoteId. A document
        /// whose model is not stored locally is skipped. When the server returned at least one
        /// document, an internação still EmAberto moves to EmAndamento.
        /// </summary>
        private async Task SyncDocsEmAndamento(WebRequestConfig config)
        {
            try
            {
                using (var unitOfWork = new UnitOfWork())
                {
                    var internacoes =
                        await unitOfWork.InternacaoRepo.GetAsync(x => x.UsuarioId == UsuarioId && x.Status != (int)InternacaoStatus.Enviado);
                    if (internacoes.Any())
                    {
                        Messages?.Invoke(this, new LogResult
                        {
                            Message = "Sincronizando documentos em andamento"
                        });

                        foreach (var internacao in internacoes)
                        {
                            config.EndPoint = "internacoes/{idInternacao}/documentos?status=EM_ANDAMENTO";
                            config.AddParam("{idInternacao}", internacao.RemoteId);
                            // This request is outside the inner try, so a failing request for one
                            // internação ends the whole step through the outer catch and the
                            // remaining internações are not visited.
                            var docs = await new WebRequestHelper(config).Get<List<DocDTO>>();
                            if (docs.Any())
                            {
                                try
                                {
                                    foreach (var doc in docs)
                                    {
                                        // Documents already stored locally are left as they are,
                                        // so a known document is neither duplicated nor updated
                                        // from the server here.
                                        var docLocal = unitOfWork.DocumentoRepo.GetById(x => x.RemoteId == doc.Id);
                                        if (docLocal == null)
                                        {
                                            var modelo = unitOfWork.ModeloRepo.GetById(x => x.RemoteId == doc.CodigoModelo);
                                            if(modelo != null)
                                            {
                                                // DataSincronizacao.Value throws when the server
                                                // sent no date; the inner catch then reports the
                                                // error and the remaining documents of this
                                                // internação are skipped.
                                                docLocal = new Documento
                                                {
                                                    RemoteId = doc.Id,
                                                    Data = doc.DataSincronizacao.Value,
                                                    InternalStatus = (int)DocumentoStatus.EmAndamento,
                                                    ModeloId = modelo.ModeloId,
                                                    InternacaoId = internacao.InternacaoId
                                                };

                                                unitOfWork.DocumentoRepo.Add(docLocal);

                                                // The layout is read through the new document's
                                                // Modelo, so the model's JSON decides which fields
                                                // are renamed below.
                                                var layout = LayoutManager.FromJson(docLocal.Modelo.Json);
                                                foreach (var section in layout.Sections)
                                                {
                                                    var elements = section.Elements.ToList();
                                                    foreach (var element in elements)
                                                    {
                                                        // For each auxiliar element tied to a totalizer, the
                                                        // first incoming field whose code matches the
                                                        // element tag, ignoring case, is renamed to the
                                                        // totalizer's tag. Example: an element tagged "aux1"
                                                        // with TotalizerId 3, and totalizer 3 tagged
                                                        // "TOTAL", turn a field coded "AUX1" into "TOTAL".
                                                        if (element.TotalizerId != null && element.ElementType == "auxiliar")
                                                        {
                                                            var docCampo = doc.Campos.Where(x => x.VariavelCodigo.ToUpper() == element.Tag.ToUpper()).FirstOrDefault();
                                                            var totalizer = section.Totalizers.Where(x => x.Id == element.TotalizerId).FirstOrDefault();
                                                            if(docCampo != null && totalizer != null)
                                                                docCampo.VariavelCodigo = totalizer.Tag;
                                                        }
                                                    }
                                                }
                                                // The document is saved before its fields are built
                                                // because each AuditoriaDado row takes
                                                // docLocal.DocumentoId.
                                                unitOfWork.SaveChanges();

                                                // Fields sharing code, date and agrupador collapse
                                                // into one row with their values joined by ';': two
                                                // fields coded "X" with values "A" and "B" become a
                                                // single row "A;B". DataRegistro is part of the key
                                                // but is not stored on the row.
                                                var grupos = doc.Campos.GroupBy(x => new
                                                {
                                                    x.VariavelCodigo,
                                                    x.DataRegistro,
                                                    x.CodigoAgrupador
                                                }).Select(x => new
                                                {
                                                    x.Key.VariavelCodigo,
                                                    x.Key.DataRegistro,
                                                    VariavelValor =
                                                        string.Join(";", x.Select(y =>
                                                            y.VariavelValor)),
                                                    x.Key.CodigoAgrupador
                                                });

                                                foreach (var grupo in grupos)
                                                {
                                                    var auditoriaDado = new AuditoriaDado
                                                    {
                                                        DocumentoId = docLocal.DocumentoId,
                                                        Variavel = grupo.VariavelCodigo,
                                                        Valor = grupo.VariavelValor
                                                    };

                                                    if (grupo.CodigoAgrupador.HasValue)
                                                        auditoriaDado.Agrupador =
                                                            grupo.CodigoAgrupador.Value;

                                                    unitOfWork.AuditoriaDadoRepo.Add(auditoriaDado);
                                                }
                                                // A second save writes the field rows; a failure
                                                // between the two saves leaves the document stored
                                                // without its fields.
                                                unitOfWork.SaveChanges();
                                            }
                                        }
                                    }

                                    // Only EmAberto is promoted, so any other local status is
                                    // kept; this runs only when the server returned documents for
                                    // the internação.
                                    if (internacao.Status == (int)InternacaoStatus.EmAberto)
                                    {
                                        internacao.Status = (int)InternacaoStatus.EmAndamento;
                                        unitOfWork.SaveChanges();
                                    }
                                }
                                catch (Exception e)
                                {
                                    Logger.Error(e.StackTrace);
                                    HasError = true;
                                    Messages?.Invoke(this, new LogResult
                                    {
                                        Message = $"Erro na sincronização dos documentos em andamento da guia {internacao.NumeroGuia}: " + e.Message,
                                        LogType = LogType.Error
                                    });
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.StackTrace);
                HasError = true;
                Messages?.Invoke(this, new LogResult
                {
                    Message = "Erro na sincronização dos documentos em andamento: " + e.Message,
                    LogType = LogType.Error
                });
            }
        }

        /// <summary>
        /// Pushes procedimentos created locally, whose RemoteId is 0, in one POST, and deletes on
        /// the server the ones flagged Excluido. Each part has its own try, so a failure in one
        /// still lets the other run.
        /// </summary>
        private async Task SyncProcedimentos(WebRequestConfig config)
        {
            try
            {
                using (var unitOfWork = new UnitOfWork())
                {
                    // Internacao is included because each DTO reads Internacao.RemoteId to tell
                    // the server which internação the procedimento belongs to.
                    var procedimentos = await unitOfWork.ProcedimentoRepo.GetAsyncWithInclude("Internacao", x=>x.RemoteId == 0);
                    var procsToDelete = await unitOfWork.ProcedimentoRepo.GetAsync(x=>x.Excluido);
                    if (procedimentos.Any() || procsToDelete.Any())
                    {
                        Messages?.Invoke(this, new LogResult
                        {
                            Message = "Sincronizando autorizações"
                        });

                        config.EndPoint = "procedimentos";

                        if (procedimentos.Any())
                        {
                            try
                            {
                                // The DTOs are built lazily by Select and enumerated when the
                                // helper serializes them.
                                var autorizacoesDto = procedimentos.Select(x => new ProcedimentoDTO
                                {
                                    CodigoInternacao = x.Internacao.RemoteId,
                                    CodigoProcedimento = x.CodigoProcedimento,
                                    QuantidadeAutorizada = x.QuantidadeAutorizada,
                                    DescricaoProcedimento = x.Descricao
                                });

                                var result =
                                    await new WebRequestHelper(config).Post<List<ProcedimentoDTO>>(autorizacoesDto);
                                // Results are matched to local rows by position: the i-th returned
                                // item gives the i-th procedimento its RemoteId. This expects one
                                // returned entry per posted item, in the same order; a shorter
                                // list throws and nothing is saved.
                                for (int i = 0, l = procedimentos.Count; i < l; i++)
                                {
                                    procedimentos[i].RemoteId = result[i].Id;
                                }

                                unitOfWork.SaveChanges();
                            }
                            catch (Exception e)
                            {
                                Logger.Error(e.StackTrace);
                                HasError = true;
                                Messages?.Invoke(this, new LogResult
                                {
                                    Message = e.Message,
                                    LogType = LogType.Error
                                });
                            }
                        }

                        if (procsToDelete.Any())
                        {
                            try
                            {
                                // All flagged rows go in one DELETE, each identified by its
                                // RemoteId; the local rows are removed only after the request
                                // returns, so a failed request leaves them flagged for the next
                                // run.
                                await new WebRequestHelper(config).Delete(procsToDelete.Select(x => new ProcedimentoDTO{Id = x.RemoteId}));
                                foreach (var procToDelete in procsToDelete)
                                {
                                    unitOfWork.ProcedimentoRepo.Delete(procToDelete);
                                }

                                unitOfWork.SaveChanges();
                            }
                            catch (Exception e)
                            {
                                Logger.Error(e.StackTrace);
                                HasError = true;
                                Messages?.Invoke(this, new LogResult
                                {
                                    Message = e.Message,
                                    LogType = LogType.Error
                                });
                            }
                        }

                        Messages?.Invoke(this, new LogResult
                        {
                            Message = "Autorizações sincronizadas"
                        });
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.StackTrace);
                HasError = true;
                Messages?.Invoke(this, new LogResult
                {
                    Message = "Erro na sincronização dos procedimentos: " + e.Message,
                    LogType = LogType.Error
                });
            }
        }

        /// <summary>
        /// Works in two directions. First, each of this user's internações with status Finalizado
        /// has its discharge date sent with a PUT and becomes Enviado. Then, when a previous sync
        /// date exists, discharges recorded on the server since that date are applied to matching
        /// local internações.
        /// </summary>
        private async Task SyncInternacoesAlta(WebRequestConfig config)
        {
            try
            {
                using (var unitOfWork = new UnitOfWork())
                {
                    var internacoes = await unitOfWork.InternacaoRepo.GetAsync(x => x.Status == (int)InternacaoStatus.Finalizado && x.UsuarioId == UsuarioId);
                    if (internacoes.Any())
                    {
                        Messages?.Invoke(this, new LogResult
                        {
                            Message = "Sincronizando altas"
                        });
                        // The endpoint is set once and only the idInternacao parameter changes per
                        // internação.
                        config.EndPoint = "internacoes/{idInternacao}/alta";

                        foreach (var internacao in internacoes)
                        {
                            config.AddParam("{idInternacao}", internacao.RemoteId);

                            try
                            {
                                var doc = new DocDTO()
                                {
                                    Status = DocumentoStatus.Finalizado.GetEnumDescription()
                                };
                                // The discharge date travels as the field INTERNACAO.DATAALTA,
                                // converted by the TotalMilliseconds extension and sent as text.
                                doc.Campos.Add(new DocCampoDTO
                                {
                                    VariavelCodigo = "INTERNACAO.DATAALTA",
                                    VariavelValor = internacao.DataAlta.TotalMilliseconds().ToString()
                                });

                                await new WebRequestHelper(config).Put(doc);
                                // The status changes only after the PUT returns; a failed PUT
                                // leaves the internação Finalizado, so it is sent again on the
                                // next sync.
                                internacao.Status = (int)InternacaoStatus.Enviado;
                                Logger.Info($"Alta: {internacao.RemoteId} - {internacao.DataAlta}");
                            }
                            catch (Exception e)
                            {
                                Logger.Error(e.StackTrace);
                                HasError = true;

                                Messages?.Invoke(this, new LogResult
                                {
                                    Message = e.Message,
                                    LogType = LogType.Error
                                });
                            }
                        }

                        // One save after the loop; internações whose PUT succeeded are stored as
                        // Enviado even if others failed, since each PUT has its own try.
                        unitOfWork.SaveChanges();

                        Messages?.Invoke(this, new LogResult
                        {
                            Message = "Altas sincronizadas"
                        });
                    }
                }

                // On a first sync there is no reference date and this download is skipped.
                if (_lastSync != null)
                {
                    config.EndPoint = "internacoes/altas?dataReferencia={dtAtualizacao}";
                    config.AddParam("{dtAtualizacao}", _lastSync.Value.TotalMilliseconds());

                    var altasDto = await new WebRequestHelper(config).Get<List<InternacaoAltaDTO>>();
                    if (altasDto.Any())
                    {
                        foreach (var alta in altasDto)
                        {
                            // Each discharge gets its own unit of work and is saved at once, so an
                            // error on a later one does not undo the earlier ones.
                            using (var unitOfWork = new UnitOfWork())
                            {
                                var internacao =
                                    unitOfWork.InternacaoRepo.GetById(x =>
                                        x.RemoteId == alta.GuiaId && x.UsuarioId == UsuarioId);
                                // A discharge is applied only to an internação of this user that
                                // is not yet Enviado, so a date already sent from this device is
                                // not replaced by the server's.
                                if (internacao != null && internacao.Status != (int)InternacaoStatus.Enviado)
                                {
                                    internacao.DataAlta = alta.DataFimInternacao;
                                    internacao.Status = (int)InternacaoStatus.Enviado;
                                    unitOfWork.SaveChanges();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.StackTrace);
                HasError = true;
                Messages?.Invoke(this, new LogResult
                {
                    Message = "Erro na sincronização das altas: " + e.Message,
                    LogType = LogType.Error
                });
            }
        }

        /// <summary>
        /// Pages through the server's internações 100 at a time, starting at page 1, and hands
        /// every non-empty page to SalvarInternacoes; the loop ends at the first empty page. With a
        /// previous sync date only internações changed since then are requested.
        /// </summary>
        private async Task SyncInternacoes(WebRequestConfig config)
        {
            Messages?.Invoke(this, new LogResult
            {
                Message = "Sincronizando censo"
            });
            try
            {
                config.EndPoint = "internacoes?_limit=100&_offset={pagina}";
                if (_lastSync != null)
                {
                    // The reference date is appended to the query only when one exists, so a first
                    // sync receives every internação.
                    config.EndPoint += "&dataReferencia={dtAtualizacao}";
                    config.AddParam("{dtAtualizacao}", _lastSync.Value.TotalMilliseconds());
                }

                try
                {
                    Messages?.Invoke(this, new LogResult
                    {
                        Message = "Buscando censo"
                    });

                    int pagina = 1;

                    List<InternacaoDTO> internacoesDto;

                    // Unlike SyncBeneficiarios there is no MAX_PAGES limit here; paging ends only
                    // on an empty page or when a request throws.
                    do
                    {
                        config.AddParam("{pagina}", pagina);
                        internacoesDto = await new WebRequestHelper(config).Get<List<InternacaoDTO>>();
                        if (internacoesDto.Any())
                        {
                            // Each page is saved by SalvarInternacoes in a unit of work of its own
                            // before the next page is requested.
                            await SalvarInternacoes(internacoesDto);
                        }

                        pagina++;
                    } while (internacoesDto.Any());
                }
                catch (Exception e)
                {
                    Logger.Error(e.StackTrace);
                    HasError = true;
                    Messages?.Invoke(this, new LogResult
                    {
                        Message = e.Message,
                        LogType = LogType.Error
                    });
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.StackTrace);
                HasError = true;
                Messages?.Invoke(this, new LogResult
                {
                    Message = "Erro na sincronização do censo: " + e.Message,
                    LogType = LogType.Error
                });
            }
        }

        /// <summary>
        /// Upserts each downloaded internação together with its prestador, beneficiário,
        /// procedimentos with diretrizes, and prorrogações, in one UnitOfWork saved once at the
        /// end. The internação is matched by RemoteId and UsuarioId, server data overwrites its
        /// header fields, and its child lists are rebuilt from the DTO. A failure on one DTO is
        /// reported and the loop moves on to the next.
        /// </summary>
        private async Task SalvarInternacoes(IEnumerable<InternacaoDTO> internacoesDto)
        {
            using (var unitOfWork = new UnitOfWork())
            {

                foreach (var dto in internacoesDto)
                {
                    try
                    {
                        //Save prestador
                        var prestador = unitOfWork.PrestadorRepo.GetByIdLocal(x => x.Id == dto.PrestadorExecutante.Id) ??
                                        unitOfWork.PrestadorRepo.Get(x => x.Id == dto.PrestadorExecutante.Id).FirstOrDefault();
                        // A prestador unknown locally is created from the DTO's id and
                        // RazaoSocial. Lookups try GetByIdLocal before querying, and because
                        // SaveChanges runs only after the loop, prestadores and beneficiários
                        // added for earlier DTOs are still unsaved when later ones look them up.
                        if (prestador == null)
                        {
                            prestador = new Prestador
                            {
                                Id = dto.PrestadorExecutante.Id,
                                RazaoSocial = dto.PrestadorExecutante.RazaoSocial
                            };
                            unitOfWork.PrestadorRepo.Add(prestador);
                        }

                        //Save beneficiario
                        var beneficiario = unitOfWork.BeneficiarioRepo.GetByIdLocal(x => x.CPF == dto.Beneficiario.Cpf && x.NumeroCarteira == dto.Beneficiario.NumeroCarteira) ??
                                           unitOfWork.BeneficiarioRepo.GetById(x => x.CPF == dto.Beneficiario.Cpf && x.NumeroCarteira == dto.Beneficiario.NumeroCarteira);
                        // Beneficiários are matched on CPF and card number together; a new one
                        // takes every identifying field from the DTO, while an existing one is
                        // reused unchanged.
                        if (beneficiario == null)
                        {
                            beneficiario = new Beneficiario
                            {
                                Nome = dto.Beneficiario.Nome,
                                CPF = dto.Beneficiario.Cpf,
                                DataNascimento = dto.Beneficiario.DataNascimento,
                                SexoId = dto.Beneficiario.SexoId,
                                NumeroCarteira = dto.Beneficiario.NumeroCarteira,
                                DataValidadeCarteira = dto.Beneficiario.ValidadeCarteira
                            };

                            unitOfWork.BeneficiarioRepo.Add(beneficiario);
                        }

                        //Save internacao
                        var internacao =
                            unitOfWork.InternacaoRepo.GetById(x => x.RemoteId == dto.Id && x.UsuarioId == UsuarioId);
                        // A new internação starts as EmAberto and belongs to this user. An
                        // existing one keeps its local Status; the server's own status is stored
                        // separately in StatusInternacao.
                        if (internacao == null)
                        {
                            internacao = new Internacao
                            {
                                RemoteId = dto.Id,
                                Status = (int)InternacaoStatus.EmAberto,
                                UsuarioId = UsuarioId
                            };
                        }

                        internacao.NumeroGuia = dto.NumeroGuia;
                        internacao.OperadoraRegistroANS = dto.OperadoraRegistroANS;
                        internacao.DataInternacao = dto.DataInternacao;
                        internacao.TipoInternacao = dto.TipoInternacao;
                        internacao.CaraterAtendimento = dto.CaraterAtendimento;
                        internacao.DiagnosticoPrincipal = dto.DiagnosticoPrincipal;
                        internacao.StatusInternacao = dto.Status;
                        internacao.TipoAcomodacaoAutorizada = dto.TipoAcomodacaoAutorizada;
                        internacao.QuantidadeDiariasAutorizadas = dto.QuantidadeDiariasAutorizadas;
                        internacao.Senha = dto.Senha;
                        internacao.Prestador = prestador;
                        internacao.Beneficiario = beneficiario;

                        // Child lists are rebuilt on every download: each procedimento's
                        // diretrizes are cleared before the procedimentos themselves, and every
                        // procedimento from the server is then added afresh with its RemoteId.
                        internacao.Procedimentos.ForEach(x => x.Diretrizes.Clear());
                        internacao.Procedimentos.Clear();
                        foreach (var procedimentoDto in dto.ProcedimentosAutorizados)
                        {
                            var procedimento = new Procedimento
                            {
                                RemoteId = procedimentoDto.Id,
                                CodigoTabela = procedimentoDto.CodigoTabela,
                                CodigoProcedimento = procedimentoDto.CodigoProcedimento,
                                Descricao = procedimentoDto.DescricaoProcedimento,
                                QuantidadeAutorizada =
                                    procedimentoDto.QuantidadeAutorizada
                            };

                            internacao.Procedimentos.Add(procedimento);

                            // Diretrizes are fetched only when INTRESTURL is set, from that other
                            // server, with a config of its own to which no token header is added.
                            // A failure is logged and sets HasError without raising a message, and
                            // the procedimento is kept without diretrizes.
                            if (!string.IsNullOrWhiteSpace(_serverIntRest))
                            {

                                try
                                {
                                    //buscar e salvar diretrizes
                                    var conf = new WebRequestConfig
                                    {
                                        Server = _serverIntRest,
                                        EndPoint = "diretrizes?codigoTabela={tabelaId}&codigoBeneficioTuss={beneficioId}"
                                    };

                                    conf.AddParam("{tabelaId}", procedimentoDto.CodigoTabela);
                                    conf.AddParam("{beneficioId}", procedimentoDto.CodigoProcedimento);

                                    var diretrizes =
                                        await new WebRequestHelper(conf).Get<List<DiretrizDTO>>();

                                    foreach (var diretrizDto in diretrizes)
                                    {
                                        procedimento.Diretrizes.Add(new Diretriz
                                        {
                                            CodigoTabela = diretrizDto.CodigoTabela,
                                            CodigoProcedimento = diretrizDto.CodigoProcedimento,
                                            Titulo = diretrizDto.Titulo,
                                            Descricao = diretrizDto.Descricao,
                                            CodigoUtilizacao = diretrizDto.CodigoUtilizacao
                                        });
                                    }
                                }
                                catch (Exception e)
                                {
                                    Logger.Error(e.StackTrace);
                                    HasError = true;
                                }
                            }
                        }

                        // Prorrogações are rebuilt the same way: each one's procedimentos are
                        // cleared, then the list itself, and the server's prorrogações are added
                        // back.
                        internacao.Prorrogacoes.ForEach(x=>x.Procedimentos.Clear());
                        internacao.Prorrogacoes.Clear();

                        foreach (var prorrogacaoDto in dto.Prorrogacoes)
                        {
                            var prorrogacao = new InternacaoProrrogacao
                            {
                                RemoteId = prorrogacaoDto.Id,
                                NumeroGuia = prorrogacaoDto.NumeroGuia,
                                DataSolicitacao = prorrogacaoDto.DataSolicitacao,
                                IndicacaoClinica = prorrogacaoDto.IndicacaoClinica,
                                Status = prorrogacaoDto.Status,
                                TipoAcomodacaoAutorizada = prorrogacaoDto.TipoAcomodacaoAutorizada,
                                QuantidadeDiariasAutorizadas = prorrogacaoDto.QuantidadeDiariasAutorizadas
                            };

                            // A prorrogação with its own prestador is linked to it, creating it
                            // when unknown; one without a prestador falls back to the internação's
                            // prestador.
                            if (prorrogacaoDto.PrestadorExecutante != null)
                            {
                                var prestadorProrrogacao = unitOfWork.PrestadorRepo.GetByIdLocal(x => x.Id == prorrogacaoDto.PrestadorExecutante.Id) ??
                                                unitOfWork.PrestadorRepo.Get(x => x.Id == prorrogacaoDto.PrestadorExecutante.Id).FirstOrDefault();
                                if(prestadorProrrogacao == null)
                                {
                                    prestadorProrrogacao = new Prestador
                                    {
                                        Id = prorrogacaoDto.PrestadorExecutante.Id,
                                        RazaoSocial = prorrogacaoDto.PrestadorExecutante.RazaoSocial
                                    };
                                    unitOfWork.PrestadorRepo.Add(prestadorProrrogacao);
                                }

                                prorrogacao.Prestador = prestadorProrrogacao;
                            } else
                            {
                                prorrogacao.Prestador = prestador;
                            }

                            // Each authorized procedimento of the prorrogação keeps a back
                            // reference to its prorrogação as well as being added to its list.
                            prorrogacaoDto.ProcedimentosAutorizados.ForEach(procedimentoProrrogacaoDto =>
                            {
                                var procedimentoProrrogacao = new ProcedimentoProrrogacao
                                {
                                    RemoteId = procedimentoProrrogacaoDto.Id,
                                    CodigoTabela = procedimentoProrrogacaoDto.CodigoTabela,
                                    CodigoProcedimento = procedimentoProrrogacaoDto.CodigoProcedimento,
                                    Descricao = procedimentoProrrogacaoDto.DescricaoProcedimento,
                                    QuantidadeAutorizada =
                                        procedimentoProrrogacaoDto.QuantidadeAutorizada,
                                    InternacaoProrrogacao = prorrogacao
                                };

                                prorrogacao.Procedimentos.Add(procedimentoProrrogacao);
                            });

                            internacao.Prorrogacoes.Add(prorrogacao);
                        }

                        //Salvar novas guias
                        if(internacao.InternacaoId == 0)
                            unitOfWork.InternacaoRepo.Add(internacao);
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e.StackTrace);
                        HasError = true;
                        Messages?.Invoke(this, new LogResult
                        {
                            Message = e.Message,
                            LogType = LogType.Error
                        });
                    }
                }

                // The single save for the whole page; entities changed for a DTO that later threw
                // in the loop are part of this save too.
                unitOfWork.SaveChanges();
            }
        }

        /// <summary>
        /// Fetches every model and upserts it by RemoteId. The layout JSON is overwritten on each
        /// sync, while Descricao is set only when the model is first created; models missing from
        /// the reply are not removed.
        /// </summary>
        private async Task SyncModelos(WebRequestConfig config)
        {
            Messages?.Invoke(this, new LogResult
            {
                Message = "Sincronizando modelos"
            });

            config.EndPoint = "modelos";
            try
            {
                Messages?.Invoke(this, new LogResult
                {
                    Message = "Buscando atualizações dos modelos"
                });

                var modelosDto = await new WebRequestHelper(config).Get<List<ModeloDTO>>();
                if (modelosDto.Any())
                {
                    using (var unitOfWork = new UnitOfWork())
                    {
                        foreach (var dto in modelosDto)
                        {
                            var modelo = unitOfWork.ModeloRepo.GetById(x => x.RemoteId == dto.CodigoModelo);
                            if (modelo == null)
                            {
                                modelo = new Modelo
                                {
                                    RemoteId = dto.CodigoModelo,
                                    Descricao = dto.DescricaoModelo
                                };
                                unitOfWork.ModeloRepo.Add(modelo);
                            }

                            // The JSON is the layout that LayoutManager.FromJson parses when
                            // documents are uploaded or downloaded.
                            modelo.Json = dto.Modelo;
                        }

                        unitOfWork.SaveChanges();
                    }
                }

                Messages?.Invoke(this, new LogResult
                {
                    Message = "Modelos sincronizados"
                });
            }
            catch (Exception e)
            {
                Logger.Error(e.StackTrace);
                HasError = true;
                Messages?.Invoke(this, new LogResult
                {
                    Message = "Erro na sincronização dos modelos: " + e.Message,
                    LogType = LogType.Error
                });
            }


        }

        /// <summary>
        /// Fetches every operadora and upserts it by NumeroAns; its description is overwritten on
        /// each sync, and operadoras missing from the reply stay stored.
        /// </summary>
        private async Task SyncOperadoras(WebRequestConfig config)
        {
            Messages?.Invoke(this, new LogResult
            {
                Message = "Sincronizando operadoras"
            });
            config.EndPoint = "operadoras";
            try
            {
                Messages?.Invoke(this, new LogResult
                {
                    Message = "Buscando atualizações das operadoras"
                });

                var operadorasDto = await new WebRequestHelper(config).Get<List<OperadoraDTO>>();

                if (operadorasDto.Any())
                {
                    using (var unitOfWork = new UnitOfWork())
                    {
                        foreach (var dto in operadorasDto)
                        {
                            var operadora = unitOfWork.OperadoraRepo.GetById(x => x.NumeroAns == dto.NumeroAns);
                            if (operadora == null)
                            {
                                operadora = new Operadora
                                {
                                    NumeroAns = dto.NumeroAns
                                };
                                unitOfWork.OperadoraRepo.Add(operadora);
                            }

                            operadora.Descricao = dto.DescricaoOperadora;
                        }

                        unitOfWork.SaveChanges();
                    }
                }

                Messages?.Invoke(this, new LogResult
                {
                    Message = "Operadoras sincronizadas"
                });
            }
            catch (Exception e)
            {
                HasError = true;
                Messages?.Invoke(this, new LogResult
                {
                    Message = "Erro na sincronização das operadoras: " + e.Message,
                    LogType = LogType.Error
                });
            }
        }

        /// <summary>
        /// For each of the two keys, asks every local operadora for its value and stores it under
        /// the key alone. With several operadoras each non-null answer overwrites the one before,
        /// so the last operadora listed wins; a null answer leaves the stored value as it was.
        /// </summary>
        private async Task SyncParametros(WebRequestConfig config)
        {
            Messages?.Invoke(this, new LogResult
            {
                Message = "Sincronizando parametros da operadora"
            });
            var parametros = new List<string> { PARAMSYNCBNF, PARAMDIASINSERCAO };

            foreach (var param in parametros)
            {
                // The endpoint is reset for each key, and registroAns is set per operadora inside
                // the loop below.
                config.EndPoint = "operadoras/{registroAns}/parametros?chave={chave}";
                config.AddParam("{chave}", param);
                // Each key has its own try, so a failure for one key still lets the other be
                // fetched.
                try
                {
                    using (var unitOfWork = new UnitOfWork())
                    {
                        var operadoras = await unitOfWork.OperadoraRepo.GetAsync();
                        foreach (var operadora in operadoras)
                        {
                            config.AddParam("{registroAns}", operadora.NumeroAns);
                            var value = await new WebRequestHelper(config).Get<string>();

                            if(value != null)
                                SalvarParametro(param, value);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e.StackTrace);
                    HasError = true;
                    Messages?.Invoke(this, new LogResult
                    {
                        Message = $"Ocorreu um erro na sincronização dos parametros. Tente novamente após o fim da sincronização. \n {param} Erro: {e.Message}",
                        LogType = LogType.Error
                    });
                }
            }
        }

        /// <summary>
        /// Upserts one parameter by key in a unit of work of its own and saves immediately, so each
        /// value is written as soon as it arrives.
        /// </summary>
        private void SalvarParametro(string key, string value)
        {
            using (var unitOfWork = new UnitOfWork())
            {
                var parameter = unitOfWork.ParameterRepo.GetById(p => p.Key == key);
                if (parameter == null)
                {
                    parameter = new Parameter
                    {
                        Key = key,
                        Value = value
                    };
                    unitOfWork.ParameterRepo.Add(parameter);
                }
                else
                {
                    parameter.Value = value;
                }

                unitOfWork.SaveChanges();
            }

        }

        /// <summary>
        /// Requests up to 50 comunicados from the first page and stores only the first one
        /// returned, and only when no local comunicado has the same description text. Error
        /// messages in this step carry the stack trace rather than the exception message.
        /// </summary>
        private async Task SyncComunicados(WebRequestConfig config)
        {
            Messages?.Invoke(this, new LogResult
            {
                Message = "Sincronizando comunicados"
            });
            try
            {
                config.EndPoint = "comunicados?filtro=true&_limit=50&_offset=1";

                try
                {
                    Messages?.Invoke(this, new LogResult
                    {
                        Message = "Buscando comunicados"
                    });
                    var comunicadosDto = await new WebRequestHelper(config).Get<List<ComunicadoDTO>>();
                    if (comunicadosDto.Any())
                    {
                        using (var unitOfWork = new UnitOfWork())
                        {
                            // Only the first comunicado of the reply is considered; the rest are
                            // ignored.
                            var dto = comunicadosDto[0];

                            try
                            {
                                var novo = unitOfWork.ComunicadoRepo.Get(x => x.DescricaoComunicado == dto.DescricaoComunicado).FirstOrDefault();

                                if (novo == null)
                                {
                                    // The local Id is the server id passed through
                                    // Convert.ToInt32, so an id that does not fit an int throws
                                    // into the catch below.
                                    novo = new Comunicado
                                    {
                                        Id = Convert.ToInt32(dto.Id),
                                        DescricaoComunicado = dto.DescricaoComunicado,
                                        AutorComunicado = dto.AutorComunicado,
                                        DataCriacao = dto.DataCriacao,
                                        Ativo = dto.Ativo
                                    };

                                    unitOfWork.ComunicadoRepo.Add(novo);
                                    unitOfWork.SaveChanges();
                                }
                            }
                            catch (Exception e)
                            {
                                Logger.Error(e.StackTrace);
                                HasError = true;
                                Messages?.Invoke(this, new LogResult
                                {
                                    Message = e.StackTrace,
                                    LogType = LogType.Error
                                });
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e.StackTrace);
                    HasError = true;
                    Messages?.Invoke(this, new LogResult
                    {
                        Message = e.StackTrace,
                        LogType = LogType.Error
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.StackTrace);
                Messages?.Invoke(this, new LogResult
                {
                    Message = "Erro na sincronização do censo: " + ex.StackTrace,
                    LogType = LogType.Error
                });
            }

        }

        /// <summary>
        /// For every local operadora, one request of up to 99999 prestadores is made, and each
        /// prestador id not yet stored is added with its name. Existing prestadores keep their
        /// stored RazaoSocial. The inner catch ends the remaining operadoras, yet the success
        /// message below is still raised.
        /// </summary>
        private async Task SyncPrestadores(WebRequestConfig config)
        {
            Messages?.Invoke(this, new LogResult
            {
                Message = "Sincronizando prestadores"
            });
            try
            {
                using (var unitOfWork = new UnitOfWork())
                {
                    config.EndPoint = "prestadores?registroAns={numeroOperadora}&_limit=99999";
                    try
                    {
                        var operadoras = await unitOfWork.OperadoraRepo.GetAsync();
                        foreach (var operadora in operadoras)
                        {
                            config.AddParam("{numeroOperadora}", operadora.NumeroAns);
                            var prestadores = await new WebRequestHelper(config).Get<List<PrestadorOperadoraDTO>>();
                            if (prestadores.Any())
                            {
                                foreach (var dto in prestadores)
                                {
                                    // The server id is numeric here but stored as text, so it is
                                    // compared through ToString; the same string ids are used for
                                    // prestadores created from internações.
                                    var prestador = unitOfWork.PrestadorRepo.Get(x => x.Id == dto.Id.ToString()).FirstOrDefault();
                                    if (prestador == null)
                                    {
                                        prestador = new Prestador
                                        {
                                            Id = dto.Id.ToString(),
                                            RazaoSocial = dto.NomeRazaoSocial
                                        };
                                        unitOfWork.PrestadorRepo.Add(prestador);
                                    }
                                }
                                // Saved once per operadora, after that operadora's whole list has
                                // been checked.
                                unitOfWork.SaveChanges();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e.StackTrace);
                        HasError = true;
                        Messages?.Invoke(this, new LogResult
                        {
                            Message = e.Message,
                            LogType = LogType.Error
                        });
                    }

                    Messages?.Invoke(this, new LogResult
                    {
                        Message = "Prestadores sincronizados"
                    });
                }
            }
            catch(Exception e)
            {
                Logger.Error(e.StackTrace);
                HasError = true;
                Messages?.Invoke(this, new LogResult
                {
                    Message = "Erro na sincronização dos prestadores: " + e.Message,
                    LogType = LogType.Error
                });
            }
        }

        /// <summary>
        /// Pages in beneficiários for each local operadora, 600 at a time, and adds the ones not
        /// yet stored. It runs only when the stored PARAMSYNCBNF parameter exists and parses as
        /// true.
        /// </summary>
        private async Task SyncBeneficiarios(WebRequestConfig config)
        {
            try
            {
                using (var unitOfWork = new UnitOfWork())
                {
                    config.EndPoint = "beneficiarios?registroAns={numeroOperadora}&_limit=600&_offset={_offset}";
                    try
                    {
                        var operadoras = await unitOfWork.OperadoraRepo.GetAsync();
                        var sync = await unitOfWork.ParameterRepo.GetAsync(e => e.Key == PARAMSYNCBNF);

                        // An absent parameter returns without any message; a value that bool.Parse
                        // rejects, such as "yes", throws into the catch below, while "true" or
                        // "True" lets the step run.
                        if (!sync.Any() || !bool.Parse(sync.First().Value))
                        {
                            return;
                        }

                        Messages?.Invoke(this, new LogResult
                        {
                            Message = "Sincronizando beneficiarios"
                        });

                        foreach (var operadora in operadoras)
                        {
                            config.AddParam("{numeroOperadora}", operadora.NumeroAns);

                            int pagina = 1;

                            List<BeneficiarioDTO> beneficiariosDto;

                            do
                            {

                                // Pagination restarts at 1 for each operadora, since pagina is
                                // declared inside the operadora loop.
                                config.AddParam("{_offset}", pagina);
                                beneficiariosDto = await new WebRequestHelper(config).Get<List<BeneficiarioDTO>>();
                                if (beneficiariosDto.Any())
                                {
                                    foreach (var dto in beneficiariosDto)
                                    {
                                        // SaveChanges runs once per page, so the GetByIdLocal
                                        // lookup only matters for a repeated beneficiário within
                                        // one page; existing beneficiários are never updated here.
                                        var beneficiario = unitOfWork.BeneficiarioRepo.GetByIdLocal(x => x.CPF == dto.Cpf && x.NumeroCarteira == dto.NumeroCarteira) ??
                                            unitOfWork.BeneficiarioRepo.GetById(x => x.CPF == dto.Cpf && x.NumeroCarteira == dto.NumeroCarteira);

                                        if (beneficiario == null)
                                        {
                                            beneficiario = new Beneficiario
                                            {
                                                Nome = dto.Nome,
                                                CPF = dto.Cpf,
                                                DataNascimento = dto.DataNascimento,
                                                SexoId = dto.SexoId,
                                                NumeroCarteira = dto.NumeroCarteira,
                                                DataValidadeCarteira = dto.ValidadeCarteira
                                            };

                                            unitOfWork.BeneficiarioRepo.Add(beneficiario);
                                        }
                                    }

                                    unitOfWork.SaveChanges();
                                }

                                pagina++;
                            } while (beneficiariosDto.Any() && pagina < MAX_PAGES);
                        }
                    }
                    catch(Exception e)
                    {
                        Logger.Error(e.StackTrace);
                        HasError = true;
                        Messages?.Invoke(this, new LogResult
                        {
                            Message = e.Message,
                            LogType = LogType.Error
                        });
                    }

                    Messages?.Invoke(this, new LogResult
                    {
                        Message = "Beneficiarios sincronizados"
                    });
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.StackTrace);
                HasError = true;
                Messages?.Invoke(this, new LogResult
                {
                    Message = "Erro na sincronização dos beneficiarios: " + e.Message,
                    LogType = LogType.Error
                });
            }
        }

        /// <summary>
        /// Fetches the list of reference tables in one request of up to 100, limited to changes
        /// since the last sync when there is one. Active tables are created locally if needed and
        /// their values paged in 1000 at a time; inactive tables are removed together with all
        /// their values.
        /// </summary>
        private async Task SyncTabelas(WebRequestConfig config)
        {
            Messages?.Invoke(this, new LogResult
            {
                Message = "Sincronizando tabelas"
            });
            try
            {
                config.EndPoint = "tabelas?_limit=100";
                if (_lastSync != null)
                {
                    config.EndPoint += "&dt_atualizacao={dtAtualizacao}";
                    config.AddParam("{dtAtualizacao}", _lastSync.Value.TotalMilliseconds());
                }

                try
                {
                    Messages?.Invoke(this, new LogResult
                    {
                        Message = "Buscando atualizações das tabelas"
                    });
                    var atualizacoesDto = await new WebRequestHelper(config).Get<List<TabelaReferenciaDTO>>();

                    if (atualizacoesDto.Any())
                    {
                        // Each active table has its own try, so a failure while loading one
                        // table's values moves on to the next table.
                        foreach (var dto in atualizacoesDto.Where(x => x.Ativo))
                        {
                            try
                            {
                                Messages?.Invoke(this, new LogResult
                                {
                                    Message = $"Atualizando tabela {dto.Descricao}"
                                });

                                var tabelaId = 0;
                                using (var unitOfWork = new UnitOfWork())
                                {
                                    // Local tables are matched by NomeReferencia, which holds the
                                    // server's table id. A new table is saved at once so that its
                                    // generated TabelaId can key the values below.
                                    var tabela = unitOfWork.TabelaRepo.GetById(x => x.NomeReferencia == dto.TabelaId);
                                    if (tabela == null)
                                    {
                                        tabela = new Tabela()
                                        {
                                            Nome = dto.Descricao,
                                            NomeReferencia = dto.TabelaId
                                        };
                                        unitOfWork.TabelaRepo.Add(tabela);
                                        unitOfWork.SaveChanges();
                                    }

                                    tabelaId = tabela.TabelaId;
                                }

                                // The guard leaves values unloaded when no positive local TabelaId
                                // was obtained.
                                if (tabelaId > 0)
                                {
                                    // EndPoint is replaced on the shared config after the table
                                    // list was already fetched; the next table sets it again.
                                    config.EndPoint = "tabelas/{tabelaId}/dados?_limit=1000&_offset={pagina}";
                                    // The path uses the server's table id, while the stored values
                                    // are keyed by the local tabelaId.
                                    config.AddParam("{tabelaId}", dto.TabelaId);
                                    if(_lastSync != null)
                                    {
                                        config.EndPoint += "&dt_atualizacao={dtAtualizacao}";
                                        config.AddParam("{dtAtualizacao}", _lastSync.Value.TotalMilliseconds());
                                    }

                                    int pagina = 1;
                                    List<TabelaValorDTO> dadosTabela;
                                    do
                                    {
                                        config.AddParam("{pagina}", pagina);
                                        dadosTabela =
                                            await new WebRequestHelper(config).Get<List<TabelaValorDTO>>();

                                        if (dadosTabela.Any())
                                        {
                                            //update
                                            using (var unitOfWork = new UnitOfWork())
                                            {
                                                unitOfWork.BulkInsert = true;
                                                // A value changed since the last sync replaces the row of its RemoteId.
                                                var idsAtivos = dadosTabela.Where(x => x.Ativo).Select(x => x.Id).ToList();
                                                // Deleting by RemoteId before adding the page's
                                                // active values turns each page into an upsert: a
                                                // page with active ids 7 and 9 removes this table's
                                                // stored rows 7 and 9 and adds them back with the
                                                // new Valor and Descricao.
                                                unitOfWork.TabelaValorRepo.DeleteRange(unitOfWork.TabelaValorRepo.Get(x => x.TabelaId == tabelaId && idsAtivos.Contains(x.RemoteId)));
                                                foreach (var valor in dadosTabela.Where(x => x.Ativo))
                                                {
                                                    unitOfWork.TabelaValorRepo.Add(new TabelaValor()
                                                    {
                                                        RemoteId = valor.Id,
                                                        Valor = valor.Valor,
                                                        Descricao = valor.DsValor,
                                                        TabelaId = tabelaId
                                                    });
                                                }

                                                unitOfWork.SaveChanges();
                                            }

                                            //Deletar valores excluídos
                                            using (var unitOfWork = new UnitOfWork())
                                            {
                                                // Values the server marks inactive are removed in a
                                                // separate unit of work: a page listing id 8 as
                                                // inactive deletes this table's stored row 8, if
                                                // there is one.
                                                var idsToDelete = dadosTabela.Where(x => !x.Ativo).Select(x => x.Id);
                                                if (idsToDelete.Any())
                                                {
                                                    var valoresTabela = unitOfWork.TabelaValorRepo
                                                        .Get(x => x.TabelaId == tabelaId &&
                                                                  idsToDelete.Contains(x.RemoteId)).ToList();
                                                    unitOfWork.TabelaValorRepo.DeleteRange(valoresTabela);
                                                    unitOfWork.SaveChanges();
                                                }
                                            }
                                        }

                                        // Paging ends at the first empty page, with no page cap.
                                        pagina++;
                                    } while (dadosTabela.Any());
                                }
                            }
                            catch (Exception e)
                            {
                                Logger.Error(e.StackTrace);
                                HasError = true;
                                Messages?.Invoke(this, new LogResult
                                {
                                    Message = e.Message,
                                    LogType = LogType.Error
                                });
                            }
                        }

                        //Excluir tabelas desativadas
                        foreach (var dto in atualizacoesDto.Where(x => !x.Ativo))
                        {
                            using (var unitOfWork = new UnitOfWork())
                            {
                                // The table's values are deleted before the table row, and both go
                                // out in the same save.
                                var tabela = unitOfWork.TabelaRepo.GetById(x => x.NomeReferencia == dto.TabelaId);
                                if (tabela != null)
                                {
                                    var tabelaValores = unitOfWork.TabelaValorRepo.Get(x => x.TabelaId == tabela.TabelaId).ToList();
                                    if(tabelaValores.Any())
                                        unitOfWork.TabelaValorRepo.DeleteRange(tabelaValores);
                                    unitOfWork.TabelaRepo.Delete(tabela);
                                    unitOfWork.SaveChanges();
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e.StackTrace);
                    HasError = true;
                    Messages?.Invoke(this, new LogResult
                    {
                        Message = e.Message,
                        LogType = LogType.Error
                    });
                }

                Messages?.Invoke(this, new LogResult
                {
                    Message = "Tabelas sincronizadas"
                });
            }
            catch (Exception e)
            {
                Logger.Error(e.StackTrace);
                HasError = true;
                Messages?.Invoke(this, new LogResult
                {
                    Message = "Erro na sincronização das tabelas: " + e.Message,
                    LogType = LogType.Error
                });
            }
        }

        /// <summary>
        /// Downloads the guia history of every distinct beneficiário found on local internações,
        /// page by page, 50 per page, and upserts each entry. This step adds its own 8 progress
        /// points, spread evenly over the beneficiários.
        /// </summary>
        private async Task SyncHistoricoBeneficiario(WebRequestConfig config)
        {
            try
            {
                config.EndPoint = "beneficiario/{numeroCarteira}/historico?_limit=50&_offset={pagina}";

                List<Beneficiario> beneficiarios;
                using (var unitOfWork = new UnitOfWork())
                {
                    var internacoes = await unitOfWork.InternacaoRepo.GetAsync();
                    // Beneficiários are taken from every local internação, not only this user's,
                    // and kept once per card number: two internações of card "123" yield one
                    // entry.
                    beneficiarios = internacoes.Select(x => x.Beneficiario).GroupBy(b => b.NumeroCarteira).Select(g => g.First()).ToList();
                }

                if (beneficiarios.Any())
                {
                    Messages?.Invoke(this, new LogResult { Message = "Sincronizando histórico dos beneficiários" });
                    // Each beneficiário adds 8 / count points. Example with 3 beneficiários,
                    // starting from 112: 114.67, 117.33, then 120, so Percent is raised with 114,
                    // 117 and 120.
                    var percentIncrement = (double)8 / beneficiarios.Count();
                    var totalPercent = Convert.ToDouble(_percent);
                    foreach (var beneficiario in beneficiarios)
                    {
                        // The card number is set once per beneficiário, while the page number
                        // changes inside the do loop.
                        config.AddParam("{numeroCarteira}", beneficiario.NumeroCarteira);

                        List<HistoricoGuiasBeneficiarioDTO> historicoGuiasDto = null;
                        var pagina = 1;
                        var benId = beneficiario.BeneficiarioId;
                        do
                        {
                            config.AddParam("{pagina}", pagina);

                            try
                            {
                                historicoGuiasDto = await new WebRequestHelper(config).Get<List<HistoricoGuiasBeneficiarioDTO>>();
                                if(historicoGuiasDto.Any())
                                {
                                    // Each non-empty page is written through
                                    // UnitOfWork.BulkOperation, which hands the lambda the unit of
                                    // work it uses.
                                    UnitOfWork.BulkOperation(unitOfWork =>
                                    {
                                        var historicos = unitOfWork.HistoricoBeneficiarioRepo.Get(x => x.BeneficiarioId == benId);

                                        foreach (var historicoDto in historicoGuiasDto)
                                        {
                                            // An entry is stored only when at least one of
                                            // NumeroGuia, Senha and Situacao has text; entries
                                            // with all three blank are skipped.
                                            if (!string.IsNullOrWhiteSpace(historicoDto.NumeroGuia) || !string.IsNullOrWhiteSpace(historicoDto.Senha) || !string.IsNullOrWhiteSpace(historicoDto.Situacao))
                                            {
                                                // An existing entry is matched on guia, main guia,
                                                // senha and request date; only its Situacao is
                                                // updated, and anything else that differs produces a
                                                // new entry.
                                                var historicoLocal =
                                                    unitOfWork.HistoricoBeneficiarioRepo.GetById(x =>
                                                        x.NumeroGuia == historicoDto.NumeroGuia &&
                                                        x.NumeroGuiaPrincipal == historicoDto.NumeroGuiaPrincipal &&
                                                        x.Senha == historicoDto.Senha &&
                                                        x.DataSolicitacao == historicoDto.DataSolicitacao);

                                                if (historicoLocal != null)
                                                {
                                                    historicoLocal.Situacao = historicoDto.Situacao;
                                                    unitOfWork.HistoricoBeneficiarioRepo.Edit(historicoLocal);
                                                }
                                                else
                                                {
                                                    unitOfWork.HistoricoBeneficiarioRepo.Add(
                                                        new HistoricoBeneficiario
                                                        {
                                                            NumeroGuia = historicoDto.NumeroGuia,
                                                            NumeroGuiaPrincipal = historicoDto.NumeroGuiaPrincipal,
                                                            Senha = historicoDto.Senha,
                                                            DataSolicitacao = historicoDto.DataSolicitacao,
                                                            Solicitante = historicoDto.Solicitante,
                                                            Situacao = historicoDto.Situacao,
                                                            BeneficiarioId =benId
                                                        });
                                                }
                                            }
                                        }
                                    });
                                }
                            }
                            catch (Exception e)
                            {
                                Logger.Error(e.StackTrace);
                                HasError = true;
                                Messages?.Invoke(this, new LogResult
                                {
                                    Message = $"Erro no rest - histórico do beneficiário \"{beneficiario.Nome}\". {e.Message}",
                                    LogType = LogType.Error
                                });
                            }
                            pagina++;
                        } while (historicoGuiasDto?.Any() == true);

                        totalPercent += percentIncrement;
                        // Percent is raised only when the integer part of the running total
                        // changes, which avoids repeated events with the same value.
                        if(_percent != (int)totalPercent)
                        {
                            _percent = (int)totalPercent;
                            Percent?.Invoke(this, _percent);
                        }
                    }

                    Messages?.Invoke(this, new LogResult { Message = "Histórico dos beneficiários sincronizado" });
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.StackTrace);
                HasError = true;
                Messages?.Invoke(this, new LogResult
                {
                    Message = "Erro na sincronização do histórico dos beneficiarios: " + e.Message,
                    LogType = LogType.Error
                });
            }
        }

        /// <summary>
        /// Posts the credentials and device id to the authentication endpoint and stores the
        /// returned token against a local user matched by the remote user id. Errors become an
        /// unauthorized LoginResult with a message instead of an exception.
        /// </summary>
        public async Task<LoginResult> ValidateLogin(string user, string password, string uuid)
        {
            try 
            { 
                var config = new WebRequestConfig();
                // GetServerUrl throws when no server URL is configured; that exception is caught
                // below and its message returned.
                config.Server = GetServerUrl();
                config.EndPoint = "authentication";

                var dto = new AuthDTO { Usuario = user, Senha = password, DispositivoId = uuid };
                var result = await new WebRequestHelper(config).Post<AccessTokenDTO>(dto);

                using (var unitOfWork = new UnitOfWork())
                {
                    // A user logging in on this device for the first time gets a local row with
                    // placeholder Nome and Funcao values.
                    var localUser =
                        unitOfWork.UsuarioRepo.Get(x => x.RemoteUsuarioId == result.UsuarioId).FirstOrDefault();
                    if (localUser == null)
                    {
                        localUser = new Usuario
                        {
                            RemoteUsuarioId = result.UsuarioId,
                            Nome = "Usuario",
                            Funcao = "Auditor"
                        };
                        unitOfWork.UsuarioRepo.Add(localUser);
                    }

                    // The token and its expiry are refreshed on every successful login, for new
                    // and existing users alike.
                    localUser.Token = result.Token;
                    localUser.DataValidadeToken = result.DataValidade;

                    // Saved before building the result because Id is read from
                    // localUser.UsuarioId, which a new row receives when it is stored.
                    unitOfWork.SaveChanges();

                    return new LoginResult
                    {
                        Authorized = true,
                        Id = localUser.UsuarioId,
                        Token = result.Token,
                        Roles = result.Roles
                    };
                }
            }
            catch (Exception ex) 
            {
                Logger.Error(ex.StackTrace);
                var message = ex.Message;
                if (ex is WebException webex)
                {
                    message = webex.Message;
                    var httpResponse = webex.Response as HttpWebResponse;
                    // Only a protocol error with HTTP 401 is mapped to the wrong user or password
                    // message; any other web error keeps the exception message.
                    if (webex.Status == WebExceptionStatus.ProtocolError && httpResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        message = "Usuário e/ou Senha incorretos";
                    }
                }

                return new LoginResult
                {
                    Authorized = false,
                    ErrorMessage = message
                };
            }
        }

        /// <summary>
        /// Turns an exception into user-facing text. For a WebException with a response, the
        /// response body replaces the message and, when it deserializes to an ErrorDTO, its Error
        /// field is used. Any failure in that step, including a body that deserializes to null,
        /// keeps the raw body.
        /// </summary>
        private string HandleException(Exception ex)
        {
            var message = ex.Message;
            if (ex is WebException webex && webex.Response != null)
            {
                // The body is read fully from the response stream before the JSON parse is
                // attempted.
                message = new StreamReader(webex.Response.GetResponseStream()).ReadToEnd();
                try
                {
                    message = JsonConvert.DeserializeObject<ErrorDTO>(message).Error;
                }
                catch
                {
                }
            }

            return message;
        }

        /// <summary>
        /// Returns the ServidorURL parameter when it holds a value, otherwise the value of
        /// SERVERURL; when both are missing or blank it throws with a message naming the server
        /// address setting.
        /// </summary>
        private string GetServerUrl()
        {
            using (var unitOfWork = new UnitOfWork())
            {
                var server = unitOfWork.ParameterRepo.GetById(x => x.Key == "ServidorURL");
                if (server == null || string.IsNullOrWhiteSpace(server.Value))
                {
                    var serverDefault = unitOfWork.ParameterRepo.GetById(x => x.Key == "SERVERURL");
                    if (serverDefault == null || string.IsNullOrWhiteSpace(serverDefault.Value))
                    {
                        throw new Exception("'Endereço Servidor' não configurado");
                    }

                    // The value returned in the fallback case is SERVERURL's, carried in a new
                    // Parameter keyed ServidorURL.
                    server = new Parameter() { Key = "ServidorURL" };
                    server.Value = serverDefault.Value;
                    unitOfWork.SaveChanges();
                }

                return server.Value;
            }
        }
    }
}
