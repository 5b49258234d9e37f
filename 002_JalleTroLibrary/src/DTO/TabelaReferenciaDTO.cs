/*
 * Table reference record; TabelaId is a string here and Id an Int32.
 */
using System;

namespace JalleTro.Library.DTO
{
    public class TabelaReferenciaDTO
    {
        public Int32 Id { get; set; }
        public string Descricao { get; set; }
        public string TabelaId { get; set; }
        public bool Ativo { get; set; }
    }
}
