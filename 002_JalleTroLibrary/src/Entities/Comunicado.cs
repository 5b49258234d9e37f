/*
 * Stored Comunicado row keyed by Id through [Key], with its text, author, DataCriacao and an Ativo
 * flag.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace JalleTro.Library.Entities
{
    public class Comunicado
    {
        [Key]
        public int Id { get; set; }
        public string DescricaoComunicado { get; set; }
        public string AutorComunicado { get; set; }
        public DateTime DataCriacao { get; set; }
        public bool Ativo { get; set; }
    }    
}
