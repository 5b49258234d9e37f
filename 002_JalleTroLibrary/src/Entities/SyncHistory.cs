/*
 * Stored Date linked to one Usuario through UsuarioId and its navigation.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace JalleTro.Library.Entities
{
    public class SyncHistory
    {
        [Key]
        public int SyncHistoryId { get; set; }
        public DateTime Date { get; set; }

        public virtual Usuario Usuario { get; set; }
        public int UsuarioId { get; set; }
    }
}
