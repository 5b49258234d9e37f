/*
 * Describes one Internacao with its local key and a long RemoteId. It refers to its Beneficiario,
 * Prestador and Usuario by id. It also holds the collections of Documento and Procedimento rows
 * that point back to it.
 */
using System;
using System.Collections.Generic;

namespace JalleTro.Library
{
    public class Internacao
    {
        public int InternacaoId { get; set; }
        public long RemoteId { get; set; }
        public int Status { get; set; }
        public int BeneficiarioId { get; set; }
        public int CaraterAtendimento { get; set; }
        public DateTime DataAlta { get; set; }
        public DateTime DataInternacao { get; set; }
        public string DiagnosticoPrincipal { get; set; }
        public string NumeroGuia { get; set; }
        public string OperadoraRegistroANS { get; set; }
        public int PrestadorId { get; set; }
        public int QuantidadeDiariasAutorizadas { get; set; }
        public string StatusInternacao { get; set; }
        public int TipoAcomodacaoAutorizada { get; set; }
        public int TipoInternacao { get; set; }
        public int UsuarioId { get; set; }

        /// <summary>
        /// Holds the rows whose InternacaoId matches this one; there is no initializer, so the list
        /// is null until it is loaded or assigned.
        /// </summary>
        public List<Documento> Documentos { get; set; }
        public List<Procedimento> Procedimentos { get; set; }

    }
}
