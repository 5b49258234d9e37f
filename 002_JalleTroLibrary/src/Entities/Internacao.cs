/*
 * Central stored record that owns lists of Procedimento, Documento and InternacaoProrrogacao rows
 * and points to one Prestador, Beneficiario and Usuario through int foreign keys. InternacaoId is
 * the local key, while RemoteId keeps a separate long id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace JalleTro.Library.Entities
{
    public class Internacao
    {
        [Key]
        public int InternacaoId { get; set; }
        public long RemoteId { get; set; }
        public string NumeroGuia { get; set; }
        public string OperadoraRegistroANS { get; set; }
        public DateTime DataInternacao { get; set; }
        public int TipoInternacao { get; set; }
        public int CaraterAtendimento { get; set; }
        public string DiagnosticoPrincipal { get; set; }
        public string StatusInternacao { get; set; }
        public int TipoAcomodacaoAutorizada { get; set; }
        public int QuantidadeDiariasAutorizadas { get; set; }
        /// <summary>
        /// An int column next to the string StatusInternacao; the two are stored independently.
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// Not nullable, so a record without a discharge date holds default(DateTime).
        /// </summary>
        public DateTime DataAlta { get; set; }
        public string Senha { get; set; }

        public virtual List<Procedimento> Procedimentos { get; set; }
        public virtual List<Documento> Documentos { get; set; }
        public virtual List<InternacaoProrrogacao> Prorrogacoes { get; set; }

        public int PrestadorId { get; set; }
        public virtual Prestador Prestador { get; set; }

        public int BeneficiarioId { get; set; }
        public virtual Beneficiario Beneficiario { get; set; }

        /// <summary>
        /// Usuario has no DbSet in QRContext; EF Core still maps it because this navigation reaches
        /// it.
        /// </summary>
        public int UsuarioId { get; set; }
        public virtual Usuario Usuario { get; set; }

        /// <summary>
        /// Creating the three lists up front lets code add children to a new Internacao before
        /// saving, without null checks.
        /// </summary>
        public Internacao()
        {
            this.Procedimentos = new List<Procedimento>();
            this.Documentos = new List<Documento>();
            this.Prorrogacoes = new List<InternacaoProrrogacao>();
        }
    }
}
